/*
 * Finds the PC's serial ports through WMI, lists each as a row in deviceListView, and probes each
 * port with GsmComm to fill in model, maker, service centre, battery and signal.
 * checkDeviceConnection later reopens one row using the port name, baud rate and timeout stored in
 * that row's own sub-items, so the scan's column layout is shared state between the two.
 * writeLogMessage sends every message both to WriteLog and to errorLogListView.
 * fillTreeNodesRowNumber keeps the Outbox and Sent counts in the navigation tree. The receiving
 * side reads every message from SIM ("SM") or phone ("ME") storage and passes each PDU to
 * ProcessSmsPdu, which adds a row to the inbox and may send an automatic reply through _sendReply;
 * the message can then be deleted from the device.
 */
namespace SMSGadget
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Management;
    using System.Windows.Forms;
    using GsmComm.GsmCommunication;
    using GsmComm.PduConverter;
    using SMSWorkerProcessorLib;
    using System.Globalization;


    public partial class SMSGadget : Form
    {

        #region Main Utility functions
        //============== Global application connections ==================

        private bool DevicesConnectionTest()
        {
            int i;
            ListViewItem item;
            // Rows are removed from the last index down to 0, so no removal shifts the position of
            // a row still to be visited. Each rescan therefore starts from an empty list, and all
            // earlier probe results and check marks are discarded.
            for (i = deviceListView.Items.Count - 1; i >= 0; i--)
            {
                item = deviceListView.Items[i];
                deviceListView.Items.Remove(item);
            }

            ManagementObject device;
            // Each object returned by this WMI query on Win32_SerialPort is one serial port known
            // to Windows. Ports that exist only as modem devices and not in this class do not
            // appear.
            var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_SerialPort");
            object caption, name, maxSpeed, status;
            foreach (var currentDevice in searcher.Get())
            {
                device = (ManagementObject)currentDevice;
                if (device != null)
                {
                    // These properties come back as object and may be null. Only MAXBAUDRATE and
                    // DEVICEID get a fallback when building the sub-items below.
                    caption = device["DESCRIPTION"];
                    name = device["DEVICEID"];
                    maxSpeed = device["MAXBAUDRATE"];


                    status = device["STATUS"];
                    // The row text is DEVICEID followed by DESCRIPTION in brackets, for example
                    // "COM3 [some modem]". Because it already contains '[', checkDeviceConnection
                    // does not append the model to a scanned row.
                    ListViewItem newDevice = new ListViewItem() { Text = name + " [" + caption + "]" };

                    // The sub-item order defines the columns: 1 status, 2 model, 3 maker, 4
                    // service centre, 5 battery, 6 signal, 7 result, 8 baud rate, 9 timeout, 10
                    // port name, 11 empty. checkDeviceConnection reads 8, 9 and 10 by index, so
                    // this order must not change.
                    ListViewItem.ListViewSubItem subItem;
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = status.ToString()
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = ""
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = ""
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = ""
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = ""
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = ""
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = ""
                    };
                    newDevice.SubItems.Add(subItem);
                    // "115200" stands in when WMI reports no MAXBAUDRATE. This text is the baud rate
                    // the test below and checkDeviceConnection later open the port at.
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = maxSpeed == null ? "115200" : maxSpeed.ToString()
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = settings.setTryConnectionTimeout.ToString(CultureInfo.InvariantCulture)
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = name == null ? "" : name.ToString()
                    };
                    newDevice.SubItems.Add(subItem);
                    subItem = new ListViewItem.ListViewSubItem()
                    {
                        Text = ""
                    };
                    newDevice.SubItems.Add(subItem);


                    // Items.Add returns the item that was added. All the probe results below are
                    // written into that row, which is already visible in the list.
                    ListViewItem newlyAddedDevice = deviceListView.Items.Add(newDevice);

                    // The port object is built before the try, so only Open and the device queries
                    // are covered by the catch. The baud rate is parsed back from the text of
                    // sub-item 8, for example "115200" becomes 115200.
                    GsmCommMain comm = new GsmCommMain(name.ToString(), Convert.ToInt32(newDevice.SubItems[8].Text), settings.setTryConnectionTimeout);
                    try
                    {
                        comm.Open();
                        // Open only opens the serial port. IsConnected decides between the "Ready"
                        // and "Not Ready" outcomes.
                        if (comm.IsConnected())
                        {
                            newlyAddedDevice.SubItems[1].Text = "Ready";
                            newlyAddedDevice.SubItems[2].Text = comm.IdentifyDevice().Model;
                            newlyAddedDevice.SubItems[3].Text = comm.IdentifyDevice().Manufacturer;
                            newlyAddedDevice.SubItems[4].Text = comm.GetSmscAddress().Address;
                            newlyAddedDevice.SubItems[5].Text = comm.GetBatteryCharge().BatteryChargeLevel.ToString();
                            newlyAddedDevice.SubItems[6].Text = comm.GetSignalQuality().SignalStrength.ToString(CultureInfo.InvariantCulture);
                            newlyAddedDevice.SubItems[7].Text = "Connection was OK";
                            newlyAddedDevice.ForeColor = Color.Blue;
                            // The port is closed before the row is checked, so a checked row means
                            // the probe completed without an exception. The port is not left open
                            // between the scan and later use.
                            comm.Close();
                            newlyAddedDevice.Checked = true;
                            writeLogMessage("Device[" + name + "[" + caption + "]] connected and working", LogType.HAPPYMESSAGE);
                        }
                        else
                        {
                            // On this path and in the catch below, the row is not painted red and
                            // its columns stay empty. This differs from checkDeviceConnection,
                            // which clears the columns and colours the row red on failure.
                            newlyAddedDevice.SubItems[1].Text = "Not Ready";
                            newlyAddedDevice.SubItems[7].Text = "Modem/Phone not found.";
                            comm.Close();
                            writeLogMessage("Device[" + name + "[" + caption + "]] not connected or not working", LogType.ERRORMESSAGE);
                        }
                    }
                    catch (Exception error)
                    {
                        // Any exception from Open or from the queries ends up here. The row keeps
                        // the WMI status in column 1, and the only trace of the error is the log
                        // message.
                        comm.Close();
                        writeLogMessage("Device[" + name + "[" + caption + "]]" + error.Message, LogType.ERRORMESSAGE);
                    }
                }
            }
            // A zero result from GetWorkingDeviceCount selects the first menu node, and any
            // other result selects the second.
            if (!settings.setOpenLastSavedProject)
            {
                if (GetWorkingDeviceCount() == 0)
                {
                    MessageBox.Show("No device is connected or working. Please check...", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    navigationTree.SelectedNode = navigationTree.Nodes[0];
                }
                else
                {
                    navigationTree.SelectedNode = navigationTree.Nodes[1];
                }
            }
            // The result is true however many devices answered. The working count comes from
            // GetWorkingDeviceCount, not from this return value.
            return true;
        }

        private void On_Click_Export_PhonesList(object sender, EventArgs e)
        {
        }

        private void On_Click_ScanPorts(object sender, EventArgs e)
        {
            // A rescan rebuilds every row from scratch. Any SMSC change, check state or refresh
            // made through checkDeviceConnection is lost.
            DevicesConnectionTest();
            GetWorkingDeviceCount();

        }


        /// <summary>
        /// Reconnects the row at index rowIndex, optionally writes a new service centre, refreshes the
        /// row and returns whether the device answered.
        /// </summary>
        private bool checkDeviceConnection(int rowIndex, string SMSC = "")
        {
            bool working = false;
            // The body always runs through Invoke on the list's UI thread. Invoke waits for the
            // delegate to finish, which is why working holds the final result when it is returned.
            deviceListView.Invoke(new MethodInvoker(delegate
            {
                // rowIndex must be valid for the current Items. The row lookup and the parsing of
                // columns 8 and 9 happen before the try, so a bad index or a non-numeric value
                // surfaces as an exception rather than as "Not Ready".
                ListViewItem oneDevice = deviceListView.Items[rowIndex];
                // These column positions come from the scan in DevicesConnectionTest: 10 is
                // the port name, 8 the baud rate and 9 the timeout. Reordering the sub-items
                // there breaks every reconnect here.
                GsmCommMain oneDevice_comm = new GsmCommMain(oneDevice.SubItems[10].Text, Convert.ToInt32(oneDevice.SubItems[8].Text),
                    Convert.ToInt32(oneDevice.SubItems[9].Text));
                try
                {
                    oneDevice_comm.Open();
                    if (oneDevice_comm.IsConnected())
                    {

                        //check if SMSC
                        if (SMSC.Trim().Length > 0)
                        {
                            SetSmscAddress(oneDevice_comm, SMSC);
                        }


                        // The model is appended only when the row text holds no '['. For example,
                        // "COM5" becomes "COM5[model]", while "COM5 [desc]" from the scan splits
                        // into two parts and stays unchanged.
                        if (oneDevice.SubItems[0].Text.Split('[').Count() < 2)
                            oneDevice.SubItems[0].Text = oneDevice.SubItems[0].Text + "[" + oneDevice_comm.IdentifyDevice().Model + "]";
                        oneDevice.SubItems[1].Text = "Ready";
                        oneDevice.SubItems[2].Text = oneDevice_comm.IdentifyDevice().Model;
                        oneDevice.SubItems[3].Text = oneDevice_comm.IdentifyDevice().Manufacturer;
                        oneDevice.SubItems[4].Text = oneDevice_comm.GetSmscAddress().Address;

                        oneDevice.SubItems[5].Text = oneDevice_comm.GetBatteryCharge().BatteryChargeLevel.ToString();
                        oneDevice.SubItems[6].Text = oneDevice_comm.GetSignalQuality().SignalStrength.ToString(CultureInfo.InvariantCulture);
                        oneDevice.SubItems[7].Text = "Connection was OK";
                        oneDevice.ForeColor = Color.Blue;
                        writeLogMessage("Device[" + oneDevice.SubItems[0].Text + "] connected and working", LogType.HAPPYMESSAGE);
                        oneDevice.Checked = true;
                        oneDevice_comm.Close();
                        // working is set only at the end of the success path. Any exception or a
                        // failed IsConnected leaves it false.
                        working = true;
                    }
                    else
                    {
                        // Columns 2 to 6 are cleared and the row turns red, so values from an
                        // earlier successful check do not remain next to a "Not Ready" status.
                        oneDevice.SubItems[1].Text = "Not Ready";
                        oneDevice.SubItems[2].Text = "";
                        oneDevice.SubItems[3].Text = "";
                        oneDevice.SubItems[4].Text = "";
                        oneDevice.SubItems[5].Text = "";
                        oneDevice.SubItems[6].Text = "";
                        oneDevice.SubItems[1].Text = "Not Ready";
                        oneDevice.SubItems[7].Text = "Modem/Phone not found.";
                        oneDevice.ForeColor = Color.Red;
                        writeLogMessage("Device[" + oneDevice.SubItems[0].Text + "] not connected", LogType.ERRORMESSAGE);
                        oneDevice_comm.Close();
                    }
                }
                catch (Exception error)
                {
                    // Exceptions from Open, from SetSmscAddress or from any query land here. A
                    // failed service-centre write is therefore reported the same way as an
                    // unreachable modem.
                    oneDevice_comm.Close();
                    oneDevice.SubItems[1].Text = "Not Ready";
                    oneDevice.SubItems[2].Text = "";
                    oneDevice.SubItems[3].Text = "";
                    oneDevice.SubItems[4].Text = "";
                    oneDevice.SubItems[5].Text = "";
                    oneDevice.SubItems[6].Text = "";
                    oneDevice.SubItems[1].Text = "Not Ready";
                    oneDevice.SubItems[7].Text = "Modem/Phone not found.";
                    oneDevice.ForeColor = Color.Red;
                    writeLogMessage("Device[" + oneDevice.SubItems[0].Text + "] Modem/Phone not found. Exception: " + error.Message, LogType.ERRORMESSAGE);
                }
            }));
            return working;
        }

        private void OnClick_RefreshDevices(object sender, EventArgs e)
        {
            // The refresh needs a selected row. Only the first selected row is checked, even when
            // several are selected.
            if (deviceListView.SelectedItems.Count <= 0)
            {
                MessageBox.Show(
                    "Please select the device row before refesh",
                    "Message", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // This handler runs on the UI thread, where Control.Invoke runs the delegate directly.
            // The result is therefore ready when the message box is chosen.
            if (checkDeviceConnection(deviceListView.SelectedItems[0].Index))  //connected
                MessageBox.Show("Selected GSM Phone/Modem is working.", "Informatoion", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            else //not connected
                MessageBox.Show("Selected GSM Phone/Modem is not working.", "Informatoion", MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
        }


        #region Buttons Events

        private void writeLogMessage(string msg, LogType msgType = LogType.NORMALMESSAGE)
        {
            // The lock covers both WriteLog and the posting of the list update. Entries from several
            // threads therefore reach the file and the list in the same order, and a worker does
            // not wait for the UI thread while it holds the lock.
            lock (this.eventLogLock)
            {
                WriteLog(msg, msgType);
                // On a worker thread the list update is posted with BeginInvoke and the call
                // returns without waiting. The timestamp shown is taken when the UI thread runs
                // the delegate, so it can be slightly later than the call.
                if (errorLogListView.InvokeRequired)
                {
                    errorLogListView.BeginInvoke(new MethodInvoker(delegate
                    {
                        ListViewItem logItem;
                        logItem = new ListViewItem()
                        {
                            Text = "[ " + DateTime.Now + " ] " + msg,
                        };
                        // Only error, happy and warning messages get a colour. NORMALMESSAGE and
                        // any other type keep the list's default colour.
                        switch (msgType)
                        {
                            case LogType.ERRORMESSAGE:
                                {
                                    logItem.ForeColor = Color.Red;
                                    break;
                                }
                            case LogType.HAPPYMESSAGE:
                                {
                                    logItem.ForeColor = Color.DarkGreen;
                                    break;
                                }
                            case LogType.WARNING:
                                {
                                    logItem.ForeColor = Color.BlueViolet;
                                    break;
                                }
                        }
                        errorLogListView.Items.Add(logItem);
                        // After each add, the list scrolls to the newest entry once it holds more
                        // than two items.
                        if (errorLogListView.Items.Count > 2)
                            errorLogListView.EnsureVisible(errorLogListView.Items.Count - 1);
                        // Past 500 entries the whole list is emptied rather than trimmed,
                        // including the entry just added. The message has already been passed to
                        // WriteLog.
                        if (errorLogListView.Items.Count > 500)
                            errorLogListView.Clear();
                    }));
                }
                else
                {
                    //in case of this is a function or something else!
                    ListViewItem logItem;
                    logItem = new ListViewItem()
                    {
                        Text = "[ " + DateTime.Now + " ] " + msg,
                    };
                    switch (msgType)
                    {
                        case LogType.ERRORMESSAGE:
                            {
                                logItem.ForeColor = Color.Red;
                                break;
                            }
                        case LogType.HAPPYMESSAGE:
                            {
                                logItem.ForeColor = Color.DarkGreen;
                                break;
                            }
                        case LogType.WARNING:
                            {
                                logItem.ForeColor = Color.BlueViolet;
                                break;
                            }

                    }
                    // This branch runs when the caller is already on the list's own thread. It
                    // adds the entry immediately with the same colouring, scrolling and 500-entry
                    // clearing as the posted branch.
                    errorLogListView.Items.Add(logItem);
                    if (errorLogListView.Items.Count > 2)
                        errorLogListView.EnsureVisible(errorLogListView.Items.Count - 1);
                    if (errorLogListView.Items.Count > 500)
                        errorLogListView.Clear();
                }
            }
        }

        private void fillTreeNodesRowNumber(int node)
        {
            lock (this.treeNodeLock)
            {
                // Always marshals, and does so through dgvOUTBOX rather than through the tree
                // itself.
                dgvOUTBOX.Invoke(new MethodInvoker(delegate
                {
                    // Only node 5 (outbox count from dtbOUTBOX) and node 6 (sent count from
                    // dtbSENT) are handled. Any other value does nothing. Invoke waits for the UI
                    // thread while treeNodeLock is held.
                    switch (node)
                    {
                        case 5:
                            {
                                // PadRight(35) pads the label to 35 characters. For example,
                                // "Outbox [12]" has 11 characters and gets 24 trailing spaces.
                                navigationTree.Nodes[node].Text = ("Outbox [" + dtbOUTBOX.Rows.Count + "]").PadRight(35);
                                break;
                            }
                        case 6:
                            {
                                navigationTree.Nodes[node].Text = ("Sent [" + dtbSENT.Rows.Count + "]").PadRight(35);
                                break;
                            }
                    }
                }));
            }
        }

        #endregion

        #endregion

        #region Startup code

        private bool _sendReply(GsmCommMain comm, string SimNumber, string Message, bool isUnicode = false)
        {
            string returnResult;
            try
            {
                returnResult = "";
                // The length test and the PDUs use the formatted text from smsWorker. The log line
                // reports the original Message instead.
                String Text = smsWorker.GetFormatedMessage(Message);

                // Formatted text longer than 160 characters (70 for Unicode) goes out as several
                // linked PDUs, sent one by one. A failure partway leaves the earlier parts already sent.
                if (Text.Length > (isUnicode ? 70 : 160))
                {
                    SmsSubmitPdu[] parts;
                    if (!isUnicode)
                    {
                        // The non-Unicode overload builds 7-bit concatenated parts. The overload
                        // below with true builds Unicode parts; both address every part to
                        // SimNumber.
                        parts = GsmComm.PduConverter.SmartMessaging.SmartMessageFactory.CreateConcatTextMessage(Text, SimNumber);
                    }
                    else
                    {
                        parts = GsmComm.PduConverter.SmartMessaging.SmartMessageFactory.CreateConcatTextMessage(Text, true, SimNumber);
                    }

                    foreach (SmsSubmitPdu pdu in parts)
                    {
                        comm.SendMessage(pdu);
                    }
                    // This result is built only after every part has been handed to SendMessage. A
                    // failure on any part goes to the catch, and the success line is not reported.
                    returnResult = "[" + comm.IdentifyDevice().Model + "] Reply Sent to Number: " + SimNumber + " Message: \"" + Message + "\"";
                }
                else
                {
                    SmsSubmitPdu pdu;
                    if (!isUnicode)
                    {
                        pdu = new SmsSubmitPdu(Text, SimNumber);
                    }
                    else
                    {
                        // In the GSM 03.38 coding scheme, the value 8 selects 16-bit UCS2 text for
                        // a single-part Unicode message.
                        byte dataCodingScheme = 8;
                        pdu = new SmsSubmitPdu(Text, SimNumber, dataCodingScheme);
                    }

                    // Here the result text is built before SendMessage, but ReportMessage runs
                    // only after the send returns. A failed send is therefore never reported as
                    // sent.
                    returnResult = "[" + comm.IdentifyDevice().Model + "] Reply Sent to Number: " + SimNumber + " Message: \"" + Message + "\"";
                    comm.SendMessage(pdu);
                }
                ReportMessage(returnResult, LogType.NORMALMESSAGE);
            }
            catch (ApplicationException error)
            {
                ReportMessage("[" + comm.IdentifyDevice().Model + "] Reply Sending Expception: " + error.Message, LogType.ERRORMESSAGE);
                return false;
            }
            return true;
        }


        private void deleteAllMessages(GsmCommMain comm)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The delete always targets SIM storage ("SM"), whatever storage the messages were
            // read from.
            string Memory = getStorageLocation(true);

            // Every exception is caught, so the wait cursor is always reset below even when the
            // delete fails.
            try
            {
                comm.DeleteMessages(DeleteScope.All, Memory);
                ReportMessage("[" + comm.IdentifyDevice().Model + "] All Messages deleted.", LogType.NORMALMESSAGE);
            }
            catch (Exception error)
            {
                ReportMessage("[" + comm.IdentifyDevice().Model + "] " + error.Message, LogType.ERRORMESSAGE);
            }
            Cursor.Current = Cursors.Default;
        }

        private void deleteMessageAt(GsmCommMain comm, int index, bool fromSIM = true)
        {
            Cursor.Current = Cursors.WaitCursor;
            string Memory = getStorageLocation(fromSIM);

            try
            {
                // index is the storage slot reported by ReadMessages for the same storage, so
                // deleting one slot does not renumber the others.
                comm.DeleteMessage(index, Memory);
                ReportMessage("[" + comm.IdentifyDevice().Model + "] Message deleted at index:" + index, LogType.NORMALMESSAGE);
            }
            catch (Exception error)
            {
                ReportMessage("[" + comm.IdentifyDevice().Model + "] " + error.Message, LogType.ERRORMESSAGE);
            }
            Cursor.Current = Cursors.Default;
        }
        private static string getStorageLocation(bool fromSIM = true)
        {
            // "SM" and "ME" are the 3GPP 27.005 storage names for SIM memory and the phone's own
            // memory.
            string Memory = (fromSIM) ? "SM" : "ME";

            if (Memory.Length == 0)
                throw new ApplicationException("Unknown message storage.");
            return Memory;
        }
        void ProcessSmsPdu(SmsPdu pdu, GsmCommMain comm, bool replyToSender, bool messageContainsUNICODE, string replyMessage)
        {
            try
            {
                // Every branch builds the same three-field row: address, text, time. For submit
                // PDUs the time is the local clock in invariant format, because no service-centre
                // timestamp is read.
                if (pdu is SmsSubmitPdu)
                {
                    SmsSubmitPdu submitPdu = (SmsSubmitPdu)pdu;

                    List<string> item = new List<string>();
                    item.Add(submitPdu.DestinationAddress);
                    item.Add(submitPdu.UserDataText);
                    item.Add(DateTime.Now.ToString(CultureInfo.InvariantCulture));

                    InsertToInbox(item);
                }
                else if (pdu is SmsDeliverPdu)
                {
                    SmsDeliverPdu submitPdu = (SmsDeliverPdu)pdu;

                    List<string> item = new List<string>();
                    item.Add(submitPdu.OriginatingAddress);
                    item.Add(submitPdu.UserDataText);
                    // Delivered messages use the service-centre timestamp as a sortable string.
                    // Only this PDU type can trigger an automatic reply.
                    item.Add(submitPdu.SCTimestamp.ToSortableString());
                    InsertToInbox(item);
                    // A reply is sent only when the flag is set and replyMessage is not blank.
                    // Because of short-circuit evaluation, replyMessage is not touched when
                    // replyToSender is false.
                    if (replyToSender && replyMessage.Trim().Length > 0)
                        _sendReply(comm, submitPdu.OriginatingAddress, replyMessage, messageContainsUNICODE);

                }
                else if (pdu is SmsStatusReportPdu)
                {
                    SmsStatusReportPdu submitPdu = (SmsStatusReportPdu)pdu;

                    List<string> item = new List<string>();
                    item.Add(submitPdu.RecipientAddress);
                    // Status reports carry no text, so the message reference number fills the text
                    // field and the recipient fills the address field.
                    item.Add(submitPdu.MessageReference.ToString(CultureInfo.InvariantCulture));
                    item.Add(submitPdu.SCTimestamp.ToSortableString());
                    InsertToInbox(item);
                }
            }
            catch (Exception exc)
            {
                ReportMessage(exc.Message, LogType.ERRORMESSAGE);
            }
        }

        private static string getMessageStatus(PhoneMessageStatus status)
        {
            string ResultMsg;
            switch (status)
            {
                case PhoneMessageStatus.All:
                    ResultMsg = "All";
                    break;
                case PhoneMessageStatus.ReceivedRead:
                    ResultMsg = "Read";
                    break;
                case PhoneMessageStatus.ReceivedUnread:
                    ResultMsg = "Unread";
                    break;
                case PhoneMessageStatus.StoredSent:
                    ResultMsg = "Sent";
                    break;
                case PhoneMessageStatus.StoredUnsent:
                    ResultMsg = "Unsent";
                    break;
                default:
                    // Any status outside the five listed values is shown with its enum name, for
                    // example "Unknown (...)", instead of raising an error.
                    ResultMsg = "Unknown (" + status.ToString() + ")";
                    break;
            }
            return ResultMsg;
        }


        private bool readSimStorage(GsmCommMain comm, bool deleteMessagesFromDevice, bool replyToSender, bool messageContainsUNICODE, string replyMessage)
        {
            string Memory;
            DecodedShortMessage[] messages;
            try
            {
                // The outer try catches only an ApplicationException from getStorageLocation and
                // still returns true. Read or processing errors go to the inner catch, which
                // returns false.
                Memory = getStorageLocation(true);
                try
                {
                    messages = comm.ReadMessages(PhoneMessageStatus.All, Memory);
                    foreach (DecodedShortMessage message in messages)
                    {
                        // The stop flag is checked before each message. Messages already processed
                        // (and possibly deleted) stay handled, the rest stay on the SIM, and the
                        // method still returns true.
                        if (IsStopRequested(false))
                        {
                            ReportMessage("[" + comm.IdentifyDevice().Model + "] User has stopped message receiving from SIM storage for device" + comm.IdentifyDevice().Manufacturer, LogType.ERRORMESSAGE);
                            break;
                        }

                        ReportMessage("[" + comm.IdentifyDevice().Model + "] " + String.Format("Message status = {0}, Location = {1}/{2}", getMessageStatus(message.Status), message.Storage, message.Index), LogType.NORMALMESSAGE);
                        ReportMessage("[" + comm.IdentifyDevice().Model + "] " + String.Format("Message status = {0}, Location = {1}/{2}", getMessageStatus(message.Status), message.Storage, message.Index), LogType.NORMALMESSAGE);
                        ProcessSmsPdu(message.Data, comm, replyToSender, messageContainsUNICODE, replyMessage);
                        // Deletion comes after ProcessSmsPdu, which handles its own errors. A
                        // message is therefore deleted even when inserting it into the inbox
                        // failed.
                        if (deleteMessagesFromDevice)
                        {
                            try
                            {
                                deleteMessageAt(comm, message.Index, true);

                            }
                            catch (Exception error)
                            {
                                ReportMessage("[" + comm.IdentifyDevice().Model + "] Delete Message at index " + message.Index + " Exception From SIM: " + error.Message, LogType.ERRORMESSAGE);
                                continue;
                            }
                        }
                    }
                    // The count is the number of messages returned by ReadMessages, not the number
                    // processed. After a stop request it can be higher than what was handled.
                    ReportMessage("[" + comm.IdentifyDevice().Model + "] " + String.Format("{0,9} messages read.", messages.Length), LogType.HAPPYMESSAGE);
                }
                catch (Exception error)
                {
                    ReportMessage("[" + comm.IdentifyDevice().Model + "] Reading Message Exception From SIM: " + error.Message, LogType.ERRORMESSAGE);
                    return false;
                }
            }
            catch (ApplicationException error)
            {
                ReportMessage("Reading Message Exception From SIM: " + error.Message, LogType.ERRORMESSAGE);
            }
            return true;
        }

        /// <summary>
        /// Mirrors readSimStorage step for step but reads the phone's own memory ("ME"). Each
        /// message is deleted with fromSIM set to false, so the index refers to the same storage.
        /// </summary>
        private bool readPhoneStorage(GsmCommMain comm, bool deleteMessagesFromDevice, bool replyToSender, bool messageContainsUNICODE, string replyMessage)
        {
            string Memory;
            DecodedShortMessage[] messages;
            try
            {
                Memory = getStorageLocation(false);
                try
                {
                    messages = comm.ReadMessages(PhoneMessageStatus.All, Memory);
                    foreach (DecodedShortMessage message in messages)
                    {
                        // Stop requests are handled as in readSimStorage: the loop breaks, the
                        // count line is still logged, and the method returns true.
                        if (IsStopRequested(false))
                        {
                            ReportMessage("[" + comm.IdentifyDevice().Model + "] User has stopped message receiving from Phone storage for device" + comm.IdentifyDevice().Manufacturer, LogType.ERRORMESSAGE);
                            break;
                        }

                        ReportMessage("[" + comm.IdentifyDevice().Model + "] " + String.Format("Message status = {0}, Location = {1}/{2}", getMessageStatus(message.Status), message.Storage, message.Index), LogType.NORMALMESSAGE);
                        ReportMessage("[" + comm.IdentifyDevice().Model + "] " + String.Format("Message status = {0}, Location = {1}/{2}", getMessageStatus(message.Status), message.Storage, message.Index), LogType.NORMALMESSAGE);
                        ProcessSmsPdu(message.Data, comm, replyToSender, messageContainsUNICODE, replyMessage);
                        if (deleteMessagesFromDevice)
                        {
                            try
                            {
                                deleteMessageAt(comm, message.Index, false);

                            }
                            catch (Exception error)
                            {
                                ReportMessage("[" + comm.IdentifyDevice().Model + "] Delete Message at index " + message.Index + " Exception From SIM: " + error.Message, LogType.ERRORMESSAGE);
                                continue;
                            }
                        }
                    }
                    // As in the SIM variant, this logs the number of messages read, not the number
                    // processed before any stop request.
                    ReportMessage("[" + comm.IdentifyDevice().Model + "] " + String.Format("{0,9} messages read.", messages.Length), LogType.HAPPYMESSAGE);
                }
                catch (Exception error)
                {
                    ReportMessage("[" + comm.IdentifyDevice().Model + "] Reading Message Exception From Phone: " + error.Message, LogType.ERRORMESSAGE);
                    return false;
                }
            }
            catch (ApplicationException error)
            {
                ReportMessage("Reading Message Exception From Phone: " + error.Message, LogType.ERRORMESSAGE);
            }
            return true;
        }
        #endregion

    }
}
