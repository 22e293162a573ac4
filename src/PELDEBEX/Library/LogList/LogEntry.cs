using System;

namespace PELDEBEX.Library.LogList
{
    /// <summary>
    /// An entry of a LogList: adds an item, or deletes the item of that uid
    /// </summary>
    [Serializable]
    public class LogEntry<T>
    {
        public LogEntry(string uid, LogType logType, T item)
        {
            UID = uid;
            LogType = logType;
            Item = item;
        }

        public string UID { get; private set; }
        public LogType LogType { get; private set; }
        public T Item { get; private set; }
    }
}
