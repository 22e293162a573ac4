/*
 * Checks the dialer window opened by the DialerLoad action. It must be a single window reused
 * across loads. Failed device or account checks must show a warning instead of a dialer. A call
 * dialed from it must reach both the dialed list and the caller log. Controls are found by name
 * and are read or driven on the dialer's thread through OnUIThread.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Phone.LineManager.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Phone.DeviceState;
using PELDEBEX.Client.Phone.DeviceState.Enum;
using PELDEBEX.Client.Phone.Dialer;
using Xunit;

namespace PELDEBEX.Tests
{
    public class DialerTests : LineTest
    {
        private frmDialer OpenDialer(int entries)
        {
            // Waits for a visible dialer, because DialerLoad shows it later rather than before
            // Perform returns.
            Perform(ActionKeys.Phone_LineManager_SupportedKeys_DialerLoad, new DialerLoadArgs(CommonDB.Entries.Take(entries).ToArray()));
            return WaitFor(() => OpenForms<frmDialer>().FirstOrDefault(dialer => dialer.Visible));
        }

        private static object[] Items(frmDialer dialer, string list)
        {
            // Copies the items to an array on the dialer's thread, so the test compares a snapshot
            // instead of reading the ListBox from its own thread.
            return (object[])OnUIThread(dialer, () => ((ListBox)dialer.Controls.Find(list, true)[0]).Items.Cast<object>().ToArray());
        }

        [Fact]
        public void DialerLoad_opens_one_dialer_with_the_entries()
        {
            Load();
            // a second DialerLoad right after the first shows the same window
            Perform(ActionKeys.Phone_LineManager_SupportedKeys_DialerLoad, new DialerLoadArgs(CommonDB.Entries.Take(1).ToArray()));
            frmDialer dialer = OpenDialer(4);
            Assert.Same(dialer, OpenForms<frmDialer>().Single());
            // Comparing with all of CommonDB.Entries expects the address book to hold at most the
            // four entries that were loaded.
            Assert.Equal(CommonDB.Entries, Items(dialer, "lstAddressBook"));

            // a user close only hides it; the next DialerLoad shows the same window with the new entries
            dialer.Invoke(new Action(dialer.Close));
            Assert.False(dialer.Visible);
            Assert.Same(dialer, OpenDialer(1));
            Assert.Single(Items(dialer, "lstAddressBook"));

            Unload();
            // Unloading the line disposes the hidden dialer instead of leaving it hidden.
            Assert.True(dialer.IsDisposed);
        }

        /// <summary>
        /// The caption and text of each row are suffixes of Message.Phone language keys. The rows
        /// cover no sound devices, playback only, both devices but no account, and an empty
        /// SIPProxy.
        /// </summary>
        [Theory]
        [InlineData("", "", "1001", null, "16", "17")]
        [InlineData("Speakers", "", "1001", null, "16", "19")]
        [InlineData("Speakers", "Microphone", "", null, "04", "03")]
        [InlineData("Speakers", "Microphone", "1001", "", "06", "05")]
        public void A_failed_check_warns_and_opens_no_dialer(string playback, string recording, string account, string proxy, string caption, string text)
        {
            Telephony.PlaybackDevice = playback;
            Telephony.RecordingDevice = recording;
            Telephony.Account = account;
            // A null proxy keeps the configured one, so only the last row changes it.
            Telephony.SIPProxy = proxy ?? Telephony.SIPProxy;
            Load();
            // The warning is expected to be the caption and the text joined by ": ".
            Assert.Equal(LanguageService.GetString("Message.Phone." + caption) + ": " + LanguageService.GetString("Message.Phone." + text),
                ShowsBox(() => Perform(ActionKeys.Phone_LineManager_SupportedKeys_DialerLoad, new DialerLoadArgs(CommonDB.Entries))));
            Assert.Empty(OpenForms<frmDialer>());
        }

        [Fact]
        public void A_call_dialed_and_hung_up_lands_among_the_dialed_calls()
        {
            Load();
            frmDialer dialer = OpenDialer(4);
            // Selecting, dialing and hanging up all run on the dialer's thread in a single
            // invocation.
            OnUIThread(dialer, () =>
            {
                ((ListBox)dialer.Controls.Find("lstAddressBook", true)[0]).SelectedIndex = 1;
                ((Button)dialer.Controls.Find("btnDial", true)[0]).PerformClick();
                ((Button)dialer.Controls.Find("btnHangup", true)[0]).PerformClick();
                return null;
            });

            CallInfo call = WaitFor(() => Items(dialer, "lstDialed").Cast<CallInfo>().FirstOrDefault());
            // Index 1 selects the second entry, and its number is expected to be dialed with a 9
            // in front.
            Assert.Equal("9" + CommonDB.Entries[1].PhoneNumber, call.Number);
            // Connected follows Dialing directly because the far end answers an outgoing call at
            // once here.
            Assert.Equal(new[] { CallState.Dialing, CallState.Connected, CallState.Disconnected }, call.CallStateHistory.ToArray());
            Assert.Same(call, Line.CallerLog.DialedCalls.Single());
        }
    }
}
