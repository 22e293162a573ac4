/*
 * Checks that the caller log survives a line reload. Calls are driven through the line's device
 * and SIP datagrams, or written straight into the call-history file, and must come back in the
 * right lists after Unload and Load.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Phone.DeviceState;
using PELDEBEX.Library.LogList;
using Xunit;

namespace PELDEBEX.Tests
{
    public class CallerLogTests : LineTest
    {
        /// <summary>
        /// Takes count items and fails if any one of them takes longer than 10 seconds to arrive.
        /// </summary>
        private static void Next(BlockingCollection<CallInfo> calls, int count)
        {
            for (int i = 0; i < count; i++)
                Assert.True(calls.TryTake(out _, 10000));
        }

        [Fact]
        public void Dialed_received_and_missed_calls_survive_a_reload()
        {
            Load();
            BlockingCollection<CallInfo> added = new BlockingCollection<CallInfo>(), removed = new BlockingCollection<CallInfo>();
            Line.Device.OnStateCallAdded += (sender, addressId, callId, callInfo) => added.Add(callInfo);
            Line.Device.OnStateCallRemoved += (sender, addressId, callId, callInfo) => removed.Add(callInfo);

            Line.Device.Dial("5551001");
            Line.Device.Hangup();
            Send("INVITE 5552000");
            // Waits for both the dialed and the incoming call to be added, so that Answer acts on
            // the ringing call.
            Next(added, 2);
            Line.Device.Answer();
            Send("BYE");
            Send("INVITE 5553003");
            Next(added, 1);
            Send("BYE");
            // The three removals are the dialed call, the answered call, and the unanswered call
            // ended by the second BYE.
            Next(removed, 3);

            Unload();
            Load();
            // The dialed call is expected with a 9 in front of the number given to Dial.
            Assert.Equal("95551001", Line.CallerLog.DialedCalls.Single().Number);
            Assert.Equal("5552000", Line.CallerLog.ReceivedCalls.Single().Number);
            Assert.Equal("5553003", Line.CallerLog.MissedCalls.Single().Number);
        }

        [Fact]
        public void Only_the_newest_1000_calls_are_kept()
        {
            LogList<CallInfo> log = new LogList<CallInfo>(Path.Combine(Global.DataPath, "call_history.dat"));
            for (int i = 0; i < 1200; i++)
            {
                CallInfo callInfo = new CallInfo { IfOutgoing = true, Number = i.ToString() };
                log.Insert(new LogEntry<CallInfo>(callInfo.UID, LogType.Add, callInfo));
            }

            for (int load = 0; load < 2; load++)
            {
                Load();
                // Of the 1200 entries numbered 0 to 1199, only 200 to 1199 are expected, oldest
                // first, and the same again on the second load.
                Assert.Equal(Enumerable.Range(200, 1000).Select(i => i.ToString()), Line.CallerLog.DialedCalls.Select(call => call.Number));
                Unload();
            }
            // The file itself must hold 1000 live entries afterwards, so the trim has to be
            // written back, not just applied in memory.
            Assert.Equal(1000, log.LoadList(true, out _).Count);
        }
    }
}
