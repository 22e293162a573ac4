/*
 * Sets up a fresh LineManager for each test, with an unused loopback port, its own temporary data
 * folder and fixed telephony settings. Every LineStatusChanged the line raises is queued, and
 * NextStatus hands them out in arrival order with a 10 s limit. The helpers perform module
 * actions, raise the shell's connection event, send datagrams to the port and find or close forms
 * across threads. Dispose closes alerts, discards old statuses, closes the module and waits for a
 * disabled status before deleting the folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Phone.LineManager.EventArgs;
using PELDEBEX.Client.Phone.Manager;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;
using Xunit;

// The tests share the LineManager singleton, the settings and the SIP stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.Tests
{
    /// <summary>
    /// A LineManager as the shell makes it, with the SIP stand-in on a free loopback port and its own data folder
    /// </summary>
    public abstract class LineTest : IDisposable
    {
        protected readonly LineManager Line;
        protected readonly int Port;
        /// <summary>
        /// The handler can be called from any thread that raises the event, so a blocking
        /// collection lets the test thread wait for each status safely.
        /// </summary>
        private readonly BlockingCollection<LineStatusArgs> m_statuses = new BlockingCollection<LineStatusArgs>();

        protected LineTest()
        {
            // Binding port 0 lets the OS choose a free port, and the probe is closed at once so
            // the line can bind that port itself.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                Port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            // A new GUID per test keeps data written by one test out of the next.
            Global.DataPath = Path.Combine(Path.GetTempPath(), "peldebex-" + Guid.NewGuid());
            Telephony.Mode = Telephony.TelephonyMode.SIP;
            Telephony.Account = "1001";
            Telephony.SIPProxy = "127.0.0.1:" + Port;
            Telephony.PlaybackDevice = "Speakers";
            Telephony.RecordingDevice = "Microphone";
            Telephony.IncomingCallNotification = true;
            Telephony.MonitorIncomingCall = false;
            DialingRules.Rules = new DialingRules { OutsideLinePrefix = "9" };

            Line = new LineManager();
            // The handler only records the status. Returning null gives the raiser no result.
            Line.AddSupportedEvent(EventKeys.Phone_LineManager_EventKeys_LineStatusChanged, (key, sender, e) =>
            {
                m_statuses.Add((LineStatusArgs)e);
                return null;
            });
        }

        protected EventArgs Perform(string actionKey, EventArgs e = null)
        {
            return Actions.PerformAction(ModuleKeys.Phone_LineManager_Modules_LineManager, actionKey, this, e);
        }

        protected void RaiseConnectionStatus(Types.ConnectionStatus status, FrmProgress progress)
        {
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(EventKeys.Default_EventKeys_ConnectionStatus, this,
                new ConnectionStatusEventArgs { Connected = status, FrmProgress = progress });
        }

        protected LineStatusArgs NextStatus()
        {
            LineStatusArgs status;
            // The test fails with this message if no status arrives within 10 000 ms.
            Assert.True(m_statuses.TryTake(out status, 10000), "no LineStatusChanged");
            return status;
        }

        protected static void AssertStatus(LineStatusArgs status, bool ifEnabled, bool ifConnected, string account)
        {
            // Comparing the three values as one array reports all of them together when any one
            // differs.
            Assert.Equal(new object[] { ifEnabled, ifConnected, account }, new object[] { status.IfEnabled, status.IfConnected, status.Account });
        }

        protected LineStatusArgs Load()
        {
            Perform(ActionKeys.Phone_LineManager_SupportedKeys_Load);
            return NextStatus();
        }

        protected void Unload()
        {
            Perform(ActionKeys.Phone_LineManager_SupportedKeys_Unload);
            AssertStatus(NextStatus(), false, false, null);
        }

        /// <summary>
        /// Sends a datagram to the SIP stand-in, as the far end
        /// </summary>
        protected void Send(string datagram)
        {
            using (UdpClient client = new UdpClient())
                client.Send(Encoding.UTF8.GetBytes(datagram), datagram.Length, "127.0.0.1", Port);
        }

        protected static T WaitFor<T>(Func<T> probe) where T : class
        {
            // Polls every 50 ms, returns the first non-null result, and throws after 10 s.
            for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end; Thread.Sleep(50))
            {
                T found = probe();
                if (found != null)
                    return found;
            }
            throw new TimeoutException("waited in vain");
        }

        protected static T[] OpenForms<T>() where T : Form
        {
            while (true)
                try
                {
                    return Application.OpenForms.OfType<T>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    // a UI thread changed the collection meanwhile
                }
        }

        protected static object OnUIThread(Control control, Func<object> work)
        {
            // Invoke runs work on the control's UI thread and blocks until it returns its result.
            return control.Invoke(work);
        }

        /// <summary>
        /// Runs action, which must show a message box; closes the box as a user would and returns "caption: text"
        /// </summary>
        protected static string ShowsBox(Action action)
        {
            // The action runs on a worker because the box blocks its caller until closed. The box
            // is then found by type name among visible forms.
            Task task = Task.Run(action);
            Form box = WaitFor(() => OpenForms<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm" && form.Visible));
            // Mono's message box keeps its text in a field of its own
            string shown = box.Text + ": " + box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
            // The box is closed on its own thread, which unblocks the action, and its task must
            // then finish within 10 s.
            box.Invoke(new Action(box.Close));
            Assert.True(task.Wait(10000));
            return shown;
        }

        public void Dispose()
        {
            foreach (Alert alert in OpenForms<Alert>())
                alert.Invoke(new Action(alert.Close));
            // Old statuses are discarded so the loop below sees only those caused by closing.
            while (m_statuses.TryTake(out _)) { }
            Line.CloseModule();
            // Statuses are read until a disabled one arrives. If none comes, NextStatus fails
            // inside Dispose after 10 s.
            while (NextStatus().IfEnabled) { }
            try
            {
                Directory.Delete(Global.DataPath, true);
            }
            catch (DirectoryNotFoundException)
            {
            }
        }
    }
}
