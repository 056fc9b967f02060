using System.Windows.Controls;

namespace IXVEVO.SupportFramework.UI.Controls
{
    /// <summary>The framework's styled TextBox; the parts only need its type.</summary>
    public class TextBoxLight : TextBox
    {
    }
}
