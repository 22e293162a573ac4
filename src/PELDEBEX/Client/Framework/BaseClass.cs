using System.Collections.Generic;

namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Handler of a module's supported action or event
    /// </summary>
    public delegate System.EventArgs ModuleHandler(string key, object sender, System.EventArgs e);

    #region BaseClass
    /// <summary>
    /// A module of the shell. It is registered in ModuleInfoCollection under the key of its Module attribute.
    /// </summary>
    public abstract class BaseClass
    {
        #region Fields
        private readonly Dictionary<string, ModuleHandler> m_actions = new Dictionary<string, ModuleHandler>();
        private readonly Dictionary<string, ModuleHandler> m_events = new Dictionary<string, ModuleHandler>();
        #endregion

        #region Constructors
        protected BaseClass()
        {
            ModuleInfoCollection.Register(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Registers the module's actions and events
        /// </summary>
        public virtual void RegisterHandlers()
        {
        }

        /// <summary>
        /// Adds an action that other modules perform through Actions.PerformAction
        /// </summary>
        protected void AddSupportedAction(string key, ModuleHandler handler)
        {
            lock (m_actions)
                m_actions[key] = handler;
        }

        /// <summary>
        /// Runs the action under key; null when the module has none
        /// </summary>
        internal System.EventArgs PerformSupportedAction(string key, object sender, System.EventArgs e)
        {
            ModuleHandler handler;
            lock (m_actions)
                m_actions.TryGetValue(key, out handler);
            return handler == null ? null : handler(key, sender, e);
        }

        /// <summary>
        /// Subscribes a handler to this module's event under key
        /// </summary>
        public void AddSupportedEvent(string key, ModuleHandler handler)
        {
            lock (m_events)
            {
                ModuleHandler handlers;
                m_events.TryGetValue(key, out handlers);
                m_events[key] = handlers + handler;
            }
        }

        /// <summary>
        /// Unsubscribes a handler from this module's event under key
        /// </summary>
        public void RemoveSupportedEvent(string key, ModuleHandler handler)
        {
            lock (m_events)
            {
                ModuleHandler handlers;
                if (m_events.TryGetValue(key, out handlers))
                    m_events[key] = handlers - handler;
            }
        }

        /// <summary>
        /// Calls every handler subscribed to this module's event under key
        /// </summary>
        public void RaiseSupportedEvent(string key, object sender, System.EventArgs e)
        {
            ModuleHandler handlers;
            lock (m_events)
                m_events.TryGetValue(key, out handlers);
            if (handlers != null)
                handlers(key, sender, e);
        }

        /// <summary>
        /// Releases the module's resources and unregisters it
        /// </summary>
        protected virtual void DisposeModule()
        {
            ModuleInfoCollection.OnModuleDisposed(this);
        }

        /// <summary>
        /// Closes the module
        /// </summary>
        public void CloseModule()
        {
            DisposeModule();
        }
        #endregion
    }
    #endregion
}
