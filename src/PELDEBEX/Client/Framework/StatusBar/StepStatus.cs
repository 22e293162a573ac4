namespace PELDEBEX.Client.Framework.StatusBar
{
    /// <summary>
    /// How a step of a progress ended
    /// </summary>
    public enum StepStatus
    {
        Success,
        Fail
    }
}
