/*
 * Wraps a SIPDevice. InitDevice subscribes to the device's call and registration events and opens
 * it, and CloseDevice reverses both and forgets every call. Each SIP call id maps to a CallInfo
 * whose state history grows as the device reports the call added, connected and ended. The added
 * and ended steps are passed on through this class's events with address id 0. Dial applies the
 * dialing rule, Answer picks one ringing call, and Hangup ends all tracked calls.
 */
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Phone.Device;
using PELDEBEX.Client.Phone.DeviceState.Enum;
using PELDEBEX.Client.Phone.SIP;

namespace PELDEBEX.Client.Phone.DeviceState
{
    /// <summary>
    /// The state of a SIP line device: its status and a CallInfo per call
    /// </summary>
    public class DeviceState : IDeviceState
    {
        #region Fields
        private readonly SIPDevice m_device;
        /// <summary>
        /// Every access happens under a lock on this dictionary, and events are raised only after
        /// the lock is released.
        /// </summary>
        private readonly Dictionary<int, CallInfo> m_calls = new Dictionary<int, CallInfo>();
        #endregion

        public DeviceState(SIPDevice device)
        {
            m_device = device;
        }

        #region Properties
        public Account Account { get; private set; }
        public DeviceStatus DeviceStatus { get; private set; }

        /// <summary>
        /// The dialing rule applied to each number dialed
        /// </summary>
        public DialingRules DeviceDialingRules { get; set; }
        #endregion

        #region Events
        public event DeviceUpdatedDelegate OnStateDeviceUpdated;
        public event CallStateDelegate OnStateCallAdded;
        public event CallStateDelegate OnStateCallerId;
        public event CallStateDelegate OnStateCallRemoved;
        #endregion

        #region Methods
        public void InitDevice(Account account)
        {
            Account = account;
            m_device.CallAdded += m_device_CallAdded;
            m_device.CallConnected += m_device_CallConnected;
            m_device.CallEnded += m_device_CallEnded;
            m_device.RegistrationLost += m_device_RegistrationLost;
            // When Open returns false the status stays Closed, but the handlers remain attached
            // until CloseDevice.
            DeviceStatus = m_device.Open(account) ? DeviceStatus.Opened : DeviceStatus.Closed;
        }

        public void CloseDevice()
        {
            m_device.CallAdded -= m_device_CallAdded;
            m_device.CallConnected -= m_device_CallConnected;
            m_device.CallEnded -= m_device_CallEnded;
            m_device.RegistrationLost -= m_device_RegistrationLost;
            m_device.Close();
            DeviceStatus = DeviceStatus.Closed;
            lock (m_calls)
                m_calls.Clear();
        }

        public void Dial(string number)
        {
            // With OutsideLinePrefix "9", dialing 5551234 sends 95551234. A null prefix
            // concatenates as nothing and sends the number unchanged.
            m_device.Dial(DeviceDialingRules == null ? number : DeviceDialingRules.Apply(number));
        }

        public void Answer()
        {
            int[] ringing;
            lock (m_calls)
                ringing = m_calls.Where(call => call.Value.CallStateHistory.Last() == CallState.Offering).Select(call => call.Key).Take(1).ToArray();
            foreach (int callId in ringing)
                m_device.Answer(callId);
        }

        public void Hangup()
        {
            int[] calls;
            // The ids are copied under the lock and the device is called outside it, so a
            // CallEnded handler that removes entries cannot disturb the enumeration.
            lock (m_calls)
                calls = m_calls.Keys.ToArray();
            foreach (int callId in calls)
                m_device.Hangup(callId);
        }
        #endregion

        #region Handlers
        private void m_device_CallAdded(int callId, bool ifIncoming, string number, string name)
        {
            CallInfo callInfo = new CallInfo
            {
                IfIncoming = ifIncoming,
                IfOutgoing = !ifIncoming,
                Number = number,
                CallerId = new Caller { Name = name, Number = number, Entity = CommonDB.FindByNumber(number) }
            };
            // The first entry is Offering for incoming calls and Dialing for outgoing ones; Answer
            // finds ringing calls by Offering being last.
            callInfo.CallStateHistory.Add(ifIncoming ? CallState.Offering : CallState.Dialing);
            lock (m_calls)
                m_calls[callId] = callInfo;

            // Caller ID is raised only for incoming calls, and after the call-added event.
            OnStateCallAdded?.Invoke(this, 0, callId, callInfo);
            if (ifIncoming)
                OnStateCallerId?.Invoke(this, 0, callId, callInfo);
        }

        private void m_device_CallConnected(int callId)
        {
            CallInfo callInfo;
            lock (m_calls)
                if (m_calls.TryGetValue(callId, out callInfo))
                    callInfo.CallStateHistory.Add(CallState.Connected);
        }

        private void m_device_CallEnded(int callId)
        {
            CallInfo callInfo;
            lock (m_calls)
            {
                if (!m_calls.TryGetValue(callId, out callInfo))
                    return;
                // The call is removed before Disconnected is appended, so a repeated end for the
                // same id returns early.
                m_calls.Remove(callId);
            }
            callInfo.CallStateHistory.Add(CallState.Disconnected);
            OnStateCallRemoved?.Invoke(this, 0, callId, callInfo);
        }

        private void m_device_RegistrationLost()
        {
            DeviceStatus = DeviceStatus.Closed;
            OnStateDeviceUpdated?.Invoke(this, DeviceStatus);
        }
        #endregion
    }
}
