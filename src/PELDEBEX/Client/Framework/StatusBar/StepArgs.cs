namespace PELDEBEX.Client.Framework.StatusBar
{
    /// <summary>
    /// A step of a progress
    /// </summary>
    public class StepArgs
    {
        public string Text { get; set; }
        public StepStatus Status { get; set; }

        public StepArgs Clone()
        {
            return (StepArgs)MemberwiseClone();
        }
    }
}
