/*
 * Keeps one module per key, reading the key from each module's Module attribute. BaseClass's
 * constructor adds modules, OnModuleDisposed removes them, and Actions.PerformAction finds them
 * through GetModule. Every access to the dictionary locks on it, and the default module is created
 * lazily under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PELDEBEX.Client.Framework.Attributes;

namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// The modules of the shell, by key
    /// </summary>
    public static class ModuleInfoCollection
    {
        #region Fields
        private static readonly Dictionary<string, BaseClass> m_modules = new Dictionary<string, BaseClass>();
        private static BaseClass m_defaultModule;
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// The shell's default module, which raises the connection status
        /// </summary>
        public static BaseClass DefaultModule
        {
            get
            {
                // The default module is created on first use. Its constructor calls Register,
                // which takes this same lock again; this works because C# locks are reentrant on
                // one thread.
                lock (m_modules)
                    return m_defaultModule ?? (m_defaultModule = new Default.DefaultModule());
            }
        }

        internal static void Register(BaseClass module)
        {
            // A second module with the same key replaces the first.
            lock (m_modules)
                m_modules[KeyOf(module)] = module;
        }

        internal static BaseClass GetModule(string key)
        {
            BaseClass module;
            lock (m_modules)
                m_modules.TryGetValue(key, out module);
            return module;
        }

        /// <summary>
        /// Progress of a module that is starting
        /// </summary>
        public static void OnModuleInitializing(BaseClass module, string text)
        {
            m_logger.Info(KeyOf(module) + ": " + text);
        }

        /// <summary>
        /// Progress of a module that is closing
        /// </summary>
        public static void OnModuleDisposing(BaseClass module, string text)
        {
            m_logger.Info(KeyOf(module) + ": " + text);
        }

        /// <summary>
        /// Unregisters a closed module
        /// </summary>
        public static void OnModuleDisposed(BaseClass module)
        {
            string key = KeyOf(module);
            lock (m_modules)
            {
                BaseClass registered;
                // Removes the entry only when the registered module is this very instance, so
                // closing a module that was replaced leaves its successor registered.
                if (m_modules.TryGetValue(key, out registered) && registered == module)
                    m_modules.Remove(key);
            }
        }

        private static string KeyOf(BaseClass module)
        {
            // A type without a Module attribute throws NullReferenceException here. So every
            // BaseClass subclass needs the attribute before its constructor runs Register.
            return ((ModuleAttribute)Attribute.GetCustomAttribute(module.GetType(), typeof(ModuleAttribute))).Key;
        }
    }
}
