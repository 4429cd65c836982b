using System.Linq;
using System.Windows.Forms;
using GsmComm.GsmCommunication;
using GsmComm.PduConverter;
using Xunit;

namespace SMSGadget.Tests
{
    public class SendTests
    {
        private static SmsSubmitPdu[] Sent(Modem modem)
        {
            return modem.Sent.Select(line => (SmsSubmitPdu)SmsPdu.Decode(line)).ToArray();
        }

        private static void Run(App app, string handler)
        {
            app.Click(handler);
            app.WaitFor(() => app.Field<int>("bq") <= 0 && app.Field<ToolStripButton>("B90AA").Enabled);
        }

        private static void SelectRow(App app, string grid, int index)
        {
            app.Do(() =>
            {
                app.Field<DataGridView>(grid).ClearSelection();
                app.Field<DataGridView>(grid).Rows[index].Selected = true;
            });
        }

        private static string[] Log(App app)
        {
            return app.Get(() => app.Field<ListView>("statusListView").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray());
        }

        [Fact]
        public void SendDeliversEveryKindAndMovesTheRowsToSent()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                var encoding = app.Field<ToolStripComboBox>("cboEncoding");
                var flash = app.Field<ToolStripButton>("btnNormalSMS");
                app.AddContact("Alice", "01711111111");
                app.QueueMessage("01711111111", "Plain text");
                app.Do(() => encoding.SelectedIndex = 2);
                app.QueueMessage("01722222222", "Привет");
                app.Do(() =>
                {
                    encoding.SelectedIndex = 0;
                    flash.Checked = true;
                });
                app.QueueMessage("01733333333", "Flash text");
                app.Do(() => flash.Checked = false);
                string longText = string.Concat(Enumerable.Repeat("0123456789", 20));
                app.QueueMessage("01744444444", longText);

                Run(app, "Send_Click");
                Assert.Contains(app.Messages, text => text.StartsWith("You are using free version"));
                SmsSubmitPdu[] sent = Sent(modem);
                Assert.Equal(new[] { "01711111111", "01722222222", "01733333333", "01744444444", "01744444444" }, sent.Select(pdu => pdu.DestinationAddress));
                Assert.Equal(new byte[] { 0, 8, 0x10, 0, 0 }, sent.Select(pdu => pdu.DataCodingScheme));
                Assert.StartsWith("Plain text", sent[0].UserDataText);
                Assert.StartsWith("Привет", sent[1].UserDataText);
                Assert.StartsWith(longText, sent[3].UserDataText + sent[4].UserDataText);
                Assert.All(new[] { sent[0], sent[1], sent[2], sent[4] }, pdu => Assert.EndsWith("Sent by SMSGadget", pdu.UserDataText));

                Assert.Empty(app.Rows("dtbOUTBOX"));
                var rows = app.Rows("dtbSENT");
                Assert.Equal(new[] { "01711111111", "01722222222", "01733333333", "01744444444" }, rows.Select(row => row[0]));
                Assert.All(rows, row => Assert.Equal("Sent", row[6]));
                Assert.Equal("1", app.Rows("_tblAllContacts")[0][9]);
                Assert.NotEqual("", app.Rows("_tblAllContacts")[0][8]);
                Assert.Equal(100, app.Get(() => app.Field<ToolStripProgressBar>("progressBar").Value));
                Assert.False(app.Get(() => app.Field<ToolStripButton>("stopTransmissionButton").Enabled));
                Assert.Equal("Sent [4]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[6].Text.Trim()));
            }
        }

        [Theory]
        [InlineData(2, 1)]
        [InlineData(1, 0)]
        public void ModemErrorMarksTheRowAndIsRetriedAsSet(int retries, int delivered)
        {
            using (var modem = new Modem(options: "--fail-sends 1"))
            using (var app = new App("setSMSRetry=" + retries))
            {
                app.QueueMessage("01711111111", "Retry");
                Run(app, "Send_Click");
                Assert.Equal(delivered, modem.Sent.Length);
                Assert.Equal("Error Sending", app.Rows("dtbSENT").Single()[6]);
                Assert.Contains(Log(app), line => line.Contains("Sending Expception") && line.Contains("ERROR: 38"));
            }
        }

        [Fact]
        public void ErrorLimitStopsTheSendingThread()
        {
            using (var modem = new Modem(options: "--fail-sends 10"))
            using (var app = new App("setErrorcheck=True", "setErrorCount=2"))
            {
                app.QueueMessage("01711111111;01722222222;01733333333", "Limit");
                Run(app, "Send_Click");
                Assert.Equal(2, app.Rows("dtbSENT").Length);
                Assert.Equal("01733333333", app.Rows("dtbOUTBOX").Single()[0]);
                Assert.Contains(Log(app), line => line.Contains("Stopped sending thread on reaching error count limit: [2]"));
            }
        }

