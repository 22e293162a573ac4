/*
 * Shows a dialer form on its own background UI thread, but only once the audio playback and
 * capture devices and the phone line device are ready, and turns a user's close of the form into a
 * hide. The first ShowFrmDialer call builds the form and its message loop on a new thread and
 * waits until the form appears. Later calls marshal to that thread through Invoke to reload the
 * address-book arguments and bring the form forward. CloseDialer marshals the same way, sets a
 * flag so the closing handler lets the close go ahead, and drops the form so the next show starts
 * a fresh thread.
 */
using System.Text;
using System.Threading;

using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Phone.LineManager.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Phone.Device;
using PELDEBEX.Client.Phone.Dialer;
using PELDEBEX.Client.Phone.DeviceState;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Library.DirectSound;


namespace PELDEBEX.Client.Phone.Manager
{
    class DialerWrapper
    {
        private frmDialer m_frmDialer;

        /// <summary>
        /// While false, a close is cancelled and the form is only hidden; only _CloseDialer sets it
        /// true, and ShowInThread clears it for each new form.
        /// </summary>
        private bool m_ifCloseFrmDialer;

        private ShowFrmDialerDelegate m_showFrmDialer;

        private CloseDialerDelegate m_closeDialer;

        private readonly object m_showLock = new object();

        /// <summary>
        /// Set by the form's Shown event, which lets the first ShowFrmDialer call return only after
        /// the form is on screen.
        /// </summary>
        private readonly ManualResetEvent m_frmDialerShown = new ManualResetEvent(false);

        /// <summary>
        /// Read from the LineManager singleton on every access, so it can be null;
        /// CheckMediaAvailability tests for that.
        /// </summary>
        private IDeviceState m_device
        {
            get
            {
                return LineManager.Instance.Device;
            }
        }

        private CallerLog m_callerLog
        {
            get
            {
                return LineManager.Instance.CallerLog;
            }
        }

        #region ShowFrmDialer

        /// <summary>
        /// Show form dialer on the UI thread
        /// AddressBook HistoryLog EnquiryLog
        /// </summary>
        /// <param name="args">arguments</param>
        public void ShowFrmDialer(DialerLoadArgs args)
        {
            // On failure the user has already seen a warning, and no thread or form is created.
            if (!CheckMediaAvailability())
                return;

            // Calls are taken one at a time, and the first waits until the dialer thread has
            // shown the form, so a second call can neither start another thread nor show the
            // form from its own thread.
            lock (m_showLock)
            {
                // The form is null on the first call and again after CloseDialer, so each of those
                // cases starts a new thread.
                if (m_frmDialer == null)
                {
                    Thread uiThread = new Thread(new ParameterizedThreadStart(ShowInThread));
                    uiThread.IsBackground = true;
                    // The form's message loop runs on this thread; as a background thread it does
                    // not keep the process alive on exit.
                    uiThread.Name = "Phone Dialer";
                    // Reset so the wait below responds only to the Shown event of the form this
                    // thread creates.
                    m_frmDialerShown.Reset();
                    uiThread.Start(args);
                    m_frmDialerShown.WaitOne();
                }
                else
                {
                    if (m_frmDialer.InvokeRequired)
                    {
                        if (m_showFrmDialer == null)
                            m_showFrmDialer = new ShowFrmDialerDelegate(_showFrmDialer);
                        // Invoke is synchronous, so the lock stays held until the form has been
                        // reshown on its own thread.
                        m_frmDialer.Invoke(m_showFrmDialer, new object[] { args });
                    }
                    else
                        _showFrmDialer(args);
                }
            }
        }

