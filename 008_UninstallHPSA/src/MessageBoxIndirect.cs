using System.Windows.Forms;

namespace UninstallHPSA
{
    /// <summary>
    /// A message box whose modality can be chosen; system modal (the one the uninstaller uses)
    /// shows it on the desktop above every other window rather than above its owner.
    /// </summary>
    internal class MessageBoxIndirect
    {
        internal enum MessageBoxExModality
        {
            SystemModal
        }

        private readonly string text;
        private readonly string caption;
        private readonly MessageBoxButtons buttons;
        private readonly MessageBoxIcon icon;

        internal MessageBoxExModality Modality { get; set; }

        internal MessageBoxIndirect(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            this.text = text;
            this.caption = caption;
            this.buttons = buttons;
            this.icon = icon;
        }

        internal DialogResult Show()
        {
            return MessageBox.Show(text, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
    }
}
