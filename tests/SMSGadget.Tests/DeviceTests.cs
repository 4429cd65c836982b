using System;
using System.Linq;
using System.Windows.Forms;
using GsmComm.PduConverter;
using Xunit;

namespace SMSGadget.Tests
{
    public class DeviceTests
    {
        private static void AddDevice(App app, string port, string smsc = "", string pin = "")
        {
            app.Answer(dialog =>
            {
                App.Find<TextBox>(dialog, "txtPort").Text = port;
                App.Find<TextBox>(dialog, "txtSMSC").Text = smsc;
                App.Find<TextBox>(dialog, "txtPinCode").Text = pin;
                App.Click(dialog, "OK");
            });
            app.Click("AddDevice_Click");
        }

        private static ListViewItem Row(App app, string port)
        {
            var devices = app.Field<ListView>("deviceListView");
            return app.Get(() => devices.Items.Cast<ListViewItem>().Last(item => item.SubItems[10].Text == port));
        }

        private static void Select(App app, ListViewItem row)
        {
            var devices = app.Field<ListView>("deviceListView");
            app.Do(() =>
            {
                devices.SelectedItems.Clear();
                row.Selected = true;
            });
        }

        private static void QueueMessage(App app, string number, string text)
        {
            app.Do(() =>
            {
                app.Field<TextBox>("txtNumbers").Text = number;
                app.Field<RichTextBox>("txtMessage").Text = text;
            });
            app.Click("btn_OutBox_Add_Click");
        }

        [Fact]
        public void AddedDeviceIsTestedAndShowsItsDetails()
        {
            using (var modem = new Modem("/dev/ttyUSB8"))
            using (var app = new App())
            {
                AddDevice(app, modem.Port);
                ListViewItem row = Row(app, modem.Port);
                Assert.Equal(new[] { "Ready", "GSM Modem StandIn", "StandIn", "+491710760000", "85", "21" }, app.Get(() => Enumerable.Range(1, 6).Select(i => row.SubItems[i].Text).ToArray()));
                Assert.Contains("Added COM Port GSM Phone/Modem is working.", app.Messages);
                Assert.StartsWith("GSM Phone/Modem [", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[0].Text));
            }
        }

        [Fact]
        public void DeviceThatDoesNotAnswerIsNotReadyInRed()
        {
            using (new Modem("/dev/ttyUSB7", answers: false))
            using (var app = new App())
            {
                AddDevice(app, "/dev/ttyUSB7");
                ListViewItem row = Row(app, "/dev/ttyUSB7");
                Assert.Equal("Not Ready", app.Get(() => row.SubItems[1].Text));
                Assert.Equal(System.Drawing.Color.Red, app.Get(() => row.ForeColor));
                Assert.Contains("Added COM Port GSM Phone/Modem is not working.", app.Messages);
                var log = app.Field<ListView>("errorLogListView");
                Assert.Contains(app.Get(() => log.Items.Cast<ListViewItem>().Select(i => i.Text).ToList()), text => text.Contains("Device[/dev/ttyUSB7] not connected"));
            }
        }

        [Fact]
        public void EditWritesTheSmscAndKeepsThePinInBase64()
        {
            using (var modem = new Modem("/dev/ttyUSB8"))
            using (var app = new App())
            {
                AddDevice(app, modem.Port);
                ListViewItem row = Row(app, modem.Port);
                Select(app, row);
                app.Answer(dialog =>
                {
                    Assert.Equal(modem.Port, App.Find<TextBox>(dialog, "txtPort").Text);
                    App.Find<TextBox>(dialog, "txtSMSC").Text = "+447785016005";
                    App.Find<TextBox>(dialog, "txtPinCode").Text = "1234";
                    App.Click(dialog, "OK");
                });
                app.Click("EditDevice_Click");
                Assert.Equal("MTIzNA==", app.Get(() => row.SubItems[11].Text));
                Assert.Equal("+447785016005", app.Get(() => row.SubItems[4].Text));
                var comm = new GsmComm.GsmCommunication.GsmCommMain(modem.Port, 115200, 1000);
                comm.Open();
                Assert.Equal("+447785016005", comm.GetSmscAddress().Address);
                comm.Close();
            }
        }

        [Fact]
        public void StoredPinIsGivenWhenSendingStarts()
        {
            using (var modem = new Modem("/dev/ttyUSB8", "--pin 1234"))
            using (var app = new App())
            {
                AddDevice(app, modem.Port, pin: "1234");
                QueueMessage(app, "+447700900123", "PIN test");
                app.Do(() => app.Field<ListView>("deviceListView").Items.Cast<ListViewItem>().ToList().ForEach(item => item.Checked = item.SubItems[10].Text == modem.Port));
                app.Click("Send_Click");
                app.WaitFor(() => app.Field<System.Data.DataTable>("dtbSENT").Rows.Count == 1);
                Assert.Contains("PIN test", ((SmsSubmitPdu)SmsPdu.Decode(modem.Sent.Single())).UserDataText);
            }
        }

        [Fact]
        public void DeviceAskingForAPinWithoutOneIsSkipped()
        {
            using (var modem = new Modem("/dev/ttyUSB8", "--pin 1234"))
            using (var app = new App())
            {
                AddDevice(app, modem.Port);
                QueueMessage(app, "+447700900123", "PIN test");
                app.Do(() => app.Field<ListView>("deviceListView").Items.Cast<ListViewItem>().ToList().ForEach(item => item.Checked = item.SubItems[10].Text == modem.Port));
                app.Click("Send_Click");
                Assert.Contains(app.Messages, text => text.StartsWith("Password/PIN code is required for: "));
                Assert.Contains("No GSM Phone / Modem Connected", app.Messages);
                Assert.Equal(1, app.Get(() => app.Field<System.Data.DataTable>("dtbOUTBOX").Rows.Count));
                Select(app, Row(app, modem.Port));
                app.Click("OnClick_RefreshDevices");
                Assert.Equal("Selected GSM Phone/Modem is working.", app.Messages.Last());
            }
        }

        [Fact]
        public void RefreshTestsTheSelectedRowOnly()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                app.Click("OnClick_RefreshDevices");
                Assert.Equal("Please select the device row before refesh", app.Messages.Last());
                Select(app, Row(app, modem.Port));
                app.Click("OnClick_RefreshDevices");
                Assert.Equal("Selected GSM Phone/Modem is working.", app.Messages.Last());
            }
        }

        [Fact]
        public void RegistrationIsRefusedFromTheButtonAndFromTheSendQuestion()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                app.Click("Register_Click");
                Assert.NotEqual(app.Field<int>("driverWorkingResult"), app.Field<int>("initializeResult"));
                QueueMessage(app, "+447700900123", "Free");
                app.Do(() => app.Field<ListView>("deviceListView").Items.Cast<ListViewItem>().ToList().ForEach(item => item.Checked = item.SubItems[10].Text == modem.Port));
                app.Answer("Yes");
                app.Click("Send_Click");
                app.WaitFor(() => app.Field<System.Data.DataTable>("dtbSENT").Rows.Count == 1);
                Assert.NotEqual(app.Field<int>("driverWorkingResult"), app.Field<int>("initializeResult"));
                Assert.EndsWith("Sent by SMSGadget", ((SmsSubmitPdu)SmsPdu.Decode(modem.Sent.Single())).UserDataText);
            }
        }
    }
}
