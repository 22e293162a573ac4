using System.Windows.Forms;
using PELDEBEX.Client.Framework.StatusBar;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>
    /// A window that lists the steps of a progress
    /// </summary>
    public class FrmProgress : Form
    {
        private readonly ListBox m_lstSteps = new ListBox { Name = "lstSteps", Dock = DockStyle.Fill };

        public FrmProgress()
        {
            Size = new System.Drawing.Size(360, 200);
            Controls.Add(m_lstSteps);
        }

        /// <summary>
        /// Shows the window with its title
        /// </summary>
        public void Show(string text)
        {
            Text = text;
            Show();
        }

        public void step(string text)
        {
            m_lstSteps.Items.Add(text);
        }

        public void step(StepArgs args)
        {
            step(string.Format("{0} [{1}]", args.Text, args.Status));
        }
    }
}
