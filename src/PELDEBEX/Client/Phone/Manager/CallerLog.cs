/*
 * Keeps the phone's call history as three in-memory lists (received, missed, dialed) backed by a
 * persistent log file, and hands them out through a lazily created, lock-guarded singleton. On
 * construction it takes the current device from LineManager and loads the stored calls. It keeps
 * at most 1000 of them, writing a Delete entry for each one it drops, and sorts the rest into the
 * lists. It then subscribes to the device's call-removed event, so each finished call is sorted
 * into a list and written to the file. Close detaches from the device and clears the singleton, so
 * the next Instance access rebuilds the history from the file and whatever device is current then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Phone.DeviceState;
using PELDEBEX.Client.Phone.DeviceState.Enum;
using PELDEBEX.Client.Phone.Dialer;
using PELDEBEX.Library.LogList;

namespace PELDEBEX.Client.Phone.Manager
{
    /// <summary>
    /// Caller log class
    /// </summary>
    public class CallerLog : ICallHistory
    {
        #region Fields
        /// <summary>
        /// Device whose call-removed event feeds the history; read from LineManager at construction
        /// and may be null when no line is loaded, in which case no live calls are recorded.
        /// </summary>
        private IDeviceState m_device;

        #region call log
        /// <summary>
        /// File name only; InitLogList joins it onto the global data path.
        /// </summary>
        private const string m_logFileName = "call_history.dat";
        /// <summary>
        /// Cap on the number of stored calls, applied only while loading; calls appended later by
        /// the handler are not trimmed until the next construction.
        /// </summary>
        private const int m_maxCallHistory = 1000;
        /// <summary>
        /// Persistent log of Add and Delete entries keyed by call UID; set to null by Close.
        /// </summary>
        private LogList<CallInfo> m_logList;

        /// <summary>
        /// The three lists are readonly and returned as-is by the properties, so callers see the
        /// same instances that AddCallToList appends to.
        /// </summary>
        private readonly IList<CallInfo> m_dialedCalls = new List<CallInfo>();
        private readonly IList<CallInfo> m_missedCalls = new List<CallInfo>();
        private readonly IList<CallInfo> m_receivedCalls = new List<CallInfo>();
        #endregion

        // singleton pattern
        private static readonly object m_instanceLock = new object();
        /// <summary>
        /// Cleared by Close so a later Instance access builds a fresh history.
        /// </summary>
        private static CallerLog m_instance;
        #endregion

        #region Constructors
        private CallerLog()
        {
            // init
            Init();
        }
        #endregion

        #region Properties
        #region Instance
        /// <summary>
        /// CallerLog instance
        /// </summary>
        public static CallerLog Instance
        {
            get
            {
                lock (m_instanceLock)
                {
                    // Creating the instance under the lock means concurrent first accesses get one
                    // object; after Close resets the field, the next access constructs a new one.
                    return m_instance ?? (m_instance = new CallerLog());
                }
            }
        }
        #endregion

        #region ReceivedCalls
        /// <summary>
        /// received call list
        /// </summary>
        public IList<CallInfo> ReceivedCalls
        {
            get
            {
                return m_receivedCalls;
            }
        }
        #endregion

        #region DialedCalls
        /// <summary>
        /// dialed call list
        /// </summary>
        public IList<CallInfo> DialedCalls
        {
            get
            {
                return m_dialedCalls;
            }
        }
        #endregion

        #region MissedCalls
        /// <summary>
        /// missed call list
        /// </summary>
        public IList<CallInfo> MissedCalls
        {
            get
            {
                return m_missedCalls;
            }
        }
        #endregion

        #endregion

        #region Events
        /// <summary>
        /// new dialed call detected
        /// </summary>
        public event NewCallDelegate NewDialedCall;

        /// <summary>
        /// new received call detected
        /// </summary>
        public event NewCallDelegate NewReceivedCall;

        /// <summary>
        /// new missed call detected
        /// </summary>
        public event NewCallDelegate NewMissedCall;
        #endregion

        #region Methods

        #region Private

        #region Init
        /// <summary>
        /// Initialize module
        /// </summary>
        private void Init()
        {
            // Captured once here; a device replaced later in LineManager is only picked up by a
            // new instance after Close.
            m_device = LineManager.Instance.Device;

            #region load calls
            // Stored calls are loaded before the device event is hooked, so history from the file
            // is in the lists before any live call is added.
            InitLogList();
            InitEvents();
            #endregion
        }
        #endregion

        #region InitLogList
        /// <summary>
        /// Initialize call log list
        /// </summary>
        private void InitLogList()
        {
            // Example: a data path of C:\data on Windows gives C:\data\call_history.dat.
            String strFilePath = string.Format("{0}{1}{2}", Global.Global.DataPath, Path.DirectorySeparatorChar, m_logFileName);
            m_logList = new LogList<CallInfo>(strFilePath);
            bool bDecrypt;

            // Copied into a List so the excess entries can be removed in place below.
            List<CallInfo> callList = new List<CallInfo>(m_logList.LoadList(true, out bDecrypt));

            // Example: 1005 loaded calls gives 5 extra, so indices 0 to 4 get Delete entries in
            // the file and are then removed, leaving 1000.
            if (callList.Count > m_maxCallHistory)
            {
                for (int i = 0; i < callList.Count - m_maxCallHistory; i++)
                {
                    CallInfo callInfo = callList[i];
                    // Writes a Delete entry for each dropped call so the file stops returning it
                    // on later loads.
                    m_logList.Insert(new LogEntry<CallInfo>(callInfo.UID, LogType.Delete, callInfo));
                }
                callList.RemoveRange(0, callList.Count - m_maxCallHistory);
            }

            // Replaying raises the New* events, but during construction no handler can be attached
            // yet, so these reach no subscribers.
            foreach (CallInfo callInfo in callList)
            {
                AddCallToList(callInfo);
            }
        }
        #endregion

        #region InitEvents
        /// <summary>
        /// Initialize object or class events
        /// </summary>
        private void InitEvents()
        {
            #region hook call status
            // Without a device there is nothing to hook, and the history holds only what was
            // loaded from the file.
            if (m_device != null)
                m_device.OnStateCallRemoved += m_device_OnStateCallRemoved;
            #endregion
        }
        #endregion

        #region AddCallToList
        /// <summary>
        /// Put call into its history list
        /// </summary>
        private void AddCallToList(CallInfo callInfo)
        {
            // An incoming call counts as received if its state history ever reached Connected, and
            // as missed otherwise.
            if (callInfo.IfIncoming)
            {
                bool ifAnswered = callInfo.CallStateHistory.Any(state => state == CallState.Connected);

                if (ifAnswered)
                {
                    m_receivedCalls.Add(callInfo);

                    if (NewReceivedCall != null)
                        NewReceivedCall(callInfo);
                }
                else
                {
                    m_missedCalls.Add(callInfo);

                    if (NewMissedCall != null)
                        NewMissedCall(callInfo);
                }
            }

            // Checked independently of IfIncoming, so a call flagged both ways lands in two lists
            // and raises two events.
            if (callInfo.IfOutgoing)
            {
                m_dialedCalls.Add(callInfo);

                if (NewDialedCall != null)
                    NewDialedCall(callInfo);
            }
        }
        #endregion
        #endregion

        #region Public

        #region Close
        /// <summary>
        /// Unload call log manager
        /// </summary>
        public void Close()
        {
            // Detaching first stops further calls from reaching the handler, which would otherwise
            // write to the log list nulled below.
            if (m_device != null)
            {
                m_device.OnStateCallRemoved -= m_device_OnStateCallRemoved;
                m_device = null;
            }
            m_logList = null;

            lock (m_instanceLock)
            {
                // Only clears the field if it still points at this object, so closing a stale
                // instance cannot drop a newer one.
                if (m_instance == this)
                    m_instance = null;
            }
        }
        #endregion
        #endregion

        #endregion

        #region Handlers
        #region m_device_OnStateCallRemoved
        /// <summary>
        /// call removed from device
        /// </summary>
        void m_device_OnStateCallRemoved(object sender, int addressId, int callId, CallInfo callInfo)
        {
            // The in-memory lists and events are updated before the Add entry is persisted.
            AddCallToList(callInfo);

            m_logList.Insert(new LogEntry<CallInfo>(callInfo.UID, LogType.Add, callInfo));
        }
        #endregion
        #endregion
    }
}
