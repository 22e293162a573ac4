namespace PELDEBEX.Client.Phone.Device
{
    /// <summary>
    /// The account a line device registers with
    /// </summary>
    public class Account
    {
        public string Name { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// host:port of the SIP server
        /// </summary>
        public string SIPProxy { get; set; }
        public string STUNDomain { get; set; }
        public int SpeakGainLevel { get; set; }
        public int MicGainLevel { get; set; }
    }
}
