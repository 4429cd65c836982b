/*
 * Covers groups: creating, renaming, deleting, listing members and adding checked groups to the
 * composer. A contact's groups are kept in its group column, index 4 of the _tblAllContacts rows,
 * as names joined by ';'. Group names are compared as whole names, so "Friends" never matches
 * "Friends club". Every dialog answer is prepared with app.GroupDialog before the button that
 * opens the dialog is pressed.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SMSGadget.Tests
{
    public class GroupTests
    {
        /// <summary>
        /// Returns each contact's group column, in table order. An ungrouped contact gives an empty
        /// string.
        /// </summary>
        private static string[] Groups(App app)
        {
            return app.Rows("_tblAllContacts").Select(row => row[4]).ToArray();
        }

        /// <summary>
        /// Selects a row of the group list, which Edit Group, Delete Group and the members grid act
        /// on.
        /// </summary>
        private static void SelectGroup(App app, int index)
        {
            var list = app.Field<ListView>("groupListView");
            app.Do(() => list.Items[index].Selected = true);
        }

        private static void AddThreeContacts(App app)
        {
            app.AddContact("Alice", "01711111111");
            app.AddContact("Bob", "01722222222");
            app.AddContact("Carol", "01733333333");
        }

        /// <summary>Makes a group of these contacts (by phone) with the New Group button.</summary>
        private static void NewGroup(App app, string name, params string[] phones)
        {
            // The dialog answer must be queued before the press, because the press opens the
            // dialog.
            app.GroupDialog(name, phones);
            app.Press(App.Groups, "New Group");
        }

        [Fact]
        public void NewGroupGetsTheMembersPickedInTheDialog()
        {
            using (new Modem())
            using (var app = new App())
            {
                AddThreeContacts(app);
                var list = app.Field<ListView>("groupListView");
                NewGroup(app, "Friends", "01711111111", "01722222222");
                // A group row shows the name and then the member count, 2 here.
                Assert.Equal(new[] { "Friends", "2" }, app.Get(() => new[] { list.Items[0].Text, list.Items[0].SubItems[1].Text }));
                Assert.Equal(new[] { "Friends", "Friends", "" }, Groups(app));
                Assert.Equal("Groups [1]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[3].Text.Trim()));
                // A new group also appears in the cboGroup choices and in the count on tree node
                // 3.
                Assert.Contains("Friends", app.Get(() => app.Field<ComboBox>("cboGroup").Items.Cast<string>().ToList()));
            }
        }

        [Fact]
        public void EditedGroupIsRenamedAndGetsTheAddedMembers()
        {
            using (new Modem())
            using (var app = new App())
            {
                AddThreeContacts(app);
                var list = app.Field<ListView>("groupListView");
                NewGroup(app, "Friends", "01711111111");
                NewGroup(app, "Friends club", "01733333333");
                SelectGroup(app, 0);
                // The dialog both renames the group and adds Bob, so "Pals" ends up with 2
                // members.
                app.GroupDialog("Pals", "01722222222");
                app.Press(App.Groups, "Edit Group");
                // The contact of "Friends club" is neither a member nor changed.
                Assert.Equal(new[] { "Pals", "Pals", "Friends club" }, Groups(app));
                Assert.Equal(new[] { "Pals", "2" }, app.Get(() => new[] { list.Items[0].Text, list.Items[0].SubItems[1].Text }));
            }
        }

        [Fact]
        public void SelectedGroupListsItsMembers()
        {
            using (new Modem())
            using (var app = new App())
            {
                AddThreeContacts(app);
                NewGroup(app, "Friends", "01711111111", "01722222222");
                NewGroup(app, "Friends club", "01733333333");
                SelectGroup(app, 0);
                // Only the two members of "Friends" appear in the grid. Carol, who is in "Friends
                // club", is left out.
                Assert.Equal(2, app.Get(() => app.Field<DataGridView>("dgMembers").Rows.Count));
                Assert.Equal("Group [Friends]", app.Get(() => app.Field<Label>("label1").Text));
            }
        }

        [Fact]
        public void DeletingAGroupKeepsAContactsOtherGroup()
        {
            using (new Modem())
            using (var app = new App())
            {
                AddThreeContacts(app);
                NewGroup(app, "Work", "01711111111", "01722222222");
                NewGroup(app, "Workers", "01711111111", "01733333333");
                NewGroup(app, "Work team", "01733333333");
                // A contact in several groups gets the names joined by ';' in creation order.
                Assert.Equal(new[] { "Work;Workers", "Work", "Workers;Work team" }, Groups(app));
                SelectGroup(app, 0);
                app.Answer("Yes");
                app.Press(App.Groups, "Delete Group");
                // Only the whole name goes: a name holding it stays.
                Assert.Equal(new[] { "Workers", "", "Workers;Work team" }, Groups(app));
                Assert.Equal(new[] { "Workers", "Work team" }, app.Get(() => app.Field<ListView>("groupListView").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray()));
                Assert.Equal("Groups [2]", app.Get(() => app.Field<TreeView>("navigationTree").Nodes[3].Text.Trim()));
                // Deleting the group also removes it from the group list, the tree count and the
                // cboGroup choices.
                Assert.Equal(new[] { "Workers", "Work team" }, app.Get(() => app.Field<ComboBox>("cboGroup").Items.Cast<string>().ToArray()));
            }
        }

        [Fact]
        public void DeleteWithoutASelectedGroupSaysSo()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.Press(App.Groups, "Delete Group");
                // Without a selected group, Delete Group answers with this message instead of
                // asking for confirmation.
                Assert.Equal("Please select the group row?", app.Messages.Last());
            }
        }

        [Fact]
        public void CheckedGroupsAreAddedToTheComposer()
        {
            using (new Modem())
            using (var app = new App())
            {
                AddThreeContacts(app);
                NewGroup(app, "A", "01711111111");
                NewGroup(app, "B", "01722222222");
                app.Do(() => app.Field<ListView>("groupListView").Items.Cast<ListViewItem>().ToList().ForEach(item => item.Checked = true));
                app.Press(App.Groups, "Add to Recipients");
                // Checked groups are added to txtGroups in list order, joined by ';'.
                Assert.Equal("A;B", app.Get(() => app.Field<TextBox>("txtGroups").Text));
                // A group already listed, wherever it stands, is not added again.
                app.Press(App.Groups, "Add to Recipients");
                Assert.Equal("A;B", app.Get(() => app.Field<TextBox>("txtGroups").Text));
                // Adding recipients moves the navigation tree to the node at index 1.
                Assert.Equal(1, app.Get(() => app.Field<TreeView>("navigationTree").SelectedNode.Index));
            }
        }
    }
}
