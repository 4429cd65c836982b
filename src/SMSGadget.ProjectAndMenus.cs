/*
 * Handles the project and menu actions of the main SMS form: closing, opening and saving project
 * files, the settings dialog, refresh buttons, quitting, drawing and hit testing of the navigation
 * tree, contact export and a help file. Opening a project first offers to save the current work,
 * then stores the chosen path in projectFilePath and starts projectLoadWorker. Its DoWork reads
 * the file line by line into fresh tables on the worker thread and passes every control change to
 * the UI thread through Invoke. Once the tables are swapped in, LoadDeviceContactGroups checks
 * each device, picks the start node and rewrites the tree captions and group counts from those
 * tables. RunWorkerCompleted then hides the loader and reports a failed load, and on quit the save
 * policy in settings decides whether the project is saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Globalization;
using System.ComponentModel;
using System.Management;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Microsoft.Win32.SafeHandles;
using SMSWorkerProcessorLib;

namespace SMSGadget
{
    public partial class SMSGadget : Form
    {
        /// <summary>
        /// Called at the end of projectLoadWorker_DoWork, so it runs on the worker thread and
        /// routes each step through Invoke. Devices are checked first, then the start node is
        /// chosen, then captions and group counts are rebuilt, and last the contact list, inbox
        /// layout and form layout are refreshed.
        /// </summary>
        private void LoadDeviceContactGroups()
        {
            // Invoke blocks until the delegate finishes on the UI thread, which keeps these steps
            // in order.
            this.deviceListView.Invoke(new MethodInvoker(delegate
            {
                int i;
                for (i = 0; i < this.deviceListView.Items.Count; i++)
                {
                    // Each device row is checked by its index with an empty second argument, and
                    // the working-device count below is taken only after every row has been
                    // checked.
                    this.checkDeviceConnection(i, "");
                }
                if (this.GetWorkingDeviceCount() == 0)
                {
                    // The message box is modal and runs on the UI thread inside Invoke, so the
                    // worker waits here until the user dismisses it.
                    MessageBox.Show("No device is connected or working. Please check...", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // This Invoke is already on the UI thread, so it runs its delegate at once
                    // instead of queuing it.
                    this.groupListView.Invoke(new MethodInvoker(delegate
                    {
                        // Node 0 is the node that devicesToolStripMenuItem selects, so with no
                        // working device the user lands on the device view.
                        this.navigationTree.SelectedNode = this.navigationTree.Nodes[0];
                    }));
                }
                else
                {
                    this.groupListView.Invoke(new MethodInvoker(delegate
                    {
                        // Node 1 is the node that composerToolStripMenuItem selects.
                        this.navigationTree.SelectedNode = this.navigationTree.Nodes[1];
                    }));
                }
            }));
            this.groupListView.Invoke(new MethodInvoker(delegate
            {
                // Node indexes are fixed: 2 contacts, 3 groups, 4 inbox, 5 outbox, 6 sent.
                // navigationTree_DrawNode splits each caption at the first '[' to draw the count
                // in blue. So "Inbox [3]" draws "Inbox " in the normal colour and "[3]"
                // plus padding in blue.
                this.navigationTree.Nodes[2].Text = ("Contact List [" + this._tblAllContacts.Rows.Count + "]").PadRight(35);
                // The groups caption has no space before '[', so "Groups[2]" draws "Groups" and
                // "[2]" side by side with no gap.
                this.navigationTree.Nodes[3].Text = ("Groups[" + this.groupListView.Items.Count + "]").PadRight(35);
                this.navigationTree.Nodes[4].Text = ("Inbox [" + this.dtbINBOX.Rows.Count + "]").PadRight(35);
                this.navigationTree.Nodes[5].Text = ("Outbox [" + this.dtbOUTBOX.Rows.Count + "]").PadRight(35);
                this.navigationTree.Nodes[6].Text = ("Sent [" + this.dtbSENT.Rows.Count + "]").PadRight(35);
            }));
            this.groupListView.Invoke(new MethodInvoker(delegate
            {
                int groupIndex;
                for (groupIndex = 0; groupIndex < this.groupListView.Items.Count; groupIndex++)
                {
                    // The name is escaped for use inside a quoted filter value. An apostrophe is
                    // doubled, and each of [, ], * and % is wrapped in brackets, so "Sales*"
                    // becomes "Sales[*]" and "Bob's" becomes "Bob''s".
                    string grpName = Regex.Replace(this.groupListView.Items[groupIndex].SubItems[0].Text.Replace("'", "''"), @"[\[\]\*%]", "[$0]");
                    // Counts the contact rows whose ';'-joined Group list holds the name as
                    // a whole entry. The result goes into the group's second column.
                    this.groupListView.Items[groupIndex].SubItems[1].Text = this._tblAllContacts.Select(GroupMemberFilter(grpName)).Length.ToString(CultureInfo.InvariantCulture);
                }
            }));
            this.dgvOUTBOX.Invoke(new MethodInvoker(delegate
            {
                // This refresh goes through dgvOUTBOX.Invoke and the inbox resize through
                // dgvINBOX.Invoke. Either control only serves to put the call on the UI thread.
                this.RefreshContactList();
            }));
            this.dgvINBOX.Invoke(new MethodInvoker(delegate
            {
                this.ResizeInboxResult();
            }));
            this.Invoke(new MethodInvoker(delegate
            {
                // Calls the form's OnResize with null event args, so the resize handling runs
                // again after the lists have changed.
                this.OnResize(null);
            }));
        }

        /// <summary>
        /// A non-empty projectFilePath means a project file is open. Cancel, or closing the prompt, keeps
        /// everything as is. After Yes, a new project is started only if the save succeeds.
        /// </summary>
        private void tsmiCloseCur_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult;
            if (this.projectFilePath != "")
            {
                dialogResult = MessageBox.Show("Would you like to save current project", "Save Current Project", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                switch (dialogResult)
                {
                    case DialogResult.Yes:
                        {
                            if (this.SaveProject(false))
                            {
                                this.NewProject();
                            }
                            break;
                        }
                    case DialogResult.No:
                        {
                            this.NewProject();
                            break;
                        }
                }
            }
            else
            {
                // With no project file, the prompt appears only if any of the five collections
                // holds something. When all of them are empty, NewProject runs without asking.
                if (this._tblAllContacts.Rows.Count > 0 || this.groupListView.Items.Count > 0 || this.dtbINBOX.Rows.Count > 0 || this.dtbOUTBOX.Rows.Count > 0 || this.dtbSENT.Rows.Count > 0)
                {
                    dialogResult = MessageBox.Show("Would you like to save current work as a project", "Save Project", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    switch (dialogResult)
                    {
                        case DialogResult.Yes:
                            {
                                if (this.SaveProject(false))
                                {
                                    this.NewProject();
                                }
                                break;
                            }
                        case DialogResult.No:
                            {
                                this.NewProject();
                                break;
                            }
                    }
                }
                else
                {
                    this.NewProject();
                }
            }
        }

        /// <summary>
        /// The Open item is drawn black while the pointer is over it and white otherwise. The
        /// Close, Save and Settings items below use the same pair of handlers.
        /// </summary>
        private void tsmiOpen_MouseEnter(object sender, EventArgs e)
        {
            this.openMenuItem.ForeColor = Color.Black;
        }

        private void tsmiOpen_MouseLeave(object sender, EventArgs e)
        {
            this.openMenuItem.ForeColor = Color.White;
        }

        private void tsmiOpen_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult;
            // Each branch here either breaks to go on to the file dialog or returns to stop. The
            // default case catches Cancel and a closed prompt.
            if (this.projectFilePath != "")
            {
                dialogResult = MessageBox.Show("Would you like to save current project", "Save Current Project", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                switch (dialogResult)
                {
                    case DialogResult.Yes:
                        {
                            if (this.SaveProject(false))
                            {
                                this.NewProject();
                                break;
                            }
                            return;
                        }
                    case DialogResult.No:
                        {
                            this.NewProject();
                            break;
                        }
                    default:
                        {
                            return;
                        }
                }
            }
            else
            {
                if (this._tblAllContacts.Rows.Count > 0 || this.groupListView.Items.Count > 0 || this.dtbINBOX.Rows.Count > 0 || this.dtbOUTBOX.Rows.Count > 0 || this.dtbSENT.Rows.Count > 0)
                {
                    dialogResult = MessageBox.Show("Would you like to save current work as a project", "Save Project", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    switch (dialogResult)
                    {
                        case DialogResult.Yes:
                            {
                                if (this.SaveProject(false))
                                {
                                    this.NewProject();
                                    break;
                                }
                                return;
                            }
                        case DialogResult.No:
                            {
                                this.NewProject();
                                break;
                            }
                        default:
                            {
                                return;
                            }
                    }
                }
                else
                {
                    this.NewProject();
                }
            }
            // The file dialog opens only after the current project was closed; Cancel or a failed
            // save keeps it open and opens nothing.
            OpenFileDialog dlg = new OpenFileDialog();
            // The filter accepts both .gms and .GMS, and FilterIndex 1 selects this single entry.
            dlg.Filter = "SMS Gadject Project | *.gms;*.GMS;";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.Title = "Open SMS Gadject Project File";
            DialogResult testResult = dlg.ShowDialog();
            if (testResult != DialogResult.OK)
            {
                return;
            }
            // If a load is already running, no new load starts and projectFilePath is left as it is.
            if (this.projectLoadWorker.IsBusy)
            {
                return;
            }
            // projectFilePath has to be set before RunWorkerAsync, because DoWork reads the path
            // from this field and not from a worker argument.
            this.projectFilePath = dlg.FileName;
            // RunWorkerAsync returns at once; the load continues on a thread-pool thread while the
            // UI stays responsive.
            this.projectLoadWorker.RunWorkerAsync();
        }

        private void tsmiSave_Click(object sender, EventArgs e)
        {
            this.SaveProject(false);
        }

        /// <summary>
        /// Returns a WMI searcher. The default, true, queries Win32_processor and false queries
        /// Win32_BaseBoard.
        /// </summary>
        private ManagementObjectSearcher objManagementObjectSearcher(bool dv = true)
        {
            if (!dv)
            {
                return new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            }
            return new ManagementObjectSearcher("Select * From Win32_processor");
        }

        /// <summary>
        /// Builds an identifier from the board serial number followed by the processor ID. If a
        /// query returns several objects, the last one's value is kept, and a query with no results
        /// leaves its part empty.
        /// </summary>
        private string strGetPCID()
        {
            ManagementObjectSearcher cpuSearcher = this.objManagementObjectSearcher(true);
            ManagementObjectCollection cpuObjects = cpuSearcher.Get();
            string processorId = "";
            foreach (ManagementBaseObject cpuObject in cpuObjects)
            {
                processorId = cpuObject["ProcessorID"].ToString();
            }
            ManagementObjectSearcher boardSearcher = this.objManagementObjectSearcher(false);
            ManagementObjectCollection boardObjects = boardSearcher.Get();
            string boardSerial = "";
            foreach (ManagementBaseObject boardObject in boardObjects)
            {
                // The cast can yield null, and string concatenation below treats a null as empty.
                boardSerial = (string)boardObject["SerialNumber"];
            }
            // Every character other than a letter, digit, space or hyphen is removed, so
            // "AB-12/CD" plus "BFEB.0F" gives "AB-12CDBFEB0F".
            Regex cleaner = new Regex("[^a-zA-Z0-9 -]");
            return cleaner.Replace(boardSerial + processorId, "");
        }

        private void tsmiSaveAs_Click(object sender, EventArgs e)
        {
            // Save As passes true. Save and the close, open and quit prompts all pass false.
            this.SaveProject(true);
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It reads the project file named by projectFilePath, which the
        /// caller sets before starting the worker.
        /// </summary>
        private void projectLoadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Application.UseWaitCursor = false;
            // Shows the loader picture. ShowLoadProgress marshals to the UI thread because this
            // runs on the worker.
            this.ShowLoadProgress(true);
            // File.ReadLines reads lazily, one line per MoveNext. The file is closed when the
            // using block below disposes the enumerator, also when a line throws.
            IEnumerable<string> projectLines = File.ReadLines(this.projectFilePath);
            // section stays -1 until the first section marker is read. Data lines before any
            // marker match no case and are dropped. No marker sets the value 1.
            int section = -1;
            // Fields in a line are separated by the three-character string "^!~".
            // StringSplitOptions.None keeps empty fields, so "a^!~b^!~^!~c" gives four fields with
            // the third one empty and positions stay fixed.
            string[] delimiter = new string[]
			{
				"^!~"
			};
            // All four tables are filled locally and swapped into the form's fields only after the
            // whole file has been read.
            DataTable loadedTbl = new DataTable();
            AddContactColumns(loadedTbl);
            DataTable outboxTbl = new DataTable();
            IntializeOutbox(outboxTbl);
            DataTable inboxTbl = new DataTable();
            IntializeInbox(inboxTbl);
            DataTable sentTbl = new DataTable();
            IntializeSent(sentTbl);
            using (IEnumerator<string> enumerator = projectLines.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string iniLine = enumerator.Current;
                    bool isDataLine = true;
                    // A line counts as a marker if it contains the marker text anywhere, not only
                    // when it equals it. Marker lines set section and are skipped. The values 0
                    // and 2 to 6 match the navigation-tree node indexes used in
                    // LoadDeviceContactGroups.
                    if (!iniLine.Contains("***#####([Devices]***#####)"))
                    {
                        if (!iniLine.Contains("***#####([ContactList]***#####)"))
                        {
                            if (!iniLine.Contains("***#####([Groups]***#####)"))
                            {
                                if (!iniLine.Contains("***#####([Inbox]***#####)"))
                                {
                                    if (!iniLine.Contains("***#####([Outbox]***#####)"))
                                    {
                                        if (iniLine.Contains("***#####([Sent]***#####)"))
                                        {
                                            isDataLine = false;
                                            section = 6;
                                        }
                                    }
                                    else
                                    {
                                        isDataLine = false;
                                        section = 5;
                                    }
                                }
                                else
                                {
                                    isDataLine = false;
                                    section = 4;
                                }
                            }
                            else
                            {
                                isDataLine = false;
                                section = 3;
                            }
                        }
                        else
                        {
                            isDataLine = false;
                            section = 2;
                        }
                    }
                    else
                    {
                        isDataLine = false;
                        section = 0;
                    }
                    if (!isDataLine)
                    {
                        continue;
                    }
                    string[] strLineArr = iniLine.Split(delimiter, StringSplitOptions.None);
                    if (strLineArr.Any())
                    {
                        switch (section)
                        {
                            case 0:
                                {
                                    // Each device line is added through its own Invoke, because
                                    // deviceListView belongs to the UI thread.
                                    this.deviceListView.Invoke(new MethodInvoker(delegate
                                    {
                                        // A device line is added only if it has at least as
                                        // many fields as deviceListView has columns. Fields 0 to 11 are
                                        // then read.
                                        if (strLineArr.Length >= this.deviceListView.Columns.Count)
                                        {
                                            this.deviceListView.Items.Add(new ListViewItem
                                            {
                                                Text = strLineArr[0],
                                                SubItems = 
														{
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[1]
															},
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[2]
															},
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[3]
															},
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[4]
															},
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[5]
															},
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[6]
															},
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[7]
															},
															new ListViewItem.ListViewSubItem
															{
																Text = (strLineArr[8] != null) ? strLineArr[8] : "115200"
															},
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[9]
															},
															new ListViewItem.ListViewSubItem
															{
																Text = (strLineArr[10] != null) ? strLineArr[10] : ""
															},
															new ListViewItem.ListViewSubItem
															{
																Text = strLineArr[11]
															}
														}
                                            });
                                        }
                                    }));
                                    break;
                                }
                            case 2:
                                {
                                    // Field 0 of a contact line is not stored. The row starts with
                                    // false instead, followed by fields 1 to 9, which gives ten
                                    // values.
                                    if (strLineArr.Length >= loadedTbl.Columns.Count)
                                    {
                                        loadedTbl.Rows.Add(new object[]
										{
											false,
											strLineArr[1],
											strLineArr[2],
											strLineArr[3],
											strLineArr[4],
											strLineArr[5],
											strLineArr[6],
											strLineArr[7],
											strLineArr[8],
											strLineArr[9]
										});
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    // Unlike the other sections, no field count is checked here. A
                                    // line with a single field makes strLineArr[1] throw, and
                                    // Invoke rethrows that on the worker, which ends the load just
                                    // as a bad inbox date does.
                                    this.groupListView.Invoke(new MethodInvoker(delegate
                                    {
                                        this.groupListView.Items.Add(new ListViewItem
                                        {
                                            Text = strLineArr[0],
                                            SubItems = 
													{
														new ListViewItem.ListViewSubItem
														{
															Text = strLineArr[1]
														}
													}
                                        });
                                    }));
                                    break;
                                }
                            case 4:
                                {
                                    // An inbox line holds the three inbox fields: from, message
                                    // and date. The date is parsed with Convert.ToDateTime under
                                    // the current culture and stored as a short date string. A
                                    // value that can't be parsed throws, which ends DoWork.
                                    // BackgroundWorker then passes the exception to
                                    // RunWorkerCompleted.
                                    if (strLineArr.Length >= inboxTbl.Columns.Count)
                                    {
                                        inboxTbl.Rows.Add(new object[]
										{
											strLineArr[0],
											strLineArr[1],
											Convert.ToDateTime(strLineArr[2]).ToShortDateString()
										});
                                    }
                                    break;
                                }
                            case 5:
                                {
                                    // Outbox and sent lines each carry seven fields, which are
                                    // stored in file order.
                                    if (strLineArr.Length >= outboxTbl.Columns.Count)
                                    {
                                        outboxTbl.Rows.Add(new object[]
										{
											strLineArr[0],
											strLineArr[1],
											strLineArr[2],
											strLineArr[3],
											strLineArr[4],
											strLineArr[5],
											strLineArr[6]
										});
                                    }
                                    break;
                                }
                            case 6:
                                {
                                    if (strLineArr.Length >= sentTbl.Columns.Count)
                                    {
                                        sentTbl.Rows.Add(new object[]
										{
											strLineArr[0],
											strLineArr[1],
											strLineArr[2],
											strLineArr[3],
											strLineArr[4],
											strLineArr[5],
											strLineArr[6]
										});
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            this.dgvADDRESSBOOK.Invoke(new MethodInvoker(delegate
            {
                // The old table is cleared and then replaced by a copy. Any code still
                // holding the previous _tblAllContacts reference sees the emptied table. Rebinding
                // DataSource makes the grid show the new one.
                this._tblAllContacts.Clear();
                this._tblAllContacts.AcceptChanges();
                this._tblAllContacts = loadedTbl.Copy();
                // Copy returns an independent table, so clearing the local one leaves _tblAllContacts
                // untouched.
                loadedTbl.Clear();
                this.dgvADDRESSBOOK.DataSource = this._tblAllContacts;
                this.dgvADDRESSBOOK.ScrollBars = ScrollBars.Both;
            }));
            // The inbox, outbox and sent tables go through the same clear, AcceptChanges, copy and
            // rebind steps as the contact table.
            this.dgvINBOX.Invoke(new MethodInvoker(delegate
            {
                this.dtbINBOX.Clear();
                this.dtbINBOX.AcceptChanges();
                this.dtbINBOX = inboxTbl.Copy();
                inboxTbl.Clear();
                this.dgvINBOX.DataSource = this.dtbINBOX;
                this.dgvINBOX.ScrollBars = ScrollBars.Both;
            }));
            this.dgvOUTBOX.Invoke(new MethodInvoker(delegate
            {
                this.dtbOUTBOX.Clear();
                this.dtbOUTBOX.AcceptChanges();
                this.dtbOUTBOX = outboxTbl.Copy();
                outboxTbl.Clear();
                this.dgvOUTBOX.DataSource = this.dtbOUTBOX;
                this.dgvOUTBOX.ScrollBars = ScrollBars.Both;
            }));
            this.dgvSENT.Invoke(new MethodInvoker(delegate
            {
                this.dtbSENT.Clear();
                this.dtbSENT.AcceptChanges();
                this.dtbSENT = sentTbl.Copy();
                sentTbl.Clear();
                this.dgvSENT.DataSource = this.dtbSENT;
                this.dgvSENT.ScrollBars = ScrollBars.Both;
            }));
            // This must follow the table swaps, because the node captions and group counts are
            // read from _tblAllContacts, dtbINBOX, dtbOUTBOX and dtbSENT.
            this.LoadDeviceContactGroups();
            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Nothing is done here when the worker reports progress.
        /// </summary>
        private void projectLoadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// This can be called from the worker or the UI thread, so it marshals only when needed,
        /// asking the form, whose handle always exists: the hidden loader may have none yet, and
        /// touching it from the worker would create it on that thread.
        /// Hiding the loader also resets the cursor to the default.
        /// </summary>
        private void ShowLoadProgress(bool showLoader = true)
        {
            if (this.InvokeRequired)
            {
                this.pictureBox1.Invoke(new MethodInvoker(delegate
                {
                    this.pictureBox1.Visible = showLoader;
                }));
            }
            else
            {
                this.pictureBox1.Visible = showLoader;
            }
            if (showLoader)
            {
                return;
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// This runs on the UI thread after DoWork ends, whether or not DoWork threw, so the loader
        /// is always hidden. A failed load is reported and its partly loaded project closed.
        /// </summary>
        private void projectLoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.ShowLoadProgress(false);
            if (e.Error != null)
            {
                // e.Error holds the exception thrown in DoWork, including one that Invoke rethrew
                // from a delegate that failed on the UI thread.
                MessageBox.Show("The project could not be opened: " + e.Error.Message, "Open Project", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.NewProject();
            }
        }

        private void tsmiCloseCur_MouseEnter(object sender, EventArgs e)
        {
            this.closeMenuItem.ForeColor = Color.Black;
        }

        private void tsmiCloseCur_MouseLeave(object sender, EventArgs e)
        {
            this.closeMenuItem.ForeColor = Color.White;
        }

        private void tsmiSave_MouseEnter(object sender, EventArgs e)
        {
            this.saveMenuItem.ForeColor = Color.Black;
        }

        private void tsmiSave_MouseLeave(object sender, EventArgs e)
        {
            this.saveMenuItem.ForeColor = Color.White;
        }

        private void tsmiSettings_MouseEnter(object sender, EventArgs e)
        {
            this.settingsMenuItem.ForeColor = Color.Black;
        }

        private void tsmiSettings_MouseLeave(object sender, EventArgs e)
        {
            this.settingsMenuItem.ForeColor = Color.White;
        }

        /// <summary>
        /// Applies the settings to the composer: the message font in points, the encoding box
        /// (index 2 when UCS2 is set, 0 otherwise) and the long-SMS button. It then refreshes the
        /// status bar.
        /// </summary>
        private void LoadSettingsAndFonts()
        {
            this.txtMessage.Font = new Font(this.settings.setFontName, (float)this.settings.setFontSize, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.cboEncoding.SelectedIndex = (!this.settings.setUCS2) ? 0 : 2;
            this.btnLongSMS.Checked = this.settings.setLongSMS;
            this.RefreshStatusBar();
        }

        private void tsmiSettings_Click(object sender, EventArgs e)
        {
            // Any result other than OK, such as Cancel, leaves the current font, encoding and
            // long-SMS state as they are.
            if (this.settings.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            this.LoadSettingsAndFonts();
        }

        private void btnRefreshContact_Click(object sender, EventArgs e)
        {
            this.RefreshContactList();
        }

        private void btnRefreshGroups_Click(object sender, EventArgs e)
        {
            // Reuses the group list's selection handler as the refresh, passing null for both
            // sender and event args.
            this.groupListView_SelectedIndexChanged(null, null);
        }

        private void btnRefreshInbox_Click(object sender, EventArgs e)
        {
            // The inbox, outbox and sent refresh buttons each call the matching Resize...Result
            // method.
            this.ResizeInboxResult();
        }

        private void btnRefreshOutbox_Click(object sender, EventArgs e)
        {
            this.ResizeOutboxResult();
        }

        private void btnRefreshSent_Click(object sender, EventArgs e)
        {
            this.ResizeSentResult();
        }

        /// <summary>
        /// Returns false only when a save is attempted and SaveProject reports failure. Type 0
        /// never saves, type 1 asks Yes/No, and type 2 saves without asking. Answering No, or any
        /// other type value, saves nothing and returns true.
        /// </summary>
        private bool SaveProjectOnQuit()
        {
            switch (this.settings.setProjectSaveType)
            {
                case 0:
                    {
                        break;
                    }
                case 1:
                    {
                        if (MessageBox.Show("Would you like to save the project?", "Save prompt", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                        {
                            return this.SaveProject(false);
                        }
                        break;
                    }
                case 2:
                    {
                        return this.SaveProject(false);
                    }
            }
            return true;
        }

        /// <summary>
        /// A false from SaveProjectOnQuit cancels the close. Otherwise the open project's path is
        /// recorded, settings are written, isClosing is set and the SMS worker is stopped, in that
        /// order.
        /// </summary>
        private void SMSGadget_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this.SaveProjectOnQuit())
            {
                e.Cancel = true;
                return;
            }
            // With no open project file, the last saved path in settings keeps its previous value.
            if (this.projectFilePath != "")
            {
                this.settings.setLastSavedProjectFile = this.projectFilePath;
            }
            this.settings.SaveSettings();
            this.isClosing = true;
            this.smsWorker.Stop();
        }

        private void quitSMSGadgetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, so quitting through the menu goes through the same save
            // policy as closing the window.
            this.Close();
        }

        private void navigationTree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Captions are drawn by hand in Segoe UI 9.75 pt, 11 pixels below the node's top. An
            // empty caption draws nothing at all.
            string nodeTxt = e.Node.Text;
            if (nodeTxt != "")
            {
                string[] actTxt = nodeTxt.Split(new char[]
                {
                    '['
                });
                // For "Inbox [3]", actTxt is {"Inbox ", "3]" plus padding}. txt is "Inbox ", and
                // count gets its '[' back as "[3]" plus padding. Only the first two parts are
                // drawn.
                if (actTxt.Length > 1)
                {
                    string txt = actTxt[0];
                    string count = "[" + actTxt[1];
                    Font font = e.Node.TreeView.Font;
                    // The blue part starts where the first part ends, measured in the tree's own
                    // font. The first part is drawn 2 pixels in from the left edge.
                    float widthofstring = e.Graphics.MeasureString(txt, font).Width;
                    using (Font font2 = new Font("Segoe UI", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0))
                    {
                        e.Graphics.DrawString(txt, font2, SystemBrushes.WindowText, e.Bounds.X + 2, e.Bounds.Y + 11);
                        using (SolidBrush blueBrush = new SolidBrush(Color.Blue))
                        {
                            e.Graphics.DrawString(count, font2, blueBrush, e.Bounds.Left + widthofstring, e.Bounds.Top + 11);
                        }
                    }
                }
                else
                {
                    // A caption without '[' is drawn whole in the normal text colour, with no
                    // 2-pixel indent.
                    using (Font nodeFont = new Font("Segoe UI", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0))
                    {
                        e.Graphics.DrawString(e.Node.Text, nodeFont, SystemBrushes.WindowText, e.Bounds.X, e.Bounds.Y + 11);
                    }
                }
            }
        }

        private void navigationTree_MouseDown(object sender, MouseEventArgs e)
        {
            // This handler selects a node only when the point lies inside its text area as widened
            // by GetNodeTextBound, and does nothing for other points.
            TreeNode node = this.navigationTree.GetNodeAt(e.X, e.Y);
            if (node == null)
            {
                return;
            }
            Rectangle hitTestBounds = this.GetNodeTextBound(node);
            if (hitTestBounds.Contains(e.X, e.Y))
            {
                this.navigationTree.SelectedNode = node;
            }
        }

        /// <summary>
        /// With a Tag, the area keeps its left edge and grows right by the Tag text width in
        /// boldFont plus 6. For X=10, width 50 and imageSize 20, the offset gives X=20 and the
        /// inflate gives X=10, width 70. An odd imageSize such as 21 adds only 20, because of
        /// integer halving.
        /// </summary>
        private Rectangle GetNodeTextBound(TreeNode node)
        {
            Rectangle hitTestBounds = node.Bounds;
            if (node.Tag != null)
            {
                // The Graphics object is created only to measure the Tag text and is disposed
                // before the method returns.
                Graphics g = this.navigationTree.CreateGraphics();
                int imageSize = (int)g.MeasureString(node.Tag.ToString(), this.boldFont).Width + 6;
                hitTestBounds.Offset(imageSize / 2, 0);
                hitTestBounds = Rectangle.Inflate(hitTestBounds, imageSize / 2, 0);
                g.Dispose();
            }
            return hitTestBounds;
        }

        private void devicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu items select fixed node indexes 0 to 6, in the same order as the captions
            // set in LoadDeviceContactGroups.
            this.navigationTree.SelectedNode = this.navigationTree.Nodes[0];
        }

        private void composerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.navigationTree.SelectedNode = this.navigationTree.Nodes[1];
        }

        private void contactListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.navigationTree.SelectedNode = this.navigationTree.Nodes[2];
        }

        private void groupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.navigationTree.SelectedNode = this.navigationTree.Nodes[3];
        }

        private void inboxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.navigationTree.SelectedNode = this.navigationTree.Nodes[4];
        }

        private void outboxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.navigationTree.SelectedNode = this.navigationTree.Nodes[5];
        }

        private void sentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.navigationTree.SelectedNode = this.navigationTree.Nodes[6];
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // Passes null for sender and args; ExportContactsList uses neither.
            this.ExportContactsList(null, null);
        }

        /// <summary>
        /// An empty contact list shows the "empty" message. FileMode.Create overwrites an existing
        /// file.
        /// </summary>
        private void ExportContactsList(object sender, EventArgs e)
        {
            if (this._tblAllContacts.Rows.Count >= 1)
            {
                SaveFileDialog sfileDlg = new SaveFileDialog();
                sfileDlg.Filter = "Save as csv file(.csv)|*.csv | Save as text file(.txt)|*.txt";
                sfileDlg.FilterIndex = 1;
                sfileDlg.RestoreDirectory = true;
                if (sfileDlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                StringBuilder strBuild = new StringBuilder();
                // The check is case-sensitive, so only names ending in lower-case ".txt" use the
                // text branch. Any other name, "X.TXT" included, is written as CSV.
                if (sfileDlg.FileName.EndsWith(".txt"))
                {
                    // Encoding.UTF8 writes a byte-order mark at the start of the file.
                    StreamWriter strWrtr = new StreamWriter(File.Open(sfileDlg.FileName, FileMode.Create), Encoding.UTF8);
                    // Both formats start with an empty line before the header.
                    strBuild.AppendLine("");
                    // Column 0 is left out of the text header, and the row loop below skips the
                    // first value as well, so the text file has one column fewer than the table.
                    // Names are padded to 20 characters and tab-separated, with no tab after the
                    // last.
                    for (int i = 0; i < this._tblAllContacts.Columns.Count; i++)
                    {
                        if (i != 0)
                        {
                            strBuild.Append(this._tblAllContacts.Columns[i].ColumnName.PadRight(20));
                            if (i < this._tblAllContacts.Columns.Count - 1)
                            {
                                strBuild.Append("\t");
                            }
                        }
                    }
                    strBuild.AppendLine("");
                    strWrtr.Write(strBuild);
                    strBuild.Clear();
                    int textColumnCount = 0;
                    int textValueIndex = 0;
                    if (this._tblAllContacts.Rows.Count > 0)
                    {
                        textColumnCount = this._tblAllContacts.Rows[0].ItemArray.Length;
                    }
                    for (int j = 0; j < this._tblAllContacts.Rows.Count; j++)
                    {
                        textValueIndex = 0;
                        int itmNumb = 0;
                        foreach (object item in this._tblAllContacts.Rows[j].ItemArray)
                        {
                            if (itmNumb == 0)
                            {
                                itmNumb++;
                            }
                            else
                            {
                                strBuild.Append(item.ToString().Trim().PadRight(20));
                                // textColumnCount is the full column count, and the counter only
                                // reaches count minus 2. So every value, the last included, is
                                // followed by a tab.
                                if (textValueIndex++ < textColumnCount)
                                {
                                    strBuild.Append("\t");
                                }
                            }
                        }
                        strBuild.AppendLine("");
                        // Once the row index passes 5000, the buffer is written out after every
                        // row. Before that, rows collect in memory until the final write.
                        if (j > 5000)
                        {
                            strWrtr.Write(strBuild);
                            strBuild.Clear();
                        }
                    }
                    strWrtr.Write(strBuild);
                    strBuild.Clear();
                    // Closing the writer flushes it and closes the stream opened by File.Open.
                    strWrtr.Close();
                    return;
                }
                // The CSV branch writes every column, column 0 included. Header names are joined
                // by commas and are not quoted.
                StreamWriter sw = new StreamWriter(File.Open(sfileDlg.FileName, FileMode.Create), Encoding.UTF8);
                strBuild.AppendLine("");
                int csvColumnCount = 0;
                int csvValueIndex = 0;
                for (int k = 0; k < this._tblAllContacts.Columns.Count; k++)
                {
                    strBuild.Append(this._tblAllContacts.Columns[k].ColumnName);
                    if (k < this._tblAllContacts.Columns.Count - 1)
                    {
                        strBuild.Append(",");
                    }
                }
                strBuild.AppendLine("");
                sw.Write(strBuild);
                strBuild.Clear();
                if (this._tblAllContacts.Rows.Count > 0)
                {
                    csvColumnCount = this._tblAllContacts.Rows[0].ItemArray.Length;
                }
                for (int l = 0; l < this._tblAllContacts.Rows.Count; l++)
                {
                    csvValueIndex = 0;
                    foreach (object item2 in this._tblAllContacts.Rows[l].ItemArray)
                    {
                        string value = item2.ToString().Trim();
                        strBuild.Append(value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"");
                        // The counter never reaches the column count, so each row ends with a
                        // trailing comma. Three values a, b and c give "a,b,c,". A value holding a
                        // comma, quote or line break is quoted, its quotes doubled.
                        if (csvValueIndex++ < csvColumnCount)
                        {
                            strBuild.Append(",");
                        }
                    }
                    strBuild.AppendLine("");
                    // Uses the same flushing rule as the text branch.
                    if (l > 5000)
                    {
                        sw.Write(strBuild);
                        strBuild.Clear();
                    }
                }
                sw.Write(strBuild);
                strBuild.Clear();
                sw.Close();
                return;
            }
            // Reached only when the table has no rows, and in that case no file dialog is shown.
            MessageBox.Show("Contact list is empty.");
        }

        /// <summary>
        /// Only one list is cleared: errorLogListView when devicePanel is visible, otherwise statusListView when outboxPanel is visible.
        /// </summary>
        private void clearLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.devicePanel.Visible)
            {
                this.errorLogListView.Items.Clear();
                return;
            }
            if (this.outboxPanel.Visible)
            {
                this.statusListView.Items.Clear();
            }
        }

        private void mnuHelp_Click(object sender, EventArgs e)
        {
            // The help file is looked for next to the application; if it is missing, the click
            // does nothing and shows no message.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "SMSGadget help.chm"))
            {
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + "SMSGadget help.chm");
            }
        }
    }
}
