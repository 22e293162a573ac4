namespace PELDEBEX.Client.Framework.Phone.LineManager.EventArgs
{
    /// <summary>
    /// The device that TestDevice checks
    /// </summary>
    public class TestDeviceArgs : System.EventArgs
    {
        public string DeviceName { get; set; }
    }
}
