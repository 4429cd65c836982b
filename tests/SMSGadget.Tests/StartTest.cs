/*
 * Checks that opening the window scans the ports, lists the test modem as Ready with its maker and
 * model, shows ready over total devices in the first tree node, and that selecting each of the
 * seven nodes shows exactly one panel, the one at that node's index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SMSGadget.Tests
{
    public class StartTest
    {
        [Fact]
        public void StartScansThePortsAndEachNodeShowsItsPanel()
        {
            using (var modem = new Modem())
            using (var app = new App())
            {
                var tree = app.Field<TreeView>("navigationTree");
                var panels = app.Field<List<Panel>>("contentPanels");
                Assert.Equal(7, app.Get(() => tree.Nodes.Count));
                var devices = app.Field<ListView>("deviceListView");
                ListViewItem row = app.Get(() => devices.FindItemWithText(modem.Port));
                Assert.Equal(new[] { "Ready", "GSM Modem StandIn", "StandIn" }, app.Get(() => new[] { row.SubItems[1].Text, row.SubItems[2].Text, row.SubItems[3].Text }));
                int ready = app.Get(() => devices.Items.Cast<ListViewItem>().Count(item => item.SubItems[1].Text == "Ready"));
                // The caption counts Ready rows over all rows, whatever other devices the scan
                // found.
                Assert.Equal("GSM Phone/Modem [" + ready + "/" + app.Get(() => devices.Items.Count) + "]", app.Get(() => tree.Nodes[0].Text.Trim()));
                for (int i = 0; i < 7; i++)
                {
                    // A copy of the loop variable for the lambdas below.
                    int node = i;
                    app.Show(node);
                    Assert.Equal(node, app.Get(() => panels.FindIndex(p => p.Visible)));
                    Assert.Single(app.Get(() => panels.FindAll(p => p.Visible)));
                }
            }
        }
    }
}
