namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Performs the actions of registered modules
    /// </summary>
    public static class Actions
    {
        /// <summary>
        /// Runs the action of the module under moduleKey; null when the module or the action is missing
        /// </summary>
        public static System.EventArgs PerformAction(string moduleKey, string actionKey, object sender, System.EventArgs e)
        {
            BaseClass module = ModuleInfoCollection.GetModule(moduleKey);
            return module == null ? null : module.PerformSupportedAction(actionKey, sender, e);
        }
    }
}
