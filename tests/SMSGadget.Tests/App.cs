using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SMSGadget.Tests
{
    /// <summary>
    /// The modem stand-in joined to a pseudo-terminal at a serial-port path by socat.
    /// </summary>
    internal sealed class Modem : IDisposable
    {
        public readonly string Port;
        public readonly string SentFile = Path.GetTempFileName();
        private readonly Process socat;

        /// <summary>The modem with these options; with answers false, a port where nothing answers.</summary>
        public Modem(string port = "/dev/ttyUSB9", string options = "", bool answers = true)
        {
            Port = port;
            string modem = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modem.exe");
            string messages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "messages.txt");
            string program = answers ? "EXEC:\"" + ("mono " + modem + " --messages " + messages + " --sent " + SentFile + " " + options).TrimEnd() : "SYSTEM:\"cat >/dev/null";
            socat = Process.Start(new ProcessStartInfo("socat", "PTY,raw,echo=0,link=" + port + " " + program + "\"") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(port); i++)
            {
                Thread.Sleep(50);
            }
        }

        public string[] Sent
        {
            get { return File.ReadAllLines(SentFile); }
        }

        public void Dispose()
        {
            // Terminated, not killed, socat removes its link and ends the modem.
            Process.Start("kill", socat.Id.ToString()).WaitForExit();
            socat.WaitForExit();
            File.Delete(SentFile);
        }
    }

    /// <summary>
    /// The main window as Main creates it, on the UI thread. Handlers are called on that thread;
    /// the dialogs and message boxes they open are answered from the queue, or closed with OK/No/Cancel.
    /// </summary>
    internal sealed class App : IDisposable
    {
        // The navigation tree's nodes, each showing its panel.
        public const int Devices = 0, Composer = 1, Contacts = 2, Groups = 3, Inbox = 4, Outbox = 5, Sent = 6;

        public readonly List<string> Messages = new List<string>();
        public SMSGadget Form;
        private readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();

        /// <summary>Starts with these settings (name=value lines) over the tests' defaults.</summary>
        public App(params string[] settings) : this(false)
        {
            File.WriteAllLines(SettingsFile, new[] { "setTryConnectionTimeout=1000", "setProjectSaveType=0" }.Concat(settings));
            Start();
        }

        /// <summary>Starts again with the settings the last run kept.</summary>
        public App(bool restart)
        {
            if (restart)
            {
                Start();
            }
        }

        public static string SettingsFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.txt"); }
        }

        /// <summary>
        /// One UI thread serves every window of the test run, as in the program: Mono's WinForms
        /// synchronization context (which brings BackgroundWorker's completion back) is bound to the
        /// first thread that makes one.
        /// </summary>
        private static Control uiThread;

        private void Start()
        {
            if (uiThread == null)
            {
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    uiThread = new Control();
                    uiThread.CreateControl();
                    ready.Set();
                    Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
            var shown = new ManualResetEvent(false);
            uiThread.BeginInvoke((MethodInvoker)delegate
            {
                Form = new SMSGadget();
                Form.Shown += (s, e) => shown.Set();
                Form.Show();
            });
            while (Form == null || !Form.IsHandleCreated)
            {
                Thread.Sleep(20);
            }
            Pump(shown);
        }

        /// <summary>The next dialog or message box is answered by this action.</summary>
        public void Answer(Action<Form> answer)
        {
            answers.Enqueue(answer);
        }

        /// <summary>The next message box is answered with the button of this text.</summary>
        public void Answer(string button)
        {
            Answer(dialog => Click(dialog, button));
        }

        /// <summary>
        /// Shows the node's panel, as the user selects it in the tree, and clicks the button, check
        /// box or tool strip item of this text there; the form's own wiring raises the handler.
        /// </summary>
        public void Press(int node, string text)
        {
            Do(() =>
            {
                Show(node);
                Panel panel = Field<List<Panel>>("contentPanels").Single(p => p.Visible);
                var button = Find<ButtonBase>(panel, b => b.Text == text);
                if (button is Button)
                {
                    ((Button)button).PerformClick();
                }
                else if (button != null)
                {
                    // A check box has no PerformClick: its OnClick ticks it and raises Click.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
                }
                else
                {
                    Item(Controls(panel).OfType<ToolStrip>().SelectMany(strip => strip.Items.Cast<ToolStripItem>()), text).PerformClick();
                }
            });
        }

        /// <summary>Selects the node in the navigation tree, which shows its panel.</summary>
        public void Show(int node)
        {
            Do(() => Field<TreeView>("navigationTree").SelectedNode = Field<TreeView>("navigationTree").Nodes[node]);
        }

        /// <summary>Clicks the main menu's item of this text.</summary>
        public void Menu(string text)
        {
            Do(() => Item(Field<MenuStrip>("menuStrip").Items.Cast<ToolStripItem>(), text).PerformClick());
        }

        private static ToolStripItem Item(IEnumerable<ToolStripItem> items, string text)
        {
            foreach (ToolStripItem item in items)
            {
                var dropDown = item as ToolStripDropDownItem;
                ToolStripItem found = dropDown != null && dropDown.HasDropDownItems ? Item(dropDown.DropDownItems.Cast<ToolStripItem>(), text) : item.Text.Replace("&&", "&") == text ? item : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));
        }

        public void Do(Action action)
        {
            var done = new ManualResetEvent(false);
            Exception error = null;
            if (!Form.InvokeRequired)
            {
                action();
                return;
            }
            Form.BeginInvoke((MethodInvoker)delegate
            {
                try
                {
                    action();
                }
                catch (TargetInvocationException e)
                {
                    error = e.InnerException;
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            Pump(done);
            if (error != null)
            {
                throw new Exception("on the UI thread: " + error.Message, error);
            }
        }

        public T Get<T>(Func<T> read)
        {
            T value = default(T);
            Do(() => value = read());
            return value;
        }

        /// <summary>A private field of the form, read on the UI thread.</summary>
        public T Field<T>(string name)
        {
            return Get(() => (T)Form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(Form));
        }

        /// <summary>Waits on the test thread until the condition, read on the UI thread, holds.</summary>
        public void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!Get(condition))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting");
                Thread.Sleep(100);
            }
        }

        /// <summary>Adds a device through the Devices dialog, as the Add Device button does.</summary>
        public void AddDevice(string port, string smsc = "", string pin = "")
        {
            Answer(dialog =>
            {
                Find<TextBox>(dialog, "txtPort").Text = port;
                Find<TextBox>(dialog, "txtSMSC").Text = smsc;
                Find<TextBox>(dialog, "txtPinCode").Text = pin;
                Click(dialog, "OK");
            });
            Press(Devices, "Add Device");
        }

        /// <summary>The last device row of this port.</summary>
        public ListViewItem Row(string port)
        {
            return Get(() => Field<ListView>("deviceListView").Items.Cast<ListViewItem>().Last(item => item.SubItems[10].Text == port));
        }

        /// <summary>Checks the device rows of this port only, as the user ticks them.</summary>
        public void CheckOnly(string port)
        {
            Do(() => Field<ListView>("deviceListView").Items.Cast<ListViewItem>().ToList().ForEach(item => item.Checked = item.SubItems[10].Text == port));
        }

        public void Select(ListViewItem row)
        {
            Do(() =>
            {
                row.ListView.SelectedItems.Clear();
                row.Selected = true;
            });
        }

        /// <summary>Types into a text box of the form.</summary>
        public void Type(string textBox, string text)
        {
            Do(() => Field<TextBoxBase>(textBox).Text = text);
        }

        /// <summary>Adds the typed numbers and text to the outbox through the composer.</summary>
        public void QueueMessage(string numbers, string text, string groups = "")
        {
            Type("txtNumbers", numbers);
            Type("txtGroups", groups);
            Type("txtMessage", text);
            Press(Composer, "Add to Outbox");
        }

        /// <summary>Adds a contact through the contact form, or saves the one being edited.</summary>
        public void AddContact(string name, string phone, string field1 = "", string field2 = "", string field3 = "", string button = "Add User")
        {
            Type("dz", name);
            Type("dx", phone);
            Type("du", field1);
            Type("ds", field2);
            Type("dv", field3);
            Press(Contacts, button);
        }

        /// <summary>Answers the Group dialog: its name, and the contacts (by phone) moved into it.</summary>
        public void GroupDialog(string name, params string[] phones)
        {
            Answer(dialog =>
            {
                var group = (Group)dialog;
                group.txtGroupName.Text = name;
                foreach (DataRow row in group._tblNonGroupMembers.Rows)
                {
                    row["chk"] = phones.Contains((string)row["Phone"]);
                }
                Click(dialog, "Add >>");
                Click(dialog, "OK");
            });
        }

        /// <summary>The rows of a table of the form, each as its values' text.</summary>
        public string[][] Rows(string table)
        {
            return Get(() => Field<DataTable>(table).Rows.Cast<DataRow>().Select(row => row.ItemArray.Select(value => value.ToString()).ToArray()).ToArray());
        }

        /// <summary>Answers a file dialog with this path (a file to save must not exist yet).</summary>
        public void ChooseFile(string path)
        {
            Answer(dialog =>
            {
                Find<ComboBox>(dialog, box => box.GetType() == typeof(ComboBox) && box.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                Find<Button>(dialog, button => button.Text.Replace("&", "") == "Save" || button.Text.Replace("&", "") == "Open").PerformClick();
            });
        }

        public static void Click(Form dialog, string button)
        {
            Find<Button>(dialog, b => b.Text.Replace("&", "") == button).PerformClick();
        }

        public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T != null && match((T)child) ? (T)child : Find(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return Find<T>(parent, c => c.Name == name);
        }

        /// <summary>
        /// Waits for the send, receive or import thread the form started last (the tests tick one
        /// device) to end: each ends with log lines through Invoke.
        /// </summary>
        public void WaitForThreads()
        {
            foreach (string thread in new[] { "workerThread", "secondaryThread" })
            {
                WaitFor(() => Field<Thread>(thread) == null || !Field<Thread>(thread).IsAlive, 120);
            }
        }

        public void Dispose()
        {
            WaitForThreads();
            Do(() => Form.Close());
        }

        private void Pump(WaitHandle done)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                Form.Invoke((MethodInvoker)AnswerDialogs);
                if (watch.Elapsed.TotalSeconds > 120)
                {
                    throw new TimeoutException("the UI thread did not finish");
                }
            }
            while (!done.WaitOne(50));
        }

        private static void Close(Form dialog)
        {
            Button close = Find<Button>(dialog, b => new[] { "OK", "No", "Cancel" }.Contains(b.Text.Replace("&", "")));
            if (close != null)
            {
                close.PerformClick();
            }
            else
            {
                dialog.Close();
            }
        }

        private void AnswerDialogs()
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                if (dialog == Form || !dialog.Visible || !dialog.Modal)
                {
                    continue;
                }
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(dialog));
                }
                Action<Form> answer = answers.Count > 0 ? answers.Dequeue() : Close;
                // A message box that a worker thread shows is answered on that thread: Mono's X11
                // driver is not safe for two threads working one window.
                if (dialog.InvokeRequired)
                {
                    dialog.Invoke((MethodInvoker)delegate { answer(dialog); });
                }
                else
                {
                    answer(dialog);
                }
                return;
            }
        }
    }
}
