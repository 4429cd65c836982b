using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SMSGadget.Tests
{
    public class GroupTests
    {
        private static string[] Groups(App app)
        {
            return app.Rows("_tblAllContacts").Select(row => row[4]).ToArray();
        }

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

        [Fact]
        public void GroupIsCreatedEditedSelectedAndDeleted()
        {
            using (new Modem())
            using (var app = new App())
            {
                AddThreeContacts(app);
                var list = app.Field<ListView>("groupListView");
                var tree = app.Field<TreeView>("navigationTree");
                app.GroupDialog("Friends", "01711111111", "01722222222");
                app.Click("odbGroups_Click");
                Assert.Equal(new[] { "Friends", "2" }, app.Get(() => new[] { list.Items[0].Text, list.Items[0].SubItems[1].Text }));
                Assert.Equal(new[] { "Friends", "Friends", "" }, Groups(app));
                Assert.Equal("Groups [1]", app.Get(() => tree.Nodes[3].Text.Trim()));
                Assert.Contains("Friends", app.Get(() => app.Field<ComboBox>("cboGroup").Items.Cast<string>().ToList()));

                SelectGroup(app, 0);
                app.GroupDialog("Pals", "01733333333");
                app.Click("odbEdit_Click");
                Assert.Equal(new[] { "Pals", "Pals", "Pals" }, Groups(app));
                Assert.Equal(new[] { "Pals", "3" }, app.Get(() => new[] { list.Items[0].Text, list.Items[0].SubItems[1].Text }));

                app.Click("btnRefreshGroups_Click");
                Assert.Equal(3, app.Get(() => app.Field<DataGridView>("dgMembers").Rows.Count));
                Assert.Equal("Group [Pals]", app.Get(() => app.Field<Label>("label1").Text));

                app.Answer("Yes");
                app.Click("odbDelete_Click");
                Assert.Equal(new[] { "", "", "" }, Groups(app));
                Assert.Equal(0, app.Get(() => list.Items.Count));
                Assert.Equal("Groups [0]", app.Get(() => tree.Nodes[3].Text.Trim()));
            }
        }

        [Fact]
        public void DeletingAGroupKeepsAContactsOtherGroup()
        {
            using (new Modem())
            using (var app = new App())
            {
                AddThreeContacts(app);
                app.GroupDialog("A", "01711111111", "01722222222");
                app.Click("odbGroups_Click");
                app.GroupDialog("B", "01711111111");
                app.Click("odbGroups_Click");
                Assert.Equal(new[] { "A;B", "A", "" }, Groups(app));
                SelectGroup(app, 0);
                app.Answer("Yes");
                app.Click("odbDelete_Click");
                Assert.Equal(new[] { "B", "", "" }, Groups(app));
            }
        }

        [Fact]
        public void DeleteWithoutASelectedGroupSaysSo()
        {
            using (new Modem())
            using (var app = new App())
            {
                app.Click("odbDelete_Click");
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
                app.GroupDialog("A", "01711111111");
                app.Click("odbGroups_Click");
                app.GroupDialog("B", "01722222222");
                app.Click("odbGroups_Click");
                app.Do(() => app.Field<ListView>("groupListView").Items.Cast<ListViewItem>().ToList().ForEach(item => item.Checked = true));
                app.Click("AddGroupsToRecipients_Click");
                Assert.Equal("A;B", app.Get(() => app.Field<TextBox>("txtGroups").Text));
                Assert.Equal(1, app.Get(() => app.Field<TreeView>("navigationTree").SelectedNode.Index));
            }
        }
    }
}
