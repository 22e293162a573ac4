/*
 * Checks the popups raised for incoming calls. Calls are rung by sending INVITE datagrams, and the
 * tests then look for the resulting Alert or dialer among the open forms. A fake business panel,
 * registered under the shell's module key, records SelectItems actions so a test can see what
 * clicking an alert asks the shell to select. Alerts are driven on their own thread through
 * Invoke.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Phone.Dialer;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Tests
{
    public class CallerPopupTests : LineTest
    {
        /// <summary>
        /// The shell's business panel, keeping what it is asked to select
        /// </summary>
        [Module(ModuleKeys.Main_BusinessPanel_Modules_ctrlBusinessPanel)]
        private sealed class BusinessPanel : BaseClass
        {
            /// <summary>
            /// Filled from whichever thread performs the action; the test reads it with a timeout.
            /// </summary>
            public readonly BlockingCollection<SelectItemsArgs> Selected = new BlockingCollection<SelectItemsArgs>();

            public BusinessPanel()
            {
                AddSupportedAction(ActionKeys.Main_BusinessPanel_SupportedKeys_SelectItems, (key, sender, e) =>
                {
                    Selected.Add((SelectItemsArgs)e);
                    return null;
                });
            }
        }

        private Alert Ring(string invite, string title)
        {
            Send(invite);
            // Waits for an alert with the expected title, because the alert appears later on the
            // alert thread.
            Alert alert = WaitFor(() => OpenForms<Alert>().FirstOrDefault(open => open.Text == title));
            // it took the place of the "Incoming Call" alert
            Assert.Single(OpenForms<Alert>());
            return alert;
        }

        private static void Click(Alert alert)
        {
            // Calls the label's protected OnClick through reflection on the alert's own thread,
            // which fires the Click handler the way a user click would.
            alert.Invoke(new Action(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(alert.Controls["lblMessage"], new object[] { EventArgs.Empty })));
        }

        [Fact]
        public void A_monitored_incoming_call_opens_the_dialer()
        {
            // With notification off and monitoring on, an incoming call should show the dialer and
            // no alert.
            Telephony.IncomingCallNotification = false;
            Telephony.MonitorIncomingCall = true;
            Load();
            Send("INVITE 5551001");
            WaitFor(() => OpenForms<frmDialer>().FirstOrDefault(dialer => dialer.Visible));
            Assert.Empty(OpenForms<Alert>());
        }

        [Fact]
        public void The_caller_alert_tells_who_is_calling()
        {
            Load();
            // No number gives the unknown-caller text. A number that is not in the address book
            // puts the INVITE's name in the title. A matching number shows the entry's name.
            Assert.Equal("Caller ID is unknown.", Ring("INVITE", "Unknown incoming call").Controls["lblMessage"].Text);
            Assert.Equal("No match of number '5550000' in your address book.", Ring("INVITE 5550000 Joe", "Joe 5550000 is calling").Controls["lblMessage"].Text);
            Assert.Equal("Number: 5551001 \nClick here to retrieve information.", Ring("INVITE 5551001", "Ann Lee is calling").Controls["lblMessage"].Text);
        }

        [Fact]
        public void Clicking_the_alert_of_a_known_caller_selects_it_in_the_business_panel()
        {
            BusinessPanel panel = new BusinessPanel();
            Load();
            Ring("INVITE 5551001", "Ann Lee is calling");
            // an unmatched caller after a matched one selects nothing
            Click(Ring("INVITE 5550000", "5550000 is calling"));
            Click(Ring("INVITE 5552000", "Northwind Traders is calling"));

            SelectItemsArgs selected;
            // Only the last click, on a company entry, is expected to reach the panel; TryTake
            // waits up to 10 seconds for it.
            Assert.True(panel.Selected.TryTake(out selected, 10000));
            Assert.Equal(EntityType.Company, selected.EntityType);
            Assert.Equal("Northwind Traders", selected.Items.Single().Name);
            panel.CloseModule();
        }
    }
}
