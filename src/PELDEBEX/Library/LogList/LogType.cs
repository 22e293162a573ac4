namespace PELDEBEX.Library.LogList
{
    /// <summary>
    /// What a log entry does to the list
    /// </summary>
    public enum LogType
    {
        Add,
        Delete
    }
}
