namespace PELDEBEX.Client.Framework.Phone.LineManager.EventArgs
{
    /// <summary>
    /// The line devices, answered by GetDeviceList
    /// </summary>
    public class DeviceListArgs : System.EventArgs
    {
        public DeviceListArgs(string[] deviceList)
        {
            DeviceList = deviceList;
        }

        public string[] DeviceList { get; private set; }
    }
}
