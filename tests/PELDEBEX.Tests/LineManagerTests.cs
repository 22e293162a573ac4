/*
 * Tests drive the LineManager through its action keys and through the shell's connection-status
 * event, then check the LineStatusChanged values that the base fixture queues, in order. Each test
 * starts from a line pointed at a free loopback port with account 1001. Each test also checks side
 * effects: the device, the Global flags, the caller log, progress-form steps, message boxes, and
 * whether the port was released.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Phone.LineManager.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Phone.Device;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Library.SIP;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Tests
{
    public class LineManagerTests : LineTest
    {
        /// <summary>
        /// Binding a new UdpClient to the same port throws a SocketException while the line still
        /// holds it, so this passes only once the socket is released.
        /// </summary>
        private void AssertLineClosed()
        {
            Assert.Null(Line.Device);
            new UdpClient(new IPEndPoint(IPAddress.Loopback, Port)).Close();
        }

        [Fact]
        public void Load_registers_the_line()
        {
            AssertStatus(Load(), true, true, "1001");
            Assert.Equal(DeviceStatus.Connected, Line.Device.DeviceStatus);
            Assert.True(Global.IfLineEnabled && Global.IfLineConnected);
            Assert.Equal("1001", Global.LineAccount);
        }

        /// <summary>
        /// A null account yields a disabled line with no device. An empty proxy yields an enabled
        /// line that has a device but never connects.
        /// </summary>
        [Theory]
        [InlineData(null, "127.0.0.1:5061", false)]
        [InlineData("1001", "", true)]
        public void Load_without_account_or_proxy_leaves_the_line_down(string account, string proxy, bool ifEnabled)
        {
            Telephony.Account = account;
            Telephony.SIPProxy = proxy;
            AssertStatus(Load(), ifEnabled, false, account);
            Assert.Equal(ifEnabled, Line.Device != null);
            Assert.False(Global.IfLineConnected);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Unload_closes_the_line(bool ifByAction)
        {
            Load();
            // Both paths, the Unload action and a Disconnected event from the shell, must end in
            // the same single status.
            if (ifByAction)
                Perform(ActionKeys.Phone_LineManager_SupportedKeys_Unload);
            else
                RaiseConnectionStatus(Types.ConnectionStatus.Disconnected, null);
            AssertStatus(NextStatus(), false, false, null);
            AssertLineClosed();
            Assert.Null(Line.CallerLog);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Reload_unloads_and_loads_the_line(bool ifByAction)
        {
            Load();
            FrmProgress progress = new FrmProgress();
            if (ifByAction)
                Perform(ActionKeys.Phone_LineManager_SupportedKeys_Reload);
            else
                RaiseConnectionStatus(Types.ConnectionStatus.Connected, progress);
            // A reload reports two statuses in order: first the unload (all off), then the load
            // (enabled, connected, 1001).
            AssertStatus(NextStatus(), false, false, null);
            AssertStatus(NextStatus(), true, true, "1001");
            // Only the event path gets a progress form, so it adds one step, while the action path
            // adds none.
            Assert.Equal(ifByAction ? 0 : 1, ((ListBox)progress.Controls["lstSteps"]).Items.Count);
        }

        [Fact]
        public void A_device_status_change_reaches_the_line_status()
        {
            Load();
            // Closing the SIP manager singleton directly changes the device status, which must
            // surface as enabled but no longer connected.
            SIPManager.instanceOf().Close();
            AssertStatus(NextStatus(), true, false, "1001");
        }

        [Fact]
        public void Device_list_and_device_test()
        {
            Assert.IsType<DeviceListArgs>(Perform(ActionKeys.Phone_LineManager_SupportedKeys_GetDeviceList));
            // The SIP test runs on a worker with a 10 s limit, so a hang fails the test instead of
            // blocking it.
            Assert.True(Task.Run(() => Perform(ActionKeys.Phone_LineManager_SupportedKeys_TestDevice, new TestDeviceArgs { DeviceName = "SIP" })).Wait(10000));
            // The TAPI test must raise a message box, and the expected caption and text are built
            // from the language strings.
            Assert.Equal(LanguageService.GetString("Message.Phone.02") + ": " + LanguageService.GetString("Message.Phone.01"),
                ShowsBox(() => Perform(ActionKeys.Phone_LineManager_SupportedKeys_TestDevice, new TestDeviceArgs { DeviceName = "TAPI" })));
        }

        [Fact]
        public void CloseModule_unloads_the_line_and_stops_listening_to_the_shell()
        {
            Load();
            Perform(ActionKeys.Phone_LineManager_SupportedKeys_DialerLoad, new DialerLoadArgs(CommonDB.Entries));
            Line.CloseModule();
            // with the dialer open too, the line is down on return, and before the SIP manager closed, so no status came from the closing manager
            AssertLineClosed();
            AssertStatus(NextStatus(), false, false, null);
            // After CloseModule, performing an action on the module key returns null instead of a
            // device list.
            Assert.Null(Actions.PerformAction(ModuleKeys.Phone_LineManager_Modules_LineManager, ActionKeys.Phone_LineManager_SupportedKeys_GetDeviceList, this, null));

            // a handler still subscribed would step the progress before it reloads
            FrmProgress progress = new FrmProgress();
            // If the line still handled this Connected event, it would add a progress step and
            // reload, so an empty list shows it no longer listens.
            RaiseConnectionStatus(Types.ConnectionStatus.Connected, progress);
            Assert.Empty(((ListBox)progress.Controls["lstSteps"]).Items);
        }
    }
}
