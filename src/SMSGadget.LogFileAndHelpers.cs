/*
 * Holds the form's helpers for logging, for checking text and phone cells, and for deduplicating
 * and importing contacts. WriteLog appends timestamped warning and error lines to a per-day file
 * in a Logs folder next to the executable. The small nested classes carry their inputs in public
 * fields (owner, imp, sendListDic), which the caller must set before calling their methods.
 * ContactImporter reads rows from an Import form's grid and normalises each phone number. It skips
 * numbers already in the owner's recordDictionary, merges the rest into _tblAllContacts and
 * refreshes the contact-count tree node.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SMSGadget
{
	public partial class SMSGadget : Form
	{
		/// <summary>
		/// Creates the Logs folder if needed and opens the day's file, even for log types that
		/// write nothing.
		/// </summary>
		private static void WriteLog(string message, LogType logType)
		{
			if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Logs"))
			{
				Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Logs");
			}
			// Month and day are zero-padded, so 5 March 2025 gives "20250305.log". FileMode.Append
			// creates the file if it is missing.
			StreamWriter streamWriter = new StreamWriter(File.Open(string.Concat(new object[]
			{
				AppDomain.CurrentDomain.BaseDirectory,
				"Logs\\",
				DateTime.Now.Year,
				DateTime.Now.Month.ToString("00"),
				DateTime.Now.Day.ToString("00"),
				".log"
			}), FileMode.Append));
			// Only ERRORMESSAGE and WARNING produce a line. HAPPYMESSAGE and NORMALMESSAGE leave
			// the file untouched apart from creating it.
			switch (logType)
			{
			case LogType.ERRORMESSAGE:
				// DateTime.Now is formatted with the current culture, giving a line such as "[
				// <time> ][ERROR]  message".
				streamWriter.Write(string.Concat(new object[]
				{
					"[ ",
					DateTime.Now,
					" ][ERROR]  ",
					message,
					Environment.NewLine
				}));
				break;
			case LogType.WARNING:
				streamWriter.Write(string.Concat(new object[]
				{
					"[ ",
					DateTime.Now,
					" ][WARNING]  ",
					message,
					Environment.NewLine
				}));
				break;
			case LogType.HAPPYMESSAGE:
				break;
			}
			streamWriter.Close();
		}

		/// <summary>
		/// Whitespace-only text counts as blank, and a null argument throws when Trim is called.
		/// </summary>
		private static bool IsNotBlank(string s)
		{
			return s.Trim().Length > 0;
		}

		/// <summary>
		/// Index 3 is the Phone column in the contact layout that ImportContacts builds. A DBNull
		/// cell converts to an empty string and so counts as having no number.
		/// </summary>
		private static bool HasPhoneNumber(DataRow row)
		{
			return row[3].ToString().Trim().Length > 0;
		}

		private sealed class DeviceCounter
		{
			public DeviceCounter()
			{
			}

			/// <summary>
			/// Adds the number of rows whose second column reads "Ready" to whatever workingDevices
			/// already holds. It then shows a label such as "GSM Phone/Modem [2/3]", padded to 35
			/// characters.
			/// </summary>
			public void UpdateDeviceNode()
			{
				for (int i = 0; i < this.owner.deviceListView.Items.Count; i++)
				{
					if (this.owner.deviceListView.Items[i].SubItems[1].Text == "Ready")
					{
						this.workingDevices++;
					}
				}
				this.owner.navigationTree.Nodes[0].Text = ("GSM Phone/Modem [" + this.workingDevices.ToString(CultureInfo.InvariantCulture) + "/" + this.owner.deviceListView.Items.Count.ToString(CultureInfo.InvariantCulture) + "]").PadRight(35);
			}

			public int workingDevices;

			public SMSGadget owner;
		}

		private sealed class ContactImporter
		{
			public ContactImporter()
			{
			}

			public void ImportContacts()
			{
				// These columns match the contact list in _tblAllContacts, so the Merge below lines up by
				// column name.
				DataTable dataTable = new DataTable();
				dataTable.Columns.Add("chk", typeof(bool));
				dataTable.Columns.Add("#", typeof(string));
				dataTable.Columns.Add("Name", typeof(string));
				dataTable.Columns.Add("Phone", typeof(string));
				dataTable.Columns.Add("Group", typeof(string));
				dataTable.Columns.Add("Custom Field1", typeof(string));
				dataTable.Columns.Add("Custom Field2", typeof(string));
				dataTable.Columns.Add("Custom Field3", typeof(string));
				dataTable.Columns.Add("Last Msg Sent", typeof(string));
				dataTable.Columns.Add("Total Sent", typeof(string));
				int nameColumn = 0;
				int phoneColumn = 0;
				int groupColumn = 0;
				int field1Column = 0;
				int field2Column = 0;
				int field3Column = 0;
				// Maps each field to the grid column shown at that position: display position 0 is
				// taken as the name, 1 as the phone, and so on up to 5. Only the first eight
				// columns are checked, and any field with no match stays at column 0.
				for (int i = 0; i < 8; i++)
				{
					switch (this.imp.gridViewContacts.Columns[i].DisplayIndex)
					{
					case 0:
						nameColumn = i;
						break;
					case 1:
						phoneColumn = i;
						break;
					case 2:
						groupColumn = i;
						break;
					case 3:
						field1Column = i;
						break;
					case 4:
						field2Column = i;
						break;
					case 5:
						field3Column = i;
						break;
					}
				}
				List<string> zeroPrefixes = new List<string>();
				zeroPrefixes.Add("0");
				// The last two grid rows are never read.
				for (int j = 0; j < this.imp.gridViewContacts.Rows.Count - 2; j++)
				{
					string phoneNo = this.imp.gridViewContacts.Rows[j].Cells[phoneColumn].Value.ToString();
					if (phoneNo.Length >= 1)
					{
						if (this.imp.RemoveNonDigits)
						{
							// Keeps only digits and dots, so "+1 (555) 12.3" becomes "155512.3".
							phoneNo = Regex.Replace(phoneNo, "[^.0-9]", "");
						}
						// A value of 1 adds a leading "0" when there is none, and 2 removes one
						// leading "0", so "0712" becomes "712". Any other value leaves the number
						// as it is.
						int addLeadingZero = this.imp.AddLeadingZero;
						if (addLeadingZero != 1)
						{
							if (addLeadingZero == 2)
							{
								if (zeroPrefixes.Any((string filter) => phoneNo.StartsWith(filter)))
								{
									phoneNo = phoneNo.Substring(1, phoneNo.Length - 1);
								}
							}
						}
						else if (!zeroPrefixes.Any((string filter) => phoneNo.StartsWith(filter)))
						{
							phoneNo = "0" + phoneNo;
						}
						// The country code goes on after the zero handling, so code "44" with
						// "712" gives "44712".
						if (this.imp.CountryCode.Length > 0)
						{
							phoneNo = this.imp.CountryCode + phoneNo;
						}
						// Duplicates are detected on the raw cell text, not the cleaned number. A
						// number already in recordDictionary is skipped.
						if (this.owner.selectedRowIndex == -1 && this.owner.recordDictionary.TryAdd(this.imp.gridViewContacts.Rows[j].Cells[phoneColumn].Value.ToString(), null))
						{
							// The "#" value and the fallback name "<Contact #n>" both use the same
							// running number: existing contacts plus rows already staged, plus
							// one.
							dataTable.Rows.Add(new object[]
							{
								false,
								this.owner._tblAllContacts.Rows.Count + 1 + dataTable.Rows.Count,
								(this.imp.gridViewContacts.Rows[j].Cells[nameColumn].Value.ToString() != "") ? this.imp.gridViewContacts.Rows[j].Cells[nameColumn].Value.ToString() : ("<Contact #" + (this.owner._tblAllContacts.Rows.Count + 1 + dataTable.Rows.Count) + ">"),
								phoneNo,
								this.imp.gridViewContacts.Rows[j].Cells[groupColumn].Value.ToString(),
								this.imp.gridViewContacts.Rows[j].Cells[field1Column].Value.ToString(),
								this.imp.gridViewContacts.Rows[j].Cells[field2Column].Value.ToString(),
								this.imp.gridViewContacts.Rows[j].Cells[field3Column].Value.ToString(),
								"",
								0
							});
						}
					}
				}
				// The staged table has no primary key, so the Merge appends its rows.
				this.owner._tblAllContacts.Merge(dataTable);
				this.owner.navigationTree.Nodes[2].Text = ("Contact List [" + this.owner._tblAllContacts.Rows.Count + "]").PadRight(35);
			}

			public SMSGadget owner;

			public Import imp;
		}

		private sealed class ImportRunner
		{
			public ImportRunner()
			{
			}

			public void Run()
			{
				this.owner.ImportSubscriptions(this.imp);
			}

			public Import imp;

			public SMSGadget owner;
		}

		private sealed class SendListRowFilter
		{
			public SendListRowFilter()
			{
			}

			/// <summary>
			/// Returns true only the first time a phone value from column 3 is seen, which makes it
			/// usable as a deduplicating filter.
			/// </summary>
			public bool AddNumber(DataRow number)
			{
				return this.sendListDic.TryAdd(number[3].ToString(), null);
			}

			public ConcurrentDictionary<string, object> sendListDic;
		}

		private sealed class SendListFilter
		{
			public SendListFilter()
			{
			}

			public bool AddNumber(string s)
			{
				return this.sendListDic.TryAdd(s, null);
			}

			/// <summary>
			/// Uses the same key as AddNumber, so string calls and row calls share one set of seen
			/// numbers.
			/// </summary>
			public bool AddRow(DataRow row)
			{
				return this.sendListDic.TryAdd(row[3].ToString(), null);
			}

			public ConcurrentDictionary<string, object> sendListDic;
		}

		private enum LogType
		{
			NORMALMESSAGE,
			HAPPYMESSAGE,
			WARNING,
			ERRORMESSAGE
		}
	}
}
