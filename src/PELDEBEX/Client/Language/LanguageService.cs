/*
 * Maps user-interface text keys to English strings in a fixed dictionary built once when the type
 * initialises. A lookup falls back to the key itself, so an unknown key shows on screen instead of
 * failing.
 */
using System.Collections.Generic;

namespace PELDEBEX.Client.Language
{
    /// <summary>
    /// Texts of the user interface
    /// </summary>
    public static class LanguageService
    {
        /// <summary>
        /// The dictionary is only read after initialisation. A duplicate key here would make Add
        /// throw, and the type would then fail to initialise.
        /// </summary>
        private static readonly Dictionary<string, string> m_strings = new Dictionary<string, string>
        {
            { "Form.Main.Shell.Progress.Startup.14", "Starting the soft phone..." },
            { "Form.Main.Shell.Progress.Startup.15", "Loading the soft phone line..." },
            { "Form.Main.Shell.Progress.Close.8", "Closing the soft phone..." },
            { "Progress.Relogin.5", "Reloading the soft phone line..." },
            { "Message.Phone.01", "This type of device is not supported." },
            { "Message.Phone.02", "Device Test" },
            { "Message.Phone.03", "No line device is set up, so no call can be made." },
            { "Message.Phone.04", "No Line Device" },
            { "Message.Phone.05", "The line is not registered, so no call can be made." },
            { "Message.Phone.06", "Cannot Dial" },
            { "Message.Phone.16", "Audio Devices" },
            { "Message.Phone.17", "No playback or recording device was found." },
            { "Message.Phone.18", "Checking the audio devices failed." },
            { "Message.Phone.19", "The playback or the recording device is missing." }
        };

        /// <summary>
        /// The text under key; the key itself when there is none
        /// </summary>
        public static string GetString(string key)
        {
            string text;
            // A null key would throw ArgumentNullException from TryGetValue.
            return m_strings.TryGetValue(key, out text) ? text : key;
        }
    }
}
