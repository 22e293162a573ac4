/*
 * Phone-line module that builds the SIP device from Telephony settings. It connects the caller
 * popup, dialer wrapper and call history to that device, and publishes line state through the
 * Global flags and a LineStatusChanged event. Load, unload and reload requests arrive as supported
 * actions or from connection-status events, and each runs on its own background thread, with
 * device work serialized on m_deviceLock through TimedLock. Load creates the device before
 * starting the popup and the history, because both read it back through Instance.Device. Unload
 * tears those down before closing the device. DisposeModule unhooks the connection event, unloads
 * synchronously, then closes the SIP manager.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Phone.DeviceState;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Client.Global;
using System.Reflection;
using PELDEBEX.Client.Phone.Device;
using PELDEBEX.Library.SIP;
using PELDEBEX.Client.Phone.SIP;
using PELDEBEX.Client.Framework.Phone.LineManager.EventArgs;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Framework.Default;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Main.BusinessPanel;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Framework.StatusBar;
using PELDEBEX.Client.Framework.Main;
using PELDEBEX.Client.Access.Cache.Shared;
using System.Threading;

namespace PELDEBEX.Client.Phone.Manager
{
    #region LineManager
    /// <summary>
    /// LineManager class
    /// </summary>
    [Module("Phone.LineManager.Modules.LineManager")]
    public sealed class LineManager : BaseClass
    {
        #region Fields
        /// <summary>
        /// Also assigned in the constructor, so a module created by the framework becomes the
        /// object Instance returns.
        /// </summary>
        private static LineManager m_instance;

        // inner fields
        private readonly object m_deviceLock = new object();
        /// <summary>
        /// Null while no line is loaded or when device initialization failed; replaced on each Load
        /// and read by CallerPopup and CallerLog through Device.
        /// </summary>
        private IDeviceState m_device;
        /// <summary>
        /// Stays null until the device-list action has run.
        /// </summary>
        private string[] m_deviceList;

        /// <summary>
        /// Obtained in LoadDevice and kept across unload and reload; it is closed only in
        /// DisposeModule.
        /// </summary>
        private SIPManager m_sipManager;
        /// <summary>
        /// Set by Load and cleared by Unload after the history is closed.
        /// </summary>
        private CallerLog m_callerLog;

        // SingleWindow
        private readonly CallerPopup m_callerPopup;
        /// <summary>
        /// Built once in the constructor and reused across reloads; Unload closes its dialer.
        /// </summary>
        private readonly DialerWrapper m_dialerWrapper;
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // singleton pattern
        private static readonly object m_instanceLock = new object();
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public LineManager()
        {
            // progress for loading
            ModuleInfoCollection.OnModuleInitializing(this, LanguageService.GetString("Form.Main.Shell.Progress.Startup.14"));

            // Set before the helpers below are built, because CallerPopup's field initializer
            // reads LineManager.Instance and must get this object instead of constructing a second
            // module.
            m_instance = this;

            InitEvents();

            RegisterHandlers();

            m_dialerWrapper = new DialerWrapper();
            m_callerPopup = new CallerPopup();
        }
        #endregion

        #region Properties
        #region Instance
        /// <summary>
        /// LineManager instance singleton pattern
        /// </summary>
        public static LineManager Instance
        {
            get
            {
                lock (m_instanceLock)
                {
                    // When Instance triggers construction, the constructor has already assigned
                    // the field, and this assignment stores the same object.
                    return m_instance ?? (m_instance = new LineManager());
                }
            }
        }
        #endregion
        #region Device
        /// <summary>
        /// Line device
        /// </summary>
        public IDeviceState Device
        {
            get
            {
                return m_device;
            }
        }
        #endregion
        #region DeviceList
        /// <summary>
        /// Line device list
        /// </summary>
        public string[] DeviceList
        {
            get
            {
                return m_deviceList;
            }
        }
        #endregion
        #region CallerLog
        /// <summary>
        /// Call history
        /// </summary>
        public CallerLog CallerLog
        {
            get
            {
                // Null until a Load has run and again after Unload.
                return m_callerLog;
            }
        }

        #endregion
        #endregion

        #region Methods
        #region Private
        #region InitEvents
        /// <summary>
        /// Initialize object or class events
        /// </summary>
        private void InitEvents()
        {

        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Registers the module to receive function calls from other modules for the specified hook function
        /// </summary>
        public override void RegisterHandlers()
        {
            base.RegisterHandlers();

            // Each key maps an action request from other modules to a handler here; Load, Unload
            // and Reload only start threads and return at once.
            AddSupportedAction(ActionKeys.Phone_LineManager_SupportedKeys_Load, OnLoad);
            AddSupportedAction(ActionKeys.Phone_LineManager_SupportedKeys_Unload, OnUnload);
            AddSupportedAction(ActionKeys.Phone_LineManager_SupportedKeys_Reload, OnReload);
            AddSupportedAction(ActionKeys.Phone_LineManager_SupportedKeys_GetDeviceList, OnGetDeviceList);
            AddSupportedAction(ActionKeys.Phone_LineManager_SupportedKeys_TestDevice, OnTestDevice);
            AddSupportedAction(ActionKeys.Phone_LineManager_SupportedKeys_DialerLoad, OnDialerLoad);

            // Connection changes to the server drive reloads and unloads of the line;
            // DisposeModule removes this handler.
            ModuleInfoCollection.DefaultModule.AddSupportedEvent(EventKeys.Default_EventKeys_ConnectionStatus, OnConnectionStatus);
        }

        private EventArgs OnLoad(string key, object sender, EventArgs e)
        {
            // progress for loading
            ModuleInfoCollection.OnModuleInitializing(this, LanguageService.GetString("Form.Main.Shell.Progress.Startup.15"));
            try
            {
                // Runs on a background thread so the calling thread is not blocked, and the thread
                // does not keep the process alive; this catch sees only failures to start the
                // thread, while Load handles its own errors.
                Thread th = new Thread(Load) { IsBackground = true, Name = "Load Device" };
                th.Start();
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to load!", ex);
                PELDEBEXMessageBox.Show("Failed to load soft phone!\r\n" + ex.Message);
            }
            return null;
        }

        private EventArgs OnUnload(string key, object sender, EventArgs e)
        {
            try
            {
                // Same threading as load; errors inside Unload are logged by Unload itself.
                Thread th = new Thread(Unload) { IsBackground = true, Name = "Unload Device" };
                th.Start();
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to unload!", ex);
            }
            return null;
        }

        private EventArgs OnReload(string key, object sender, EventArgs e)
        {
            try
            {
                // Unload and Load run in sequence on this one thread.
                Thread th = new Thread(Reload) { IsBackground = true, Name = "Reload Device" };
                th.Start();
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to reload!", ex);
            }
            return null;
        }

        private void Load()
        {
            try
            {
                // Serializes Load and Unload on the device lock so a device is never created and
                // torn down at the same time.
                using (TimedLock.Lock(m_deviceLock))
                {
                    // The device must exist before the popup and history start, since both read it
                    // from Instance.Device.
                    LoadDevice();

                    // enable caller notification
                    m_callerPopup.StartNotify();

                    // create call history manager
                    m_callerLog = CallerLog.Instance;

                    #region fire connection status event
                    // Example: a device with account name 1001 that is already connected gives
                    // LineAccount 1001, IfLineEnabled true and IfLineConnected true; with no
                    // device all three are null or false.
                    Global.Global.LineAccount = m_device == null ? null : m_device.Account.Name;
                    Global.Global.IfLineEnabled = m_device != null;
                    Global.Global.IfLineConnected = (m_device != null) && (m_device.DeviceStatus == DeviceStatus.Connected);
                    // Subscribers get the same values just stored in Global.
                    RaiseSupportedEvent(EventKeys.Phone_LineManager_EventKeys_LineStatusChanged, this, new LineStatusArgs(Global.Global.IfLineEnabled, Global.Global.IfLineConnected, Global.Global.LineAccount));
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // logged first, as the notice sends the user to the log
                m_logger.Error("Fail to load sip phone", ex);

                //status bar notify
                FrmProgress frm = new FrmProgress();
                frm.StartPosition = FormStartPosition.CenterParent;
                // The failure window is shown and marked with a single failed step before this
                // thread runs its message loop.
                frm.Show("SIP层加载此方法异常!");
                StepArgs failStep = new StepArgs();
                failStep.Text = "SIP层加载此方法失败，请查看日志!";
                failStep.Status = StepStatus.Fail;
                frm.step(failStep.Clone());
                // runs a message loop on this thread until the user closes the notice
                Application.Run(frm);
            }
        }

        private void Unload()
        {
            try
            {
                using (TimedLock.Lock(m_deviceLock))
                {
                    #region unload business modules

                    // close dialer
                    m_dialerWrapper.CloseDialer();

                    // disable caller notification
                    m_callerPopup.StopNotify();

                    // unload call history
                    if (m_callerLog != null)
                    {
                        // Close also clears CallerLog's singleton, so the next Load creates a
                        // history bound to the new device.
                        m_callerLog.Close();
                        m_callerLog = null;
                    }
                    #endregion

                    // The device is closed only after the popup and history have detached from it.
                    UnloadDevice();

                    #region fire connection status event
                    // Cleared after the device is gone so listeners never see a disabled line
                    // still reported as connected.
                    Global.Global.IfLineEnabled = false;
                    Global.Global.IfLineConnected = false;
                    Global.Global.LineAccount = null;
                    RaiseSupportedEvent(EventKeys.Phone_LineManager_EventKeys_LineStatusChanged, this, new LineStatusArgs(Global.Global.IfLineEnabled, Global.Global.IfLineConnected, Global.Global.LineAccount));
                    #endregion
                }
            }
            catch (Exception ex)
            {
                m_logger.Error("Fail to unload sip phone", ex);
            }
        }

        private void Reload()
        {
            // Each call takes the device lock on its own, so the lock is released between the
            // unload and the load.
            Unload();
            Load();
        }

        private EventArgs OnGetDeviceList(string key, object sender, EventArgs e)
        {
            try
            {
                // LoadDeviceList logs its own errors, so this catch only sees failures outside it.
                LoadDeviceList();
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to get audio device list!", ex);
                PELDEBEXMessageBox.Show("Failed to get audio device list!\r\n" + ex.Message);
            }
            // Returns the current list even after a failure, which is null if no list was ever
            // built.
            return new DeviceListArgs(m_deviceList);
        }

        private EventArgs OnTestDevice(string key, object sender, EventArgs e)
        {
            try
            {
                // A missing or differently typed argument throws here and is reported through the
                // catch below.
                TestDeviceArgs eArgs = (TestDeviceArgs)e;
                if (!ifSupported(eArgs.DeviceName))
                    PELDEBEXMessageBox.Show(LanguageService.GetString("Message.Phone.01"), LanguageService.GetString("Message.Phone.02"), MessageBoxButtons.OK, MessageBoxIcon.Warning); //暂不支持该类型的设备!
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to test the soft phone device!", ex);
                PELDEBEXMessageBox.Show("Failed to test the soft phone device!\r\n" + ex.Message);
            }

            return null;
        }

        private EventArgs OnDialerLoad(string key, object sender, EventArgs e)
        {
            try
            {
                // As with testing, a wrong or missing argument is caught and shown as a dialer
                // load failure.
                DialerLoadArgs eArgs = (DialerLoadArgs)e;
                m_dialerWrapper.ShowFrmDialer(eArgs);
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to load dialer GUI!", ex);
                PELDEBEXMessageBox.Show("Failed to load dialer GUI!\r\n" + ex.Message);
            }
            return null;
        }

        private EventArgs OnConnectionStatus(string key, object sender, EventArgs e)
        {
            // Connected reloads the line and Disconnected unloads it; any other status is ignored.
            ConnectionStatusEventArgs eArgs = (ConnectionStatusEventArgs)e;
            if (eArgs.Connected == Types.ConnectionStatus.Connected)
            {
                if (eArgs.FrmProgress != null)
                    eArgs.FrmProgress.step(LanguageService.GetString("Progress.Relogin.5"));

                // The arguments are unused by OnReload, so nulls are passed.
                OnReload(null, null, null);
            }
            else if (eArgs.Connected == Types.ConnectionStatus.Disconnected)
            {
                OnUnload(null, null, null);
            }
            return null;
        }

        #region LoadDeviceList
        private void LoadDeviceList()
        {
            try
            {
                ArrayList alist = new ArrayList();

                // Nothing is added to the list before the conversion, so the result is an empty
                // string array.
                m_deviceList = (string[])alist.ToArray(typeof(string));
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to load device list!", ex);
            }
        }
        #endregion
        #region ifSupported
        /// <summary>
        /// 过滤不支持的设备
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        private bool ifSupported(string deviceName)
        {
            // Support is decided only by SIPDevice's name match.
            if (SIP.SIPDevice.ifMatchDevice(deviceName)) return true;
            return false;
        }
        #endregion
        #region LoadDevice
        // load device with screen
        private void LoadDevice()
        {
            #region get config info
            // get device
            string deviceName = null;
            // A device is chosen only in SIP mode with a non-empty account; otherwise the name
            // stays null and nothing loads.
            if (Telephony.Mode == Telephony.TelephonyMode.SIP && !string.IsNullOrEmpty(Telephony.Account))
            {
                deviceName = "SIP";
            }

            #endregion

            // Returning here leaves m_device untouched, which is null after Unload, so Load then
            // reports the line as disabled.
            if (string.IsNullOrEmpty(deviceName)) return;   //if no device
            if (!SIPDevice.ifMatchDevice(deviceName)) return;

            // Fetched before the device is created because the SIP device is built on this
            // manager.
            m_sipManager = SIPManager.instanceOf();

            // m_device is assigned before InitDevice; if init throws, it is cleared again and the
            // line is reported as disabled.
            m_device = new DeviceState.DeviceState(new SIPDevice(deviceName, m_sipManager))
            {
                DeviceDialingRules = DialingRules.Rules
            };

            #region get config account info
            Account act;
            try
            {
                act = new Account()
                {
                    Name = Telephony.Account,
                    Password = Telephony.Password,
                    SIPProxy = Telephony.SIPProxy,
                    STUNDomain = Telephony.STUNDomain,

                    SpeakGainLevel = Telephony.SpeakerGainLevel,
                    MicGainLevel = Telephony.MicGainLevel
                };
                
            #endregion

                // If initialization or the account setup above throws, the catch clears the
                // device, so Load reports the line as disabled.
                m_device.InitDevice(act);

                // The status handler is attached only after a successful initialization.
                m_device.OnStateDeviceUpdated += m_device_OnStateDeviceUpdated;
            }
            catch (Exception ex)
            {
                m_logger.Error("Failed to initialize device", ex);
                m_device = null;
            }
        }
        #endregion
        #region UnloadDevice
        /// <summary>
        /// Unload the SIP device
        /// </summary>
        private void UnloadDevice()
        {
            // The finally block detaches the status handler and clears the device even when
            // CloseDevice throws.
            if (m_device != null)
            {
                try
                {
                    m_device.CloseDevice();
                }
                catch (Exception ex)
                {
                    m_logger.Error("Failed to close SIP device!", ex);
                }
                finally
                {
                    m_device.OnStateDeviceUpdated -= m_device_OnStateDeviceUpdated;
                    m_device = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// LineAccount is left as Load set it; only the enabled and connected flags change with the
        /// device status.
        /// </summary>
        private void m_device_OnStateDeviceUpdated(object sender, DeviceStatus newStatus)
        {
            #region fire connection status event
            Global.Global.IfLineEnabled = true;
            Global.Global.IfLineConnected = newStatus == DeviceStatus.Connected;
            RaiseSupportedEvent(EventKeys.Phone_LineManager_EventKeys_LineStatusChanged, this, new LineStatusArgs(Global.Global.IfLineEnabled, Global.Global.IfLineConnected, Global.Global.LineAccount));
            #endregion
        }

        #region MixIns
        /// <summary>
        /// Dispose module resource.
        /// See BaseClass.CloseModule()
        /// </summary>
        protected override void DisposeModule()
        {
            // progress for unloading
            ModuleInfoCollection.OnModuleDisposing(this, LanguageService.GetString("Form.Main.Shell.Progress.Close.8"));

            // Removed first so a connection change during disposal cannot start a reload or unload
            // thread.
            ModuleInfoCollection.DefaultModule.RemoveSupportedEvent(EventKeys.Default_EventKeys_ConnectionStatus, OnConnectionStatus); 

            // unload device, before the SIP manager it uses is closed below
            Unload();

            // Runs after the synchronous unload, so the device built on this manager is already
            // closed; the field is cleared even if Close throws.
            if (m_sipManager != null)
            {
                try
                {
                    m_sipManager.Close();
                }
                catch (Exception ex)
                {
                    m_logger.Error("Failed to close SIP manager!", ex);
                }
                finally
                {
                    m_sipManager = null;
                }
            }
           
            // progress for unloading
            ModuleInfoCollection.OnModuleDisposed(this);
        }
        #endregion
    }
    #endregion
}
