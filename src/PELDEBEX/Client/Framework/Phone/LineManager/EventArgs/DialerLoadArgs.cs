using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Framework.Phone.LineManager.EventArgs
{
    /// <summary>
    /// The entries a calling module (address book, history log, enquiry log) hands to the dialer
    /// </summary>
    public class DialerLoadArgs : System.EventArgs
    {
        public DialerLoadArgs(IEntityItem[] items)
        {
            Items = items;
        }

        public IEntityItem[] Items { get; private set; }
    }
}
