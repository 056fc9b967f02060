using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Controls
{
    /// <summary>The framework's styled Button; the parts only need its type.</summary>
    public class ButtonCommon : Button
    {
    }
}
