namespace PELDEBEX.Client.Phone.DeviceState.Enum
{
    /// <summary>
    /// States a call passes
    /// </summary>
    public enum CallState
    {
        /// <summary>
        /// An incoming call rings
        /// </summary>
        Offering,
        /// <summary>
        /// An outgoing call is placed
        /// </summary>
        Dialing,
        Connected,
        Disconnected
    }
}
