using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    /// <summary>
    /// The client's connection to the server, with the progress window of a relogin
    /// </summary>
    public class ConnectionStatusEventArgs : System.EventArgs
    {
        public Types.ConnectionStatus Connected { get; set; }
        public FrmProgress FrmProgress { get; set; }
    }
}
