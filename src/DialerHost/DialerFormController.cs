/*
 * Shows one dialer form on its own background STA thread, which runs the form's message loop,
 * after checking that audio devices exist and the line device is present and ready. The first load
 * creates the thread and form and waits for the form's Shown event. Later loads run the re-show on
 * that thread. Closing the window only hides the form. A real close happens only through
 * CloseDialer, which sets a flag that the FormClosing handler checks, then drops the form
 * reference so the next load builds a new form.
 */
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Phone.LineManager.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Phone.DeviceState;
using PELDEBEX.Client.Phone.Dialer;
using PELDEBEX.Client.Phone.Manager;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Library.SIP.Interface;
using PELDEBEX.Library.DirectSound;

namespace DialerHost
{
	internal class DialerFormController
	{
		public DialerFormController()
		{
		}

		public void OnDialerLoad(DialerLoadArgs o)
		{
			// A failed check has already shown its own message box, so the call ends without
			// touching the form or thread.
			if (!this.HardwareExists())
			{
				return;
			}
			// One call at a time; the first waits until the dialer thread has shown the form, so
			// a second call neither starts another thread nor shows the form from its own thread.
			lock (this.m_loadLock)
			{
				if (this.m_dialer == null)
				{
					Thread thread = new Thread(new ParameterizedThreadStart(this.CreateDialer));
					// Windows Forms needs an STA thread; a background thread does not keep the
					// process alive after the main thread exits.
					thread.SetApartmentState(ApartmentState.STA);
					thread.IsBackground = true;
					thread.Name = "Dialer Handler";
					// Resetting before the thread starts makes the wait below block until this new
					// form's Shown event.
					this.m_dialerShown.Reset();
					thread.Start(o);
					this.m_dialerShown.WaitOne();
					return;
				}
				// From any thread but the dialer's, Invoke runs ShowDialerFunc on the dialer
				// thread and waits for it; the delegate is built once and kept in a field.
				if (this.m_dialer.InvokeRequired)
				{
					if (this.m_showDialerHandler == null)
					{
						this.m_showDialerHandler = new DialerFormController.DialerLoadHandler(this.ShowDialerFunc);
					}
					this.m_dialer.Invoke(this.m_showDialerHandler, new object[]
					{
						o
					});
					return;
				}
				this.ShowDialerFunc(o);
			}
		}

		/// <summary>
		/// Runs on the dialer thread; a minimized window is restored to normal before it is brought
		/// to the front.
		/// </summary>
		private void ShowDialerFunc(DialerLoadArgs o)
		{
			this.m_dialer.ResetTimer();
			if (o != null)
			{
				this.m_dialer.LoadAddressBook(o);
			}
			this.m_dialer.Show();
			if (this.m_dialer.WindowState == FormWindowState.Minimized)
			{
				this.m_dialer.WindowState = FormWindowState.Normal;
			}
			this.m_dialer.BringToFront();
		}

		private void CreateDialer(object o)
		{
			DialerLoadArgs dialerLoadArgs = (DialerLoadArgs)o;
			this.m_dialer = new frmDialer(this.Device, this.CallerLog);
			this.m_closePending = false;
			this.m_dialer.FormClosing += this.dialer_FormClosing;
			// Setting this event releases the caller waiting in OnDialerLoad.
			this.m_dialer.Shown += (sender, e) => this.m_dialerShown.Set();
			this.m_dialer.ResetTimer();
			if (dialerLoadArgs != null)
			{
				this.m_dialer.LoadAddressBook(dialerLoadArgs);
			}
			// Shows the form and blocks this thread in its message loop until the form really
			// closes.
			Application.Run(this.m_dialer);
		}

		private bool HardwareExists()
		{
			AudioMedia.MediaAvailability mediaAvailability = AudioMedia.CheckMediaAvailability(PELDEBEX.Client.Config.Telephony.PlaybackDevice, PELDEBEX.Client.Config.Telephony.RecordingDevice);
			if (mediaAvailability != AudioMedia.MediaAvailability.Available)
			{
				string text = string.Empty;
				string caption = LanguageService.GetString(LanguageMessage.MISSING_MEDIA);
				if (mediaAvailability == AudioMedia.MediaAvailability.MissingPlaybackDevice)
				{
					text = LanguageService.GetString(LanguageMessage.NO_PLAYBACK_DEVICE);
				}
				else if (mediaAvailability == (AudioMedia.MediaAvailability.MissingPlaybackDevice | AudioMedia.MediaAvailability.MissingRecordingMedia))
				{
					text = LanguageService.GetString(LanguageMessage.NO_MEDIA_DEVICES);
				}
				else if (mediaAvailability == AudioMedia.MediaAvailability.MissingRecordingMedia)
				{
					text = LanguageService.GetString(LanguageMessage.NO_RECORDING_DEVICE);
				}
				PELDEBEXMessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			if (this.Device == null)
			{
				PELDEBEXMessageBox.Show(LanguageService.GetString(LanguageMessage.NOT_CONNECTED), LanguageService.GetString(LanguageMessage.NO_SEATS), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			if (this.Device.DeviceStatus != PELDEBEX.Client.Phone.Device.DeviceStatus.Ready)
			{
				PELDEBEXMessageBox.Show(LanguageService.GetString(LanguageMessage.CANNOT_DIAL), LanguageService.GetString(LanguageMessage.NOT_REGISTERED), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			return true;
		}

		public void CloseDialer()
		{
			if (this.m_dialer == null)
			{
				return;
			}
			if (this.m_dialer.InvokeRequired)
			{
				if (this.m_closeDialerHandler == null)
				{
					this.m_closeDialerHandler = new DialerFormController.CloseFormHandler(this.CloseDialerFunc);
				}
				this.m_dialer.Invoke(this.m_closeDialerHandler);
				return;
			}
			this.CloseDialerFunc();
		}

		private void CloseDialerFunc()
		{
			if (this.m_dialer != null)
			{
				// The flag is set before Close so dialer_FormClosing lets this close go through
				// instead of hiding the form.
				this.m_closePending = true;
				this.m_dialer.Close();
				this.m_dialer.FormClosing -= this.dialer_FormClosing;
				// With the reference cleared, the next OnDialerLoad starts a new thread and form.
				this.m_dialer = null;
			}
		}

		private void dialer_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A close not started by CloseDialerFunc, such as the user closing the window, is
			// cancelled and the form is only hidden, so it can be shown again.
			if (!this.m_closePending)
			{
				this.m_dialer.Hide();
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Read from LineManager on each access, so the value can differ between calls.
		/// </summary>
		private IDeviceState Device
		{
			get
			{
				return LineManager.Instance.Device;
			}
		}

		private CallerLog CallerLog
		{
			get
			{
				return LineManager.Instance.CallerLog;
			}
		}

		private frmDialer m_dialer;

		private bool m_closePending;

		private readonly object m_loadLock = new object();

		private readonly ManualResetEvent m_dialerShown = new ManualResetEvent(false);

		private DialerFormController.DialerLoadHandler m_showDialerHandler;

		private DialerFormController.CloseFormHandler m_closeDialerHandler;

		private delegate void DialerLoadHandler(DialerLoadArgs args);

		private delegate void CloseFormHandler();
	}
}
