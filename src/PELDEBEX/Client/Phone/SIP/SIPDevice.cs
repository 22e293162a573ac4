/*
 * Adapts a SIPManager to a line device. It keeps a device name and a manager and forwards each
 * call operation to that manager. Event subscriptions are handed straight to the manager's own
 * events, so handlers run on whatever thread the manager raises them from. Call ids returned by
 * Dial and carried by CallAdded tie the events to later Answer and Hangup calls.
 */
using System;
using PELDEBEX.Client.Phone.Device;
using PELDEBEX.Library.SIP;

namespace PELDEBEX.Client.Phone.SIP
{
    /// <summary>
    /// The line device on the SIP stack
    /// </summary>
    public class SIPDevice
    {
        private readonly SIPManager m_manager;

        public SIPDevice(string deviceName, SIPManager manager)
        {
            DeviceName = deviceName;
            m_manager = manager;
        }

        public string DeviceName { get; private set; }

        /// <summary>
        /// True for the device this class drives
        /// </summary>
        public static bool ifMatchDevice(string deviceName)
        {
            // The comparison is exact and case-sensitive, so "sip" or null gives false.
            return deviceName == "SIP";
        }

        #region Events
        /// <summary>
        /// callId, ifIncoming, number, name
        /// </summary>
        public event Action<int, bool, string, string> CallAdded { add { m_manager.CallAdded += value; } remove { m_manager.CallAdded -= value; } }
        /// <summary>
        /// Adding a handler here adds it to the manager's event, so it also fires for calls made
        /// through any other SIPDevice that shares this manager.
        /// </summary>
        public event Action<int> CallConnected { add { m_manager.CallConnected += value; } remove { m_manager.CallConnected -= value; } }
        public event Action<int> CallEnded { add { m_manager.CallEnded += value; } remove { m_manager.CallEnded -= value; } }
        public event Action RegistrationLost { add { m_manager.RegistrationLost += value; } remove { m_manager.RegistrationLost -= value; } }
        #endregion

        #region Methods
        /// <summary>
        /// Registers the account on its SIP server; false when that fails
        /// </summary>
        public bool Open(Account account)
        {
            // Only the account's Name and SIPProxy reach the manager, and the result is the
            // manager's own success flag.
            return m_manager.Register(account.Name, account.SIPProxy);
        }

        public void Close()
        {
            m_manager.Unregister();
        }

        public int Dial(string number)
        {
            // The returned id is the one to pass to Answer and Hangup later.
            return m_manager.MakeCall(number);
        }

        public void Answer(int callId)
        {
            m_manager.Answer(callId);
        }

        public void Hangup(int callId)
        {
            m_manager.Hangup(callId);
        }
        #endregion
    }
}
