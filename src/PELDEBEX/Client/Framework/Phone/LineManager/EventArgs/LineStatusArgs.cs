/*
 * An immutable snapshot of the line, set once in the constructor: whether it is enabled, whether
 * it is connected, and its account.
 */
namespace PELDEBEX.Client.Framework.Phone.LineManager.EventArgs
{
    /// <summary>
    /// The line's status, raised by LineStatusChanged
    /// </summary>
    public class LineStatusArgs : System.EventArgs
    {
        public LineStatusArgs(bool ifEnabled, bool ifConnected, string account)
        {
            IfEnabled = ifEnabled;
            IfConnected = ifConnected;
            Account = account;
        }

        public bool IfEnabled { get; private set; }
        public bool IfConnected { get; private set; }
        public string Account { get; private set; }
    }
}
