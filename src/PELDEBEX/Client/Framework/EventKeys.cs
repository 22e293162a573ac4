namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Keys of the modules' events
    /// </summary>
    public static class EventKeys
    {
        public const string Default_EventKeys_ConnectionStatus = "Default.EventKeys.ConnectionStatus";
        public const string Phone_LineManager_EventKeys_LineStatusChanged = "Phone.LineManager.EventKeys.LineStatusChanged";
    }
}
