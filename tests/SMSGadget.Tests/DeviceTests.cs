/*
 * Tests the device list with a Modem object that takes a port and an option string. They check
 * readiness and details after a device is added, the red "Not Ready" state, port scanning, SMSC
 * and PIN edits, PIN-locked devices, and what happens to the registration state when sending. Rows
 * are found by port through app.Row. Sent messages are read back by decoding modem.Sent with
 * GsmComm's SmsPdu.Decode as SmsSubmitPdu and checking UserDataText. A test that checks what was
 * sent first calls WaitForThreads, so modem.Sent holds what the send produced.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GsmComm.PduConverter;
using Xunit;

namespace SMSGadget.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void AddedDeviceIsTestedAndShowsItsDetails()
        {
            // The --smsc option sets the address that the row is expected to show in column 4.
            using (var modem = new Modem("/dev/ttyUSB8", "--smsc +447785016005"))
            using (var app = new App())
            {
                app.AddDevice(modem.Port);
                ListViewItem row = app.Row(modem.Port);
                // Columns 1 to 4 hold the status, two identity values taken from the modem, and
                // the SMSC address.
                Assert.Equal(new[] { "Ready", "GSM Modem StandIn", "StandIn", "+447785016005" }, app.Get(() => Enumerable.Range(1, 4).Select(i => row.SubItems[i].Text).ToArray()));
                Assert.Contains("Added COM Port GSM Phone/Modem is working.", app.Messages);
                Assert.StartsWith("GSM Phone/Modem [", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[0].Text));
            }
        }

        [Fact]
        public void DeviceThatDoesNotAnswerIsNotReadyInRed()
        {
            // This modem is set not to answer, so the added device fails its test.
            using (new Modem("/dev/ttyUSB7", answers: false))
            using (var app = new App())
            {
                app.AddDevice("/dev/ttyUSB7");
                ListViewItem row = app.Row("/dev/ttyUSB7");
                Assert.Equal("Not Ready", app.Get(() => row.SubItems[1].Text));
                Assert.Equal(System.Drawing.Color.Red, app.Get(() => row.ForeColor));
                Assert.Contains("Added COM Port GSM Phone/Modem is not working.", app.Messages);
                var log = app.Field<ListView>("errorLogListView");
                // The error log records the failure with the port's name in its text.
                Assert.Contains(app.Get(() => log.Items.Cast<ListViewItem>().Select(i => i.Text).ToList()), text => text.Contains("Device[/dev/ttyUSB7] not connected"));
            }
        }

        [Fact]
        public void ScanPortsListsAPortAttachedAfterTheStart()
        {
            // The App is created before the Modem, so the port exists only after start-up and can
            // be listed only by Scan Ports.
            using (var app = new App())
            using (var modem = new Modem("/dev/ttyUSB6"))
            {
                app.Press(App.Devices, "Scan Ports");
                var devices = app.Field<ListView>("deviceListView");
                Assert.Equal("Ready", app.Get(() => app.Row(modem.Port).SubItems[1].Text));
                int ready = app.Get(() => devices.Items.Cast<ListViewItem>().Count(item => item.SubItems[1].Text == "Ready"));
                // Node 0 of the tree shows the number of ready devices over the total number of
                // rows.
                Assert.Equal("GSM Phone/Modem [" + ready + "/" + app.Get(() => devices.Items.Count) + "]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[0].Text.Trim()));
            }
        }

        [Fact]
        public void EditWritesTheSmscAndKeepsThePinInBase64()
        {
            using (var modem = new Modem("/dev/ttyUSB8"))
            using (var app = new App())
            {
                app.AddDevice(modem.Port);
                ListViewItem row = app.Row(modem.Port);
                // The row is selected because Edit Device works on the selected device. The dialog
                // opens with that row's port filled in.
                app.Select(row);
                app.Answer(dialog =>
                {
                    Assert.Equal(modem.Port, App.Find<TextBox>(dialog, "txtPort").Text);
                    App.Find<TextBox>(dialog, "txtSMSC").Text = "+447785016005";
                    App.Find<TextBox>(dialog, "txtPinCode").Text = "1234";
                    App.Click(dialog, "OK");
                });
                app.Press(App.Devices, "Edit Device");
                // Column 11 holds the stored PIN as exactly this encoded string, not the "1234"
                // that was typed.
                Assert.Equal("MTIzNA==", app.Get(() => row.SubItems[11].Text));
                // The column shows the address the phone answers after it was written.
                Assert.Equal("+447785016005", app.Get(() => row.SubItems[4].Text));
            }
        }

        [Fact]
        public void DeviceAskingForAPinIsSkippedUntilItsPinIsStored()
        {
            using (var modem = new Modem("/dev/ttyUSB8", "--pin 1234"))
            using (var app = new App())
            {
                app.AddDevice(modem.Port);
                // The first send has no stored PIN. The device is skipped with a PIN message, no
                // device is left to send, and the one outbox row stays queued.
                app.QueueMessage("+447700900123", "PIN test");
                app.CheckOnly(modem.Port);
                app.Press(App.Outbox, "Send");
                Assert.Contains(app.Messages, text => text.StartsWith("Password/PIN code is required for: "));
                Assert.Contains("No GSM Phone / Modem Connected", app.Messages);
                Assert.Equal(1, app.Get(() => app.Field<System.Data.DataTable>("dtbOUTBOX").Rows.Count));

                // The skipped device's port was closed, so it opens again.
                app.Select(app.Row(modem.Port));
                app.Answer(dialog =>
                {
                    App.Find<TextBox>(dialog, "txtPinCode").Text = "1234";
                    App.Click(dialog, "OK");
                });
                // After the PIN is stored through Edit Device, the same send succeeds.
                app.Press(App.Devices, "Edit Device");
                app.CheckOnly(modem.Port);
                app.Press(App.Outbox, "Send");
                app.WaitForThreads();
                // Single requires exactly one PDU to have been sent, and its decoded text contains
                // the queued message.
                Assert.Contains("PIN test", ((SmsSubmitPdu)SmsPdu.Decode(modem.Sent.Single())).UserDataText);
            }
        }

        [Fact]
        public void TestSelectedTestsTheSelectedRowOnly()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                // With no row selected, Test Selected answers with the message below, spelled as
                // the application shows it.
                app.Do(() => app.Field<ListView>("deviceListView").SelectedItems.Clear());
                app.Press(App.Devices, "Test Selected");
                Assert.Equal("Please select the device row before refesh", app.Messages.Last());
                app.Select(app.Row(modem.Port));
                app.Press(App.Devices, "Test Selected");
                Assert.Equal("Selected GSM Phone/Modem is working.", app.Messages.Last());
            }
        }

        [Fact]
        public void RegistrationIsRefusedFromTheButtonAndFromTheSendQuestion()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                // The two private int fields are expected to stay unequal after Register, and
                // again after sending.
                app.Press(App.Outbox, "Register");
                Assert.NotEqual(app.Field<int>("driverWorkingResult"), app.Field<int>("initializeResult"));
                app.QueueMessage("+447700900123", "Free");
                app.CheckOnly(modem.Port);
                // The Yes answer is queued for the question the Send press raises.
                app.Answer("Yes");
                app.Press(App.Outbox, "Send");
                app.WaitForThreads();
                Assert.NotEqual(app.Field<int>("driverWorkingResult"), app.Field<int>("initializeResult"));
                // The sent text ends with the "Sent by SMSGadget" suffix.
                Assert.EndsWith("Sent by SMSGadget", ((SmsSubmitPdu)SmsPdu.Decode(modem.Sent.Single())).UserDataText);
            }
        }
    }
}
