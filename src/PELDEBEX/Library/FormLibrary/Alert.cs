/*
 * Shows corner popups that close on a timer or on a click, keeping at most one open alert per
 * group name. ShowWithGrouping may be called from any thread. It posts its work to a hidden
 * control whose handle belongs to a background thread running its own message loop, so each alert
 * is built, shown, timed and closed on that thread. An alert removes its group entry when it
 * closes, unless a newer alert already holds the group.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>
    /// A small popup in the corner of the screen that closes itself after a while and runs an action when clicked.
    /// Alerts live on a UI thread of their own, so they can be shown from any thread.
    /// </summary>
    public class Alert : Form
    {
        #region Fields
        /// <summary>
        /// Maps each group name to the alert most recently shown for it.
        /// </summary>
        private static readonly Dictionary<string, Alert> m_groups = new Dictionary<string, Alert>();
        private static Control m_uiThread;
        private readonly System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
        private readonly Action m_onClick;
        private readonly string m_group;
        #endregion

        private Alert(string title, string message, Image image, Action onClick, int seconds, string group)
        {
            m_onClick = onClick;
            m_group = group;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(300, 110);
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Uses the bottom-right corner of the primary screen's working area, which keeps it
            // above the taskbar; every alert takes the same spot.
            Location = new Point(area.Right - Width, area.Bottom - Height);

            Label lblMessage = new Label { Name = "lblMessage", Text = message, Dock = DockStyle.Fill, Padding = new Padding(6) };
            PictureBox picImage = new PictureBox { Image = image, Dock = DockStyle.Left, Width = 40, SizeMode = PictureBoxSizeMode.CenterImage };
            Controls.Add(lblMessage);
            Controls.Add(picImage);
            lblMessage.Click += OnAlertClick;
            picImage.Click += OnAlertClick;
            Click += OnAlertClick;

            // The value is converted from seconds to milliseconds, so 5 gives 5000. The first Tick
            // closes the alert, and the Timer's Interval setter rejects values below 1.
            m_timer.Interval = seconds * 1000;
            m_timer.Tick += (sender, e) => Close();
            m_timer.Start();
        }

        /// <summary>
        /// Shows an alert in place of the open alert of the same group
        /// </summary>
        public static void ShowWithGrouping(string title, string message, Image image, Action onClick, int seconds, string group)
        {
            UIThread.BeginInvoke(new Action(() =>
            {
                Alert open;
                // Closing the old alert runs its OnFormClosed, which drops its entry before the
                // new alert is stored under the group.
                if (m_groups.TryGetValue(group, out open))
                    open.Close();
                m_groups[group] = new Alert(title, message, image, onClick, seconds, group);
                m_groups[group].Show();
            }));
        }

        private static Control UIThread
        {
            get
            {
                lock (m_groups)
                {
                    // The thread is created only once, and the lock keeps two first callers from
                    // starting two threads.
                    if (m_uiThread == null)
                    {
                        ManualResetEvent ready = new ManualResetEvent(false);
                        Thread thread = new Thread(() =>
                        {
                            m_uiThread = new Control();
                            // the handle is made here, so this thread runs every alert
                            IntPtr handle = m_uiThread.Handle;
                            ready.Set();
                            Application.Run();
                        }) { IsBackground = true, Name = "Alert" };
                        thread.Start();
                        // Waits until the control's handle exists, because BeginInvoke on a
                        // control without a handle throws.
                        ready.WaitOne();
                    }
                    return m_uiThread;
                }
            }
        }

        private void OnAlertClick(object sender, EventArgs e)
        {
            // The action is called without a null check, so onClick must not be null.
            Close();
            m_onClick();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_timer.Dispose();
            Alert open;
            // The identity check leaves the group's entry alone when it already holds a different
            // alert.
            if (m_groups.TryGetValue(m_group, out open) && open == this)
                m_groups.Remove(m_group);
            base.OnFormClosed(e);
        }
    }
}
