/*
 * Tests that drive sending, receiving and the row commands of the outbox, sent and inbox panels
 * against a Modem. Each PDU the modem recorded is decoded with GsmComm's PduConverter so that
 * destinations, data coding schemes and text can be checked. Run ticks only the test's device,
 * presses an outbox button and waits for the worker threads. SelectRow shows a panel and selects
 * one grid row for Resend, Reply and Delete, and Log reads the status list. Settings are handed to
 * App as name=value strings to set retries, error limits, pacing and auto-reply for each case.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GsmComm.PduConverter;
using Xunit;

namespace SMSGadget.Tests
{
    public class SendTests
    {
        private static SmsSubmitPdu[] Sent(Modem modem)
        {
            // Each recorded line is decoded and cast to SmsSubmitPdu; each part of a long message
            // is its own entry, so one queued row can yield two.
            return modem.Sent.Select(line => (SmsSubmitPdu)SmsPdu.Decode(line)).ToArray();
        }

        /// <summary>Ticks the test's own device only, clicks the outbox button and waits for the thread.</summary>
        private static void Run(App app, Modem modem, string button)
        {
            app.CheckOnly(modem.Port);
            app.Press(App.Outbox, button);
            app.WaitForThreads();
        }

        private static void SelectRow(App app, int node, string grid, int index)
        {
            app.Show(node);
            app.Do(() =>
            {
                // Clearing first makes the selected row the only one the row command acts on.
                app.Field<DataGridView>(grid).ClearSelection();
                app.Field<DataGridView>(grid).Rows[index].Selected = true;
            });
        }

        private static string[] Log(App app)
        {
            // The status list of the outbox panel, as opposed to errorLogListView, which collects
            // events.
            return app.Get(() => app.Field<ListView>("statusListView").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray());
        }

        [Fact]
        public void SendDeliversEveryKindAndMovesTheRowsToSent()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                var encoding = app.Field<ToolStripComboBox>("cboEncoding");
                // Ticking btnNormalSMS sends flash messages, as the 0x10 coding scheme checked
                // below shows.
                var flash = app.Field<ToolStripButton>("btnNormalSMS");
                app.AddContact("Alice", "01711111111");
                // A send count the user emptied in the grid counts from zero.
                app.Do(() => app.Field<System.Data.DataTable>("_tblAllContacts").Rows[0][9] = "");
                app.QueueMessage("01711111111", "Plain text");
                // Index 2 gives UCS2 coding, scheme 8, for the next two messages.
                app.Do(() => encoding.SelectedIndex = 2);
                app.QueueMessage("01722222222", "Привет");
                // Sixty characters fit one UCS2 message, but the signature line appended when
                // sending takes the text past 70, so it goes in two parts.
                string longUnicode = new string('Ж', 60);
                app.QueueMessage("01755555555", longUnicode);
                app.Do(() =>
                {
                    // Index 0 gives scheme 0 again, and flash turns it into 0x10 for the next
                    // message only.
                    encoding.SelectedIndex = 0;
                    flash.Checked = true;
                });
                app.QueueMessage("01733333333", "Flash text");
                app.Do(() => flash.Checked = false);
                // Two hundred characters exceed one 7-bit message of 160, so this row is sent in
                // two parts with scheme 0.
                string longText = string.Concat(Enumerable.Repeat("0123456789", 20));
                app.QueueMessage("01744444444", longText);

                Run(app, modem, "Send");
                // A free-version notice is shown during the send.
                Assert.Contains(app.Messages, text => text.StartsWith("You are using free version"));
                SmsSubmitPdu[] sent = Sent(modem);
                // Seven PDUs for five rows: the long UCS2 row and the long text row each go twice,
                // in outbox order.
                Assert.Equal(new[] { "01711111111", "01722222222", "01755555555", "01755555555", "01733333333", "01744444444", "01744444444" }, sent.Select(pdu => pdu.DestinationAddress));
                Assert.Equal(new byte[] { 0, 8, 8, 8, 0x10, 0, 0 }, sent.Select(pdu => pdu.DataCodingScheme));
                Assert.StartsWith("Plain text", sent[0].UserDataText);
                Assert.StartsWith("Привет", sent[1].UserDataText);
                // UCS2 text over 70 characters goes in parts.
                Assert.Equal(longUnicode + Environment.NewLine + "Sent by SMSGadget", sent[2].UserDataText + sent[3].UserDataText);
                // StartsWith, because the last part also carries the signature.
                Assert.StartsWith(longText, sent[5].UserDataText + sent[6].UserDataText);
                // The signature ends each single-part message and the last part of the long text;
                // the long UCS2 pair is checked whole above.
                Assert.All(new[] { sent[0], sent[1], sent[4], sent[6] }, pdu => Assert.EndsWith("Sent by SMSGadget", pdu.UserDataText));

                Assert.Empty(app.Rows("dtbOUTBOX"));
                var rows = app.Rows("dtbSENT");
                // Sent holds one row per recipient, not one per part.
                Assert.Equal(new[] { "01711111111", "01722222222", "01755555555", "01733333333", "01744444444" }, rows.Select(row => row[0]));
                Assert.All(rows, row => Assert.Equal("Sent", row[6]));
                Assert.Equal("1", app.Rows("_tblAllContacts")[0][9]);
                // Column 8 of the contact is filled by the send.
                Assert.NotEqual("", app.Rows("_tblAllContacts")[0][8]);
                // The run ends with the progress bar full and the stop button disabled.
                Assert.Equal(100, app.Get(() => app.Field<ToolStripProgressBar>("progressBar").Value));
                Assert.False(app.Get(() => app.Field<ToolStripButton>("stopTransmissionButton").Enabled));
                Assert.Equal("Sent [5]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[6].Text.Trim()));
            }
        }

        /// <summary>
        /// The modem fails the first send: with two retries the second attempt delivers one PDU,
        /// with one there is no second attempt. Either way the sent row is marked Error Sending.
        /// </summary>
        [Theory]
        [InlineData(2, 1)]
        [InlineData(1, 0)]
        public void ModemErrorMarksTheRowAndIsRetriedAsSet(int retries, int delivered)
        {
            using (var modem = new Modem(options: "--fail-sends 1"))
            using (var app = new App("setSMSRetry=" + retries))
            {
                app.QueueMessage("01711111111", "Retry");
                Run(app, modem, "Send");
                Assert.Equal(delivered, modem.Sent.Length);
                Assert.Equal("Error Sending", app.Rows("dtbSENT").Single()[6]);
                // The log text is matched as the code spells it, together with the modem's error
                // code.
                Assert.Contains(Log(app), line => line.Contains("Sending Expception") && line.Contains("ERROR: 38"));
            }
        }

        [Fact]
        public void ErrorLimitStopsTheSendingThread()
        {
            // Every send fails; with the error limit at 2 the thread stops after two errors, so
            // two rows move to Sent and the third stays in the outbox.
            using (var modem = new Modem(options: "--fail-sends 10"))
            using (var app = new App("setErrorcheck=True", "setErrorCount=2"))
            {
                app.QueueMessage("01711111111;01722222222;01733333333", "Limit");
                Run(app, modem, "Send");
                Assert.Equal(2, app.Rows("dtbSENT").Length);
                Assert.Equal("01733333333", app.Rows("dtbOUTBOX").Single()[0]);
                Assert.Contains(Log(app), line => line.Contains("Stopped sending thread on reaching error count limit: [2]"));
            }
        }

        [Fact]
        public void StopEndsSendingAfterTheCurrentRow()
        {
            // These two settings pace the run, so Stop arrives while rows are still queued.
            using (var modem = new Modem())
            using (var app = new App("setNumberOfSMS=1", "setPauseTime=2"))
            {
                app.QueueMessage("01711111111;01722222222;01733333333", "Stop");
                app.CheckOnly(modem.Port);
                app.Press(App.Outbox, "Send");
                // Waits for the first row to reach Sent before pressing Stop.
                app.WaitFor(() => app.Field<System.Data.DataTable>("dtbSENT").Rows.Count >= 1);
                app.Press(App.Outbox, "Stop");
                app.WaitForThreads();
                Assert.Contains(Log(app), line => line.Contains("User has stopped message sending"));
                // Two PDUs: the row in progress when Stop was pressed still finishes, and the
                // third recipient stays in the outbox.
                Assert.Equal(2, modem.Sent.Length);
                Assert.Equal("01733333333", app.Rows("dtbOUTBOX").Single()[0]);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReceiveFillsTheInboxThenDeletesAndRepliesAsSet(bool unicode)
        {
            // A 60-character UCS2 reply plus the signature line passes 70 characters and goes in
            // two parts, like the long UCS2 text in the send test.
            string reply = unicode ? new string('Ж', 60) : "Thanks";
            using (var modem = new Modem())
            using (var app = new App("setAutoDel=True", "setAutoReply=True", "setAutoReplyMsg=" + reply, "setAutoReplyUnicode=" + unicode))
            {
                Run(app, modem, "Receive");
                var rows = app.Rows("dtbINBOX");
                Assert.Equal(new[] { "+447700900123", "01701234567", "InfoSMS" }, rows.Select(row => row[0]));
                // The texts contain the GSM extension characters such as [ ] { } and the euro
                // sign, so they check that decoding keeps them.
                Assert.Equal("Hi! The meeting moved to 10:30 @ room 4. Bring 2 copies, £5 for lunch.", rows[0][1]);
                Assert.Equal("Your code is 4711 [valid 5 min]. Fee: 0,00 € {no reply}", rows[2][1]);
                // Column 2 holds the received time as year-month-day hour:minute:second.
                Assert.Equal("2025-11-03 08:15:42", rows[0][2]);
                Assert.Equal("Inbox [3]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[4].Text.Trim()));

                SmsSubmitPdu[] replies = Sent(modem);
                if (unicode)
                {
                    // A UCS2 reply over 70 characters goes in parts.
                    Assert.Equal(new[] { "+447700900123", "+447700900123", "01701234567", "01701234567" }, replies.Take(4).Select(pdu => pdu.DestinationAddress));
                    Assert.Equal(reply + Environment.NewLine + "Sent by SMSGadget", replies[0].UserDataText + replies[1].UserDataText);
                    // Every reply, not just the first, uses UCS2 scheme 8.
                    Assert.All(replies, pdu => Assert.Equal(8, pdu.DataCodingScheme));
                }
                else
                {
                    // A plain reply fits one message, so each sender gets one PDU.
                    Assert.Equal(new[] { "+447700900123", "01701234567" }, replies.Take(2).Select(pdu => pdu.DestinationAddress));
                    Assert.All(replies, pdu => Assert.StartsWith("Thanks", pdu.UserDataText));
                }

                // Deleted from the phone: receiving again brings nothing new.
                Run(app, modem, "Receive");
                // Still three rows, so nothing new was received and nothing was added twice.
                Assert.Equal(3, app.Rows("dtbINBOX").Length);
            }
        }

        [Theory]
        [InlineData("Send")]
        [InlineData("Send & Receive")]
        public void ADeviceLostWhileSendingEndsItsOwnThreadOnly(string button)
        {
            // Both modems are ticked; the first is disposed in the middle of the run.
            using (var lost = new Modem())
            using (var other = new Modem("/dev/ttyUSB8"))
            using (var app = new App("setNumberOfSMS=1", "setPauseTime=2"))
            {
                app.QueueMessage("01711111111;01722222222;01733333333;01744444444;01755555555;01766666666", "Lost");
                // Ticks exactly the two test ports, matched on sub-item 10.
                app.Do(() => app.Field<ListView>("deviceListView").Items.Cast<ListViewItem>().ToList().ForEach(item => item.Checked = item.SubItems[10].Text == lost.Port || item.SubItems[10].Text == other.Port));
                app.Press(App.Outbox, button);
                // Waits until the lost modem has taken a message, so it goes away while its thread
                // is sending.
                app.WaitFor(() => lost.Sent.Length > 0);
                lost.Dispose();
                app.WaitFor(() => Log(app).Any(line => line.Contains("Exception occurred while sending message")));
                // Gives the app time to react to the failure before checking that sending still
                // shows as running.
                System.Threading.Thread.Sleep(500);
                // The other device still sends, so sending is not shown as finished.
                Assert.True(app.Get(() => app.Field<ToolStripButton>("stopTransmissionButton").Enabled));
                Assert.NotEmpty(app.Rows("dtbOUTBOX"));
                // The remaining rows all go through the other device.
                app.WaitFor(() => app.Rows("dtbOUTBOX").Length == 0, 60);
                app.WaitFor(() => !app.Field<ToolStripButton>("stopTransmissionButton").Enabled);
                // All six rows end in Sent.
                Assert.Equal(6, app.Rows("dtbSENT").Length);
            }
        }

        [Fact]
        public void SendAndReceiveDoesBoth()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                app.QueueMessage("01711111111", "Both");
                Run(app, modem, "Send & Receive");
                // One PDU sent and three inbox rows show a single press both sent and received.
                Assert.Single(modem.Sent);
                Assert.Single(app.Rows("dtbSENT"));
                Assert.Equal(3, app.Rows("dtbINBOX").Length);
            }
        }

        [Fact]
        public void OutboxRowIsResentToTheComposerAndDeleted()
        {
            using (new Modem())
            using (var app = new App())
            {
                // Subject and flash are set while queueing and flash is then unticked, so Resend
                // must restore both from the row.
                app.Type("txtSubject", "Subject");
                app.Do(() => app.Field<ToolStripButton>("btnNormalSMS").Checked = true);
                app.QueueMessage("01711111111;01722222222", "Resend me");
                app.Do(() => app.Field<ToolStripButton>("btnNormalSMS").Checked = false);
                SelectRow(app, App.Outbox, "dgvOUTBOX", 0);
                app.Press(App.Outbox, "Resend");
                Assert.Equal(new[] { "Subject", "Resend me", "True" }, app.Get(() => new[] { app.Field<TextBox>("txtSubject").Text, app.Field<RichTextBox>("txtMessage").Text, app.Field<ToolStripButton>("btnNormalSMS").Checked.ToString() }));
                SelectRow(app, App.Outbox, "dgvOUTBOX", 0);
                // Yes answers the delete confirmation.
                app.Answer("Yes");
                app.Press(App.Outbox, "Delete");
                // Only the selected first recipient's row is deleted.
                Assert.Equal("01722222222", app.Rows("dtbOUTBOX").Single()[0]);
            }
        }

        [Fact]
        public void SentRowIsResentToTheComposerAndDeleted()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                app.QueueMessage("01711111111", "Resend me");
                Run(app, modem, "Send");
                SelectRow(app, App.Sent, "dgvSENT", 0);
                app.Press(App.Sent, "Resend");
                Assert.Equal("Resend me", app.Get(() => app.Field<RichTextBox>("txtMessage").Text));
                SelectRow(app, App.Sent, "dgvSENT", 0);
                app.Answer("Yes");
                app.Press(App.Sent, "Delete");
                Assert.Empty(app.Rows("dtbSENT"));
            }
        }

        [Fact]
        public void InboxRowIsRepliedToAndDeleted()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                Run(app, modem, "Receive");
                // Row 1 is the second received message; Reply puts its sender in the number box
                // and its text in the message box.
                SelectRow(app, App.Inbox, "dgvINBOX", 1);
                app.Press(App.Inbox, "Reply");
                Assert.Equal(new[] { "01701234567", "Привет! Как дела? 你好 👋" }, app.Get(() => new[] { app.Field<TextBox>("txtNumbers").Text, app.Field<RichTextBox>("txtMessage").Text }));
                SelectRow(app, App.Inbox, "dgvINBOX", 1);
                app.Answer("Yes");
                app.Press(App.Inbox, "Delete");
                // The first and third messages stay.
                Assert.Equal(new[] { "+447700900123", "InfoSMS" }, app.Rows("dtbINBOX").Select(row => row[0]));
            }
        }

        [Fact]
        public void SendIsRefusedWithoutADeviceATickOrAMessageAndTheRefusalsAreLogged()
        {
            // The path as WriteLog makes it.
            string logFile = AppDomain.CurrentDomain.BaseDirectory + "Logs/" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            // The daily log file may already hold lines, so only lines written after this count
            // are checked.
            int before = File.Exists(logFile) ? File.ReadAllLines(logFile).Length : 0;
            using (var modem = new Modem())
            using (var app = new App())
            {
                var events = app.Field<ListView>("errorLogListView");
                // New / Close empties the device list, which gives the first refusal.
                app.Menu("New / Close Project");
                app.Press(App.Outbox, "Send");
                // The refusal texts are matched as the code spells them.
                Assert.Contains(app.Get(() => events.Items.Cast<ListViewItem>().Select(item => item.Text).ToList()), line => line.EndsWith("Not phone/Modem is attached with the system. Please attach the phone/modem to send and receive message."));

                app.AddDevice(modem.Port);
                // An empty port matches no device, so nothing is ticked.
                app.CheckOnly("");
                app.Press(App.Outbox, "Send");
                Assert.Contains(app.Get(() => events.Items.Cast<ListViewItem>().Select(item => item.Text).ToList()), line => line.EndsWith("Please select the GSM Phone/Modem from the list you want to use to send/receive message."));

                app.CheckOnly(modem.Port);
                app.Press(App.Outbox, "Send");
                // With a device ticked, the empty-outbox refusal goes to the status log.
                Assert.Contains(Log(app), line => line.EndsWith("There is no message in the outbox to Send."));
                Assert.Empty(modem.Sent);
            }
            string[] logged = File.ReadAllLines(logFile).Skip(before).ToArray();
            // Each logged line carries a level tag: no device and empty outbox are errors, a
            // missing tick is a warning.
            Assert.Contains(logged, line => line.Contains("][ERROR]  Not phone/Modem is attached"));
            Assert.Contains(logged, line => line.Contains("][WARNING]  Please select the GSM Phone/Modem"));
            Assert.Contains(logged, line => line.Contains("][ERROR]  There is no message in the outbox to Send."));
        }

        [Fact]
        public void NewMessageClearsTheLogOfTheVisiblePanel()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                var events = app.Field<ListView>("errorLogListView");
                app.CheckOnly(modem.Port);
                // Send with an empty outbox writes to both the status log and the event list.
                app.Press(App.Outbox, "Send");
                Assert.NotEmpty(Log(app));
                app.Show(App.Devices);
                Assert.NotEqual(0, app.Get(() => events.Items.Count));
                // With the devices panel visible, the menu item clears only the event list and the
                // status log keeps its lines.
                app.Menu("New Message (clear log)");
                Assert.Equal(0, app.Get(() => events.Items.Count));
                Assert.NotEmpty(Log(app));
                app.Show(App.Outbox);
                // With the outbox panel visible, the same item clears the status log.
                app.Menu("New Message (clear log)");
                Assert.Empty(Log(app));
            }
        }
    }
}
