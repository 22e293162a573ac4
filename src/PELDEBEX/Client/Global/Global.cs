using System;
using System.Configuration;
using System.IO;

namespace PELDEBEX.Client.Global
{
    /// <summary>
    /// State shared by the client's modules
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Folder of the client's data, from the appSetting "DataPath"
        /// </summary>
        public static string DataPath { get; set; } = ConfigurationManager.AppSettings["DataPath"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PELDEBEX");

        public static string LineAccount { get; set; }
        public static bool IfLineEnabled { get; set; }
        public static bool IfLineConnected { get; set; }
    }
}
