/*
 * Builds a window with a number box, Dial, Answer and Hang up buttons wired straight to an
 * IDeviceState, and four list tabs: the entries from LoadAddressBook and the three call-history
 * lists. Picking an item copies its number into the box. OnLoad fills the history lists newest
 * first and subscribes to the history events, and OnFormClosed undoes this. The idle timer closes
 * the form when it ticks, but only ResetTimer starts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Phone.LineManager.EventArgs;
using PELDEBEX.Client.Phone.DeviceState;

namespace PELDEBEX.Client.Phone.Dialer
{
    /// <summary>
    /// The dialer window: a number to dial, picked from the address book or the call history
    /// </summary>
    public class frmDialer : Form
    {
        #region Fields
        private readonly IDeviceState m_device;
        private readonly ICallHistory m_callHistory;
        private readonly TextBox m_txtNumber = new TextBox { Name = "txtNumber", Dock = DockStyle.Top };
        private readonly TabControl m_tabLists = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// All four lists are created by AddList in the constructor, which adds each one as a tab
        /// in that order.
        /// </summary>
        private readonly ListBox m_lstAddressBook, m_lstDialed, m_lstReceived, m_lstMissed;
        /// <summary>
        /// Hides the dialer after five idle minutes
        /// </summary>
        private readonly Timer m_idleTimer = new Timer { Interval = 5 * 60 * 1000 };
        #endregion

        public frmDialer(IDeviceState device, ICallHistory callHistory)
        {
            m_device = device;
            m_callHistory = callHistory;
            Text = "Dialer";
            Size = new System.Drawing.Size(320, 420);

            m_lstAddressBook = AddList("lstAddressBook", "Address Book");
            m_lstDialed = AddList("lstDialed", "Dialed");
            m_lstReceived = AddList("lstReceived", "Received");
            m_lstMissed = AddList("lstMissed", "Missed");

            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // The lambda reads the text box at click time, so it dials whatever the box holds
            // then, whether picked or typed.
            AddButton(pnlButtons, "btnDial", "Dial", () => m_device.Dial(m_txtNumber.Text));
            AddButton(pnlButtons, "btnAnswer", "Answer", m_device.Answer);
            AddButton(pnlButtons, "btnHangup", "Hang up", m_device.Hangup);

            Controls.Add(m_tabLists);
            Controls.Add(pnlButtons);
            // Docking lays out the last-added control first, so the number box sits at the very
            // top, the buttons go below it, and the tabs fill the rest.
            Controls.Add(m_txtNumber);

            // A Windows Forms timer ticks on the UI thread. Closing the form leads to
            // OnFormClosed, which disposes the timer.
            m_idleTimer.Tick += (sender, e) => Close();
        }

        #region Methods
        /// <summary>
        /// Restarts the idle timer
        /// </summary>
        public void ResetTimer()
        {
            m_idleTimer.Stop();
            // Stop followed by Start restarts the full five-minute interval instead of continuing
            // the current one.
            m_idleTimer.Start();
        }

        /// <summary>
        /// Lists the entries a calling module hands to the dialer
        /// </summary>
        public void LoadAddressBook(DialerLoadArgs args)
        {
            m_lstAddressBook.Items.Clear();
            // Replaces the previous entries rather than appending; a null Items array would make
            // AddRange throw.
            m_lstAddressBook.Items.AddRange(args.Items);
        }

        private ListBox AddList(string name, string title)
        {
            ListBox list = new ListBox { Name = name, Dock = DockStyle.Fill, FormattingEnabled = true };
            list.Format += (sender, e) => e.Value = Describe(e.ListItem);
            list.SelectedIndexChanged += (sender, e) =>
            {
                // Any item that is not an IEntityItem is cast to CallInfo, so any other item type
                // would throw here.
                if (list.SelectedItem != null)
                    m_txtNumber.Text = list.SelectedItem is IEntityItem ? ((IEntityItem)list.SelectedItem).PhoneNumber : ((CallInfo)list.SelectedItem).Number;
            };
            TabPage page = new TabPage(title);
            page.Controls.Add(list);
            m_tabLists.TabPages.Add(page);
            return list;
        }

        private static void AddButton(FlowLayoutPanel panel, string name, string text, Action onClick)
        {
            Button button = new Button { Name = name, Text = text };
            button.Click += (sender, e) => onClick();
            panel.Controls.Add(button);
        }

        private static string Describe(object item)
        {
            IEntityItem entity = item as IEntityItem;
            if (entity != null)
                return string.Format("{0}  {1}", entity.Name, entity.PhoneNumber);
            CallInfo callInfo = (CallInfo)item;
            // The g format specifier gives the short date and short time of the current culture.
            return string.Format("{0}  {1:g}", callInfo.Number, callInfo.StartTime);
        }

        private static void Fill(ListBox list, IEnumerable<CallInfo> calls)
        {
            // Reversing lists the newest call first, which matches AddCall inserting new calls at
            // index 0.
            list.Items.AddRange(calls.Reverse().Cast<object>().ToArray());
        }

        private void AddCall(ListBox list, CallInfo callInfo)
        {
            // BeginInvoke queues the insert onto the UI thread whichever thread raised the history
            // event. It needs the window handle to exist.
            BeginInvoke(new Action(() => list.Items.Insert(0, callInfo)));
        }

        private void OnNewDialedCall(CallInfo callInfo) { AddCall(m_lstDialed, callInfo); }
        private void OnNewReceivedCall(CallInfo callInfo) { AddCall(m_lstReceived, callInfo); }
        private void OnNewMissedCall(CallInfo callInfo) { AddCall(m_lstMissed, callInfo); }

        /// <summary>
        /// Lists the call history, newest first, and follows it once the window exists
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Fill(m_lstDialed, m_callHistory.DialedCalls);
            Fill(m_lstReceived, m_callHistory.ReceivedCalls);
            Fill(m_lstMissed, m_callHistory.MissedCalls);
            // Subscribing here rather than in the constructor means the handle already exists when
            // AddCall calls BeginInvoke.
            m_callHistory.NewDialedCall += OnNewDialedCall;
            m_callHistory.NewReceivedCall += OnNewReceivedCall;
            m_callHistory.NewMissedCall += OnNewMissedCall;
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_idleTimer.Dispose();
            // Unsubscribing stops the history from holding this closed form and from invoking it
            // after its handle is gone.
            m_callHistory.NewDialedCall -= OnNewDialedCall;
            m_callHistory.NewReceivedCall -= OnNewReceivedCall;
            m_callHistory.NewMissedCall -= OnNewMissedCall;
            base.OnFormClosed(e);
        }
        #endregion
    }
}