        private void _showFrmDialer(DialerLoadArgs args)
        {
            m_frmDialer.ResetTimer();

            if (args != null)
                m_frmDialer.LoadAddressBook(args);

            m_frmDialer.Show();
            // Show alone does not restore a minimized window, so the state is set back to Normal
            // before BringToFront.
            if (m_frmDialer.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                m_frmDialer.WindowState = System.Windows.Forms.FormWindowState.Normal;
            m_frmDialer.BringToFront();
        }

        /// <summary>
        /// Show form dialer on the UI thread
        /// </summary>
        /// <param name="e">arguments</param>
        private void ShowInThread(object e)
        {
            DialerLoadArgs args = (DialerLoadArgs)e;
            // The form is created on the dialer thread so that this thread owns its window and
            // runs its messages.
            m_frmDialer = new frmDialer(m_device, m_callerLog);
            m_ifCloseFrmDialer = false;
            m_frmDialer.FormClosing += new System.Windows.Forms.FormClosingEventHandler(m_frmDialer_FormClosing);
            m_frmDialer.Shown += (sender, shownArgs) => m_frmDialerShown.Set();
            m_frmDialer.ResetTimer();

            if (args != null)
                m_frmDialer.LoadAddressBook(args);

            // Blocks until the form really closes; a hide does not end the loop, so the thread and
            // the form stay alive between shows.
            System.Windows.Forms.Application.Run(m_frmDialer);
        }

        #endregion

        #region CheckMediaAvailability

        /// <summary>
        /// Check media play device and capture device enabled.
        /// </summary>
        /// <returns></returns>
        private bool CheckMediaAvailability()
        {
            //Check play and capture devices

            AudioMedia.MediaAvailability ma = AudioMedia.CheckMediaAvailability(Telephony.PlaybackDevice, Telephony.RecordingDevice);

            // Each MediaAvailability value other than Available gives a warning; values not listed
            // below keep an empty message text.
            if (ma != AudioMedia.MediaAvailability.Available)
            {
                string str = string.Empty;
                string strTitle = LanguageService.GetString("Message.Phone.16");
                if (ma == AudioMedia.MediaAvailability.None)
                    str = LanguageService.GetString("Message.Phone.17");
                else if (ma == AudioMedia.MediaAvailability.Failed)
                    str = LanguageService.GetString("Message.Phone.18");
                else if (ma == AudioMedia.MediaAvailability.Lack)
                    str = LanguageService.GetString("Message.Phone.19");
                PELDEBEXMessageBox.Show(str, strTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            // The device is checked only after the audio check passes, first for absence and then
            // for not being opened.
            if (m_device == null)
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString("Message.Phone.03"),
                    LanguageService.GetString("Message.Phone.04"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            if (m_device.DeviceStatus != DeviceStatus.Opened)
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString("Message.Phone.05"),
                    LanguageService.GetString("Message.Phone.06"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        #endregion

        #region CloseDialer

        private delegate void CloseDialerDelegate();

        /// <summary>
        /// Close Dialer in UI thread
        /// </summary>
        public void CloseDialer()
        {
            // Nothing to do if the dialer was never shown or has already been closed.
            if (m_frmDialer == null)
                return;
            if (m_frmDialer.InvokeRequired)
            {
                if (m_closeDialer == null)
                    m_closeDialer = new CloseDialerDelegate(_CloseDialer);
                m_frmDialer.Invoke(m_closeDialer);
            }
            else
                _CloseDialer();
        }

        private void _CloseDialer()
        {
            if (m_frmDialer != null)
            {
                // Set before Close so that m_frmDialer_FormClosing does not cancel this close.
                m_ifCloseFrmDialer = true;
                m_frmDialer.Close();
                m_frmDialer.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(m_frmDialer_FormClosing);
                // Clearing the field makes the next ShowFrmDialer build a new form on a new
                // thread.
                m_frmDialer = null;
            }
        }

        /// <summary>
        /// Hide Dialing Form instead of close it.
        /// </summary>
        /// <param name="sender">FrmDialing</param>
        /// <param name="e">arguments</param>
        private void m_frmDialer_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // A close that the user starts sets Cancel and hides the form, so the same form and
            // its thread are reused on the next show.
            if (!m_ifCloseFrmDialer)
            {
                m_frmDialer.Hide();
                e.Cancel = true;
            }
        }

        #endregion

        private delegate void ShowFrmDialerDelegate(DialerLoadArgs args);
    }
}
