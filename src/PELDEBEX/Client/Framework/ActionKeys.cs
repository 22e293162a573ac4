/*
 * String keys under which modules register supported actions and under which Actions.PerformAction
 * looks them up; a key must match exactly, and an unmatched key makes PerformAction return null.
 */
namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Keys of the modules' actions
    /// </summary>
    public static class ActionKeys
    {
        public const string Phone_LineManager_SupportedKeys_Load = "Phone.LineManager.SupportedKeys.Load";
        public const string Phone_LineManager_SupportedKeys_Unload = "Phone.LineManager.SupportedKeys.Unload";
        public const string Phone_LineManager_SupportedKeys_Reload = "Phone.LineManager.SupportedKeys.Reload";
        public const string Phone_LineManager_SupportedKeys_GetDeviceList = "Phone.LineManager.SupportedKeys.GetDeviceList";
        public const string Phone_LineManager_SupportedKeys_TestDevice = "Phone.LineManager.SupportedKeys.TestDevice";
        public const string Phone_LineManager_SupportedKeys_DialerLoad = "Phone.LineManager.SupportedKeys.DialerLoad";
        /// <summary>
        /// ctrlBusinessPanel registers its OnSelectItems handler under this key and casts the
        /// arguments to SelectItemsArgs.
        /// </summary>
        public const string Main_BusinessPanel_SupportedKeys_SelectItems = "Main.BusinessPanel.SupportedKeys.SelectItems";
    }
}
