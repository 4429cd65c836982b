/*
 * Manages the form's device list, its contact grid and the building of recipient lists. Device
 * rows are entered or edited through a Devices dialog into a twelve-column list view, with the pin
 * code kept Base64-encoded in subitem 11, and are then probed with checkDeviceConnection. Contacts
 * live in _tblAllContacts, which is bound to dgvADDRESSBOOK, while recordDictionary tracks phone
 * numbers so that AddOrUpdateContact can skip duplicates; adding, editing and deleting checked
 * rows update both together. Excel, CSV and subscription imports normalise numbers and feed
 * AddOrUpdateContact on the grid's thread, and checked contacts or groups are appended to the
 * recipient text boxes. SetControlsEnabled toggles the toolbars around long work and marshals each
 * change onto the owning UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Resources;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GsmComm.GsmCommunication;
using GsmComm.PduConverter;
using GsmComm.PduConverter.SmartMessaging;

namespace SMSGadget
{
	public partial class SMSGadget : Form
	{
		private void SetControlsEnabled(bool enabled = true)
		{
			// ShowLoadProgress gets the opposite of the enabled flag.
			ShowLoadProgress(!enabled);
			// Each control is checked on its own. Invoke runs the assignment synchronously on the
			// thread that owns the control, so every toggle has been applied by the time this
			// method returns.
			if (contactToolStrip.InvokeRequired)
			{
				contactToolStrip.Invoke((MethodInvoker)delegate
				{
					contactToolStrip.Enabled = enabled;
				});
			}
			else
			{
				contactToolStrip.Enabled = enabled;
			}
			if (deviceToolStrip.InvokeRequired)
			{
				deviceToolStrip.Invoke((MethodInvoker)delegate
				{
					deviceToolStrip.Enabled = enabled;
				});
			}
			else
			{
				deviceToolStrip.Enabled = enabled;
			}
			if (groupToolStrip.InvokeRequired)
			{
				groupToolStrip.Invoke((MethodInvoker)delegate
				{
					groupToolStrip.Enabled = enabled;
				});
			}
			else
			{
				groupToolStrip.Enabled = enabled;
			}
			if (txtContactGroup.InvokeRequired)
			{
				txtContactGroup.Invoke((MethodInvoker)delegate
				{
					txtContactGroup.Enabled = enabled;
				});
			}
			else
			{
				txtContactGroup.Enabled = enabled;
			}
			if (composerToolStrip.InvokeRequired)
			{
				composerToolStrip.Invoke((MethodInvoker)delegate
				{
					composerToolStrip.Enabled = enabled;
				});
			}
			else
			{
				composerToolStrip.Enabled = enabled;
			}
			if (inboxToolStrip.InvokeRequired)
			{
				inboxToolStrip.Invoke((MethodInvoker)delegate
				{
					inboxToolStrip.Enabled = enabled;
				});
			}
			else
			{
				inboxToolStrip.Enabled = enabled;
			}
			if (sentToolStrip.InvokeRequired)
			{
				sentToolStrip.Invoke((MethodInvoker)delegate
				{
					sentToolStrip.Enabled = enabled;
				});
			}
			else
			{
				sentToolStrip.Enabled = enabled;
			}
			// stopTransmissionButton is always set opposite to the other buttons in this group. While disabled,
			// the grid is also read-only and the header checkbox is off.
			if (enabled)
			{
				// The four action buttons and the stop button are all set inside one delegate,
				// which is marshalled through outboxToolStrip's thread check.
				if (outboxToolStrip.InvokeRequired)
				{
					outboxToolStrip.Invoke((MethodInvoker)delegate
					{
						sendButton.Enabled = true;
						sendReceiveButton.Enabled = true;
						receiveButton.Enabled = true;
						deleteOutboxButton.Enabled = true;
						stopTransmissionButton.Enabled = false;
					});
				}
				else
				{
					sendButton.Enabled = true;
					sendReceiveButton.Enabled = true;
					receiveButton.Enabled = true;
					deleteOutboxButton.Enabled = true;
					stopTransmissionButton.Enabled = false;
				}
				if (checkBox1.InvokeRequired)
				{
					checkBox1.Invoke((MethodInvoker)delegate
					{
						checkBox1.Enabled = true;
					});
				}
				else
				{
					checkBox1.Enabled = true;
				}
				if (dgvADDRESSBOOK.InvokeRequired)
				{
					dgvADDRESSBOOK.Invoke((MethodInvoker)delegate
					{
						dgvADDRESSBOOK.ReadOnly = false;
					});
				}
				else
				{
					dgvADDRESSBOOK.ReadOnly = false;
				}
			}
			else
			{
				if (outboxToolStrip.InvokeRequired)
				{
					outboxToolStrip.Invoke((MethodInvoker)delegate
					{
						sendButton.Enabled = false;
						sendReceiveButton.Enabled = false;
						receiveButton.Enabled = false;
						deleteOutboxButton.Enabled = false;
						stopTransmissionButton.Enabled = true;
					});
				}
				else
				{
					sendButton.Enabled = false;
					sendReceiveButton.Enabled = false;
					receiveButton.Enabled = false;
					deleteOutboxButton.Enabled = false;
					stopTransmissionButton.Enabled = true;
				}
				if (checkBox1.InvokeRequired)
				{
					checkBox1.Invoke((MethodInvoker)delegate
					{
						checkBox1.Enabled = false;
					});
				}
				else
				{
					checkBox1.Enabled = false;
				}
				if (dgvADDRESSBOOK.InvokeRequired)
				{
					dgvADDRESSBOOK.Invoke((MethodInvoker)delegate
					{
						dgvADDRESSBOOK.ReadOnly = true;
					});
				}
				else
				{
					dgvADDRESSBOOK.ReadOnly = true;
				}
			}
			// runningThreadCount is reset only when the controls are enabled again.
			if (enabled)
			{
				runningThreadCount = 0;
			}
		}

		/// <summary>
		/// Returns at once, so wiring this handler to the device's received-message event changes
		/// nothing on the form.
		/// </summary>
		private void Device_MessageReceived(object sender, MessageReceivedEventArgs e)
		{
			return;
		}

		private void Device_Connected(object sender, EventArgs e)
		{
			return;
		}

		private void Device_Disconnected(object sender, EventArgs e)
		{
			// EventArgs does not override ToString, so for a plain EventArgs the appended text is
			// its type name.
			MessageBox.Show("Device disconnected." + e.ToString());
		}

		/// <summary>
		/// Loads the selected device row into a fresh Devices dialog. On OK it writes the values
		/// back into the fixed subitem slots that AddDevice_Click creates: 0 and 10 hold the port,
		/// 4 the SMSC, 8 the baud, 9 the time and 11 the pin code.
		/// </summary>
		private void EditDevice_Click(object sender, EventArgs e)
		{
			if (deviceListView.SelectedItems.Count <= 0)
			{
				MessageBox.Show("Please select the device row you want to edit.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			devices = new Devices();
			ListViewItem deviceItem = deviceListView.SelectedItems[0];
			// Subitem 11 holds the pin code as Base64 of its UTF-8 bytes, so it is decoded before
			// editing. An empty cell yields an empty pin and never reaches
			// Convert.FromBase64String.
			string b64pincode = deviceItem.SubItems[11].Text.Length > 0 ? Encoding.UTF8.GetString(Convert.FromBase64String(deviceItem.SubItems[11].Text)) : "";
			devices.EditData(deviceItem.SubItems[10].Text, deviceItem.SubItems[8].Text, deviceItem.SubItems[9].Text, deviceItem.SubItems[4].Text, b64pincode);
			if (devices.ShowDialog() != DialogResult.OK)
				return;
			deviceItem.SubItems[0].Text = devices.Port;
			deviceItem.SubItems[10].Text = devices.Port;
			deviceItem.SubItems[8].Text = devices.Baud;
			deviceItem.SubItems[9].Text = devices.Time;
			deviceItem.SubItems[4].Text = devices.SMSC;
			// For example, a pin of 1234 is stored as MTIzNA==, while an empty pin stays an empty
			// cell.
			b64pincode = devices.pinCode.Length > 0 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(devices.pinCode)) : "";
			deviceItem.SubItems[11].Text = b64pincode;
			// The probe uses the row's index and the edited SMSC. GetWorkingDeviceCount runs
			// afterwards, whichever message is shown.
			if (checkDeviceConnection(deviceItem.Index, devices.SMSC))
				MessageBox.Show("Added COM Port GSM Phone/Modem is working.", "Informatoion", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			else
				MessageBox.Show("Added COM Port GSM Phone/Modem is not working.", "Informatoion", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			GetWorkingDeviceCount();
		}

		private void AddDevice_Click(object sender, EventArgs e)
		{
			devices = new Devices();
			if (devices.ShowDialog() != DialogResult.OK)
				return;
			// The item's Text becomes subitem 0, so the eleven subitems added after it land at
			// indexes 1 to 11: 4 is the SMSC, 8 the baud, 9 the time, 10 the port, 11 the encoded
			// pin, and the rest are empty. EditDevice_Click reads these same positions.
			ListViewItem deviceItem = new ListViewItem()
			{
				Text = devices.Port
			};
			ListViewItem.ListViewSubItem item = new ListViewItem.ListViewSubItem()
			{
				Text = ""
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = ""
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = ""
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = devices.SMSC
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = ""
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = ""
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = ""
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = devices.Baud
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = devices.Time
			};
			deviceItem.SubItems.Add(item);
			item = new ListViewItem.ListViewSubItem()
			{
				Text = devices.Port
			};
			deviceItem.SubItems.Add(item);
			string b64pincode;
			b64pincode = devices.pinCode.Length > 0 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(devices.pinCode)) : "";
			item = new ListViewItem.ListViewSubItem()
			{
				Text = b64pincode
			};
			deviceItem.SubItems.Add(item);
			// The probe takes the index returned by adding the row, so the row has to be in the
			// list before checkDeviceConnection is called.
			ListViewItem addedDevice = deviceListView.Items.Add(deviceItem);
			if (checkDeviceConnection(addedDevice.Index, devices.SMSC))
				MessageBox.Show("Added COM Port GSM Phone/Modem is working.", "Informatoion", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			else
				MessageBox.Show("Added COM Port GSM Phone/Modem is not working.", "Informatoion", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			GetWorkingDeviceCount();
		}

		/// <summary>
		/// The column order is the contract for the rest of the class, because cells are read by
		/// index: 0 is the check flag, 1 the number, 2 the name, 3 the phone, 4 the group and 5 to
		/// 7 the custom fields. DataTable.Columns.Add throws DuplicateNameException on a repeated
		/// name, so each table gets these columns only once. Total Sent is a string column, so an
		/// int passed in is stored as text.
		/// </summary>
		private static void AddContactColumns(DataTable table)
		{
			table.Columns.Add("chk", typeof(bool));
			table.Columns.Add("#", typeof(string));
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Phone", typeof(string));
			table.Columns.Add("Group", typeof(string));
			table.Columns.Add("Custom Field1", typeof(string));
			table.Columns.Add("Custom Field2", typeof(string));
			table.Columns.Add("Custom Field3", typeof(string));
			table.Columns.Add("Last Msg Sent", typeof(string));
			table.Columns.Add("Total Sent", typeof(string));
		}

		private void ResizeContactColumns()
		{
			dgvADDRESSBOOK.Size = dgvADDRESSBOOK.Parent.Size;
			dgvADDRESSBOOK.Columns[0].Width = 20;
			dgvADDRESSBOOK.Columns[1].Width = 80;
			// Columns 2 to 9 share the width equally at Width / 8 - 20 each, so an 800-pixel grid
			// gives each of them 80 pixels. The loop relies on the ten columns from
			// AddContactColumns being bound.
			for (int i = 2; i < 10; i++)
			{
				dgvADDRESSBOOK.Columns[i].Width = dgvADDRESSBOOK.Width / 8 - 20;
			}
		}

		/// <summary>
		/// Binds the grid to _tblAllContacts and lays a CheckBox over the header of column 0. Its
		/// CheckedChanged event drives checkboxHeader_CheckedChanged, and SetControlsEnabled later
		/// toggles it.
		/// </summary>
		private void InitializeContactGrid()
		{
			AddContactColumns(_tblAllContacts);
			// Clearing DataSource first makes the grid rebind and rebuild its columns from _tblAllContacts.
			dgvADDRESSBOOK.DataSource = null;
			dgvADDRESSBOOK.DataSource = _tblAllContacts;
			dgvADDRESSBOOK.Columns[0].Width = 20;
			// Row index -1 asks for the header cell of column 0. With a header at X 0 and width
			// 20, the box is placed at X 0 + 5 + 45 = 50 and two pixels lower.
			Rectangle c = dgvADDRESSBOOK.GetCellDisplayRectangle(0, -1, true);
			c.X = c.Location.X + c.Width / 4 + 45;
			c.Y = c.Y + 2;
			checkBox1 = new CheckBox()
			{
				Name = "checkboxHeader",
				Size = new Size(18, 18),
				Location = c.Location
			};
			checkBox1.CheckedChanged += new EventHandler(checkboxHeader_CheckedChanged);
			dgvADDRESSBOOK.Controls.Add(checkBox1);
			dgvADDRESSBOOK.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		}

		protected void checkboxHeader_CheckedChanged(object sender, EventArgs e)
		{
			// The table is rebuilt with every check flag set to the header's state and columns 1
			// to 9 copied. _tblAllContacts then refers to a new table, so any older reference to it becomes
			// stale.
			Cursor.Current = Cursors.WaitCursor;
			DataTable checkedTable = new DataTable();
			AddContactColumns(checkedTable);
			DataRow[] allRows = _tblAllContacts.Select();
			// An empty table takes the else branch even when the header was ticked. Setting
			// checkBox1.Checked to false there raises this handler once more with Checked false;
			// that second pass finds the value unchanged, so no further event follows.
			if (((CheckBox)sender).Checked && _tblAllContacts.Rows.Count > 0)
			{
				foreach (DataRow row in allRows)
				{
					checkedTable.Rows.Add(new object[] { true, row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], row[9] });
				}
			}
			else
			{
				foreach (DataRow row in allRows)
				{
					checkedTable.Rows.Add(new object[] { false, row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], row[9] });
				}
				checkBox1.Checked = false;
			}
			_tblAllContacts.Clear();
			_tblAllContacts.AcceptChanges();
			_tblAllContacts = checkedTable.Copy();
			dgvADDRESSBOOK.DataSource = _tblAllContacts;
			Cursor.Current = Cursors.Default;
		}

		private bool AddOrUpdateContact(string name, string phone, string group, string field1, string field2, string field3, string lastMessageSent = "", int totalSent = 0)
		{
			// selectedRowIndex is -1 in add mode; any other value is the index of the row being edited. recordDictionary
			// holds every phone number in the list, so a number already present adds no row. The
			// method returns true on every path.
			if (selectedRowIndex == -1 && recordDictionary.TryAdd(phone, null))
			{
				// Both uses of _tblAllContacts.Rows.Count are read before the row is added, so the number and
				// the default name agree: with 4 rows, an unnamed contact becomes row 5, "<Contact
				// #5>".
				_tblAllContacts.Rows.Add(new object[] { false, _tblAllContacts.Rows.Count + 1, (name == "" ? string.Concat("<Contact #", (_tblAllContacts.Rows.Count + 1), ">") : name), phone, group, field1, field2, field3, lastMessageSent, totalSent });
				navigationTree.Nodes[2].Text = string.Concat("Contact List [", _tblAllContacts.Rows.Count, "]").PadRight(35);
			}
			else if (selectedRowIndex != -1)
			{
				// In edit mode the old number is released from recordDictionary before the new one
				// is added. This way, editing a contact without changing its phone keeps the
				// number registered.
				if (_tblAllContacts.Rows[selectedRowIndex] != null)
				{
					object oldPhone;
					recordDictionary.TryRemove(_tblAllContacts.Rows[selectedRowIndex][3].ToString(), out oldPhone);
					recordDictionary.TryAdd(phone, null);
					_tblAllContacts.Rows[selectedRowIndex][2] = name;
					_tblAllContacts.Rows[selectedRowIndex][3] = phone;
					_tblAllContacts.Rows[selectedRowIndex][4] = group;
					_tblAllContacts.Rows[selectedRowIndex][5] = field1;
					_tblAllContacts.Rows[selectedRowIndex][6] = field2;
					_tblAllContacts.Rows[selectedRowIndex][7] = field3;
				}
				// selectedRowIndex returns to -1 after any edit attempt, so the next save goes
				// down the add path.
				selectedRowIndex = -1;
			}
			// Off the UI thread, the node label is rewritten through the grid's Invoke in the
			// "Contacts  [n]" form. On the UI thread only the add branch sets it, as "Contact List
			// [n]".
			if (navigationTree.InvokeRequired)
			{
				dgvADDRESSBOOK.Invoke((MethodInvoker)delegate
				{
					navigationTree.Nodes[2].Text = string.Concat("Contacts  [", _tblAllContacts.Rows.Count, "]").PadRight(35);
				});
			}
			return true;
		}

		private void SaveContact_Click(object sender, EventArgs e)
		{
			// A value in dx that is blank after Trim stops the save. The group comes from
			// cboGroup's selected item, or is an empty string when nothing is selected.
			if (dx.Text.Trim() == "")
			{
				MessageBox.Show("Empty Phone Number. Please enter Name");
				dx.Focus();
				return;
			}
			if (AddOrUpdateContact(dz.Text, dx.Text, cboGroup.SelectedItem != null ? cboGroup.SelectedItem.ToString() : "", du.Text, ds.Text, dv.Text, "", 0))
			{
				// After a save the fields return to add mode. When editing, selectedRowIndex has
				// already been reset by AddOrUpdateContact.
				dz.Text = "";
				dx.Text = "";
				txtContactGroup.Text = "";
				du.Text = "";
				ds.Text = "";
				dv.Text = "";
				dr.Text = "Add User";
				lblContactTitle.Text = "Add New Contact";
			}
			else
			{
				MessageBox.Show("Phone Number already exists.");
			}
		}

		private void ClearContact_Click(object sender, EventArgs e)
		{
			// Cancels any pending edit: with selectedRowIndex at -1, the next save adds a new row.
			selectedRowIndex = -1;
			dz.Text = "";
			dx.Text = "";
			txtContactGroup.Text = "";
			du.Text = "";
			ds.Text = "";
			dv.Text = "";
			dr.Text = "Add User";
			lblContactTitle.Text = "Add New Contact";
		}

		private void NumericOnly_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Lets through control keys such as Backspace, digits and '.'. Anything else, for
			// example '+' or a letter, is swallowed by setting Handled.
			if (!(char.IsControl(e.KeyChar)) && !(char.IsDigit(e.KeyChar)) && e.KeyChar != '.')
			{
				e.Handled = true;
			}
		}

		private void EditContact_Click(object sender, EventArgs e)
		{
			if (dgvADDRESSBOOK.CurrentRow != null)
			{
				// AddOrUpdateContact uses this grid row index as an index into _tblAllContacts's rows, so the
				// two must refer to the same row.
				selectedRowIndex = dgvADDRESSBOOK.CurrentRow.Index;
				// Value.ToString() turns a DBNull cell into an empty string, so blank cells load
				// as empty text.
				dz.Text = dgvADDRESSBOOK.CurrentRow.Cells[2].Value.ToString();
				dx.Text = dgvADDRESSBOOK.CurrentRow.Cells[3].Value.ToString();
				txtContactGroup.Text = dgvADDRESSBOOK.CurrentRow.Cells[4].Value.ToString();
				du.Text = dgvADDRESSBOOK.CurrentRow.Cells[5].Value.ToString();
				ds.Text = dgvADDRESSBOOK.CurrentRow.Cells[6].Value.ToString();
				dv.Text = dgvADDRESSBOOK.CurrentRow.Cells[7].Value.ToString();
				dr.Text = "Edit User";
				lblContactTitle.Text = "Edit Contact";
				return;
			}
			MessageBox.Show("Please Select row you want to edit.");
		}

		private void DeleteContacts_Click(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// allRows is captured before any change, so it still refers to the checked rows
				// while the table is altered below.
				DataRow[] allRows = _tblAllContacts.Select("chk=true");
				// When the header is ticked and every row is checked, the table and the dictionary
				// are simply emptied.
				if (checkBox1.Checked && _tblAllContacts.Rows.Count == allRows.Count())
				{
					recordDictionary.Clear();
					_tblAllContacts.Clear();
					_tblAllContacts.AcceptChanges();
					checkBox1.Checked = false;
					navigationTree.Nodes[2].Text = string.Concat("Contact List [", _tblAllContacts.Rows.Count, "]").PadRight(35);
				}
				else
				{
					DataView uncheckedView = new DataView(_tblAllContacts)
					{
						RowFilter = "chk=false"
					};
					// When fewer rows survive than are deleted, the survivors are copied out
					// through the chk=false view and merged back into the cleared table, rather
					// than removing rows one by one. For example, with 10 rows and 7 checked, only
					// 3 rows are copied. Otherwise each checked row is removed in place.
					if (uncheckedView.Count < allRows.Count())
					{
						foreach (DataRow row in allRows)
						{
							object obj;
							recordDictionary.TryRemove(row[3].ToString(), out obj);
						}
						DataTable uncheckedTable = uncheckedView.ToTable();
						_tblAllContacts.Clear();
						_tblAllContacts.AcceptChanges();
						_tblAllContacts.Merge(uncheckedTable);
					}
					else
					{
						foreach (DataRow row in allRows)
						{
							object obj;
							recordDictionary.TryRemove(row[3].ToString(), out obj);
							_tblAllContacts.Rows.Remove(row);
						}
					}
					checkBox1.Checked = false;
					navigationTree.Nodes[2].Text = string.Concat("Contact List [", _tblAllContacts.Rows.Count, "]").PadRight(35);
				}
				// Separately from the chk flags, the first selected grid row is also removed
				// through the bound grid.
				if (dgvADDRESSBOOK.SelectedRows.Count > 0)
				{
					dgvADDRESSBOOK.Rows.RemoveAt(dgvADDRESSBOOK.SelectedRows[0].Index);
				}
			}
			catch
			{
				// Any exception during deletion ends up here, and only the cursor is reset.
				Cursor.Current = Cursors.Default;
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Adds each row of import.Subscriptions as a contact, finding cells by the header names
		/// mapped in import.CustomColumns. The whole loop runs inside one Invoke on the grid's
		/// thread, so AddOrUpdateContact touches the table from that thread.
		/// </summary>
		private void ImportSubscriptions(Import import)
		{
			if (dgvADDRESSBOOK.InvokeRequired || !dgvADDRESSBOOK.InvokeRequired)
			{
				dgvADDRESSBOOK.Invoke((MethodInvoker)delegate
				{
					for (int i = 0; i < import.Subscriptions.Count(); i++)
					{
						string mob = import.Subscriptions[i][import.CustomColumns["MOBILE"]];
						// Numbers are normalised in two steps. A value longer than 11 characters
						// that starts with 639 is cut to its last 11 characters, and a
						// 10-character value starting with 9 gets a leading 0, so 9123456789
						// becomes 09123456789.
						if (mob.Length > 11 && mob.Substring(0, 3) == "639")
						{
							mob = mob.Substring(mob.Length - 11, 11);
						}
						if (mob.Length == 10 && mob.Substring(0, 1) == "9")
						{
							mob = string.Concat("0", mob);
						}
						// Both branches add the contact with the same arguments. The test only
						// decides whether a false result can reach the message.
						if (!mob.StartsWith("0") && mob.Length == 11)
						{
							AddOrUpdateContact(import.Subscriptions[i][import.CustomColumns["NAME"]], mob, import.Subscriptions[i][import.CustomColumns["GROUP"]], import.Subscriptions[i][import.CustomColumns["CUSTOM FIELD1"]], import.Subscriptions[i][import.CustomColumns["CUSTOM FIELD2"]], import.Subscriptions[i][import.CustomColumns["CUSTOM FIELD3"]], "", 0);
							continue;
						}
						if (AddOrUpdateContact(import.Subscriptions[i][import.CustomColumns["NAME"]], mob, import.Subscriptions[i][import.CustomColumns["GROUP"]], import.Subscriptions[i][import.CustomColumns["CUSTOM FIELD1"]], import.Subscriptions[i][import.CustomColumns["CUSTOM FIELD2"]], import.Subscriptions[i][import.CustomColumns["CUSTOM FIELD3"]], "", 0))
						{
							continue;
						}
						MessageBox.Show(string.Concat("Invalid Phone Number ", mob));
					}
				});
			}
			Application.UseWaitCursor = false;
		}

		private void ImportContacts_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			Import imp = new Import();
			if (imp.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// The file is read and parsed on secondaryThread. Only the final loop, which adds
			// contacts, is marshalled onto the grid's thread.
			Application.UseWaitCursor = true;
			secondaryThread = new Thread(delegate()
			{
				if (imp.excelRadio.Checked)
				{
					if (!File.Exists(imp.filename))
					{
						MessageBox.Show("File Not Found");
						Application.UseWaitCursor = false;
						return;
					}
					OleDbConnection MyConnection;
					DataSet DtSet;
					OleDbDataAdapter MyCommand;
					OleDbConnectionStringBuilder connectionBuilder = new OleDbConnectionStringBuilder()
					{
						Provider = "Microsoft.Jet.OLEDB.4.0",
						DataSource = imp.filename
					};
					// The Jet 4.0 provider with Excel 8.0 extended properties reads the workbook
					// through OLE DB.
					connectionBuilder["Extended Properties"] = "Excel 8.0";
					MyConnection = new OleDbConnection(connectionBuilder.ConnectionString);
					// Sheet imp.ws is queried as [name$], keeping only rows whose first mapped
					// column is not null. A ']' is stripped from both names so that neither can
					// close the bracketed identifier early.
					MyCommand = new OleDbDataAdapter("select * from [" + imp.ws.Replace("]", "") + "$] where not [" + imp.columnList[0].Replace("]", "") + "] is null", MyConnection);
					DtSet = new DataSet();
					MyCommand.Fill(DtSet);
					MyConnection.Close();
					DataTable Dt = DtSet.Tables[0];
					if (Dt.Rows.Count <= 0)
					{
						MessageBox.Show("No Data To Import.");
						Cursor.Current = Cursors.Default;
						Application.UseWaitCursor = false;
						return;
					}
					// excelList rows have a fixed layout that the final loop reads: 0 the name, 1
					// the number, 2 empty, 3 the group, 4 to 6 the custom fields, 7 zero.
					// columnList[2] is the number column, and an entry of "-1" marks a field with
					// no source column, which gives an empty string.
					imp.excelList.Clear();
					for (int i = 0; i < Dt.Rows.Count; i++)
					{
						string mob = Dt.Rows[i][imp.columnList[2]].ToString();
						if (mob.Length > 11 && mob.Substring(0, 3) == "639")
						{
							mob = mob.Substring(mob.Length - 11, 11);
						}
						if (mob.Length == 10 && mob.Substring(0, 1) == "9")
						{
							mob = string.Concat("0", mob);
						}
						if (!mob.StartsWith("0") && mob.Length == 11)
						{
							imp.excelList.Add(new object[] { Dt.Rows[i][imp.columnList[0]], mob, "", Dt.Rows[i][imp.columnList[1]], (imp.columnList[3] != "-1" ? Dt.Rows[i][imp.columnList[3]] : ""), (imp.columnList[4] != "-1" ? Dt.Rows[i][imp.columnList[4]] : ""), (imp.columnList[5] != "-1" ? Dt.Rows[i][imp.columnList[5]] : ""), 0 });
							// Only rows whose seventh mapped column reads yes, ignoring case, are
							// also copied trimmed into subscriptionList. That list is appended to
							// and is not cleared here.
							if ((imp.columnList[6] != "-1" ? Dt.Rows[i][imp.columnList[6]].ToString().ToLower() : "no") == "yes")
							{
								imp.subscriptionList.Add(new object[] { Dt.Rows[i][imp.columnList[0]].ToString().Trim(), mob, Dt.Rows[i][imp.columnList[1]].ToString().Trim(), (imp.columnList[3] != "-1" ? Dt.Rows[i][imp.columnList[3]].ToString().Trim() : ""), (imp.columnList[4] != "-1" ? Dt.Rows[i][imp.columnList[4]].ToString().Trim() : ""), (imp.columnList[5] != "-1" ? Dt.Rows[i][imp.columnList[5]].ToString().Trim() : ""), (imp.columnList[6] != "-1" ? Dt.Rows[i][imp.columnList[6]].ToString().Trim() : ""), (imp.columnList[7] != "-1" ? Dt.Rows[i][imp.columnList[7]].ToString().Trim() : "") });
							}
						}
						else
						{
							imp.excelList.Add(new object[] { Dt.Rows[i][imp.columnList[0]], mob, "", Dt.Rows[i][imp.columnList[1]], (imp.columnList[3] != "-1" ? Dt.Rows[i][imp.columnList[3]] : ""), (imp.columnList[4] != "-1" ? Dt.Rows[i][imp.columnList[4]] : ""), (imp.columnList[5] != "-1" ? Dt.Rows[i][imp.columnList[5]] : ""), 0 });
						}
					}
				}
				if (imp.csvRadio.Checked)
				{
					string delimiter;
					if (!File.Exists(imp.filename))
					{
						MessageBox.Show("File Not Found");
						Cursor.Current = Cursors.Default;
						Application.UseWaitCursor = false;
						return;
					}
					// The delimiter is either a comma or a tab character.
					delimiter = (imp.commaRadio.Checked ? "," : "	");
					string[] s = File.ReadAllLines(imp.filename);
					if (s.Count() <= 0)
					{
						MessageBox.Show("No Data To Import.");
						Cursor.Current = Cursors.Default;
						Application.UseWaitCursor = false;
						return;
					}
					imp.excelList.Clear();
					// The loop starts at 1, treating the first line as a header, and it skips
					// blank lines.
					for (int i = 1; i < s.Count(); i++)
					{
						if (s[i] == "")
						{
							continue;
						}
						// CSV columns are taken by fixed position: name, phone, group, then custom
						// fields from index 3. Fields missing at the end of a line read as empty.
						string[] ar = (s[i] + new string(Convert.ToChar(delimiter), 7)).Split(new char[] { Convert.ToChar(delimiter) });
						// For example, a line Ann,09123456789 with seven delimiters appended
						// splits into nine fields, so ar[2] to ar[7] exist and are empty.
						string mob = ar[1];
						if (mob.Length > 11 && mob.Substring(0, 3) == "639")
						{
							mob = mob.Substring(mob.Length - 11, 11);
						}
						if (mob.Length == 10 && mob.Substring(0, 1) == "9")
						{
							mob = string.Concat("0", mob);
						}
						if (!mob.StartsWith("0") && mob.Length == 11)
						{
							imp.excelList.Add(new object[] { ar[0], mob, "", ar[2], (imp.columnList[3] != "-1" ? ar[3] : ""), (imp.columnList[4] != "-1" ? ar[4] : ""), (imp.columnList[5] != "-1" ? ar[5] : ""), 0 });
							if ((imp.columnList[6] != "-1" ? ar[6].ToLower() : "no") == "yes")
							{
								imp.subscriptionList.Add(new object[] { ar[0].ToString().Trim(), mob, ar[2].ToString().Trim(), (imp.columnList[3] != "-1" ? ar[3].ToString().Trim() : ""), (imp.columnList[4] != "-1" ? ar[4].ToString().Trim() : ""), (imp.columnList[5] != "-1" ? ar[5].ToString().Trim() : ""), (imp.columnList[6] != "-1" ? ar[6].ToString().Trim() : ""), (imp.columnList[7] != "-1" ? ar[7].ToString().Trim() : "") });
							}
						}
						else
						{
							imp.excelList.Add(new object[] { ar[0], mob, "", ar[2], (imp.columnList[3] != "-1" ? ar[3] : ""), (imp.columnList[4] != "-1" ? ar[4] : ""), (imp.columnList[5] != "-1" ? ar[5] : ""), 0 });
						}
					}
				}
				// The collected rows are normalised again and added on the grid's thread. A group
				// of "(none)" is stored as an empty group.
				if (dgvADDRESSBOOK.InvokeRequired || !dgvADDRESSBOOK.InvokeRequired)
				{
					dgvADDRESSBOOK.Invoke((MethodInvoker)delegate()
					{
						for (int i = 0; i < imp.excelList.ToArray().Count(); i++)
						{
							string mob = imp.excelList[i][1].ToString();
							string group = imp.excelList[i][3].ToString();
							if (group == "(none)")
							{
								group = "";
							}
							if (mob.Length > 11 && mob.Substring(0, 3) == "639")
							{
								mob = mob.Substring(mob.Length - 11, 11);
							}
							if (mob.Length == 10 && mob.Substring(0, 1) == "9")
							{
								mob = string.Concat("0", mob);
							}
							if (!mob.StartsWith("0") && mob.Length == 11)
							{
								AddOrUpdateContact(imp.excelList[i][0].ToString(), mob, group, imp.excelList[i][4].ToString(), imp.excelList[i][5].ToString(), imp.excelList[i][6].ToString(), "", 0);
								// The success message appears when the last index is reached, and
								// this branch also returns there, which ends the loop.
								if (i == imp.excelList.ToArray().Count() - 1)
								{
									MessageBox.Show("Contacts successfully imported.");
									return;
								}
							}
							else if (AddOrUpdateContact(imp.excelList[i][0].ToString(), mob, group, imp.excelList[i][4].ToString(), imp.excelList[i][5].ToString(), imp.excelList[i][6].ToString(), "", 0))
							{
								if (i == imp.excelList.ToArray().Count() - 1)
								{
									MessageBox.Show("Contacts successfully imported.");
								}
							}
							else
							{
								MessageBox.Show(string.Concat("Invalid Phone Number ", mob));
							}
						}
					});
				}
				// The wait cursor is cleared here on the normal path, and before each early return
				// above.
				Application.UseWaitCursor = false;
			});
			secondaryThread.Start();
		}

		/// <summary>
		/// Works on the grid's row selection rather than the chk column. It calls SelectAll when ef
		/// is checked and rows exist; otherwise it clears the selection and resets ef.
		/// </summary>
		private void CheckAll_Click(object sender, EventArgs e)
		{
			ShowLoadProgress(true);
			if (dgvADDRESSBOOK.InvokeRequired || !dgvADDRESSBOOK.InvokeRequired)
			{
				dgvADDRESSBOOK.Invoke((MethodInvoker)delegate
				{
					if (ef.Checked && dgvADDRESSBOOK.Rows.Count > 0)
					{
						dgvADDRESSBOOK.SelectAll();
						ef.Text = "Uncheck";
						return;
					}
					for (int i = 0; i < dgvADDRESSBOOK.Rows.Count; i++)
					{
						dgvADDRESSBOOK.ClearSelection();
					}
					ef.Text = "Check All";
					ef.Checked = false;
				});
			}
			ShowLoadProgress(false);
		}

		/// <summary>
		/// Appends the phone numbers of checked contacts, plus the first selected grid row, to
		/// txtNumbers without repeating any number already listed there.
		/// </summary>
		private void AddToRecipients_Click(object sender, EventArgs e)
		{
			try
			{
				var checkedContacts = _tblAllContacts.Select("chk=true");
				// More than 3000 checked rows aborts the method without changing txtNumbers.
				if (checkedContacts.Count() > 3000)
				{
					MessageBox.Show("Please note that you cannot select more than 3000 numbers. Please use groups if you want to send more more than 3000 numbers.");
					return;
				}
				StringBuilder stringBuilder = new StringBuilder();
				bool first = true;
				ConcurrentDictionary<string, object> sendListDic = new ConcurrentDictionary<string, object>();
				string[] sendList = txtNumbers.Text.Split(';');
				// The dictionary is seeded with the current entries, so TryAdd in the filter below
				// fails for numbers already listed. Because Where is lazy, each TryAdd runs as the
				// loop pulls its row, which also drops repeats among the checked rows.
				foreach (string s in sendList)
				{
					sendListDic.TryAdd(s, null);
				}
				foreach (var contact in checkedContacts.Where(row => sendListDic.TryAdd((string)row[3], null)))
				{
					if (first)
					{
						first = false;
						stringBuilder.Append(contact[3]);
						continue;
					}
					stringBuilder.Append(";" + contact[3]);
				}
				// The selected row is checked against the same dictionary, so its number is
				// appended only if it is new.
				if (dgvADDRESSBOOK.SelectedRows.Count > 0 && sendListDic.TryAdd(dgvADDRESSBOOK.SelectedRows[0].Cells[3].Value.ToString(), null))
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append(";" + dgvADDRESSBOOK.SelectedRows[0].Cells[3].Value);
					}
					else
					{
						stringBuilder.Append(dgvADDRESSBOOK.SelectedRows[0].Cells[3].Value);
					}
				}
				// For example, with txtNumbers 0911;0922 and checked numbers 0922 and 0933, the
				// text becomes 0911;0922;0933.
				txtNumbers.Text = txtNumbers.Text.Length > 0 ? txtNumbers.Text + ";" + stringBuilder : stringBuilder.ToString();
				navigationTree.SelectedNode = navigationTree.Nodes[1];
				sendListDic.Clear();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void ShowContacts_Click(object sender, EventArgs e)
		{
			// Node 2 is the node whose label AddOrUpdateContact and DeleteContacts_Click keep
			// updated with the contact count.
			navigationTree.SelectedNode = navigationTree.Nodes[2];
		}

		private void ShowGroups_Click(object sender, EventArgs e)
		{
			navigationTree.SelectedNode = navigationTree.Nodes[3];
		}

		/// <summary>
		/// Adds each checked group's first-column text to txtGroups. The existing text is split on
		/// ';' so that names already present are skipped: with txtGroups A and groups A and B
		/// checked, it becomes A;B.
		/// </summary>
		private void AddGroupsToRecipients_Click(object sender, EventArgs e)
		{
			ListView.CheckedListViewItemCollection checkedGroups = groupListView.CheckedItems;
			for (int i = 0; i < checkedGroups.Count; i++)
			{
				if (txtGroups.Text == "")
				{
					txtGroups.Text = checkedGroups[i].SubItems[0].Text;
				}
				else if (!txtGroups.Text.Split(';').Contains(checkedGroups[i].SubItems[0].Text))
				{
					txtGroups.Text = string.Concat(txtGroups.Text, ";", checkedGroups[i].SubItems[0].Text);
				}
			}
			navigationTree.SelectedNode = navigationTree.Nodes[1];
		}

		/// <summary>
		/// Returns null, not an empty list, when groupListView has no items, so callers must test
		/// for null.
		/// </summary>
		private List<string> GetGroupList()
		{
			List<string> groupList = null;
			if (groupListView.Items.Count > 0)
			{
				groupList = new List<string> { };
				for (int i = 0; i < groupListView.Items.Count; i++)
				{
					groupList.Add(groupListView.Items[i].SubItems[0].Text);
				}
			}
			return groupList;
		}
	}
}