        [Fact]
        public void StopEndsSendingAfterTheCurrentRow()
        {
            using (var modem = new Modem())
            using (var app = new App("setNumberOfSMS=1", "setPauseTime=2"))
            {
                app.QueueMessage("01711111111;01722222222;01733333333", "Stop");
                app.Click("Send_Click");
                app.WaitFor(() => app.Field<System.Data.DataTable>("dtbSENT").Rows.Count >= 1);
                app.Click("Stop_Click");
                app.WaitFor(() => Log(app).Any(line => line.Contains("User has stopped message sending")));
                Assert.Equal(2, modem.Sent.Length);
                Assert.Equal("01733333333", app.Rows("dtbOUTBOX").Single()[0]);
            }
        }

        [Fact]
        public void ReceiveFillsTheInboxThenDeletesAndRepliesAsSet()
        {
            using (var modem = new Modem())
            using (var app = new App("setAutoDel=True", "setAutoReply=True", "setAutoReplyMsg=Thanks"))
            {
                Run(app, "Receive_Click");
                var rows = app.Rows("dtbINBOX");
                Assert.Equal(new[] { "+447700900123", "01701234567", "InfoSMS" }, rows.Select(row => row[0]));
                Assert.Equal("Hi! The meeting moved to 10:30 @ room 4. Bring 2 copies, £5 for lunch.", rows[0][1]);
                Assert.Equal("Your code is 4711 [valid 5 min]. Fee: 0,00 € {no reply}", rows[2][1]);
                Assert.Equal("2025-11-03 08:15:42", rows[0][2]);
                Assert.Equal("Inbox [3]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[4].Text.Trim()));

                SmsSubmitPdu[] replies = Sent(modem);
                Assert.Equal(new[] { "+447700900123", "01701234567" }, replies.Take(2).Select(pdu => pdu.DestinationAddress));
                Assert.All(replies, pdu => Assert.StartsWith("Thanks", pdu.UserDataText));
                var comm = new GsmCommMain(modem.Port, 115200, 1000);
                comm.Open();
                Assert.Empty(comm.ReadMessages(PhoneMessageStatus.All, "SM"));
                Assert.Empty(comm.ReadMessages(PhoneMessageStatus.All, "ME"));
                comm.Close();
            }
        }

        [Fact]
        public void SendAndReceiveDoesBoth()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                app.QueueMessage("01711111111", "Both");
                Run(app, "SendReceive_Click");
                Assert.Single(modem.Sent);
                Assert.Single(app.Rows("dtbSENT"));
                Assert.Equal(3, app.Rows("dtbINBOX").Length);
            }
        }

        [Fact]
        public void OutboxSentAndInboxRowsAreResentRepliedAndDeleted()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                var composer = new[] { "txtSubject", "txtMessage", "txtNumbers" };
                app.Type("txtSubject", "Subject");
                app.Do(() => app.Field<ToolStripButton>("btnNormalSMS").Checked = true);
                app.QueueMessage("01711111111;01722222222", "Resend me");
                app.Do(() => app.Field<ToolStripButton>("btnNormalSMS").Checked = false);
                SelectRow(app, "dgvOUTBOX", 0);
                app.Click("mnuResend_Click");
                Assert.Equal(new[] { "Subject", "Resend me", "True" }, app.Get(() => new[] { app.Field<TextBox>("txtSubject").Text, app.Field<RichTextBox>("txtMessage").Text, app.Field<ToolStripButton>("btnNormalSMS").Checked.ToString() }));
                SelectRow(app, "dgvOUTBOX", 0);
                app.Answer("Yes");
                app.Click("mnuDelete_Outbox_Click");
                Assert.Equal("01722222222", app.Rows("dtbOUTBOX").Single()[0]);

                Run(app, "SendReceive_Click");
                SelectRow(app, "dgvSENT", 0);
                app.Type("txtMessage", "");
                app.Click("mnuResend_Sent_Click");
                Assert.Equal("Resend me", app.Get(() => app.Field<RichTextBox>("txtMessage").Text));
                SelectRow(app, "dgvSENT", 0);
                app.Answer("Yes");
                app.Click("mnuDelete_Sent_Click");
                Assert.Empty(app.Rows("dtbSENT"));

                SelectRow(app, "dgvINBOX", 1);
                app.Click("mnuReply_Click");
                Assert.Equal(new[] { "01701234567", "Привет! Как дела? 你好 👋" }, app.Get(() => new[] { app.Field<TextBox>("txtNumbers").Text, app.Field<RichTextBox>("txtMessage").Text }));
                SelectRow(app, "dgvINBOX", 1);
                app.Answer("Yes");
                app.Click("mnuDelete_Inbox_Click");
                Assert.Equal(new[] { "+447700900123", "InfoSMS" }, app.Rows("dtbINBOX").Select(row => row[0]));
            }
        }
    }
}
