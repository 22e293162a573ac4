/*
 * Keys that modules register under, matching their Module attributes; ctrlBusinessPanel uses the
 * second.
 */
namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Keys of the modules
    /// </summary>
    public static class ModuleKeys
    {
        public const string Phone_LineManager_Modules_LineManager = "Phone.LineManager.Modules.LineManager";
        public const string Main_BusinessPanel_Modules_ctrlBusinessPanel = "Main.BusinessPanel.Modules.ctrlBusinessPanel";
    }
}
