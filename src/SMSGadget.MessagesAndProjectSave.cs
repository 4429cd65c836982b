/*
 * Builds and keeps the message lists of the main form. Outbox rows come from typed numbers and
 * chosen groups, sent rows move to the Sent list, received messages fill the Inbox, log lines are
 * written, and everything can be saved to a project file. btn_OutBox_Add_Click fills dtbOUTBOX
 * with rows whose seven columns follow IntializeOutbox. GetOutboxRow is called once to claim a
 * waiting row and again to move it into dtbSENT, which has the same layout so ItemArray copies
 * line up. Work that may come from other threads goes through Invoke or BeginInvoke under
 * outboxLock, inboxLock, statusLogLock or progressLock. Each Initialize*Result method must run
 * before its Resize method, because binding creates the grid columns those index.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Text;

namespace SMSGadget
{
    public partial class SMSGadget : Form
    {
        /// <summary>
        /// Builds one outbox row per unique recipient. Typed numbers are split on ';' and, inside
        /// an entry, on ',', so "111;222,333" queues 111, 222 and 333. Group names pick their
        /// members from _tblAllContacts. Each row gets the message with placeholders filled when
        /// the contact is found, the prefix if enabled, the current time and the status "Waiting
        /// for Dispatch".
        /// </summary>
        private void btn_OutBox_Add_Click(object sender, EventArgs e)
        {
            // CONTACT & GROUP CHECK 
            if (txtNumbers.Text.Trim().Length == 0 && txtGroups.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please enter telephone numbers or group of telephone numbers");
                txtNumbers.Focus();
                return;
            }

            // If Sms message text is empty then check
            if (txtMessage.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please enter SMS text");
                txtMessage.Focus();
                return;
            }
            string[] arrCont;

            // Shared by typed numbers and group members, so a phone already queued from the
            // numbers box is not queued again for a group. Keys are compared exactly as written,
            // without trimming, and the values are unused.
            var sendListDic = new ConcurrentDictionary<string, object>();

            // ADD TO LIST BY ENTERING MOBILE NUMBER
            arrCont = txtNumbers.Text.Trim().Split(new char[] { ';' });

            // Typed numbers and group members are collected in two separate tables with the outbox
            // columns and merged into the outbox at the end.
            DataTable numberRows = new DataTable();
            IntializeOutbox(numberRows);

            DataTable groupRows = new DataTable();
            IntializeOutbox(groupRows);

            string sendSubject = txtSubject.Text.Trim();
            // Checking btnNormalSMS yields the type "Flash"; mnuResend_Click reverses this by
            // comparing the stored type with "Flash".
            string sendMsgType = btnNormalSMS.Checked ? "Flash" : "Message";
            string sendEncoding = cboEncoding.SelectedItem.ToString();
            string sendText = txtMessage.Text.Trim();
            foreach (var cont in arrCont)
            {
                // An entry is split further only when its first comma comes after its first
                // character; ",123" stays whole and goes to the single-number branch.
                if (cont.Trim().IndexOf(',') > 0)
                {
                    var arrNumbers = cont.Trim().Split(new char[] { ',' });
                    // TryAdd runs before the length filter, so a repeated number or an empty piece
                    // from ",," is dropped, though the empty string is still recorded as a key.
                    foreach (var mobileNum in arrNumbers.Where(s => sendListDic.TryAdd(s, null)).Where(c => c.Length > 0))
                    {
                        if (mobileNum.Trim().Length > 0)
                        {
                            // The phone is quoted for the DataTable filter by doubling any
                            // apostrophe, so O'1 becomes 'O''1'. Only an exact match on the stored
                            // Phone text finds the contact.
                            DataRow[] rows = _tblAllContacts.Select("Phone='" + mobileNum.Trim().Replace("'", "''") + "'");
                            // With a match, <Name> comes from column 2, <Phone> from column 3 and
                            // <Custom Field 1> to <Custom Field 3> from columns 5 to 7 of the
                            // first matching row; with no match the text is queued as typed,
                            // placeholders included.
                            string strRow = rows.Length > 0 ? sendText.Replace("<Name>", rows[0][2].ToString()).Replace("<Phone>", rows[0][3].ToString()).Replace("<Custom Field 1>", rows[0][5].ToString()).Replace("<Custom Field 2>", rows[0][6].ToString()).Replace("<Custom Field 3>", rows[0][7].ToString()) : sendText;

                            // Values go in IntializeOutbox column order. With setPrifixcheck on,
                            // setPrifixCode is prepended after the lookup, so the search uses the
                            // bare number: code "P" and number "123" store "P123". The date uses
                            // the invariant culture.
                            numberRows.Rows.Add(settings.setPrifixcheck ? settings.setPrifixCode + mobileNum.Trim() : mobileNum.Trim(), strRow, sendMsgType, sendEncoding,
                                        sendSubject, DateTime.Now.ToString(CultureInfo.InvariantCulture), "Waiting for Dispatch");
                        }
                    }

                }
                else if (cont.Trim().Length > 0 && sendListDic.TryAdd(cont, null))
                {
                    // Same lookup and row building as the comma branch, for a single number.
                    DataRow[] rows = _tblAllContacts.Select("Phone='" + cont.Trim().Replace("'", "''") + "'");
                    string strRow = rows.Length > 0 ? sendText.Replace("<Name>", rows[0][2].ToString()).Replace("<Phone>", rows[0][3].ToString()).Replace("<Custom Field 1>", rows[0][5].ToString()).Replace("<Custom Field 2>", rows[0][6].ToString()).Replace("<Custom Field 3>", rows[0][7].ToString()) : sendText;

                    numberRows.Rows.Add(settings.setPrifixcheck ? settings.setPrifixCode + cont.Trim() : cont.Trim(), strRow, sendMsgType, sendEncoding,
                                sendSubject, DateTime.Now.ToString(CultureInfo.InvariantCulture), "Waiting for Dispatch");
                }
            }




            // ADD TO LIST BY SELECTION OF GROUPS
            arrCont = txtGroups.Text.Trim().Split(new char[] { ';' });
            // The filter grows as one GroupMemberFilter per group joined by " Or ", so group
            // "Sales" does not pick contacts of "PreSales".
            string groupFilter = "";
            // Each typed group name is compared, untrimmed, with the trimmed name of every group
            // list entry, so "A; B" finds A but not " B". The first matching entry adds its filter
            // and the inner loop stops.
            foreach (var item in arrCont)
                for (int i = 0; i < groupListView.Items.Count; i++)
                    if (item == groupListView.Items[i].SubItems[0].Text.Trim())
                    {
                        if (groupFilter != "")
                        {
                            // Apostrophes are doubled before the name reaches GroupMemberFilter,
                            // the same quoting used for phones above.
                            groupFilter = groupFilter + " Or " + GroupMemberFilter(groupListView.Items[i].SubItems[0].Text.Replace("'", "''"));
                            break;
                        }

                        groupFilter = GroupMemberFilter(groupListView.Items[i].SubItems[0].Text.Replace("'", "''"));
                        break;
                    }

            // When no typed name matches a group entry the filter stays empty and no group rows
            // are added.
            if (groupFilter != "")
            {
                DataRow[] rows = _tblAllContacts.Select(groupFilter);
                // Group contacts are deduplicated by their column 3 value, the phone. A contact is
                // queued only if the phone is non-empty.
                foreach (var row in rows.Where(s => sendListDic.TryAdd(s[3].ToString(), null)).Where(c => c[3].ToString().Length > 0))
                {
                    if (row[3].ToString().Length > 0)
                    {
                        // Group members always come from the address book, so their placeholders
                        // are always filled from that contact row.
                        string strRow = sendText.Replace("<Name>", row[2].ToString()).Replace("<Phone>", row[3].ToString()).Replace("<Custom Field 1>", row[5].ToString()).Replace("<Custom Field 2>", row[6].ToString()).Replace("<Custom Field 3>", row[7].ToString());
                        groupRows.Rows.Add(settings.setPrifixcheck ? settings.setPrifixCode + row[3].ToString().Trim() : row[3].ToString().Trim(), strRow, sendMsgType, sendEncoding,
                            sendSubject, DateTime.Now.ToString(CultureInfo.InvariantCulture), "Waiting for Dispatch");
                    }
                }

            }


            // Neither table has a primary key, so each Merge appends: the outbox receives the
            // group members first, then the typed numbers.
            groupRows.Merge(numberRows);
            dtbOUTBOX.Merge(groupRows);
            sendListDic.Clear();

            // CLEAR CONTROLS
            if (chkClear.Checked) ClearControls();

            // Update the outbox count
            navigationTree.Nodes[5].Text = ("Outbox [" + dtbOUTBOX.Rows.Count + "]").PadRight(35);
        }

        /// <summary>
        /// With _partLength 70, for example, the long limit would be 7000 characters; the message
        /// length is recounted after either limit is set.
        /// </summary>
        private void btnLongSMS_CheckedChanged(object sender, EventArgs e)
        {
            // With btnLongSMS checked the text box allows 100 times the default length.
            if (btnLongSMS.Checked)
                txtMessage.MaxLength = _partLength * 100;
            else
                txtMessage.MaxLength = _partLength;
            CalculateMessageLength();
        }


        private void txtCustomField1_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Inserts a placeholder at the caret by way of the clipboard; Paste replaces any selected
        /// text. The clipboard is emptied afterwards, so whatever the user had copied before is
        /// gone. btn_OutBox_Add_Click fills &lt;Name&gt; from contact column 2.
        /// </summary>
        private void mnuFIELD1_Click(object sender, EventArgs e)
        {
            Clipboard.SetText("<Name>");
            txtMessage.Paste();
            Clipboard.Clear();
        }

        /// <summary>
        /// Same clipboard insertion for &lt;Phone&gt;, which is filled from contact column 3.
        /// </summary>
        private void mnuFIELD2_Click(object sender, EventArgs e)
        {
            Clipboard.SetText("<Phone>");
            txtMessage.Paste();
            Clipboard.Clear();
        }

        /// <summary>
        /// Same clipboard insertion for &lt;Custom Field 1&gt;, filled from contact column 5.
        /// </summary>
        private void mnuFIELD3_Click(object sender, EventArgs e)
        {
            Clipboard.SetText("<Custom Field 1>");
            txtMessage.Paste();
            Clipboard.Clear();
        }

        /// <summary>
        /// Same clipboard insertion for &lt;Custom Field 2&gt;, filled from contact column 6.
        /// </summary>
        private void mnuFIELD4_Click(object sender, EventArgs e)
        {
            Clipboard.SetText("<Custom Field 2>");
            txtMessage.Paste();
            Clipboard.Clear();
        }

        /// <summary>
        /// Same clipboard insertion for &lt;Custom Field 3&gt;, filled from contact column 7.
        /// </summary>
        private void mnuFIELD5_Click(object sender, EventArgs e)
        {
            Clipboard.SetText("<Custom Field 3>");
            txtMessage.Paste();
            Clipboard.Clear();
        }

        /// <summary>
        /// Removes only the first selected draft, and only after the user confirms.
        /// </summary>
        private void mnuDelete_Draft_Click(object sender, EventArgs e)
        {
            if (ListViewOutboxMessage.SelectedItems.Count <= 0)
                return;

            if (MessageBox.Show("Are you sure to delete the select message in draft?", "Warning", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                ListViewOutboxMessage.SelectedItems[0].Remove();
            }
        }

        /// <summary>
        /// Loads the first selected draft back into the compose controls and then removes it from
        /// the list, so it exists only in the controls afterwards.
        /// </summary>
        private void mnuEdit_Draft_Click(object sender, EventArgs e)
        {
            if (ListViewOutboxMessage.SelectedItems.Count <= 0)
                return;

            // Draft sub-items are ordered subject, text, to, group, encoding, flash, btnLongSMS;
            // the last two are stored as "Yes" or anything else.
            txtSubject.Text = ListViewOutboxMessage.SelectedItems[0].SubItems[0].Text;
            txtMessage.Text = ListViewOutboxMessage.SelectedItems[0].SubItems[1].Text;
            txtNumbers.Text = ListViewOutboxMessage.SelectedItems[0].SubItems[2].Text;
            txtGroups.Text = ListViewOutboxMessage.SelectedItems[0].SubItems[3].Text;
            cboEncoding.SelectedItem = ListViewOutboxMessage.SelectedItems[0].SubItems[4].Text;
            btnNormalSMS.Checked = ListViewOutboxMessage.SelectedItems[0].SubItems[5].Text == "Yes";
            btnLongSMS.Checked = ListViewOutboxMessage.SelectedItems[0].SubItems[6].Text == "Yes";
            ListViewOutboxMessage.SelectedItems[0].Remove();
        }

        /// <summary>
        ///     Assist to clear all Value text 
        /// </summary>
        private void ClearControls()
        {
            // Only the four text boxes are cleared; encoding, message type and the long SMS option
            // keep their state.
            txtSubject.Text = "";
            txtMessage.Text = "";
            txtNumbers.Text = "";
            txtGroups.Text = "";
            CalculateMessageLength();
        }

        /// <summary>
        ///     Event Handler to clear the message controls when checked
        /// </summary>
        private void chkClear_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box also clears at once; unchecking does nothing. While it stays
            // checked, btn_OutBox_Add_Click clears again after each add.
            if (chkClear.Checked) ClearControls();
        }


        /// <summary>
        ///     Build up the colunm for Outbox list
        /// </summary>
        private static void IntializeOutbox(DataTable tbl)
        {
            // Other code relies on this order by index: 0 To, 1 Message, 2 Msg Type, 3 Encoding, 4
            // Subject, 5 date, 6 Status. btn_OutBox_Add_Click passes values in this order,
            // GetOutboxRow writes 5 and 6, and the resend handlers read cells 1 to 4.
            tbl.Columns.Add("To", typeof(string));
            tbl.Columns.Add("Message", typeof(string));
            tbl.Columns.Add("Msg Type", typeof(string));
            tbl.Columns.Add("Encoding", typeof(string));
            tbl.Columns.Add("Subject", typeof(string));
            tbl.Columns.Add("Date Created", typeof(string));
            tbl.Columns.Add("Status", typeof(string));
        }

        /// <summary>
        ///     Resize the Outbox grid and Log list to fit their container
        /// </summary>
        private void ResizeOutboxResult()
        {
            // Every fixed column width is set and the message column takes the rest: a grid width
            // of 1000 gives it 440.
            dgvOUTBOX.Size = dgvOUTBOX.Parent.Size;
            dgvOUTBOX.Columns[0].Width = 120;
            dgvOUTBOX.Columns[1].Width = dgvOUTBOX.Width - 560;
            dgvOUTBOX.Columns[2].Width = 90;
            dgvOUTBOX.Columns[3].Width = 90;
            dgvOUTBOX.Columns[4].Width = 90;
            dgvOUTBOX.Columns[5].Width = 120;
            dgvOUTBOX.Columns[6].Width = 80;
            // The single log column fills the list width less 30 pixels.
            statusListView.Columns[0].Width = statusListView.Width - 30;
        }

        /// <summary>
        ///     Assist in setting the result box for Outbox and Log list
        /// </summary>
        private void InitializeOutboxResult()
        {
            // Columns exist on the table before binding, so the grid generates its seven columns
            // from them; ResizeOutboxResult indexes those columns and therefore runs last.
            IntializeOutbox(dtbOUTBOX);
            dgvOUTBOX.DataSource = dtbOUTBOX;
            // Encoding stays in the data and in the saved file but is hidden in the grid.
            dgvOUTBOX.Columns[3].Visible = false;

            // One column holds each whole log line written by ReportMessage.
            ColumnHeader ch = new ColumnHeader { Text = "Error Logs and Messages" };
            statusListView.Columns.AddRange(new[] { ch });


            statusListView.View = View.Details;
            statusListView.GridLines = true;
            statusListView.FullRowSelect = true;
            ResizeOutboxResult();
        }

        /// <summary>
        /// Copies subject, text, encoding and message type of the first selected outbox row into
        /// the compose controls and selects navigation node 1; recipients are not copied. Cell
        /// indexes follow IntializeOutbox.
        /// </summary>
        private void mnuResend_Click(object sender, EventArgs e)
        {
            var selectedItems = dgvOUTBOX.SelectedRows;
            if (selectedItems.Count <= 0)
                return;

            txtSubject.Text = selectedItems[0].Cells[4].Value.ToString();
            txtMessage.Text = selectedItems[0].Cells[1].Value.ToString();
            cboEncoding.SelectedItem = selectedItems[0].Cells[3].Value.ToString();
            btnNormalSMS.Checked = selectedItems[0].Cells[2].Value.ToString() == "Flash";
            navigationTree.SelectedNode = navigationTree.Nodes[1];
        }

        private void mnuDelete_Outbox_Click(object sender, EventArgs e)
        {
            var outboxList = dgvOUTBOX.SelectedRows;
            if (outboxList.Count <= 0)
                return;

            if (MessageBox.Show("Are you sure to delete the select message in outbox?", "Warning", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            // When every row is selected the table is cleared at once. Otherwise each selected
            // row is removed from the table; the list is taken first, because each removal moves
            // the grid's current row and so its selection.
            if (dgvOUTBOX.SelectedRows.Count == dtbOUTBOX.Rows.Count)
                dtbOUTBOX.Clear();
            else
                foreach (DataGridViewRow selectedRow in dgvOUTBOX.SelectedRows.Cast<DataGridViewRow>().ToList())
                    dtbOUTBOX.Rows.Remove(((DataRowView)selectedRow.DataBoundItem).Row);

            // Node 5 is the node whose label btn_OutBox_Add_Click sets to the outbox count.
            fillTreeNodesRowNumber(5);
        }

        /// <summary>
        ///     Adds a time-stamped, coloured entry to the Log list
        /// </summary>
        private void ReportMessage(string msg, LogType msgType = LogType.NORMALMESSAGE)
        {
            // The lock keeps log entries from several threads in one order in both the list and
            // the file. BeginInvoke queues the list update for the UI thread without waiting, so a
            // worker holding the lock never waits for a UI thread that waits for the lock.
            lock (statusLogLock)
            {
                statusListView.BeginInvoke(new MethodInvoker(() =>
                {
                    // DateTime.Now is formatted in the current culture here, unlike the invariant
                    // dates stored in the tables.
                    var logItem = new ListViewItem { Text = "[ " + DateTime.Now + " ] " + msg };
                    switch (msgType)
                    {
                        // NORMALMESSAGE and any other type keep the default colour.
                        case LogType.ERRORMESSAGE:
                            logItem.ForeColor = Color.Red;
                            break;
                        case LogType.HAPPYMESSAGE:
                            logItem.ForeColor = Color.DarkGreen;
                            break;
                        case LogType.WARNING:
                            logItem.ForeColor = Color.BlueViolet;
                            break;
                    }
                    statusListView.Items.Add(logItem);
                    // Scrolls to the newest entry once the list holds more than two.
                    if (statusListView.Items.Count > 2)
                        statusListView.EnsureVisible(statusListView.Items.Count - 1);
                    // Past 500 entries the whole list is emptied, not trimmed; WriteLog still
                    // receives every message.
                    if (statusListView.Items.Count > 500)
                        statusListView.Items.Clear();
                }));
                // WriteLog runs on the calling thread inside the lock, possibly before the queued
                // list update has run.
                WriteLog(msg, msgType);
            }
        }

        /// <summary>
        ///     Either moves a sent row from the Outbox to the Sent list,
        ///     or marks the next waiting Outbox row as being sent and returns it
        /// </summary>
        private DataRow GetOutboxRow(DataRow delRow = null, bool isDelOperation = false)
        {
            // Set inside the delegate; Invoke waits for the UI thread, so the value is in place
            // when the lock is released.
            DataRow row = null;
            try
            {
                lock (outboxLock)
                {
                    dgvOUTBOX.Invoke(new MethodInvoker(() =>
                    {
                        // Move mode needs both the flag and at least one grid row. With the flag
                        // set but an empty grid the call falls through to picking, which finds no
                        // row and returns null.
                        if (isDelOperation && dgvOUTBOX.Rows.Count > 0)
                        {
                            // A null delRow only refreshes the counts and the progress bar.
                            if (delRow != null)
                            {
                                // Column 5 is overwritten with the time of the move, which becomes
                                // the Sent Date in dtbSENT.
                                delRow[5] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                                // Only a status containing "Sending..." becomes "Sent"; any other
                                // status written while sending is kept.
                                if (delRow[6].ToString().Contains("Sending..."))
                                    delRow[6] = "Sent";

                                // The contact is looked up by the To value as stored, quoted the
                                // same way as in btn_OutBox_Add_Click.
                                DataRow[] contacts = _tblAllContacts.Select("Phone='" + delRow[0].ToString().Replace("'", "''") + "'");
                                if (contacts.Any())
                                {
                                    // The address book stores the send count in column 9 as text
                                    // and the last send time in column 8. A value that is not a
                                    // number counts as 0.
                                    int totalSent;
                                    int.TryParse(contacts[0][9].ToString(), out totalSent);
                                    // Example: a stored count of "4" becomes "5".
                                    contacts[0][9] = (totalSent + 1).ToString(CultureInfo.InvariantCulture);
                                    contacts[0][8] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                                }

                                // Add Row to Sent List and remove it from the Outbox
                                dtbSENT.Rows.Add(delRow.ItemArray);
                                // ItemArray gave the Sent row its own copy of the values, so
                                // removing the outbox row afterwards leaves the Sent row intact.
                                dtbOUTBOX.Rows.Remove(delRow);
                            }
                            // Nodes 5 and 6 are the Outbox and Sent nodes, as the labels in
                            // NewProject show.
                            fillTreeNodesRowNumber(5);
                            fillTreeNodesRowNumber(6);
                            // The number of rows still in the outbox drives the bar; see
                            // UpdateProgDisplay.
                            UpdateProgDisplay(dtbOUTBOX.Rows.Count);
                            return;
                        }

                        // Picking mode claims the first row whose status does not contain
                        // "Sending...". Because this runs on the UI thread under outboxLock, two
                        // senders cannot claim the same row. The result is null when every row is
                        // already being sent, the outbox is empty, or an exception was logged.
                        for (int i = 0; i < dtbOUTBOX.Rows.Count; i++)
                        {
                            if (!dtbOUTBOX.Rows[i][6].ToString().Contains("Sending..."))
                            {
                                dtbOUTBOX.Rows[i][6] = "Sending...";
                                row = dtbOUTBOX.Rows[i];
                                return;
                            }
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // ReportMessage queues the list update with BeginInvoke, so logging from here does
                // not wait on the UI thread.
                ReportMessage(ex.Message, LogType.ERRORMESSAGE);
                return null;
            }
            return row;
        }

        /// <summary>
        ///     Build up the columns for Sent list
        /// </summary>
        private static void IntializeSent(DataTable tbl)
        {
            // Same seven-column layout as the outbox, with column 5 named Sent Date, so outbox
            // ItemArrays can be added directly.
            tbl.Columns.Add("To", typeof(string));
            tbl.Columns.Add("Message", typeof(string));
            tbl.Columns.Add("Msg Type", typeof(string));
            tbl.Columns.Add("Encoding", typeof(string));
            tbl.Columns.Add("Subject", typeof(string));
            tbl.Columns.Add("Sent Date", typeof(string));
            tbl.Columns.Add("Status", typeof(string));
        }

        /// <summary>
        ///     Resize the Sent grid to fit its container
        /// </summary>
        private void ResizeSentResult()
        {
            dgvSENT.Size = dgvSENT.Parent.Size;
            dgvSENT.Columns[0].Width = 120;
            // Same fit rule as the outbox grid: at a width of 1000 the message column gets 460.
            // Column 6 keeps its generated width.
            dgvSENT.Columns[1].Width = dgvSENT.Width - 540;
            dgvSENT.Columns[2].Width = 90;
            dgvSENT.Columns[3].Width = 90;
            dgvSENT.Columns[4].Width = 90;
            dgvSENT.Columns[5].Width = 80;
        }

        private void InitializeSentResult()
        {
            // Same order as InitializeOutboxResult: columns, then binding, then resizing, with
            // Encoding hidden.
            IntializeSent(dtbSENT);
            dgvSENT.DataSource = dtbSENT;
            dgvSENT.Columns[3].Visible = false;
            ResizeSentResult();
        }

        /// <summary>
        /// Same copy as mnuResend_Click, taken from the Sent grid.
        /// </summary>
        private void mnuResend_Sent_Click(object sender, EventArgs e)
        {
            var selectedItems = dgvSENT.SelectedRows;
            if (selectedItems.Count <= 0)
                return;

            txtSubject.Text = selectedItems[0].Cells[4].Value.ToString();
            txtMessage.Text = selectedItems[0].Cells[1].Value.ToString();
            cboEncoding.SelectedItem = selectedItems[0].Cells[3].Value.ToString();
            btnNormalSMS.Checked = selectedItems[0].Cells[2].Value.ToString() == "Flash";
            navigationTree.SelectedNode = navigationTree.Nodes[1];
        }

        private void mnuDelete_Sent_Click(object sender, EventArgs e)
        {
            var sentList = dgvSENT.SelectedRows;
            if (sentList.Count <= 0)
                return;

            if (MessageBox.Show("Are you sure to delete the select message in sent list?", "Warning", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            // When every grid row is selected the table is cleared at once; otherwise each
            // selected row is removed, as in the outbox handler.
            if (dgvSENT.SelectedRows.Count == dgvSENT.Rows.Count)
                dtbSENT.Clear();
            else
                foreach (DataGridViewRow selectedRow in dgvSENT.SelectedRows.Cast<DataGridViewRow>().ToList())
                    dtbSENT.Rows.Remove(((DataRowView)selectedRow.DataBoundItem).Row);

            fillTreeNodesRowNumber(6);
        }

        /// <summary>
        ///     Build up the columns for Inbox list
        /// </summary>
        private static void IntializeInbox(DataTable tbl)
        {
            // InsertToInbox adds values in this order: sender, text, date.
            tbl.Columns.Add("From", typeof(string));
            tbl.Columns.Add("Message", typeof(string));
            tbl.Columns.Add("Sent Date", typeof(string));
        }

        /// <summary>
        ///     Resize the Inbox grid to fit its container
        /// </summary>
        private void ResizeInboxResult()
        {
            dgvINBOX.Size = dgvINBOX.Parent.Size;
            dgvINBOX.Columns[0].Width = 120;
            // The text column gets the width left after 270 pixels; at 1000 it gets 730.
            dgvINBOX.Columns[1].Width = dgvINBOX.Width - 270;
            dgvINBOX.Columns[2].Width = 90;
            dgvINBOX.Refresh();
        }

        private void InitializeInboxResult()
        {
            IntializeInbox(dtbINBOX);
            dgvINBOX.DataSource = dtbINBOX;
            ResizeInboxResult();
        }

        /// <summary>
        /// Expects three strings in inbox column order. Both the table add and the label update go
        /// through Invoke, which blocks until the UI thread runs them. inboxLock keeps concurrent
        /// callers from interleaving an add with the count.
        /// </summary>
        private void InsertToInbox(List<string> row)
        {
            lock (inboxLock)
            {
                dgvINBOX.Invoke(new MethodInvoker(() => dtbINBOX.Rows.Add(row.ToArray())));
                navigationTree.Invoke(new MethodInvoker(() =>
                {
                    // This label is padded to 100 characters, while the other node labels use 35.
                    navigationTree.Nodes[4].Text = ("Inbox [" + dtbINBOX.Rows.Count + "]").PadRight(100);
                }));
            }
        }

        /// <summary>
        /// Puts the sender into the numbers box and the received text into the message box, then
        /// selects navigation node 1.
        /// </summary>
        private void mnuReply_Click(object sender, EventArgs e)
        {
            var selectedItems = dgvINBOX.SelectedRows;
            if (selectedItems.Count <= 0)
                return;

            txtNumbers.Text = selectedItems[0].Cells[0].Value.ToString();
            txtMessage.Text = selectedItems[0].Cells[1].Value.ToString();
            navigationTree.SelectedNode = navigationTree.Nodes[1];
        }

        /// <summary>
        /// Same confirm-then-delete pattern as the outbox handler.
        /// </summary>
        private void mnuDelete_Inbox_Click(object sender, EventArgs e)
        {
            var inboxList = dgvINBOX.SelectedRows;
            if (inboxList.Count <= 0)
                return;

            if (MessageBox.Show("Are you sure to delete the select message?", "Warning", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning) != DialogResult.Yes)
                return;

            if (dgvINBOX.SelectedRows.Count == dtbINBOX.Rows.Count)
                dtbINBOX.Clear();
            else
                foreach (DataGridViewRow selectedRow in dgvINBOX.SelectedRows.Cast<DataGridViewRow>().ToList())
                    dtbINBOX.Rows.Remove(((DataRowView)selectedRow.DataBoundItem).Row);

            // Node 4 is the Inbox node, the one InsertToInbox relabels.
            fillTreeNodesRowNumber(4);
        }

        /// <summary>
        ///     Shows the sending progress from the number of messages still waiting
        /// </summary>
        private void UpdateProgDisplay(int remaining)
        {
            lock (progressLock)
            {
                // A zero or negative total leaves the bar untouched, which also avoids a division
                // by zero.
                if (totalCount <= 0)
                    return;

                // Example: totalCount 20 with 5 remaining gives 75. Convert.ToInt32 rounds halves
                // to even, so 62.5 shows 62%.
                double percent = (double)(totalCount - remaining) / totalCount * 100d;
                progressBar.Text = Convert.ToInt32(percent) + "%";
                progressBar.Value = Convert.ToInt32(percent);
            }
        }


        /// <summary>
        ///     NEW PROJECT
        /// </summary>
        private void NewProject()
        {
            // Everything is cleared inside one try whose catch ignores errors, so a failing step
            // skips every step after it without a message.
            try
            {
                // Clear Lists
                deviceListView.Items.Clear();
                _tblAllContacts.Rows.Clear();

                // Clear Grids
                try
                {
                    // DataGridView.Rows.Clear throws when the grid is bound to a data source. The
                    // error is ignored so the remaining lists still clear.
                    dgvADDRESSBOOK.Rows.Clear();
                }
                catch
                {
                }

                groupListView.Items.Clear();

                // Rows are cleared but columns are kept, so the bound grids keep their layout.
                dtbINBOX.Rows.Clear();
                dtbOUTBOX.Rows.Clear();
                dtbSENT.Rows.Clear();

                // Clear Settings
                projectFilePath = "";
                // Labels lose their counts; node 1 is not relabelled.
                navigationTree.Nodes[0].Text = "GSM Phone/Modem".PadRight(35);
                navigationTree.Nodes[2].Text = "Contact List".PadRight(35);
                navigationTree.Nodes[3].Text = "Groups".PadRight(35);
                navigationTree.Nodes[4].Text = "Inbox".PadRight(35);
                navigationTree.Nodes[5].Text = "Outbox".PadRight(35);
                navigationTree.Nodes[6].Text = "Sent".PadRight(35);


                recordDictionary.Clear();
                selectedRowIndex = -1;

                // CLEAR THE REFRENCES USED FOR IMPORTING
                dtbIMPORT.Clear();
            }
            catch (Exception)
            {
            }

        }



        /// <summary>
        ///     Saves devices, contacts, groups, inbox, outbox and sent lists to the project file
        /// </summary>
        private bool SaveProject(bool saveas = false)
        {

            // If project doesn't exist yet
            if (projectFilePath == "" && !saveas)
            {
                // Asks for a file when no project path is set; cancelling returns false and writes
                // nothing.
                var sfd = new SaveFileDialog
                {
                    Filter = @"SMS Gadject Project | *.gms;*.GMS;",
                    FilterIndex = 1,
                    RestoreDirectory = true,
                    Title = "Save SMS Gadject Project File"
                };


                

                DialogResult result = sfd.ShowDialog();

                if (result != DialogResult.OK)
                    return false;
                
                // The chosen path becomes the project path and is also stored in settings.
                settings.setLastSavedProjectFile = projectFilePath = sfd.FileName;
            }
            else if (saveas)
            {
                // Save As always asks, even when a path is already set.
                var sfd = new SaveFileDialog
                {
                    Filter = @"SMS Gadject Project | *.gms;*.GMS;",
                    FilterIndex = 1,
                    RestoreDirectory = true,
                    Title = "Save As SMS Gadject Project File"
                };

                

                DialogResult result = sfd.ShowDialog();
                if (result != DialogResult.OK)
                    return false;

                settings.setLastSavedProjectFile = projectFilePath = sfd.FileName;
            }

            // FileMode.Create truncates an existing file, so the whole project is rewritten each
            // time.
            StreamWriter sw = new StreamWriter(File.Open(projectFilePath, FileMode.Create));
            var buffer = new StringBuilder();

            // Each section starts with a header line of the form ***#####([Name]***#####).
            // Sections follow in the order Devices, ContactList, Groups, Inbox, Outbox, Sent.
            buffer.Append("***#####([Devices]***#####)");
            buffer.AppendLine("");


            Cursor.Current = Cursors.WaitCursor;
            // Each device line joins sub-items 0 to 11 with "^!~" between them.
            for (var x = 0; x < deviceListView.Items.Count; x++)
            {
                buffer.Append(deviceListView.Items[x].SubItems[0].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[1].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[2].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[3].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[4].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[5].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[6].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[7].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[8].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[9].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[10].Text);
                buffer.Append("^!~");
                buffer.Append(deviceListView.Items[x].SubItems[11].Text);

                buffer.AppendLine("");
                // Up to row 5000 the buffer only grows; from row 5001 on it is written after every
                // row. The write after the loop flushes whatever is left.
                if (x > 5000)
                {
                    sw.Write(buffer);
                    buffer.Clear();
                }
            }
            sw.Write(buffer);
            buffer.Clear();

            buffer.Append("***#####([ContactList]***#####)");
            buffer.AppendLine("");
            var columncount = 0;

            // The field count is taken from the first row and stays 0 for an empty table.
            if (_tblAllContacts.Rows.Count > 0)
                columncount = _tblAllContacts.Rows[0].ItemArray.Count();
            for (var x = 0; x < _tblAllContacts.Rows.Count; x++)
            {
                var y = 0;
                foreach (var item in _tblAllContacts.Rows[x].ItemArray)
                {
                    buffer.Append(item);
                    // y counts from 0 and never reaches columncount, so every value, the last
                    // included, is followed by "^!~": a row a,b,c is written a^!~b^!~c^!~.
                    if (y++ < columncount)
                        buffer.Append("^!~");
                }
                buffer.AppendLine("");
                if (x > 5000)
                {
                    sw.Write(buffer);
                    buffer.Clear();
                }
            }
            sw.Write(buffer);
            buffer.Clear();
            buffer.Append("***#####([Groups]***#####)");
            buffer.AppendLine("");
            // Each group line holds two fields, the first and second list columns.
            for (var x = 0; x < groupListView.Items.Count; x++)
            {
                buffer.Append(groupListView.Items[x].SubItems[0].Text);
                buffer.Append("^!~");
                buffer.Append(groupListView.Items[x].SubItems[1].Text);
                buffer.AppendLine("");
                if (x > 5000)
                {
                    sw.Write(buffer);
                    buffer.Clear();
                }
            }
            sw.Write(buffer);
            buffer.Clear();
            buffer.Append("***#####([Inbox]***#####)");
            buffer.AppendLine("");
            // Inbox, Outbox and Sent rows use the same line format as the contacts.
            columncount = 0;
            if (dtbINBOX.Rows.Count > 0)
                columncount = dtbINBOX.Rows[0].ItemArray.Count();
            for (var x = 0; x < dtbINBOX.Rows.Count; x++)
            {
                var y = 0;
                foreach (var item in dtbINBOX.Rows[x].ItemArray)
                {
                    buffer.Append(item);
                    if (y++ < columncount)
                        buffer.Append("^!~");
                }
                buffer.AppendLine("");
                if (x > 5000)
                {
                    sw.Write(buffer);
                    buffer.Clear();
                }
            }
            sw.Write(buffer);
            buffer.Clear();
            buffer.Append("***#####([Outbox]***#####)");
            buffer.AppendLine("");
            columncount = 0;
            if (dtbOUTBOX.Rows.Count > 0)
                columncount = dtbOUTBOX.Rows[0].ItemArray.Count();
            for (var x = 0; x < dtbOUTBOX.Rows.Count; x++)
            {
                var y = 0;
                foreach (var item in dtbOUTBOX.Rows[x].ItemArray)
                {
                    buffer.Append(item);
                    if (y++ < columncount)
                        buffer.Append("^!~");
                }
                buffer.AppendLine("");
                if (x > 5000)
                {
                    sw.Write(buffer);
                    buffer.Clear();
                }
            }
            sw.Write(buffer);
            buffer.Clear();
            buffer.Append("***#####([Sent]***#####)");
            buffer.AppendLine("");
            columncount = 0;
            if (dtbSENT.Rows.Count > 0)
                columncount = dtbSENT.Rows[0].ItemArray.Count();
            for (var x = 0; x < dtbSENT.Rows.Count; x++)
            {
                var y = 0;
                foreach (var item in dtbSENT.Rows[x].ItemArray)
                {
                    buffer.Append(item);
                    if (y++ < columncount)
                        buffer.Append("^!~");
                }
                buffer.AppendLine("");
                if (x > 5000)
                {
                    sw.Write(buffer);
                    buffer.Clear();
                }
            }
            sw.Write(buffer);
            buffer.Clear();
            // Closing flushes the writer and releases the file.
            sw.Close();

            Cursor.Current = Cursors.Default;
            return true;
        }

        /// <summary>
        /// Saves under the current path and asks for one only when none is set; the returned result
        /// is not used.
        /// </summary>
        private void mnuSave_Click(object sender, EventArgs e)
        {
            SaveProject();
        }

   }
}
