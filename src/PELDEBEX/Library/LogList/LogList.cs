using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace PELDEBEX.Library.LogList
{
    /// <summary>
    /// A list kept as an append-only file of entries, replayed on load
    /// </summary>
    public class LogList<T>
    {
        private readonly string m_path;
        private readonly BinaryFormatter m_formatter = new BinaryFormatter();

        public LogList(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// Appends an entry to the file
        /// </summary>
        public void Insert(LogEntry<T> entry)
        {
            lock (m_formatter)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_path));
                using (FileStream stream = new FileStream(m_path, FileMode.Append, FileAccess.Write))
                    m_formatter.Serialize(stream, entry);
            }
        }

        /// <summary>
        /// Replays the file and returns its items, oldest first. The file is kept plain,
        /// so nothing is decrypted and ifDecrypted is false.
        /// </summary>
        public IList<T> LoadList(bool ifDecrypt, out bool ifDecrypted)
        {
            ifDecrypted = false;
            List<LogEntry<T>> entries = new List<LogEntry<T>>();
            lock (m_formatter)
            {
                if (File.Exists(m_path))
                    using (FileStream stream = File.OpenRead(m_path))
                        while (stream.Position < stream.Length)
                        {
                            LogEntry<T> entry = (LogEntry<T>)m_formatter.Deserialize(stream);
                            if (entry.LogType == LogType.Add)
                                entries.Add(entry);
                            else
                                entries.RemoveAll(added => added.UID == entry.UID);
                        }
            }
            return entries.Select(entry => entry.Item).ToList();
        }
    }
}
