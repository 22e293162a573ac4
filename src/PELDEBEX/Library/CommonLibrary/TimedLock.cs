using System;
using System.Threading;

namespace PELDEBEX.Library.CommonLibrary
{
    /// <summary>
    /// A lock that gives up with a TimeoutException when it can't be had in time. Use it in a using block.
    /// </summary>
    public struct TimedLock : IDisposable
    {
        private static readonly TimeSpan m_timeout = TimeSpan.FromSeconds(30);
        private readonly object m_target;

        private TimedLock(object target)
        {
            m_target = target;
        }

        public static TimedLock Lock(object target)
        {
            if (!Monitor.TryEnter(target, m_timeout))
                throw new TimeoutException("Timed out waiting for a lock.");
            return new TimedLock(target);
        }

        public void Dispose()
        {
            Monitor.Exit(m_target);
        }
    }
}
