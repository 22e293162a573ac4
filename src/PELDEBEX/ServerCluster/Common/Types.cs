namespace PELDEBEX.ServerCluster.Common
{
    /// <summary>
    /// Types shared by the client and the server
    /// </summary>
    public static class Types
    {
        /// <summary>
        /// The client's connection to the server
        /// </summary>
        public enum ConnectionStatus
        {
            Connected,
            Disconnected
        }
    }
}
