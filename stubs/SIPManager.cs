// STAND-IN for the SIP stack and its server, which can't be had here. Registration listens on the
// UDP port of the account's SIPProxy (host:port) on this machine. A datagram "INVITE <number> [<name>]"
// sent there rings an incoming call, "BYE" ends the calls from the far end. An outgoing call is
// answered by the far end at once. No SIP is spoken and no audio flows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PELDEBEX.Library.SIP
{
    public class SIPManager
    {
        private static readonly object m_instanceLock = new object();
        private static SIPManager m_instance;
        private readonly HashSet<int> m_calls = new HashSet<int>();
        private UdpClient m_socket;
        private int m_lastCallId;

        /// <summary>
        /// callId, ifIncoming, number, name
        /// </summary>
        public event Action<int, bool, string, string> CallAdded;
        public event Action<int> CallConnected;
        public event Action<int> CallEnded;
        /// <summary>
        /// The server went away while registered
        /// </summary>
        public event Action RegistrationLost;

        public static SIPManager instanceOf()
        {
            lock (m_instanceLock)
                return m_instance ?? (m_instance = new SIPManager());
        }

        public bool Register(string account, string proxy)
        {
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(proxy))
                return false;
            try
            {
                string[] hostPort = proxy.Split(':');
                UdpClient socket = new UdpClient(new IPEndPoint(Dns.GetHostAddresses(hostPort[0])[0], int.Parse(hostPort[1])));
                lock (m_calls)
                    m_socket = socket;
                new Thread(Receive) { IsBackground = true, Name = "SIP server" }.Start(socket);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Unregister()
        {
            lock (m_calls)
            {
                if (m_socket != null)
                    m_socket.Close();
                m_socket = null;
                m_calls.Clear();
            }
        }

        public void Close()
        {
            bool ifRegistered = m_socket != null;
            Unregister();
            lock (m_instanceLock)
                if (m_instance == this)
                    m_instance = null;
            if (ifRegistered)
                RegistrationLost?.Invoke();
        }

        public int MakeCall(string number)
        {
            int callId = AddCall(false, number, null);
            CallConnected?.Invoke(callId);
            return callId;
        }

        public void Answer(int callId)
        {
            bool ifKnown;
            lock (m_calls)
                ifKnown = m_calls.Contains(callId);
            if (ifKnown)
                CallConnected?.Invoke(callId);
        }

        public void Hangup(int callId)
        {
            bool ifRemoved;
            lock (m_calls)
                ifRemoved = m_calls.Remove(callId);
            if (ifRemoved)
                CallEnded?.Invoke(callId);
        }

        private int AddCall(bool ifIncoming, string number, string name)
        {
            int callId = Interlocked.Increment(ref m_lastCallId);
            lock (m_calls)
                m_calls.Add(callId);
            CallAdded?.Invoke(callId, ifIncoming, number, name);
            return callId;
        }

        private void Receive(object socket)
        {
            IPEndPoint from = null;
            try
            {
                while (true)
                {
                    string[] words = Encoding.UTF8.GetString(((UdpClient)socket).Receive(ref from))
                        .Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    string command = words.Length > 0 ? words[0] : null;
                    if (command == "INVITE")
                        AddCall(true, words.Length > 1 ? words[1] : null, words.Length > 2 ? words[2] : null);
                    else if (command == "BYE")
                    {
                        int[] calls;
                        lock (m_calls)
                            calls = m_calls.ToArray();
                        foreach (int callId in calls)
                            Hangup(callId);
                    }
                }
            }
            catch (SocketException)
            {
                // closed by Unregister
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
