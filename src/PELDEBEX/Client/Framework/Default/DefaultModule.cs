using PELDEBEX.Client.Framework.Attributes;

namespace PELDEBEX.Client.Framework.Default
{
    /// <summary>
    /// The shell's default module. The shell raises EventKeys.Default_EventKeys_ConnectionStatus on it.
    /// </summary>
    [Module("Default.Modules.Default")]
    public sealed class DefaultModule : BaseClass
    {
    }
}
