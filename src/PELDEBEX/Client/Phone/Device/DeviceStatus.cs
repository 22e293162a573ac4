namespace PELDEBEX.Client.Phone.Device
{
    /// <summary>
    /// Status of a line device
    /// </summary>
    public enum DeviceStatus
    {
        Closed,
        /// <summary>
        /// Registered and usable
        /// </summary>
        Opened,
        Connected = Opened
    }
}
