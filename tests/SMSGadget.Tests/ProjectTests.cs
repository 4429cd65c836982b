/*
 * Tests that build a project through the UI, save it to one temporary .gms file, and check that
 * reopening, starting with the last-saved-project setting, New / Close, Save As, quitting under
 * each save type, cancelling and loading a broken file all leave the lists as expected. Open, Save
 * and Nodes wrap the steps the tests repeat. Open waits on the background loader. Save deletes the
 * file first, so an earlier file cannot satisfy a later read. Nodes returns the trimmed tree
 * captions. Every test writes the same Project path, and xUnit runs the tests of one class in
 * sequence, so two tests here never write it at once.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SMSGadget.Tests
{
    public class ProjectTests
    {
        /// <summary>
        /// Shared by every test in the class; QuitSavesTheProjectAsSet reads it after Dispose to
        /// see whether the last contact reached the file.
        /// </summary>
        private static readonly string Project = Path.Combine(Path.GetTempPath(), "smsgadget-test.gms");

        private static void Open(App app, string file)
        {
            // The file is chosen before the menu item is clicked, so the path is ready when Open
            // Project asks for a file.
            app.ChooseFile(file);
            app.Menu("Open Project");
            // Loading runs on a BackgroundWorker; while IsBusy is true the tables may be only
            // partly filled, so assertions must wait for it.
            app.WaitFor(() => !app.Field<System.ComponentModel.BackgroundWorker>("projectLoadWorker").IsBusy);
        }

        private static void Save(App app)
        {
            // Without this delete, a file left by an earlier test could pass a check even if the
            // save below wrote nothing.
            File.Delete(Project);
            app.ChooseFile(Project);
            app.Menu("Save Project");
        }

        private static string[] Nodes(App app)
        {
            // Captions carry padding, so they are trimmed before comparison.
            return app.Get(() => app.Field<TreeView>("navigationTree").Nodes.Cast<TreeNode>().Select(node => node.Text.Trim()).ToArray());
        }

        /// <summary>Two devices, one with a PIN; three contacts in two groups; inbox, outbox and sent rows.</summary>
        private static void MakeProject(App app, Modem modem)
        {
            // This device is saved with a PIN; SavedProjectOpensWhole starts a modem on the same
            // port with the matching PIN option, so after reopening the device can read Ready.
            app.AddDevice("/dev/ttyUSB8", pin: "1234");
            app.AddContact("Alice", "01711111111", "a1");
            app.AddContact("Bob", "01722222222");
            app.AddContact("Carol", "01733333333");
            // Each GroupDialog call comes before the New Group press that opens the dialog it
            // fills: Friends gets the first two numbers and Work the third.
            app.GroupDialog("Friends", "01711111111", "01722222222");
            app.Press(App.Groups, "New Group");
            app.GroupDialog("Work", "01733333333");
            app.Press(App.Groups, "New Group");
            app.QueueMessage("01711111111;01722222222", "Sent text");
            // Only the test's own modem is ticked; Send & Receive sends the first message to two
            // numbers and also fills the inbox with the three messages the modem holds.
            app.CheckOnly(modem.Port);
            app.Press(App.Outbox, "Send & Receive");
            app.WaitForThreads();
            // Queued after sending has finished, so both numbers stay in the outbox and the saved
            // project has rows in inbox, outbox and sent alike.
            app.QueueMessage("01744444444;01755555555", "Waiting text");
        }

        [Fact]
        public void SavedProjectOpensWhole()
        {
            // The PIN modem must exist both while saving and while reopening, so it wraps both App
            // instances.
            using (new Modem("/dev/ttyUSB8", "--pin 1234"))
            using (var modem = new Modem())
            {
                // The first App is disposed before the second starts, so the second sees only what
                // was written to Project.
                using (var app = new App())
                {
                    MakeProject(app, modem);
                    Save(app);
                }
                using (var app = new App())
                {
                    Open(app, Project);
                    var rows = app.Get(() => app.Field<ListView>("deviceListView").Items.Cast<ListViewItem>().Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()).ToArray());
                    // Sub-item 10 is the port and 11 the stored PIN value: empty for the device
                    // added without a PIN.
                    Assert.Contains(rows, row => row[10] == modem.Port && row[11] == "" && row[1] == "Ready");
                    // The PIN device stores its PIN in this encoded form rather than as typed.
                    Assert.Contains(rows, row => row[10] == "/dev/ttyUSB8" && row[11] == "MTIzNA==" && row[1] == "Ready");
                    Assert.Equal(new[] { "Alice", "Bob", "Carol" }, app.Rows("_tblAllContacts").Select(row => row[2]));
                    // Column 4 is each contact's group: the first two numbers were put in Friends
                    // and the third in Work.
                    Assert.Equal(new[] { "Friends", "Friends", "Work" }, app.Rows("_tblAllContacts").Select(row => row[4]));
                    // Column 5 holds the extra value given to the first contact only.
                    Assert.Equal("a1", app.Rows("_tblAllContacts")[0][5]);
                    // Each group row is its name joined with its member count from sub-item 1.
                    Assert.Equal(new[] { "Friends 2", "Work 1" }, app.Get(() => app.Field<ListView>("groupListView").Items.Cast<ListViewItem>().Select(item => item.Text + " " + item.SubItems[1].Text).ToArray()));
                    // These are the three messages received during MakeProject, in the order the
                    // modem gave them.
                    Assert.Equal(new[] { "+447700900123", "01701234567", "InfoSMS" }, app.Rows("dtbINBOX").Select(row => row[0]));
                    Assert.Equal(new[] { "01744444444", "01755555555" }, app.Rows("dtbOUTBOX").Select(row => row[0]));
                    Assert.Equal(new[] { "01711111111", "01722222222" }, app.Rows("dtbSENT").Select(row => row[0]));
                    // The first two nodes are skipped; the rest show their row counts in brackets,
                    // and the Groups caption has no space before its bracket.
                    Assert.Equal(new[] { "Contact List [3]", "Groups[2]", "Inbox [3]", "Outbox [2]", "Sent [2]" }, Nodes(app).Skip(2));
                }
            }
        }

        [Fact]
        public void NewProjectEmptiesEveryList()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                MakeProject(app, modem);
                // The answer is queued before the menu item, so the save prompt it raises is
                // answered No and the work is dropped unsaved.
                app.Answer("No");
                app.Menu("New / Close Project");
                Assert.Equal("Would you like to save current work as a project", app.Messages.Last());
                Assert.Empty(app.Rows("_tblAllContacts"));
                Assert.Empty(app.Rows("dtbINBOX"));
                Assert.Empty(app.Rows("dtbOUTBOX"));
                Assert.Empty(app.Rows("dtbSENT"));
                // Adding both counts checks both lists are empty in a single read.
                Assert.Equal(0, app.Get(() => app.Field<ListView>("groupListView").Items.Count + app.Field<ListView>("deviceListView").Items.Count));
                // Index 1 is left out of the comparison; once the lists are empty, every other
                // caption loses its bracketed count.
                Assert.Equal(new[] { "GSM Phone/Modem", "Contact List", "Groups", "Inbox", "Outbox", "Sent" }, Nodes(app).Where((node, index) => index != 1));
            }
        }

        [Fact]
        public void SaveAsWritesANewFileThatSaveThenKeeps()
        {
            // Deleted before and after the test, so the assertions only see what this run wrote.
            string copy = Path.Combine(Path.GetTempPath(), "smsgadget-test-copy.gms");
            File.Delete(copy);
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111");
                Save(app);
                app.AddContact("Bob", "01722222222");
                // After Save As the project path moves to the copy: the second contact is written
                // only there, and the later Save Project also goes to the copy, so Project still
                // lacks the second contact.
                app.ChooseFile(copy);
                app.Menu("Save As");
                app.AddContact("Carol", "01733333333");
                app.Menu("Save Project");
                Assert.DoesNotContain("Bob", File.ReadAllText(Project));
                Assert.Contains("Carol", File.ReadAllText(copy));
            }
            File.Delete(copy);
        }

        [Fact]
        public void LastProjectOpensAtStart()
        {
            using (new Modem())
            {
                using (var app = new App())
                {
                    app.AddContact("Alice", "01711111111");
                    app.AddContact("Bob", "01722222222");
                    Save(app);
                }
                // The two setting strings turn on reopening the last project and point it at
                // Project, so the window loads it at start without a menu click.
                using (var app = new App("setOpenLastSavedProject=True", "setLastSavedProjectFile=" + Project))
                {
                    // The start-up load uses the same worker as Open, so the test waits on it the
                    // same way.
                    app.WaitFor(() => !app.Field<System.ComponentModel.BackgroundWorker>("projectLoadWorker").IsBusy);
                    Assert.Equal(new[] { "Alice", "Bob" }, app.Rows("_tblAllContacts").Select(row => row[2]));
                }
            }
        }

        /// <summary>
        /// Save type 0 quits without saving, 1 asks and saves only on Yes, and 2 saves without
        /// asking; the second contact reaches the file exactly when saved is true.
        /// </summary>
        [Theory]
        [InlineData(0, null, false)]
        [InlineData(1, "Yes", true)]
        [InlineData(1, "No", false)]
        [InlineData(2, null, true)]
        public void QuitSavesTheProjectAsSet(int saveType, string answer, bool saved)
        {
            using (new Modem())
            {
                // Not in a using block: Dispose is the quit under test, and the assertions must
                // run after it.
                var app = new App("setProjectSaveType=" + saveType);
                app.AddContact("Alice", "01711111111");
                Save(app);
                app.AddContact("Bob", "01722222222");
                // A null answer means no prompt is expected, so none is queued.
                if (answer != null)
                {
                    app.Answer(answer);
                }
                app.Dispose();
                Assert.Equal(saved, File.ReadAllText(Project).Contains("Bob"));
                // Only save type 1 shows the question.
                Assert.Equal(saveType == 1, app.Messages.Contains("Would you like to save the project?"));
            }
        }

        [Fact]
        public void QuitIsCancelledWhenTheProjectIsNotSaved()
        {
            using (new Modem())
            using (var app = new App("setProjectSaveType=2"))
            {
                app.AddContact("Alice", "01711111111");
                // The save dialog is closed with Cancel.
                app.Menu("Quit");
                // The window is still visible and not disposed, so cancelling the save also
                // cancelled the quit.
                Assert.True(app.Get(() => app.Form.Visible && !app.Form.IsDisposed));
                // The save type is set back to 0 before the using block disposes the App, so that
                // disposal quits without raising the save dialog again.
                app.Do(() => app.Field<Settings>("settings").setProjectSaveType = 0);
            }
        }

        [Fact]
        public void CancelAtTheSavePromptOpensNoProject()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111");
                Save(app);
                app.AddContact("Bob", "01722222222");
                // Cancel answers the save prompt that opening raises for unsaved work; the open is
                // abandoned, so the unsaved second contact is still in the table.
                app.Answer("Cancel");
                Open(app, Project);
                Assert.Equal(new[] { "Alice", "Bob" }, app.Rows("_tblAllContacts").Select(row => row[2]));
            }
        }

        [Fact]
        public void AProjectThatFailsToLoadIsReportedAndClosed()
        {
            string broken = Path.Combine(Path.GetTempPath(), "smsgadget-broken.gms");
            // Two sections in the project file format; the inbox line holds text where a date
            // field is expected, and the test expects loading to fail.
            File.WriteAllLines(broken, new[] { "***#####([Groups]***#####)", "Friends^!~2", "***#####([Inbox]***#####)", "+447700900123^!~Hello^!~no date" });
            using (new Modem())
            using (var app = new App())
            {
                Open(app, broken);
                // The message comes from the load's failure path on the worker, so the test waits
                // for it instead of asserting at once.
                app.WaitFor(() => app.Messages.Any(text => text.StartsWith("The project could not be opened: ")));
                // Closed once the message is answered.
                app.WaitFor(() => app.Field<ListView>("groupListView").Items.Count == 0 && app.Field<string>("projectFilePath") == "");
            }
            File.Delete(broken);
        }

        [Fact]
        public void SettingsAreChangedInTheDialogTakeEffectAndLast()
        {
            using (new Modem())
            {
                using (var app = new App())
                {
                    // The callback fills the settings dialog's controls and presses OK once the
                    // Settings menu opens it.
                    app.Answer(dialog =>
                    {
                        App.Find<CheckBox>(dialog, "chkUCS2").Checked = true;
                        App.Find<CheckBox>(dialog, "chkLongSMS").Checked = true;
                        App.Find<NumericUpDown>(dialog, "numFontSize").Value = 12;
                        App.Find<CheckBox>(dialog, "chkAutoReply").Checked = true;
                        App.Find<TextBox>(dialog, "txtAutoReplyMsg").Text = "Thanks";
                        App.Find<NumericUpDown>(dialog, "numSMSRetry").Value = 3;
                        App.Click(dialog, "OK");
                    });
                    app.Menu("Settings");
                    // Ticking UCS2 selects entry 2 of the encoding box, the same index the send
                    // tests use for UCS2 coding.
                    Assert.Equal(2, app.Get(() => app.Field<ToolStripComboBox>("cboEncoding").SelectedIndex));
                    Assert.True(app.Get(() => app.Field<ToolStripButton>("btnLongSMS").Checked));
                    Assert.Equal(12f, app.Get(() => app.Field<RichTextBox>("txtMessage").Font.Size));
                }
                // A fresh App must read back the values chosen in the first, which shows they were
                // stored, not only applied.
                using (var app = new App(true))
                {
                    var settings = app.Field<Settings>("settings");
                    // Font size is compared as 12m because setFontSize holds a decimal like
                    // NumericUpDown.Value, and boxed values only equal the same type.
                    Assert.Equal(new object[] { true, true, 12m, true, "Thanks", 3 }, new object[] { settings.setUCS2, settings.setLongSMS, settings.setFontSize, settings.setAutoReply, settings.setAutoReplyMsg, settings.setSMSRetry });
                }
            }
        }

        [Fact]
        public void TrayIconRestoresTheWindowAndAboutShowsItsBox()
        {
            using (new Modem())
            using (var app = new App())
            {
                // Hidden first, so the handler has a window to restore.
                app.Do(() => app.Form.Hide());
                // The tray icon's private double-click handler is invoked by reflection with null
                // sender and arguments, so the handler must not rely on them.
                app.Do(() => app.Form.GetType().GetMethod("notifyIcon1_DoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(app.Form, new object[] { null, null }));
                Assert.True(app.Get(() => app.Form.Visible));
                app.Menu("About");
                // The About box text is matched by its opening words.
                Assert.StartsWith("SMSGadget - Bulk SMS Sender Version 1.4", app.Messages.Last());
            }
        }
    }
}
