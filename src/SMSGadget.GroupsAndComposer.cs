/*
 * Runs the contact-group screens and the SMS composer of the main form. Group membership has no
 * table of its own: column 4 of _tblAllContacts holds each contact's group names joined with ';'.
 * The create and edit handlers give the Group dialog chk/Name/Phone copies of the contacts, then
 * write the result back by matching phone numbers, often by building a new contacts table.
 * Selecting a group rebuilds the member grid from that column. On the composer side, the encoding
 * choice sets the part length, CalculateMessageLength applies it after each key, and the store
 * button adds rows to the outbox list whose columns SetEncoding creates, so SetEncoding must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using GsmComm.GsmCommunication;

/// Version : v1.0.0.2

namespace SMSGadget
{
    public partial class SMSGadget : Form
    {
        /// <summary>
        /// Characters per SMS part for the chosen encoding: 160, 140 or 70. CalculateMessageLength
        /// uses it as the text limit or as the divisor for the part count.
        /// </summary>
        private int _partLength;
        private ComboBox cboGroup;
        private DataGridView dgMembers;
        private DataGridView GridViewNonGroupMembers;
        private Label label1;
        private ListView ListViewOutboxMessage;
        private ToolStripButton btnNormalSMS;
        private ToolStripButton btnLongSMS;
        private TextBox txtSubject;
        private TextBox txtGroups;
        private TextBox txtNumbers;
        private ToolStripComboBox cboEncoding;
        private ToolStripLabel lblEncodingStatus;
        private RichTextBox txtMessage;
        private ToolStripButton btnStoreMessage;
        /// <summary>
        /// The master contact list. Column 3 is matched as the phone and column 4 holds the
        /// ';'-joined group names. NewGroup_Click and EditGroup_Click may clear this table and swap
        /// in a new instance, so GridViewNonGroupMembers is bound again after they do.
        /// </summary>
        private DataTable _tblAllContacts = new DataTable();

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted DataTable filter literal, e.g.
        /// O'Brien becomes O''Brien; null gives an empty string.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Filter for the contacts in a group: the ';'-joined Group list is wrapped in ';' so that
        /// LIKE matches whole entries only, and "Friends" does not match "Old Friends". The name
        /// comes escaped for the filter.
        /// </summary>
        private static string GroupMemberFilter(string escapedName)
        {
            // Example: a Group value of "Work;Friends" becomes ";Work;Friends;", which matches
            // '%;Friends;%'.
            return "(';' + Group + ';') like '%;" + escapedName + ";%'";
        }
        
        /// <summary>
        /// Opens the Group dialog with every contact as a candidate. On OK it adds the group to the
        /// list, the combo box and the navigation count, then writes the new name into column 4 of
        /// each chosen contact.
        /// </summary>
        private void NewGroup_Click(object sender, EventArgs e)
        {
            //show new group user control:
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                Group newGroup = new Group();
                DataView contactsView = new DataView(_tblAllContacts);

                // Only the chk, Name and Phone columns go to the dialog, so it never sees or
                // changes the other contact columns.
                newGroup._tblNonGroupMembers = contactsView.ToTable(false, "chk", "Name", "Phone");
                newGroup.LoadMembers(GetGroupList());
                
                Cursor.Current = Cursors.Default;
                // Cancel returns before anything in the form is changed.
                if (newGroup.ShowDialog() != DialogResult.OK)
                    return;

                Cursor.Current = Cursors.WaitCursor;
                
                ListViewItem groupItem = new ListViewItem { Text = newGroup.txtGroupName.Text };
               
                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem
                {
                    Text = newGroup._tblGroupMembers.Rows.Count.ToString(CultureInfo.InvariantCulture)
                };
                groupItem.SubItems.Add(subItem);
                groupListView.Items.Add(groupItem);
                groupListView.Focus();

                // If groupListView_SelectedIndexChanged is wired to this list, selecting here runs it
                // before column 4 of _tblAllContacts holds the new name, so it finds no rows,
                // shows "0" and clears dgMembers; the count and grid are set again below for that
                // reason.
                groupListView.Items[groupListView.Items.Count - 1].Selected = true;

                groupListView.Items[groupListView.SelectedItems[0].Index].SubItems[1].Text =
                newGroup._tblGroupMembers != null && newGroup._tblGroupMembers.Rows.Count > 0 ?
                                                             newGroup._tblGroupMembers.Rows.Count.ToString(CultureInfo.InvariantCulture) : "0";

                label1.Text = @"Group [" + newGroup.txtGroupName.Text + "]";

                // Node 3 of the navigation tree shows the group count, e.g. "Groups [4]", padded
                // to 35 characters.
                navigationTree.Nodes[3].Text = (@"Groups [" + groupListView.Items.Count + "]").PadRight(35);

                cboGroup.Items.Add(newGroup.txtGroupName.Text);

                // With no member table there is nothing to write back, so the contacts table is
                // left as it is.
                if (newGroup._tblGroupMembers == null)
                    return;

                dgMembers.DataSource = newGroup._tblGroupMembers;
                dgMembers.Columns[0].Visible = false;
                dgMembers.Columns[1].Width = (dgMembers.Width / 2) - 20;
                dgMembers.Columns[2].Width = (dgMembers.Width / 2) - 30;

                // dt gets the same columns as the contacts table and is filled row by row with a
                // copy of each contact, with the new name added where needed.
                DataTable dt = new DataTable();
                AddContactColumns(dt);

                DataRow[] rows = _tblAllContacts.Select();
                // If every contact was chosen, the name is added to all rows with no lookup.
                // Otherwise each phone is looked up in whichever dialog table has fewer rows: the
                // non-members when members outnumber them, or else the members.
                if (newGroup._tblGroupMembers.Rows.Count == _tblAllContacts.Rows.Count)
                {
                    foreach (DataRow row in rows)
                    {
                        // A blank group list gets the name alone; otherwise it is appended, e.g.
                        // "Work" plus new group "Gym" gives "Work;Gym".
                        dt.Rows.Add(row[0], row[1], row[2], row[3],  row[4].ToString().Trim() != "" ? 
                                                                     row[4] + ";" + newGroup.txtGroupName.Text : newGroup.txtGroupName.Text, row[5], row[6], row[7], row[8], row[9]);
                    }
                }
                else if (newGroup._tblGroupMembers.Rows.Count > newGroup._tblNonGroupMembers.Rows.Count)
                {
                    foreach (DataRow row in rows)
                    {
                        // Matching is by trimmed phone, so contacts that share a number are all
                        // treated the same way.
                        if (newGroup._tblNonGroupMembers.Select("Phone='" + EscapeFilterValue(row[3].ToString().Trim()) + "'").Any())
                            dt.Rows.Add(row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], row[9]);
                        else
                            dt.Rows.Add(row[0], row[1], row[2], row[3], row[4].ToString().Trim() != "" ? 
                                                                        row[4] + ";" + newGroup.txtGroupName.Text : 
                                                                        newGroup.txtGroupName.Text, row[5], row[6], row[7], row[8], row[9]);
                    }
                }
                else
                {
                    foreach (DataRow row in rows)
                    {
                        if (newGroup._tblGroupMembers.Select(
                            "Phone='" + EscapeFilterValue(row[3].ToString().Trim()) + "'").Any())
                            dt.Rows.Add(row[0], row[1], row[2], row[3],  row[4].ToString().Trim() != "" ? 
                                                                         row[4] + ";" + newGroup.txtGroupName.Text : newGroup.txtGroupName.Text, row[5], row[6], row[7], row[8], row[9]);
                        else
                            dt.Rows.Add(row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], row[9]);
                    }
                }

                // The old table is emptied and then replaced by a copy of dt.
                _tblAllContacts.Clear();
                _tblAllContacts.AcceptChanges();
                _tblAllContacts = dt.Copy();
                
                GridViewNonGroupMembers.DataSource = _tblAllContacts;
                if (dgMembers.Columns.Count > 0)
                    dgMembers.Columns[0].Visible = false;
              
            }
            catch (Exception ex)
            {
                // Any failure only shows its message, so a failure partway can leave the list and
                // combo box updated but the contacts table unchanged.
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message);
            }
            Cursor.Current = Cursors.Default;
            
        }

        /// <summary>
        /// Opens the Group dialog for the selected group and applies a rename and new membership.
        /// It first removes the old name from every contact, then adds the dialog's name to each
        /// chosen member.
        /// </summary>
        private void EditGroup_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                
                if (groupListView.SelectedItems.Count <= 0)
                    return;
                
                Group editGroup = new Group();
                DataView dvGroupMembers = new DataView(_tblAllContacts);
                DataView dvNonGroupMembers = new DataView(_tblAllContacts);
 
                string groupname = groupListView.SelectedItems[0].SubItems[0].Text; 
                // Members and non-members come from the same exact-entry filter, one plain and one
                // negated, so each contact lands in exactly one of the two views.
                dvGroupMembers.RowFilter = GroupMemberFilter(EscapeFilterValue(groupListView.SelectedItems[0].SubItems[0].Text));
                dvNonGroupMembers.RowFilter = "NOT (" + GroupMemberFilter(EscapeFilterValue(groupListView.SelectedItems[0].SubItems[0].Text)) + ")";

                // An empty side is passed to the dialog as null rather than as an empty table.
                editGroup._tblNonGroupMembers = dvNonGroupMembers.Count <= 0 ? null : dvNonGroupMembers.ToTable(false, "chk", "Name", "Phone").Select().CopyToDataTable();
                editGroup._tblGroupMembers = dvGroupMembers.Count <= 0 ? null : dvGroupMembers.ToTable(false, "chk", "Name", "Phone").Select().CopyToDataTable();

                editGroup.LoadEditMembers(GetGroupList(), groupListView.SelectedItems[0].SubItems[0].Text);

                Cursor.Current = Cursors.Default;
                if (editGroup.ShowDialog() != DialogResult.OK)
                    return;
                
                Cursor.Current = Cursors.WaitCursor;

                // The list item and the combo box get the trimmed name.
                string newgroupname = editGroup.txtGroupName.Text.Trim();
                groupListView.Items[groupListView.SelectedItems[0].Index].SubItems[0].Text = newgroupname;

                // An empty group shows "" here, while NewGroup_Click and the selection handler
                // show "0".
                groupListView.Items[groupListView.SelectedItems[0].Index].SubItems[1].Text =
                    editGroup._tblGroupMembers != null && editGroup._tblGroupMembers.Rows.Count > 0 ?
                                                          editGroup._tblGroupMembers.Rows.Count.ToString(CultureInfo.InvariantCulture) : "";
                int index = 0;
                // Only the first combo box entry equal to the old name is renamed.
                foreach (object t in cboGroup.Items)
                {
                    if (t.ToString() == groupname)
                    {
                        cboGroup.Items[index] = newgroupname;
                        break;
                    }
                    index++;
                }

                if (editGroup._tblGroupMembers != null)
                {
                    dgMembers.DataSource = editGroup._tblGroupMembers;
                    dgMembers.Columns[0].Visible = false;
                    dgMembers.Columns[1].Width = (dgMembers.Width / 2) - 20;
                    dgMembers.Columns[2].Width = (dgMembers.Width / 2) - 30;
                }

                //Remove group showing with members from ALL Contacts
                DataRow[] rows = _tblAllContacts.Select("Group like '%" + EscapeFilterValue(groupname) + "%'");
                // The LIKE above matches the old name anywhere in the text, but only entries equal
                // to it are dropped. For old name "Friends", "Old Friends;Work" rejoins unchanged
                // and "Friends;Work" becomes "Work". Rows are changed in place in _tblAllContacts.
                foreach (DataRow row in rows)
                {
                    row[4] = string.Join(";", row[4].ToString().Split(';').Where(name => name != groupname));
                }


                DataTable dt = new DataTable();
                AddContactColumns(dt);

                //Add New Group Name to Checked Group only
                DataRow[] rows2 = _tblAllContacts.Select();
                // With up to 1000 members, the name is added to the matching rows in place and the
                // table is not rebuilt. If members is null, no branch runs, so the group is left
                // with no contacts.
                if (editGroup._tblGroupMembers != null && editGroup._tblGroupMembers.Rows.Count <= 1000)
                {
                    foreach (DataRow row in rows2.Where(row => editGroup._tblGroupMembers.Select("Phone='" + EscapeFilterValue(row[3].ToString().Trim()) + "'").Any()))
                    {
                        row[4] = row[4].ToString().Trim() != "" ? row[4] + ";" + editGroup.txtGroupName.Text : editGroup.txtGroupName.Text;
                    }
                }
                else if (editGroup._tblGroupMembers != null && editGroup._tblGroupMembers.Rows.Count == _tblAllContacts.Rows.Count)
                {
                    // Every contact is a member here, so the name is added to all rows with no
                    // lookup.
                    foreach (DataRow row in rows2)
                    {
                        dt.Rows.Add(row[0], row[1], row[2], row[3], row[4].ToString().Trim() != "" ?
                                                                      row[4] + ";" + editGroup.txtGroupName.Text : editGroup.txtGroupName.Text, row[5], row[6], row[7], row[8], row[9]);
                    }

                    _tblAllContacts.Clear();
                    _tblAllContacts.AcceptChanges();
                    _tblAllContacts = dt.Copy();
                }
                else if (editGroup._tblGroupMembers != null)
                {
                    // As in NewGroup_Click, each phone is looked up in the smaller of the two
                    // dialog tables.
                    if (editGroup._tblGroupMembers.Rows.Count > editGroup._tblNonGroupMembers.Rows.Count)
                    {
                        foreach (DataRow row in rows2)
                        {
                            if (editGroup._tblNonGroupMembers.Select("Phone='" + EscapeFilterValue(row[3].ToString().Trim()) + "'").Any())
                                dt.Rows.Add(row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], row[9]);
                            else
                                dt.Rows.Add(row[0], row[1], row[2], row[3], row[4].ToString().Trim() != "" ? row[4] + ";" + editGroup.txtGroupName.Text : editGroup.txtGroupName.Text, row[5], row[6], row[7], row[8], row[9]);
                        }
                    }
                    else
                    {
                        foreach (DataRow row in rows2)
                        {
                            if (editGroup._tblGroupMembers.Select("Phone='" + EscapeFilterValue(row[3].ToString().Trim()) + "'").Any())
                                dt.Rows.Add(row[0], row[1], row[2], row[3], row[4].ToString().Trim() != "" ? 
                                                                        row[4] + ";" + editGroup.txtGroupName.Text : editGroup.txtGroupName.Text, row[5], row[6], row[7], row[8], row[9]);
                            else
                                dt.Rows.Add(row[0], row[1], row[2], row[3], row[4],row[5], row[6], row[7], row[8], row[9]);
                        }
                    }
                    _tblAllContacts.Clear();
                    _tblAllContacts.AcceptChanges();
                    _tblAllContacts = dt.Copy();

              
                }
                // Bound again because the branches above may have replaced the table instance.
                GridViewNonGroupMembers.DataSource = _tblAllContacts;
                if (dgMembers.Columns.Count > 0)
                    dgMembers.Columns[0].Visible = false;
                
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(ex.Message);
            }
            Cursor.Current = Cursors.Default;
        
        }

        /// <summary>
        /// Asks for confirmation, removes the selected group's name from every contact, drops the
        /// group from the list and the combo box, and moves the selection to a neighbouring group.
        /// </summary>
        private void DeleteGroup_Click(object sender, EventArgs e)
        {
            if (groupListView.SelectedItems.Count <= 0)
            {
                MessageBox.Show(@"Please select the group row?", @"Dete group alert",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (
                MessageBox.Show(@"Are you sure to delete the group?", @"Dete group alert",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                return;

            //Remove group showing with members from ALL Contacts
            string selectedgroup = groupListView.SelectedItems[0].SubItems[0].Text;
            // The substring LIKE picks candidate rows; the exact-entry filter below changes only
            // true entries.
            string filter = "Group like '%" + EscapeFilterValue(selectedgroup) + "%'";
            DataRow[] rows = _tblAllContacts.Select(filter);
            foreach (DataRow row in rows)
            {
                string grouptext = string.Join(";", row[4].ToString().Split(';').Where(name => name != selectedgroup));
                row[4] = grouptext;
            }
           
            // The index is saved before Remove, because the removed item no longer reports it.
            int selectedIndex = groupListView.SelectedItems[0].Index;

            groupListView.SelectedItems[0].Remove();
            cboGroup.Items.Remove(selectedgroup);

            // The item now at the same index is the next group. If there is none, the previous one
            // is chosen. Example: deleting C from A,B,C selects B; deleting B selects C. If the
            // list is now empty, the label and grid are reset.
            if (selectedIndex < groupListView.Items.Count)
            {
                groupListView.Items[selectedIndex].Selected = true;
                label1.Text = "Group [" + groupListView.Items[selectedIndex].SubItems[0].Text + "]";
            }
            else if (selectedIndex - 1 != -1)
            {
                groupListView.Items[selectedIndex - 1].Selected = true;
                label1.Text = "Group [" + groupListView.Items[selectedIndex - 1].SubItems[0].Text + "]";
            }
            else if (groupListView.Items.Count == 0)
            {
                label1.Text = @"Group Contact List";
                dgMembers.DataSource = null;
            }

            navigationTree.Nodes[3].Text = (@"Groups [" + groupListView.Items.Count + "]").PadRight(35);
            
        }

        /// <summary>
        /// Rebuilds the member grid and count for the selected group from column 4 of
        /// _tblAllContacts, matching whole entries only.
        /// </summary>
        private void groupListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the selection also raises this event with nothing selected; that case is
            // ignored.
            if (groupListView.SelectedItems.Count == 0)
                return;
            
            Cursor.Current = Cursors.WaitCursor;

            //Get group members rows
            string filter = GroupMemberFilter(EscapeFilterValue(groupListView.SelectedItems[0].SubItems[0].Text));
            DataRow[] rows = _tblAllContacts.Select(filter);

            if (rows.Any())
            {
                // The members are copied into a separate table, so the grid never edits the rows
                // of the contacts table.
                DataTable tblGroupMembers = rows.CopyToDataTable();
                groupListView.Items[groupListView.SelectedItems[0].Index].SubItems[1].Text = tblGroupMembers.Rows.Count.ToString(CultureInfo.InvariantCulture);
                label1.Text = @"Group [" + groupListView.SelectedItems[0].SubItems[0].Text + "]";
                dgMembers.DataSource = tblGroupMembers;
                // Only columns 2 and 3 stay visible. The loop expects exactly ten contact columns.
                dgMembers.Columns[0].Visible = false;
                dgMembers.Columns[1].Visible = false;
                dgMembers.Columns[2].Width = (dgMembers.Width / 2) - 30;
                dgMembers.Columns[3].Width = (dgMembers.Width / 2) - 30;
                for (var i = 4; i < 10; i++)
                    dgMembers.Columns[i].Visible = false;
            }
            else
            {
                // With no members the grid is cleared, and label1 keeps its previous text.
                groupListView.Items[groupListView.SelectedItems[0].Index].SubItems[1].Text = "0";
                dgMembers.DataSource = null;
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Fills the encoding choices and the starting 160-character limit, and builds the seven
        /// outbox columns that BtnStoreMessage_Click fills in the same order.
        /// </summary>
        private void SetEncoding()
        {
            cboEncoding.Items.Add("7-bit GSM Alphabets(160 character)");
            cboEncoding.Items.Add("8-bit ANSI(140 character)");
            cboEncoding.Items.Add("16-bit Unicode(UCS2)(70 character)");
            // The index order must match the switch in CboEncoding_SelectedIndexChanged: 0 gives
            // 160, 1 gives 140, 2 gives 70.
            cboEncoding.SelectedIndex = 0;
            _partLength = txtMessage.MaxLength = 160;
            lblEncodingStatus.Text = "0/160 (160 left)";

            ColumnHeader subjectColumn = new ColumnHeader { Text = "Subject" };
            ListViewOutboxMessage.Columns.AddRange(new[] { subjectColumn });

            ColumnHeader messageColumn = new ColumnHeader { Text = "SMS Message" };
            ListViewOutboxMessage.Columns.AddRange(new[] { messageColumn });

            ColumnHeader numbersColumn = new ColumnHeader { Text = "To Numbers" };
            ListViewOutboxMessage.Columns.AddRange(new[] { numbersColumn });

            ColumnHeader groupsColumn = new ColumnHeader { Text = "To Groups" };
            ListViewOutboxMessage.Columns.AddRange(new[] { groupsColumn });

            ColumnHeader encodingColumn = new ColumnHeader { Text = "Encoding" };
            ListViewOutboxMessage.Columns.AddRange(new[] { encodingColumn });

            ColumnHeader flashColumn = new ColumnHeader { Text = "Flash SMS" };
            ListViewOutboxMessage.Columns.AddRange(new[] { flashColumn });

            ColumnHeader longSmsColumn = new ColumnHeader { Text = "Long SMS" };
            ListViewOutboxMessage.Columns.AddRange(new[] { longSmsColumn });

            ListViewOutboxMessage.View = View.Details;
            ListViewOutboxMessage.GridLines = true;
            ListViewOutboxMessage.FullRowSelect = true;
            // All columns are first sized to their headers, then the first four get fixed widths;
            // the last three keep their header width.
            ListViewOutboxMessage.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            ListViewOutboxMessage.Columns[0].Width = 200;
            ListViewOutboxMessage.Columns[1].Width = 300;
            ListViewOutboxMessage.Columns[2].Width = 200;
            ListViewOutboxMessage.Columns[3].Width = 200;
        }

        /// <summary>
        /// In long mode it lifts the limit and shows how many parts the text needs. In normal mode
        /// it caps the text at one part and shows the characters used and left.
        /// </summary>
        private void CalculateMessageLength()
        {
            if (btnLongSMS.Checked)
            {
                txtMessage.MaxLength = 1000000;
                // This is a ceiling division: 161 characters at 160 gives 1 + 1 = 2 parts, 320
                // gives 2, and empty text gives 0.
                int noOfSMSCount = (txtMessage.TextLength / _partLength);
                noOfSMSCount += ((txtMessage.TextLength % _partLength) > 0) ? 1 : 0;

                lblEncodingStatus.Text = "Total SMS: " + noOfSMSCount;
            }
            else
            {
                // MaxLength only limits typing, not text already present, so text that is too long
                // after an encoding change is cut. Example: 100 characters become 70 when
                // switching to UCS2.
                txtMessage.MaxLength = _partLength;
                if (txtMessage.TextLength > txtMessage.MaxLength)
                    txtMessage.Text = txtMessage.Text.Substring(0, txtMessage.MaxLength);

                // Example: 45 characters at 160 shows "45/160(115 left)".
                lblEncodingStatus.Text = txtMessage.TextLength + "/" + _partLength + "(" +
                                         (_partLength - txtMessage.TextLength) + " left)";
            }
        }

        private void CboEncoding_SelectedIndexChanged(object sender, EventArgs e)
        {

            // With no selection (index -1), the previous part length is kept.
            switch (cboEncoding.SelectedIndex)
            {
                case 0:
                    _partLength = 160;
                    break;
                case 1:
                    _partLength = 140;
                    break;
                case 2:
                    _partLength = 70;
                    break;
            }

            CalculateMessageLength();
        }

        private void TxtMessage_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        /// <summary>
        /// Runs after each key release, when the text box already holds the changed text.
        /// </summary>
        private void TxtMessage_KeyUp(object sender, KeyEventArgs e)
        {
            CalculateMessageLength();
        }

        /// <summary>
        /// Adds the composed message to the outbox list and clears the inputs. Subject and message
        /// must not be empty; spaces alone pass the check.
        /// </summary>
        private void BtnStoreMessage_Click(object sender, EventArgs e)
        {
            if (txtSubject.Text == "")
            {
                MessageBox.Show(@"Add Message Subject.");
                return;
            }
            if (txtMessage.Text == "")
            {
                MessageBox.Show(@"Add SMS Message Text.");
                return;
            }

            // The sub-items are added in the order of the columns that SetEncoding creates.
            ListViewItem item = new ListViewItem {Text = (txtSubject.Text)};
            ListViewItem.ListViewSubItem subitem1 = new ListViewItem.ListViewSubItem {Text = (txtMessage.Text)};
            item.SubItems.Add(subitem1);
            ListViewItem.ListViewSubItem subitem2 = new ListViewItem.ListViewSubItem {Text = (txtNumbers.Text)};
            item.SubItems.Add(subitem2);
            ListViewItem.ListViewSubItem subitem3 = new ListViewItem.ListViewSubItem {Text = (txtGroups.Text)};
            item.SubItems.Add(subitem3);
            // This needs an encoding to be selected, which SetEncoding provides by setting index
            // 0.
            ListViewItem.ListViewSubItem subitem4 = new ListViewItem.ListViewSubItem {Text = (cboEncoding.SelectedItem.ToString())};
            item.SubItems.Add(subitem4);
            ListViewItem.ListViewSubItem subitem5 = new ListViewItem.ListViewSubItem {Text = ((btnNormalSMS.Checked) ? "Yes" : "No")};
            item.SubItems.Add(subitem5);
            ListViewItem.ListViewSubItem subitem6 = new ListViewItem.ListViewSubItem {Text = ((btnLongSMS.Checked) ? "Yes" : "No")};
            item.SubItems.Add(subitem6);
            ListViewOutboxMessage.Items.Add(item);
            txtSubject.Text = "";
            txtMessage.Text = "";
            txtNumbers.Text = "";
            txtGroups.Text = "";
            // Resets the status label for the now-empty text.
            CalculateMessageLength();
            // When btnStoreMessage is in its checked state, ClearControls also runs.
            if (btnStoreMessage.Checked)
            {
                ClearControls();
            }
        }
    }
}
