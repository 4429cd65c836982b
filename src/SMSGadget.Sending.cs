/*
 * Sends and receives SMS through GSM phones or modems with the GsmComm library, running one worker
 * thread for each checked device. StartProcessing checks the device list and the outbox, then
 * opens each checked port through ConnectDevice. Where IsPinRequired reports that a PIN is needed,
 * it enters the stored PIN. It then starts SendAndReceiveMessages, SendMessages or
 * ReceiveMessages, according to the mode that the button handler passes in. Sending workers share
 * the outbox through GetOutboxRow, the stop flag guarded by stopLock and the interlocked
 * runningThreadCount, and the worker that takes that count to zero passes true to
 * SetControlsEnabled.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using GsmComm.GsmCommunication;
using GsmComm.PduConverter;
using GsmComm.PduConverter.SmartMessaging;

namespace SMSGadget
{
    public partial class SMSGadget : Form
    {
        /// <summary>
        /// Sends the queued rows through one device and, every receiveAfterCount sent parts and
        /// again at the end, runs readSimStorage and readPhoneStorage with the auto-reply settings. Runs on its own thread,
        /// one per connected device.
        /// </summary>
        private void SendAndReceiveMessages(GsmCommMain comm, bool autoDelete, bool autoReply, bool autoReplyUnicode, string autoReplyMessage, int pauseTime = 1, int messagesPerPause = 10, int receiveAfterCount = 100, int retryCount = 1, bool checkErrors = false, int errorLimit = 10)
        {
            // lastMessage holds the log text of the most recent row that got as far as building
            // its message; the outer catch appends it so that a fatal error names that row.
            // finishMessage stays empty unless a user stop sets it, and an empty value at the end
            // is one of the two conditions for the completed report.
            string lastMessage;
            string finishMessage;
            // pauseCounter and receiveCounter count PDUs handed to the device, not rows, so a row
            // split into three parts adds three to each.
            int pauseCounter;
            int receiveCounter;
            // retryCounter counts consecutive failures of the current row. errorCounter counts
            // failures over the whole run, but only when checkErrors is set, and nothing resets it
            // within a run.
            int retryCounter;
            int errorCounter;
            // formatIndex is passed to GetFormatedMessage and cycles 0, 1, 2, 0 as rows finish; a
            // retried row keeps the same index.
            int formatIndex;
            bool completed;

            {
                lastMessage = "";
                finishMessage = "";
                pauseCounter = 0;
                receiveCounter = 0;
                retryCounter = 0;
                errorCounter = 0;
                formatIndex = 0;

                try
                {
                    // GetOutboxRow(null, false) fetches the next row to send, and a null result
                    // ends the loop. Rows are read by column index: 0 is the number, 1 the text, 2
                    // is compared with "Flash", 3 holds the encoding label, and 6 receives the
                    // failure status.
                    DataRow row = GetOutboxRow(null, false);

                    while (row != null)
                    {
                        // Returning here also skips the final receive, comm.Close and the runningThreadCount
                        // decrement below. SendMessages breaks out of its loop at this point
                        // instead.
                        if (isClosing)
                        {
                            return;
                        }

                        bool failed = false;
                        // The number and the text must both be non-blank after trimming. Otherwise
                        // no PDU is built and the row is only logged.
                        if (row[0].ToString().Trim().Length > 0 && row[1].ToString().Trim().Length > 0)
                        {
                            try
                            {
                                // The formatted text, not the raw row[1], is what gets measured
                                // and sent, while the log lines still quote row[1].
                                string text = smsWorker.GetFormatedMessage(row[1].ToString(), formatIndex);
                                // Example of the limits: with a non-UCS2 label, a 160-character
                                // text takes the single-PDU branch and a 161-character text is
                                // split. With the UCS2 label the cut falls between 70 and 71. The
                                // label must match the string exactly; any other value takes the
                                // non-UCS2 paths.
                                if (text.Length > (row[3].ToString() == "16-bit Unicode(UCS2)(70 character)" ? 70 : 160))
                                {
                                    // Text over 160 characters (70 for UCS2) is split into concatenated parts,
                                    // each sent and counted on its own. The Flash setting is not
                                    // applied on this path.
                                    SmsSubmitPdu[] parts = row[3].ToString() == "16-bit Unicode(UCS2)(70 character)" ? SmartMessageFactory.CreateConcatTextMessage(text, true, row[0].ToString()) : SmartMessageFactory.CreateConcatTextMessage(text, row[0].ToString());
                                    // Each part counts once toward the pause and receive
                                    // thresholds. If a later part throws, the earlier parts have
                                    // already gone out, and the row as a whole takes the failure
                                    // path.
                                    foreach (SmsSubmitPdu part in parts)
                                    {
                                        comm.SendMessage(part);
                                        pauseCounter++;
                                        receiveCounter++;
                                    }

                                    // lastMessage is set only after every part is sent, so while
                                    // the parts are being sent it still names the previous row.
                                    lastMessage = "[" + comm.IdentifyDevice().Model + "] Sent Mgs to Number: " + row[0] + " Message: \"" + row[1] + "\"";
                                }
                                else
                                {
                                    SmsSubmitPdu pdu;
                                    if (row[3].ToString() != "16-bit Unicode(UCS2)(70 character)")
                                    {
                                        pdu = new SmsSubmitPdu(text, row[0].ToString());
                                    }
                                    else
                                    {
                                        // 8 is the GSM 03.38 data coding scheme for 16-bit UCS2
                                        // text. The concatenated branch asks SmartMessageFactory
                                        // for Unicode through its boolean argument instead.
                                        byte dataCodingScheme = 8;
                                        pdu = new SmsSubmitPdu(text, row[0].ToString(), dataCodingScheme);
                                    }

                                    if (row[2].ToString() == "Flash")
                                    {
                                        // OR-ing 16 (0x10) into the data coding scheme marks its
                                        // low two bits as a message class. With those bits at zero
                                        // this is class 0, shown at once as a flash message; for
                                        // UCS2 the value becomes 8 | 16 = 24.
                                        pdu.DataCodingScheme |= 16;
                                    }

                                    // Set before SendMessage, so if the send throws anything other
                                    // than ApplicationException, the outer catch reports this row.
                                    lastMessage = "[" + comm.IdentifyDevice().Model + "] Sent Mgs to Number: " + row[0] + " Message: \"" + row[1] + "\"";

                                    comm.SendMessage(pdu);
                                    pauseCounter++;
                                    receiveCounter++;
                                }

                                // Reached only after SendMessage has accepted every PDU of the row
                                // without an exception.
                                ReportMessage(lastMessage, LogType.NORMALMESSAGE);
                            }
                            catch (ApplicationException sendError)
                            {
                                // Only ApplicationException is handled per row: column 6 gets the
                                // status text and a column error. Any other exception escapes to
                                // the outer catch and ends this worker's loop.
                                row[6] = "Error Sending";
                                row.SetColumnError(6, "Error");
                                failed = true;

                                retryCounter++;
                                if (checkErrors)
                                {
                                    errorCounter++;
                                }

                                ReportMessage("[" + comm.IdentifyDevice().Model + "] Sending Expception: " + sendError.Message, LogType.ERRORMESSAGE);
                            }
                        }
                        else
                        {
                            ReportMessage("Message cannot be sent with empty message or phone number", LogType.ERRORMESSAGE);
                        }

                        // A row with an empty number or text reaches here with failed still false.
                        // It is passed to GetOutboxRow(row, true) like a sent row, and the loop moves past
                        // it without a retry.
                        if (!failed)
                        {
                            // GetOutboxRow(row, true) is called once a row is finished, whether it
                            // was sent or given up after its retries, and it is never called while
                            // a retry is still due.
                            GetOutboxRow(row, true);
                            retryCounter = 0;
                        }
                        else
                        {
                            // Trace with retryCount 3: the first and second failures leave failed
                            // true, so the row is not replaced and the next pass sends it again.
                            // The third failure makes retryCounter 3, releases the row and clears
                            // failed so that the loop moves on. With retryCount 1, a failing row
                            // is tried once.
                            if (retryCounter == retryCount)
                            {
                                GetOutboxRow(row, true);

                                retryCounter = 0;
                                failed = false;
                            }
                        }

                        // Checked after every row, retries included, so with errorLimit 10 the
                        // tenth counted failure stops this device's worker even if rows remain.
                        // The stop flag is not set, so other workers carry on, and finishMessage
                        // is not set on this path.
                        if (checkErrors && errorCounter == errorLimit)
                        {
                            ReportMessage("[" + comm.IdentifyDevice().Model + "] Stopped sending thread on reaching error count limit: [" + errorLimit + "]", LogType.ERRORMESSAGE);
                            break;
                        }

                        // The shared flag is polled once per row, after that row is handled, so a
                        // stop takes effect between rows. Setting finishMessage here rules out the
                        // completed report.
                        if (IsStopRequested())
                        {
                            finishMessage = "[" + comm.IdentifyDevice().Model + "] User has stopped message sending for device" + comm.IdentifyDevice().Manufacturer;
                            break;
                        }

                        // The >= test is needed because a multi-part row can jump past the
                        // threshold. With receiveAfterCount 100, a count of 98 plus a 3-part row
                        // gives 101; SIM storage and then phone storage are read, and the count
                        // restarts at zero.
                        if (receiveCounter >= receiveAfterCount)
                        {
                            ReportMessage("[" + comm.IdentifyDevice().Model + "] Receiving Messages after sending " + receiveCounter + " message.", LogType.NORMALMESSAGE);
                            readSimStorage(comm, autoDelete, autoReply, autoReplyUnicode, autoReplyMessage);
                            readPhoneStorage(comm, autoDelete, autoReply, autoReplyUnicode, autoReplyMessage);
                            receiveCounter = 0;
                        }

                        // Thread.Sleep takes milliseconds. StartProcessing multiplies the
                        // configured pause by 1000, so a setting of 2 sleeps for 2000 ms after
                        // every messagesPerPause PDUs.
                        if (pauseCounter >= messagesPerPause)
                        {
                            Thread.Sleep(pauseTime);
                            pauseCounter = 0;
                        }

                        // While a retry is pending, row and formatIndex are left unchanged, so the
                        // same row is sent again with the same format.
                        if (!failed)
                        {
                            row = GetOutboxRow(null, false);
                            formatIndex++;

                            if (formatIndex == 3)
                            {
                                formatIndex = 0;
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    // Any exception other than the per-row ApplicationException lands here,
                    // including one from GetOutboxRow or IdentifyDevice. The worker still goes on
                    // to the final receive, the close and the decrement.
                    ReportMessage("Exception occurred while sending message:" + lastMessage + "Exception: [" + error.Message + "]", LogType.ERRORMESSAGE);
                }

                // This closing read of both storages follows a normal finish, an error-limit stop
                // or an exception, but not a user stop.
                if (!IsStopRequested())
                {
                    readSimStorage(comm, autoDelete, autoReply, autoReplyUnicode, autoReplyMessage);
                    readPhoneStorage(comm, autoDelete, autoReply, autoReplyUnicode, autoReplyMessage);
                }

                // completed selects the log type of the final message: a happy message only when
                // no stop message was set and retryCounter is back at zero, and an error message
                // otherwise.
                completed = false;
                try
                {
                    if (finishMessage == "" && retryCounter == 0)
                    {
                        finishMessage = "[" + comm.IdentifyDevice().Model + "] All messages are sent and thread is completed";
                        completed = true;
                    }

                    comm.Close();
                }
                catch (Exception closeError)
                {
                    // Anything thrown in the try, including by IdentifyDevice, leads to a second
                    // Close here; an exception from this Close is not caught.
                    comm.Close();
                    ReportMessage("Exception: [" + closeError.Message + "]", LogType.ERRORMESSAGE);
                }

                // Interlocked.Decrement returns the new count, so only the worker that brings it
                // to zero passes true.
                SetControlsEnabled(Interlocked.Decrement(ref runningThreadCount) <= 0);
                ReportMessage(finishMessage, completed ? LogType.HAPPYMESSAGE : LogType.ERRORMESSAGE);
            }
        }

        /// <summary>
        /// Uses the same per-row building, retry, error-limit, stop and pause rules as
        /// SendAndReceiveMessages but never reads storage, so only pauseCounter is kept. Unlike
        /// there, isClosing breaks out of the loop, so the port is still closed and
        /// runningThreadCount is still decremented.
        /// </summary>
        private void SendMessages(GsmCommMain comm, int pauseTime = 1, int messagesPerPause = 10, int retryCount = 1, bool checkErrors = false, int errorLimit = 10)
        {
            string lastMessage;
            string finishMessage;
            int pauseCounter;
            int errorCounter;
            int retryCounter;
            int formatIndex;

            {
                lastMessage = "";
                finishMessage = "";
                pauseCounter = 0;
                errorCounter = 0;
                retryCounter = 0;
                formatIndex = 0;

                try
                {
                    DataRow row = GetOutboxRow(null, false);

                    while (row != null)
                    {
                        if (isClosing)
                        {
                            // Leaving through break rather than return lets the close and
                            // decrement code below run.
                            break;
                        }

                        bool failed = false;
                        if (row[0].ToString().Trim().Length > 0 && row[1].ToString().Trim().Length > 0)
                        {
                            try
                            {
                                string text = smsWorker.GetFormatedMessage(row[1].ToString(), formatIndex);
                                // Same limits as the send-and-receive path: over 160 characters,
                                // or over 70 with the exact UCS2 label, the text is split into
                                // concatenated PDUs.
                                if (text.Length > (row[3].ToString() == "16-bit Unicode(UCS2)(70 character)" ? 70 : 160))
                                {
                                    SmsSubmitPdu[] parts = row[3].ToString() == "16-bit Unicode(UCS2)(70 character)" ? SmartMessageFactory.CreateConcatTextMessage(text, true, row[0].ToString()) : SmartMessageFactory.CreateConcatTextMessage(text, row[0].ToString());
                                    foreach (SmsSubmitPdu part in parts)
                                    {
                                        comm.SendMessage(part);
                                        // Every part counts toward the pause threshold, so a
                                        // 3-part row adds three.
                                        pauseCounter++;
                                    }

                                    lastMessage = "[" + comm.IdentifyDevice().Model + "] Sent Mgs to Number: " + row[0] + " Message: \"" + row[1] + "\"";
                                }
                                else
                                {
                                    SmsSubmitPdu pdu;
                                    if (row[3].ToString() != "16-bit Unicode(UCS2)(70 character)")
                                    {
                                        pdu = new SmsSubmitPdu(text, row[0].ToString());
                                    }
                                    else
                                    {
                                        byte dataCodingScheme = 8;
                                        pdu = new SmsSubmitPdu(text, row[0].ToString(), dataCodingScheme);
                                    }

                                    if (row[2].ToString() == "Flash")
                                    {
                                        pdu.DataCodingScheme |= 16;
                                    }

                                    lastMessage = "[" + comm.IdentifyDevice().Model + "] Sent Mgs to Number: " + row[0] + " Message: \"" + row[1] + "\"";

                                    comm.SendMessage(pdu);
                                    pauseCounter++;
                                }

                                ReportMessage(lastMessage, LogType.NORMALMESSAGE);
                            }
                            catch (ApplicationException sendError)
                            {
                                // Only ApplicationException marks the row and counts a retry.
                                // Other exceptions end the loop through the outer catch below.
                                row[6] = "Error Sending";
                                row.SetColumnError(6, "Error");
                                failed = true;

                                retryCounter++;
                                if (checkErrors)
                                {
                                    errorCounter++;
                                }

                                ReportMessage("[" + comm.IdentifyDevice().Model + "] Sending Expception: " + sendError.Message, LogType.ERRORMESSAGE);
                            }
                        }
                        else
                        {
                            ReportMessage("Message cannot be sent with empty message or phone number", LogType.ERRORMESSAGE);
                        }

                        if (!failed)
                        {
                            GetOutboxRow(row, true);
                            retryCounter = 0;
                        }
                        else
                        {
                            // When retryCount is reached, the row is released and failed is
                            // cleared so that the loop moves on; before that, the same row is sent
                            // again on the next pass.
                            if (retryCounter == retryCount)
                            {
                                GetOutboxRow(row, true);

                                retryCounter = 0;
                                failed = false;
                            }
                        }

                        // This stops only this device's worker, and finishMessage stays empty on
                        // this path.
                        if (checkErrors && errorCounter == errorLimit)
                        {
                            ReportMessage("[" + comm.IdentifyDevice().Model + "] Stopped sending thread on reaching error count limit: [" + errorLimit + "]", LogType.ERRORMESSAGE);
                            break;
                        }

                        if (IsStopRequested())
                        {
                            finishMessage = "[" + comm.IdentifyDevice().Model + "] User has stopped message sending for device" + comm.IdentifyDevice().Manufacturer;
                            break;
                        }

                        // pauseTime arrives in milliseconds, already multiplied by 1000 in
                        // StartProcessing.
                        if (pauseCounter >= messagesPerPause)
                        {
                            Thread.Sleep(pauseTime);
                            pauseCounter = 0;
                        }

                        if (!failed)
                        {
                            // The next row is fetched only when the current one is finished; a
                            // null result ends the loop.
                            row = GetOutboxRow(null, false);
                            formatIndex++;

                            if (formatIndex == 3)
                            {
                                formatIndex = 0;
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    ReportMessage("Exception occurred while sending message:" + lastMessage + "Exception: [" + error.Message + "]", LogType.ERRORMESSAGE);
                }

                // The completed report needs an empty finishMessage and a zero retryCounter.
                bool completed = false;
                try
                {
                    if (finishMessage == "" && retryCounter == 0)
                    {
                        finishMessage = "[" + comm.IdentifyDevice().Model + "] All messages are sent and thread is completed";
                        completed = true;
                    }

                    comm.Close();
                }
                catch (Exception closeError)
                {
                    comm.Close();
                    ReportMessage("Exception: [" + closeError.Message + "]", LogType.ERRORMESSAGE);
                }

                // Only the worker that takes the shared count to zero passes true.
                SetControlsEnabled(Interlocked.Decrement(ref runningThreadCount) <= 0);
                ReportMessage(finishMessage, completed ? LogType.HAPPYMESSAGE : LogType.ERRORMESSAGE);
            }
        }

        /// <summary>
        /// Runs readSimStorage and readPhoneStorage once for the device, then closes the port. This thread never reads the
        /// stop flag.
        /// </summary>
        private void ReceiveMessages(GsmCommMain comm, bool autoDelete, bool autoReply, bool autoReplyUnicode, string autoReplyMessage)
        {
            try
            {
                // The try has no finally, so returning here also skips the close and the
                // runningThreadCount decrement below.
                if (isClosing)
                {
                    return;
                }

                // SIM storage is read before phone storage; an exception from the SIM read skips
                // the phone read and goes to the catch.
                readSimStorage(comm, autoDelete, autoReply, autoReplyUnicode, autoReplyMessage);
                readPhoneStorage(comm, autoDelete, autoReply, autoReplyUnicode, autoReplyMessage);
            }
            catch (Exception receiveError)
            {
                ReportMessage(receiveError.Message, LogType.ERRORMESSAGE);
            }

            try
            {
                // The completion message is logged whether or not the reads above threw, and it
                // comes before Close.
                ReportMessage("[" + comm.IdentifyDevice().Model + "] Receive message thread completed.", LogType.HAPPYMESSAGE);
                comm.Close();
            }
            catch (Exception closeError)
            {
                // Reached if IdentifyDevice or the first Close throws; an exception from this
                // second Close is not caught.
                comm.Close();
                ReportMessage("Exception: [" + closeError.Message + "]", LogType.ERRORMESSAGE);
            }

            // The decrement runs after every path except the isClosing return.
            SetControlsEnabled(Interlocked.Decrement(ref runningThreadCount) <= 0);
        }

        /// <summary>
        /// Opens a GsmCommMain on the given port, baud rate and timeout, and returns it only when
        /// IsConnected reports true; mode only chooses the log line. On a not-connected result or
        /// any exception the port is closed and null is returned, and StartProcessing then unchecks
        /// and skips the device.
        /// </summary>
        private GsmCommMain ConnectDevice(string port, int baudRate, int timeout, int mode)
        {
            GsmCommMain comm = new GsmCommMain(port, baudRate, timeout);
            try
            {
                comm.Open();

                if (comm.IsConnected())
                {
                    // A mode other than 0, 1 or 2 logs nothing here but still returns the open
                    // connection.
                    switch (mode)
                    {
                        case 0:
                            writeLogMessage("[" + port + "][" + comm.IdentifyDevice().Model + "] connected to send and receive messages.", LogType.HAPPYMESSAGE);
                            break;

                        case 1:
                            writeLogMessage("[" + port + "][" + comm.IdentifyDevice().Model + "] connected only to send messages.", LogType.HAPPYMESSAGE);
                            break;

                        case 2:
                            writeLogMessage("[" + port + "][" + comm.IdentifyDevice().Model + "] connected only to receive messages.", LogType.HAPPYMESSAGE);
                            break;
                    }

                    return comm;
                }
                else
                {
                    writeLogMessage("Device[" + port + "] GSM Phone/Modem not connected or not working", LogType.WARNING);
                    comm.Close();
                    return null;
                }
            }
            catch (Exception connectError)
            {
                // IdentifyDevice is inside the try, so a failure there also closes the port and
                // falls through to return null.
                comm.Close();
                writeLogMessage("Connection error[" + port + "]: " + connectError.Message, LogType.ERRORMESSAGE);
            }

            return null;
        }

        private void SendReceive_Click(object sender, EventArgs e)
        {
            // Mode 0 sends the outbox and reads device storage as it goes.
            StartProcessing(0);
        }

        /// <summary>
        /// Reads the shared stop flag under lock stopLock, and sets it first when requestStop is true.
        /// Nothing here clears it; StartProcessing resets it before new threads start.
        /// </summary>
        private bool IsStopRequested(bool requestStop = false)
        {
            // The lock makes the optional set and the read one step, and it makes each worker see
            // the value written by Stop_Click on the UI thread.
            lock (stopLock)
            {
                if (requestStop)
                {
                    stopRequested = true;
                }

                return stopRequested;
            }
        }

        private void Send_Click(object sender, EventArgs e)
        {
            // Mode 1 sends only, and it is the only mode that rejects an empty outbox.
            StartProcessing(1);
        }

        /// <summary>
        /// Logs a description of the reported status. It returns true for each listed PIN, PUK or
        /// personalization state, and false for Ready and for any status not listed, in which case
        /// StartProcessing enters no PIN.
        /// </summary>
        private bool IsPinRequired(PinStatus status)
        {
            switch (status)
            {
                case PinStatus.Ready:
                    ReportMessage("Phone does not wait for any password", LogType.NORMALMESSAGE);
                    return false;

                case PinStatus.SimPin:
                    ReportMessage("Phone is waiting for SIM PIN to be given", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.SimPuk:
                    ReportMessage("Phone is waiting for SIM PUK to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhSimPin:
                    ReportMessage("Phone is waiting for phone to SIM card password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhFSimPin:
                    ReportMessage("Phone is waiting for phone-to-very first SIM card password to be given", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhFSimPuk:
                    ReportMessage("Phone is waiting for phone-to-very first SIM card unblocking password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.SimPin2:
                    ReportMessage("Phone is waiting for SIM PIN2 to be given (this status should be expected to be returned by phones only when the last executed command resulted in PIN2 authentication failure (i.e. device error 17); if PIN2 is not entered right after the failure, the phone should be expected not to block its operation)  ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.SimPuk2:
                    ReportMessage("Phone is waiting for SIM PUK2 to be given (this status should be expected to be returned by phones only when the last executed command resulted in PUK2 authentication failure (i.e. device error 18); if PUK2 is not entered right after the failure, the phone should be expected not to block its operation)  ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhNetPin:
                    ReportMessage("Phone is waiting for network personalization password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhNetPuk:
                    ReportMessage("Phone is waiting for network personalization unblocking password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhNetSubPin:
                    ReportMessage("Phone is waiting for network subset personalization password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhNetSubPuk:
                    ReportMessage("Phone is waiting for network subset personalization unblocking password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhSPPin:
                    ReportMessage("Phone is waiting for service provider personalization password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhSPPuk:
                    ReportMessage("Phone is waiting for service provider personalization unblocking password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhCorpPin:
                    ReportMessage("Phone is waiting for corporate personalization password to be given ", LogType.NORMALMESSAGE);
                    return true;

                case PinStatus.PhCorpPuk:
                    ReportMessage("Phone is waiting for corporate personalization unblocking password to be given ", LogType.NORMALMESSAGE);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks, in this order, that devices exist, that at least one is checked and, in mode 1
        /// only, that the outbox has rows; each failed check logs and selects a navigation node. It
        /// then deals with registration, resets the shared counters and the stop flag, and connects
        /// and starts one worker for each checked device.
        /// </summary>
        private void StartProcessing(int mode = 0)
        {
            // Validations check to send or receive messages.
            if (deviceListView.Items.Count == 0)
            {
                writeLogMessage("Not phone/Modem is attached with the system. Please attach the phone/modem to send and receive message.", LogType.ERRORMESSAGE);
                navigationTree.SelectedNode = navigationTree.Nodes[0];
                return;
            }

            if (deviceListView.CheckedItems.Count <= 0)
            {
                writeLogMessage("Please select the GSM Phone/Modem from the list you want to use to send/receive message.", LogType.WARNING);
                navigationTree.SelectedNode = navigationTree.Nodes[0];
                return;
            }

            // Mode 0 skips this check, and its workers simply end the send loop at the first null
            // row.
            if (mode == 1 && dtbOUTBOX.Rows.Count == 0)
            {
                ReportMessage("There is no message in the outbox to Send.", LogType.ERRORMESSAGE);
                navigationTree.SelectedNode = navigationTree.Nodes[4];
                return;
            }

            // When the two results differ, the user is offered registration. A matching Activate
            // result hides the registration controls and copies driverWorkingResult into
            // initializeResult, so this test is false on later calls unless the values change
            // elsewhere, and starts procValueWorker if it is idle.
            if (driverWorkingResult != initializeResult)
            {
                // Answering No, or a failed activation, does not stop processing; it only leaves
                // driverSeparator and driverButton visible.
                if (MessageBox.Show("You are using free version of the software. Free version will be appended SMS with 'Sent by SMSGadget'." + Environment.NewLine + Environment.NewLine + "Would you like to regsiter the software?", "Alert", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    if (smsWorker.Activate() == smsWorker.IsRegistrationOK())
                    {
                        driverSeparator.Visible = false;
                        driverButton.Visible = false;
                        initializeResult = driverWorkingResult;

                        if (!procValueWorker.IsBusy)
                        {
                            procValueWorker.RunWorkerAsync();
                        }
                    }
                    else
                    {
                        driverSeparator.Visible = true;
                        driverButton.Visible = true;
                    }
                }
                else
                {
                    driverSeparator.Visible = true;
                    driverButton.Visible = true;
                }
            }

            // A true result stops processing before any counter is reset or any port is opened.
            if (getCanceled(0))
            {
                MessageBox.Show(this.Parent, "Your registration has been canceled due to refunding amount or any reason. Your software copy will not work properly." + Environment.NewLine + "Please contact support@vendor.example with your purchase information.", "Registeraton Cancelled");
                return;
            }

            // Set Message Vaiables
            runningThreadCount = 0;
            // stopRequested is reset here without taking lock stopLock. This is done before any worker thread is
            // started.
            stopRequested = false;
            // totalCount is the outbox size taken before any worker starts.
            totalCount = dtbOUTBOX.Rows.Count;
            UpdateProgDisplay(totalCount);

            progressBar.Visible = true;

            // Start the Thread to process and send messages
            for (int index = deviceListView.CheckedItems.Count - 1; index >= 0; index--)
            {
                // The loop counts down because unchecking a failed device removes it from the live
                // CheckedItems collection, and counting down keeps the remaining lower indexes
                // valid.
                ListViewItem item = deviceListView.CheckedItems[index];

                // Columns 10, 8 and 9 supply the port name, baud rate and timeout. Convert.ToInt32
                // throws on non-numeric text, and nothing in this method catches it.
                GsmCommMain comm = ConnectDevice(item.SubItems[10].Text, Convert.ToInt32(item.SubItems[8].Text), Convert.ToInt32(item.SubItems[9].Text), mode);
                if (comm == null)
                {
                    item.Checked = false;
                    continue;
                }

                PinStatus pinStatus = comm.GetPinStatus();
                if (IsPinRequired(pinStatus))
                {
                    // Column 11 holds the PIN as the Base64 of its UTF-8 bytes, and an empty
                    // column means there is no stored PIN. Text that is not valid Base64 makes
                    // Convert.FromBase64String throw.
                    string pin = item.SubItems[11].Text.Length > 0 ? Encoding.UTF8.GetString(Convert.FromBase64String(item.SubItems[11].Text)) : "";
                    if (pin.Length > 0)
                    {
                        // The PIN status is not read again after EnterPin; the worker is started
                        // next.
                        comm.EnterPin(pin);
                    }
                    else
                    {
                        MessageBox.Show("Password/PIN code is required for: " + item.SubItems[0].Text);
                        // The device is skipped without starting a thread or counting it in runningThreadCount;
                        // its port is closed so that it can be opened again.
                        comm.Close();
                        continue;
                    }
                }

                // Each delegate captures this pass's own comm variable, so every thread uses the
                // port it was started for. The settings values are read when the thread runs, not
                // when it is created.
                switch (mode)
                {
                    case 0:
                        //This thread is used to send and receive messages
                        this.workerThread = new Thread(delegate ()
                        {
                            this.SendAndReceiveMessages(comm, settings.setAutoDel, settings.setAutoReply, settings.setAutoReplyUnicode, settings.setAutoReplyMsg, settings.setPauseTime * 1000, settings.setNumberOfSMS, settings.setRecvAfterSendingCount, settings.setSMSRetry, settings.setErrorcheck, settings.setErrorCount);
                        });
                        break;

                    case 1:
                        // This thread is used to send messages
                        this.workerThread = new Thread(delegate ()
                        {
                            this.SendMessages(comm, settings.setPauseTime * 1000, settings.setNumberOfSMS, settings.setSMSRetry, settings.setErrorcheck, settings.setErrorCount);
                        });
                        break;

                    case 2:
                        // This thread is used to receive messages
                        this.workerThread = new Thread(delegate ()
                        {
                            this.ReceiveMessages(comm, settings.setAutoDel, settings.setAutoReply, settings.setAutoReplyUnicode, settings.setAutoReplyMsg);
                        });
                        break;
                }

                navigationTree.SelectedNode = navigationTree.Nodes[5];
                // runningThreadCount counts the started worker threads. It is counted before the start, so a worker
                // that finishes at once cannot take it below zero. Each worker decrements it as it
                // finishes, and SetControlsEnabled is passed true when it reaches zero.
                Interlocked.Increment(ref runningThreadCount);

                // workerThread is overwritten on every pass, so it only refers to the thread started last.
                workerThread.Start();
            }
            // Passes true when no worker thread is counted as running at this point.
            SetControlsEnabled(runningThreadCount <= 0);

            // A count of zero here means no worker is counted as running, for example when every
            // checked device was skipped by a failed connection or a missing PIN.
            if (runningThreadCount == 0)
            {
                MessageBox.Show("No GSM Phone / Modem Connected", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                navigationTree.SelectedNode = navigationTree.Nodes[0];
            }
        }

        private void Receive_Click(object sender, EventArgs e)
        {
            // Mode 2 only reads storage; it has no outbox check, and its worker never reads the
            // stop flag.
            StartProcessing(2);
        }

        private void Register_Click(object sender, EventArgs e)
        {
            // Uses the same test as the registration step in StartProcessing, but without the
            // prompt. A mismatch leaves the registration controls as they are.
            if (smsWorker.Activate() != smsWorker.IsRegistrationOK())
            {
                return;
            }
            driverSeparator.Visible = false;
            driverButton.Visible = false;
            initializeResult = driverWorkingResult;

            if (!procValueWorker.IsBusy)
            {
                procValueWorker.RunWorkerAsync();
            }
        }

        private void Stop_Click(object sender, EventArgs e)
        {
            // Sets the shared stop flag and at once passes true to SetControlsEnabled, while
            // sending workers finish their current row before they see the flag.
            // runningThreadCount is not changed here, and ReceiveMessages workers do not react.
            IsStopRequested(true);
            SetControlsEnabled(true);
        }

        private void Comm_MessageError(object sender, MessageErrorEventArgs e)
        {
        }
    }
}
