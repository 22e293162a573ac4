/*
 * Three lists of past calls (dialed, received and missed), each with an event that frmDialer
 * subscribes to so it can prepend new entries.
 */
using System.Collections.Generic;
using PELDEBEX.Client.Phone.DeviceState;

namespace PELDEBEX.Client.Phone.Dialer
{
    /// <summary>
    /// The call history the dialer shows
    /// </summary>
    public interface ICallHistory
    {
        IList<CallInfo> DialedCalls { get; }
        IList<CallInfo> ReceivedCalls { get; }
        IList<CallInfo> MissedCalls { get; }

        event NewCallDelegate NewDialedCall;
        event NewCallDelegate NewReceivedCall;
        event NewCallDelegate NewMissedCall;
    }
}
