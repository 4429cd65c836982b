/*
 * Covers the contact list: adding, editing, deleting, duplicate phones, the check boxes, file
 * import and export, and copying checked contacts into the composer's numbers. Rows are read from
 * the _tblAllContacts table as string arrays. Going by the exported header, the columns are check
 * flag, number, name, phone, group, three custom fields, last message sent and total sent. Tests
 * that need dialog input queue the answer with app.Answer or app.ChooseFile before pressing the
 * button that opens the dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SMSGadget.Tests
{
    public class ContactTests
    {
        /// <summary>
        /// Returns one column of every contact row, in table order. Column 2 is the name and column
        /// 0 is the check flag.
        /// </summary>
        private static string[] Column(App app, int column)
        {
            return app.Rows("_tblAllContacts").Select(row => row[column]).ToArray();
        }

        [Fact]
        public void ContactIsAddedAndAnEmptyPhoneIsRefused()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111", "a1", "a2", "a3");
                // A contact with an empty name is stored as "<Contact #n>", where n is its number
                // column, giving "<Contact #2>" for the second contact.
                app.AddContact("", "01733333333");
                Assert.Equal(new[] { "Alice", "<Contact #2>" }, Column(app, 2));
                // The first row holds the unchecked flag, number 1, the custom fields in columns 5
                // to 7, an empty last-sent value and a total of 0.
                Assert.Equal(new[] { "False", "1", "Alice", "01711111111", "", "a1", "a2", "a3", "", "0" }, app.Rows("_tblAllContacts")[0]);
                Assert.Equal("Contact List [2]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[2].Text.Trim()));

                // A phone that is only a space counts as empty. It is refused with a message, and
                // the list keeps its two contacts.
                app.AddContact("Nobody", " ");
                Assert.Equal("Empty Phone Number. Please enter Name", app.Messages.Last());
                Assert.Equal(2, Column(app, 2).Length);
            }
        }

        [Fact]
        public void EditedContactIsSavedInItsRowAndClearEndsTheEdit()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111");
                app.AddContact("Bob", "01722222222");
                var grid = app.Field<DataGridView>("dgvADDRESSBOOK");
                // The current cell is placed in row 1, so Edit loads that contact rather than the
                // first one.
                app.Do(() => grid.CurrentCell = grid.Rows[1].Cells[2]);
                app.Press(App.Contacts, "Edit");
                Assert.Equal("Bob", app.Get(() => app.Field<TextBox>("dz").Text));
                // Saving through the "Edit User" button replaces row 1 in place, keeping its
                // position and setting its first custom field to b1, instead of adding a third
                // row.
                app.AddContact("Robert", "01722222222", "b1", button: "Edit User");
                Assert.Equal(new[] { "Alice", "Robert" }, Column(app, 2));
                Assert.Equal("b1", app.Rows("_tblAllContacts")[1][5]);
                Assert.Equal("Add User", app.Get(() => app.Field<Button>("dr").Text));

                // Clear, pressed right after Edit, empties the text fields checked below and
                // returns the button to "Add User".
                app.Press(App.Contacts, "Edit");
                app.Press(App.Contacts, "Clear");
                Assert.Equal(new[] { "", "", "Add User" }, app.Get(() => new[] { app.Field<TextBox>("dz").Text, app.Field<TextBox>("dx").Text, app.Field<Button>("dr").Text }));
            }
        }

        [Fact]
        public void CheckedContactsAreDeletedAndTheirNumbersFreed()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111");
                app.AddContact("Bob", "01722222222");
                app.Do(() =>
                {
                    // The grid selection is cleared, so only the chk flag marks which contact to
                    // delete.
                    app.Field<DataGridView>("dgvADDRESSBOOK").ClearSelection();
                    app.Field<System.Data.DataTable>("_tblAllContacts").Rows[0]["chk"] = true;
                });
                app.Press(App.Contacts, "Delete Checked");
                Assert.Equal(new[] { "Bob" }, Column(app, 2));
                // Once its contact is deleted, the same phone can be added again, and the new
                // contact goes after Bob.
                app.AddContact("Alice again", "01711111111");
                Assert.Equal(new[] { "Bob", "Alice again" }, Column(app, 2));
            }
        }

        [Fact]
        public void AContactNumberIsListedOnce()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111");
                // A second contact with a phone already listed is not added, and the first
                // contact's name is kept.
                app.AddContact("Alice twice", "01711111111");
                Assert.Equal(new[] { "Alice" }, Column(app, 2));
            }
        }

        [Fact]
        public void HeaderCheckBoxChecksAllAndCheckAllSelectsAll()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111");
                app.AddContact("Bob", "01722222222");
                // Checking the header box sets chk on every row, and unchecking it clears every
                // row.
                app.Do(() => app.Field<CheckBox>("checkBox1").Checked = true);
                Assert.Equal(new[] { "True", "True" }, Column(app, 0));
                app.Do(() => app.Field<CheckBox>("checkBox1").Checked = false);
                Assert.Equal(new[] { "False", "False" }, Column(app, 0));

                // Check All selects every grid row rather than setting chk, and a check box's text
                // is expected to become "Uncheck".
                app.Press(App.Contacts, "Check All");
                Assert.Equal(2, app.Get(() => app.Field<DataGridView>("dgvADDRESSBOOK").SelectedRows.Count));
                Assert.Equal("Uncheck", app.Get(() => app.Field<CheckBox>("ef").Text));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ImportedFieldsKeepTheirColumns(bool comma)
        {
            // The same file content is imported once with commas and once with tabs.
            string separator = comma ? "," : "\t";
            string file = Path.GetTempFileName();
            // The file has a header, a blank line, a ten-digit phone, a line holding only a name,
            // and a repeat of an earlier phone.
            File.WriteAllLines(file, new[]
            {
                string.Join(separator, "Name", "Phone", "Group", "City", "Email", "Note"),
                string.Join(separator, "Alice", "01711111111", "Friends", "Berlin", "a@example.org", "n1"),
                "",
                string.Join(separator, "Bob", "9171234567", "Work", "Paris", "b@example.org", "n2"),
                "Dave",
                string.Join(separator, "Alice twice", "01711111111", "Friends", "Rome", "c@example.org", "n3")
            });
            using (new Modem())
            using (var app = new App())
            {
                // The handler sets the separator choice and the file path and then presses OK,
                // before Import opens the dialog.
                app.Answer(dialog =>
                {
                    App.Find<RadioButton>(dialog, comma ? "commaRadio" : "tabRadio").Checked = true;
                    App.Find<TextBox>(dialog, "fileTextBox").Text = file;
                    App.Click(dialog, "OK");
                });
                app.Press(App.Contacts, "Import");
                // The rows are read only after the success message appears.
                app.WaitFor(() => app.Messages.Contains("Contacts successfully imported."));
                var rows = app.Rows("_tblAllContacts");
                Assert.Equal(new[] { "False", "1", "Alice", "01711111111", "Friends", "Berlin", "a@example.org", "n1", "", "0" }, rows[0]);
                // The ten-digit phone 9171234567 is stored with a leading 0. Group, City, Email
                // and Note land in the group column and the three custom fields, in file order.
                Assert.Equal(new[] { "False", "2", "Bob", "09171234567", "Work", "Paris", "b@example.org", "n2", "", "0" }, rows[1]);
                // A line without its other fields reads them as empty.
                Assert.Equal(new[] { "False", "3", "Dave", "", "", "", "", "", "", "0" }, rows[2]);
                // Three rows remain, because the blank line is skipped and the repeated phone is
                // dropped.
                Assert.Equal(3, rows.Length);
            }
            File.Delete(file);
        }

        [Fact]
        public void ImportOfAMissingFileIsRefusedByTheForm()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.Answer(dialog =>
                {
                    App.Find<TextBox>(dialog, "fileTextBox").Text = Path.Combine(Path.GetTempPath(), "no-such-contacts.csv");
                    // Name and Phone typed, as no header can be read.
                    var combos = (ComboBox[])dialog.GetType().GetField("mapCombos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dialog);
                    combos[0].Text = "Name";
                    combos[2].Text = "Phone";
                    App.Click(dialog, "OK");
                });
                app.Press(App.Contacts, "Import");
                // The form reports the missing file with a message, and no contact is added.
                app.WaitFor(() => app.Messages.Contains("File Not Found"));
                Assert.Empty(app.Rows("_tblAllContacts"));
            }
        }

        [Fact]
        public void ExportWritesCsvAndText()
        {
            string csv = Path.Combine(Path.GetTempPath(), "contacts-export.csv");
            string text = Path.Combine(Path.GetTempPath(), "contacts-export.txt");
            // Files left over from an earlier run are removed first, so the checks below read only
            // this run's output.
            File.Delete(csv);
            File.Delete(text);
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111", "a1");
                app.AddContact("Bob", "01722222222");
                app.AddContact("Doe, John", "01733333333");
                // Each ChooseFile gives the path for the next Export. The file extension decides
                // the format checked below.
                app.ChooseFile(csv);
                app.Press(App.Contacts, "Export");
                app.ChooseFile(text);
                app.Press(App.Contacts, "Export");
            }
            // The CSV starts with an empty line and a header naming every table column. Each row
            // ends with a trailing comma, and the name containing a comma is quoted.
            Assert.Equal(new[] { "", "chk,#,Name,Phone,Group,Custom Field1,Custom Field2,Custom Field3,Last Msg Sent,Total Sent", "False,1,Alice,01711111111,,a1,,,,0,", "False,2,Bob,01722222222,,,,,,0,", "False,3,\"Doe, John\",01733333333,,,,,,0," }, File.ReadAllLines(csv));
            string[] lines = File.ReadAllLines(text);
            // Text export separates fields with tabs. Each field is trimmed before it is compared.
            Assert.Equal(new[] { "#", "Name", "Phone", "Group" }, lines[1].Split('\t').Take(4).Select(s => s.Trim()));
            Assert.Equal(new[] { "1", "Alice", "01711111111", "", "a1" }, lines[2].Split('\t').Take(5).Select(s => s.Trim()));
            File.Delete(csv);
            File.Delete(text);
        }

        [Fact]
        public void ExportOfAnEmptyListSaysTheListIsEmpty()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.Press(App.Contacts, "Export");
                Assert.Equal("Contact list is empty.", app.Messages.Last());
            }
        }

        /// <summary>
        /// One of the two checked contacts is already in txtNumbers.
        /// </summary>
        [Fact]
        public void CheckedContactsAreAddedToTheComposerNumbersOnce()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.AddContact("Alice", "01711111111");
                app.AddContact("Bob", "01722222222");
                app.AddContact("Carol", "01733333333");
                app.Type("txtNumbers", "01722222222");
                app.Do(() =>
                {
                    app.Field<DataGridView>("dgvADDRESSBOOK").ClearSelection();
                    var table = app.Field<System.Data.DataTable>("_tblAllContacts");
                    table.Rows[1]["chk"] = true;
                    table.Rows[2]["chk"] = true;
                });
                app.Press(App.Contacts, "Add to Recipients");
                // The numbers are joined with ';', and the phone already present is not added a
                // second time.
                Assert.Equal("01722222222;01733333333", app.Get(() => app.Field<TextBox>("txtNumbers").Text));
                // After adding, the navigation tree selects the node at index 1.
                Assert.Equal(1, app.Get(() => app.Field<TreeView>("navigationTree").SelectedNode.Index));
            }
        }
    }
}
