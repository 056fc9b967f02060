using System.Runtime.InteropServices;

namespace HelpPane
{
    /// <summary>The Windows Help Pane (HelpPane.exe, COM), as Windows declares it; called through IDispatch by name.</summary>
    [ComImport, Guid("8CEC5884-07A1-11D9-B15E-000D56BFE6EE"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHxHelpPane
    {
        void DisplaySearchResults([MarshalAs(UnmanagedType.BStr)] string bstrSearchQuery);
    }

    [ComImport, Guid("8CEC5884-07A1-11D9-B15E-000D56BFE6EE"), CoClass(typeof(HxHelpPaneClass))]
    public interface HxHelpPane : IHxHelpPane
    {
    }

    [ComImport, Guid("8CEC58AE-07A1-11D9-B15E-000D56BFE6EE"), ClassInterface(ClassInterfaceType.None)]
    public class HxHelpPaneClass
    {
    }
}
