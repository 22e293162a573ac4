/*
 * Thin wrapper over MessageBox.Show: each overload passes its arguments through unchanged and
 * returns the button the user chose.
 */
using System.Windows.Forms;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>
    /// The client's message box
    /// </summary>
    public static class PELDEBEXMessageBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
