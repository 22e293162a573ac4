using PELDEBEX.Client.Phone.DeviceState;

namespace PELDEBEX.Client.Phone.Dialer
{
    /// <summary>
    /// A call landed in the call history
    /// </summary>
    public delegate void NewCallDelegate(CallInfo callInfo);
}
