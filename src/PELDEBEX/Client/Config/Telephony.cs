using System.Configuration;

namespace PELDEBEX.Client.Config
{
    /// <summary>
    /// Telephony settings, read from the appSettings "Telephony.*"
    /// </summary>
    public static class Telephony
    {
        /// <summary>
        /// The kind of line device
        /// </summary>
        public enum TelephonyMode
        {
            None,
            SIP
        }

        public static TelephonyMode Mode { get; set; } = Setting("Mode") == "SIP" ? TelephonyMode.SIP : TelephonyMode.None;
        public static string Account { get; set; } = Setting("Account");
        public static string Password { get; set; } = Setting("Password");
        /// <summary>
        /// host:port of the SIP server
        /// </summary>
        public static string SIPProxy { get; set; } = Setting("SIPProxy");
        public static string STUNDomain { get; set; } = Setting("STUNDomain");
        public static int SpeakerGainLevel { get; set; } = Number("SpeakerGainLevel");
        public static int MicGainLevel { get; set; } = Number("MicGainLevel");
        public static string PlaybackDevice { get; set; } = Setting("PlaybackDevice");
        public static string RecordingDevice { get; set; } = Setting("RecordingDevice");
        /// <summary>
        /// Show an alert for each incoming call
        /// </summary>
        public static bool IncomingCallNotification { get; set; } = Setting("IncomingCallNotification") == "true";
        /// <summary>
        /// Open the dialer for each incoming call
        /// </summary>
        public static bool MonitorIncomingCall { get; set; } = Setting("MonitorIncomingCall") == "true";

        private static string Setting(string name)
        {
            return ConfigurationManager.AppSettings["Telephony." + name];
        }

        private static int Number(string name)
        {
            int value;
            int.TryParse(Setting(name), out value);
            return value;
        }
    }
}
