using System;

namespace PELDEBEX.Client.Framework.Attributes
{
    /// <summary>
    /// The key a module is registered under
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
