/*
 * Exercises the message composer: the character counter under each encoding and in long-SMS mode,
 * placeholder insertion at the caret, storing, editing and deleting drafts, and queuing messages
 * into the outbox table. Each test opens a Modem and then an App in nested using blocks, so both
 * are disposed when the test ends. Controls are found by field name through app.Field and are read
 * or changed only inside app.Get and app.Do. Where the counter or the message length is asserted
 * after typing, the test first calls Key, so the assertions see the state left by the message
 * box's key-up handling.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SMSGadget.Tests
{
    public class ComposerTests
    {
        /// <summary>
        /// The label text carries both the count and the limit, and its format depends on the
        /// encoding: index 0 gives "0/160 (160 left)" with a space, while indexes 1 and 2 have
        /// none.
        /// </summary>
        private static string Counter(App app)
        {
            return app.Get(() => app.Field<ToolStripLabel>("lblEncodingStatus").Text);
        }

        /// <summary>A key released in the message box, as typing raises it.</summary>
        private static void Key(App app)
        {
            // OnKeyUp is protected, so it is looked up on Control with NonPublic | Instance
            // binding flags. Invoking it on txtMessage with Keys.X raises that box's KeyUp
            // handlers.
            app.Do(() => typeof(Control).GetMethod("OnKeyUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(app.Field<RichTextBox>("txtMessage"), new object[] { new KeyEventArgs(Keys.X) }));
        }

        [Fact]
        public void CounterFollowsTheEncodingAndLongSmsCountsParts()
        {
            using (new Modem())
            using (var app = new App())
            {
                var encoding = app.Field<ToolStripComboBox>("cboEncoding");
                // Encoding index 0 is in effect at start, and its limit is 160.
                Assert.Equal("0/160 (160 left)", Counter(app));
                // Changing only the selected encoding updates the counter: index 1 gives a limit
                // of 140 and index 2 gives 70.
                app.Do(() => encoding.SelectedIndex = 1);
                Assert.Equal("0/140(140 left)", Counter(app));
                app.Do(() => encoding.SelectedIndex = 2);
                Assert.Equal("0/70(70 left)", Counter(app));
                // With the 70-character encoding active, 100 characters are typed. After the
                // key-up the box holds only 70 of them, so the counter reads 70/70 with 0 left.
                app.Type("txtMessage", new string('x', 100));
                Key(app);
                Assert.Equal(70, app.Get(() => app.Field<RichTextBox>("txtMessage").TextLength));
                Assert.Equal("70/70(0 left)", Counter(app));
                // Once long SMS is checked, the label stops showing count/limit and shows a number
                // of parts instead, 3 for the text typed here.
                app.Do(() => app.Field<ToolStripButton>("btnLongSMS").Checked = true);
                app.Type("txtMessage", new string('x', 150));
                Key(app);
                Assert.Equal("Total SMS: 3", Counter(app));
            }
        }

        [Fact]
        public void PlaceholdersGoInAtTheCaret()
        {
            using (new Modem())
            using (var app = new App())
            {
                var text = app.Field<RichTextBox>("txtMessage");
                app.Do(() =>
                {
                    // The caret goes at index 5, just after "Dear ", which is between the space
                    // and the comma.
                    text.Text = "Dear , bye";
                    text.SelectionStart = 5;
                });
                app.Press(App.Composer, "<Name>");
                // The second placeholder lands right after the first, so each insertion leaves the
                // caret after the text it inserted.
                app.Press(App.Composer, "<Custom Field 1>");
                Assert.Equal("Dear <Name><Custom Field 1>, bye", app.Get(() => text.Text));
            }
        }

        [Fact]
        public void DraftIsStoredWithAllItsColumnsAndComesBackByEdit()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.Type("txtSubject", "Hello");
                app.Type("txtNumbers", "01711111111");
                app.Type("txtGroups", "Friends");
                app.Type("txtMessage", "Draft text");
                app.Do(() =>
                {
                    app.Field<ToolStripComboBox>("cboEncoding").SelectedIndex = 2;
                    app.Field<ToolStripButton>("btnNormalSMS").Checked = true;
                });
                // The draft row keeps subject, message, numbers and groups in that order, then the
                // encoding by its display text, then two Yes/No columns. The composer's subject is
                // emptied afterwards.
                app.Press(App.Composer, "Store Draft");
                var drafts = app.Field<ListView>("ListViewOutboxMessage");
                Assert.Equal(new[] { "Hello", "Draft text", "01711111111", "Friends", "16-bit Unicode(UCS2)(70 character)", "Yes", "No" }, app.Get(() => drafts.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()));
                Assert.Equal("", app.Get(() => app.Field<TextBox>("txtSubject").Text));

                // The encoding and the normal-SMS flag are changed away from the stored values, so
                // the assertion below shows they were restored from the draft. The row is selected
                // because Edit Draft acts on the selected draft.
                app.Do(() =>
                {
                    app.Field<ToolStripComboBox>("cboEncoding").SelectedIndex = 0;
                    app.Field<ToolStripButton>("btnNormalSMS").Checked = false;
                    drafts.Items[0].Selected = true;
                });
                app.Press(App.Composer, "Edit Draft");
                Assert.Equal(new[] { "Hello", "Draft text", "01711111111", "Friends", "16-bit Unicode(UCS2)(70 character)", "True" }, app.Get(() => new[] { app.Field<TextBox>("txtSubject").Text, app.Field<RichTextBox>("txtMessage").Text, app.Field<TextBox>("txtNumbers").Text, app.Field<TextBox>("txtGroups").Text, app.Field<ToolStripComboBox>("cboEncoding").SelectedItem.ToString(), app.Field<ToolStripButton>("btnNormalSMS").Checked.ToString() }));
                // Editing a draft takes it out of the draft list.
                Assert.Equal(0, app.Get(() => drafts.Items.Count));
            }
        }

        [Fact]
        public void SelectedDraftIsDeletedWhenConfirmed()
        {
            using (new Modem())
            using (var app = new App())
            {
                var drafts = app.Field<ListView>("ListViewOutboxMessage");
                foreach (string text in new[] { "First", "Second" })
                {
                    app.Type("txtSubject", text);
                    app.Type("txtMessage", text);
                    app.Press(App.Composer, "Store Draft");
                }
                // The first stored draft is selected. When the confirmation is answered No, both
                // drafts stay.
                app.Do(() => drafts.Items[0].Selected = true);
                app.Answer("No");
                app.Press(App.Composer, "Delete Draft");
                Assert.Equal(2, app.Get(() => drafts.Items.Count));
                app.Answer("Yes");
                app.Press(App.Composer, "Delete Draft");
                // SubItems[1] is the message column. Only "Second" remaining shows that the
                // selected row, and only that row, was removed.
                Assert.Equal(new[] { "Second" }, app.Get(() => drafts.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray()));

                // With no draft selected there is nothing to delete and no question.
                app.Do(() => drafts.SelectedItems.Clear());
                // The message count is taken before the press and compared after it. Equal counts
                // mean the button showed nothing, so the queued Yes answer was never used.
                int asked = app.Messages.Count;
                app.Answer("Yes");
                app.Press(App.Composer, "Delete Draft");
                Assert.Equal(asked, app.Messages.Count);
                Assert.Equal(1, app.Get(() => drafts.Items.Count));
            }
        }

        [Fact]
        public void OutboxGetsOneRowPerNumberWithPlaceholdersAndPrefix()
        {
            using (new Modem())
            using (var app = new App("setPrifixcheck=True", "setPrifixCode=+49"))
            {
                app.AddContact("Alice", "01711111111", "a1");
                app.AddContact("Bob", "01722222222", "b1");
                app.AddContact("Carol", "01733333333", "c1");
                app.AddContact("Dave", "01777777777", "d1");
                // The group Friends holds the second and third contacts. Dave goes into "Old
                // Friends" only.
                app.GroupDialog("Friends", "01722222222", "01733333333");
                app.Press(App.Groups, "New Group");
                // A group whose name holds "Friends" is not picked with it.
                app.GroupDialog("Old Friends", "01777777777");
                app.Press(App.Groups, "New Group");
                // With chkClear checked, the composer text is emptied once the messages are
                // queued.
                app.Do(() => app.Field<CheckBox>("chkClear").Checked = true);
                app.QueueMessage("01711111111;01744444444;01711111111;01755555555,01766666666;01722222222", "Hi <Name> <Custom Field 1>", "Friends");
                var rows = app.Rows("dtbOUTBOX");
                // The group-only number comes first, then the typed numbers in their order. The
                // repeated 01711111111 appears once, a comma splits like a semicolon, and
                // 01722222222, which is both typed and in the group, appears once at its typed
                // place. Dave's number is not there.
                Assert.Equal(new[] { "+4901733333333", "+4901711111111", "+4901744444444", "+4901755555555", "+4901766666666", "+4901722222222" }, rows.Select(r => r[0]));
                // Placeholders are filled from the matching contact's name and first custom field.
                // Numbers without a contact keep the placeholders as typed.
                Assert.Equal(new[] { "Hi Carol c1", "Hi Alice a1", "Hi <Name> <Custom Field 1>", "Hi <Name> <Custom Field 1>", "Hi <Name> <Custom Field 1>", "Hi Bob b1" }, rows.Select(r => r[1]));
                Assert.Equal(new[] { "Message", "7-bit GSM Alphabets(160 character)", "Waiting for Dispatch" }, new[] { rows[0][2], rows[0][3], rows[0][6] });
                // Node 5 of the navigation tree shows the outbox row count, 6 here.
                Assert.Equal("Outbox [6]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[5].Text.Trim()));
                Assert.Equal("", app.Get(() => app.Field<RichTextBox>("txtMessage").Text));
            }
        }

        [Fact]
        public void OutboxRefusesNoRecipientsAndNoText()
        {
            using (new Modem())
            using (var app = new App())
            {
                // An empty number list is refused before the text is checked.
                app.QueueMessage("", "Text");
                Assert.Equal("Please enter telephone numbers or group of telephone numbers", app.Messages.Last());
                // Text that is only whitespace counts as no text, and neither attempt adds a row.
                app.QueueMessage("01711111111", " ");
                Assert.Equal("Please enter SMS text", app.Messages.Last());
                Assert.Empty(app.Rows("dtbOUTBOX"));
            }
        }
    }
}
