using PELDEBEX.Client.Phone.Device;

namespace PELDEBEX.Client.Phone.DeviceState
{
    public delegate void DeviceUpdatedDelegate(object sender, DeviceStatus newStatus);

    public delegate void CallStateDelegate(object sender, int addressId, int callId, CallInfo callInfo);

    /// <summary>
    /// A line device and its calls
    /// </summary>
    public interface IDeviceState
    {
        Account Account { get; }
        DeviceStatus DeviceStatus { get; }

        /// <summary>
        /// Registers the line with account
        /// </summary>
        void InitDevice(Account account);
        void CloseDevice();

        /// <summary>
        /// Places a call to number, with the dialing rule applied
        /// </summary>
        void Dial(string number);
        /// <summary>
        /// Answers the ringing incoming call
        /// </summary>
        void Answer();
        /// <summary>
        /// Ends the calls of the line
        /// </summary>
        void Hangup();

        /// <summary>
        /// The stack changed the device's status
        /// </summary>
        event DeviceUpdatedDelegate OnStateDeviceUpdated;
        event CallStateDelegate OnStateCallAdded;
        /// <summary>
        /// Caller ID of an incoming call
        /// </summary>
        event CallStateDelegate OnStateCallerId;
        /// <summary>
        /// A call ended
        /// </summary>
        event CallStateDelegate OnStateCallRemoved;
    }
}
