using System;
using System.Collections.Generic;
using PELDEBEX.Client.Phone.DeviceState.Enum;

namespace PELDEBEX.Client.Phone.DeviceState
{
    /// <summary>
    /// A call of the line
    /// </summary>
    [Serializable]
    public class CallInfo
    {
        public string UID { get; set; } = Guid.NewGuid().ToString();
        public bool IfIncoming { get; set; }
        public bool IfOutgoing { get; set; }
        /// <summary>
        /// The number of the other party
        /// </summary>
        public string Number { get; set; }
        public DateTime StartTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Every state the call passed, in order
        /// </summary>
        public List<CallState> CallStateHistory { get; } = new List<CallState>();
        public Caller CallerId { get; set; }
    }
}
