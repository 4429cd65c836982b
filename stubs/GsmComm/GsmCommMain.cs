// Stand-in for the GsmComm library (GsmComm.GsmCommunication): written from the form's calls and
// 3GPP TS 27.005 / TS 27.007 (AT commands); not that library's code. Linux and Mono only: the port
// is the serial device file, opened directly because Mono's SerialPort cannot open a pseudo-terminal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GsmComm.PduConverter;

namespace GsmComm.GsmCommunication
{
    /// <summary>An error the device reported, a command it did not answer in time, or a closed port.</summary>
    public class CommException : ApplicationException
    {
        public CommException(string message)
            : base(message)
        {
        }

        public CommException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    public enum PinStatus
    {
        Ready,
        SimPin,
        SimPuk,
        PhSimPin,
        PhFSimPin,
        PhFSimPuk,
        SimPin2,
        SimPuk2,
        PhNetPin,
        PhNetPuk,
        PhNetSubPin,
        PhNetSubPuk,
        PhSPPin,
        PhSPPuk,
        PhCorpPin,
        PhCorpPuk
    }

    /// <summary>The &lt;stat&gt; values of +CMGL (TS 27.005 3.1, PDU mode).</summary>
    public enum PhoneMessageStatus
    {
        ReceivedUnread = 0,
        ReceivedRead = 1,
        StoredUnsent = 2,
        StoredSent = 3,
        All = 4
    }

    /// <summary>The &lt;delflag&gt; values of +CMGD.</summary>
    public enum DeleteScope
    {
        Read = 1,
        ReadAndSent = 2,
        ReadSentAndUnsent = 3,
        All = 4
    }

    public class MessageReceivedEventArgs : EventArgs
    {
    }

    public class MessageErrorEventArgs : EventArgs
    {
    }

    public class IdentificationInfo
    {
        public IdentificationInfo(string manufacturer, string model)
        {
            Manufacturer = manufacturer;
            Model = model;
        }

        public string Manufacturer { get; private set; }

        public string Model { get; private set; }
    }

    public class AddressData
    {
        public AddressData(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }

    public class BatteryChargeInfo
    {
        public BatteryChargeInfo(int batteryChargeLevel)
        {
            BatteryChargeLevel = batteryChargeLevel;
        }

        public int BatteryChargeLevel { get; private set; }
    }

    public class SignalQualityInfo
    {
        public SignalQualityInfo(int signalStrength)
        {
            SignalStrength = signalStrength;
        }

        public int SignalStrength { get; private set; }
    }

    public class DecodedShortMessage
    {
        public DecodedShortMessage(int index, SmsPdu data, PhoneMessageStatus status, string storage)
        {
            Index = index;
            Data = data;
            Status = status;
            Storage = storage;
        }

        public SmsPdu Data { get; private set; }

        public int Index { get; private set; }

        public PhoneMessageStatus Status { get; private set; }

        public string Storage { get; private set; }
    }

    /// <summary>
    /// A GSM phone or modem on a serial port, driven with AT commands in PDU mode. Every answer is
    /// awaited up to the timeout given to the constructor.
    /// </summary>
    public class GsmCommMain
    {
        private const short PollIn = 0x001;
        private const short PollHup = 0x010;
        private const int PollInterval = 50;

        private static readonly string[] PinAnswers =
        {
            "READY", "SIM PIN", "SIM PUK", "PH-SIM PIN", "PH-FSIM PIN", "PH-FSIM PUK", "SIM PIN2", "SIM PUK2",
            "PH-NET PIN", "PH-NET PUK", "PH-NETSUB PIN", "PH-NETSUB PUK", "PH-SP PIN", "PH-SP PUK",
            "PH-CORP PIN", "PH-CORP PUK"
        };

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        // The connection that has each device file open. As on Windows, one handle at a time has a
        // serial port: opening it again before it is closed is refused.
        private static readonly Dictionary<string, GsmCommMain> OpenPorts = new Dictionary<string, GsmCommMain>();

        private readonly string portName;
        private readonly int timeout;
        private readonly object commandLock = new object();
        private readonly object bufferLock = new object();
        private readonly StringBuilder received = new StringBuilder();
        // Two streams on the device file: FileStream is not thread-safe, and a Read on the reader
        // thread would flush (so send twice) what a Write on the caller's thread had buffered.
        private FileStream input;
        private FileStream output;
        private Thread reader;
        private string openPath;
        private volatile bool closing;
        private string readError;

        public GsmCommMain(string port, int baudRate, int timeout)
        {
            portName = port;
            this.timeout = timeout;
        }

        /// <summary>
        /// Opens the port's device file ("/dev/ttyUSB0"; a name without '/' is looked for in /dev).
        /// The baud rate is not applied.
        /// </summary>
        public void Open()
        {
            string path = Path.GetFullPath(portName.IndexOf('/') >= 0 ? portName : "/dev/" + portName);
            GsmCommMain previous;
            lock (OpenPorts)
            {
                OpenPorts.TryGetValue(path, out previous);
            }

            if (previous != null && previous != this)
            {
                throw new UnauthorizedAccessException("Access to the port '" + path + "' is denied.");
            }

            lock (commandLock)
            {
                if (output != null)
                {
                    return;
                }

                input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                try
                {
                    output = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                }
                catch
                {
                    input.Dispose();
                    input = null;
                    throw;
                }

                lock (OpenPorts)
                {
                    OpenPorts[path] = this;
                }

                openPath = path;
                closing = false;
                readError = null;
                received.Length = 0;
                reader = new Thread(ReadLoop) { IsBackground = true, Name = "GsmCommMain reader " + path };
                reader.Start(input);
            }
        }

        /// <summary>
        /// Stops the reader (it never blocks in read for longer than the poll interval) and closes
        /// the device file.
        /// </summary>
        public void Close()
        {
            lock (commandLock)
            {
                if (output == null)
                {
                    return;
                }

                closing = true;
                reader.Join();
                CloseQuietly(input);
                CloseQuietly(output);
                lock (OpenPorts)
                {
                    GsmCommMain owner;
                    if (OpenPorts.TryGetValue(openPath, out owner) && owner == this)
                    {
                        OpenPorts.Remove(openPath);
                    }
                }

                input = null;
                output = null;
                reader = null;
            }
        }

        /// <summary>
        /// Mono throws "Invalid handle" when disposing a stream on a pseudo-terminal whose other side
        /// has gone, after it has closed the file; that is no reason for Close to fail.
        /// </summary>
        private static void CloseQuietly(FileStream stream)
        {
            try
            {
                stream.Dispose();
            }
            catch (IOException)
            {
            }
        }

        /// <summary>True when the device answers AT with OK within the timeout.</summary>
        public bool IsConnected()
        {
            try
            {
                Execute("AT");
                return true;
            }
            catch (CommException)
            {
                return false;
            }
        }

        public IdentificationInfo IdentifyDevice()
        {
            return new IdentificationInfo(SingleLine("AT+CGMI", "+CGMI:"), SingleLine("AT+CGMM", "+CGMM:"));
        }

        public AddressData GetSmscAddress()
        {
            string[] fields = SplitFields(Answer(Execute("AT+CSCA?"), "+CSCA:"));
            int type = fields.Length > 1 ? ParseInt(fields[1]) : 129;
            string address = fields[0];
            if (type == 145 && address.Length > 0 && !address.StartsWith("+", StringComparison.Ordinal))
            {
                address = "+" + address;
            }

            return new AddressData(address);
        }

        public void SetSmscAddress(string address)
        {
            Execute("AT+CSCA=\"" + address.Trim() + "\"");
        }

        public BatteryChargeInfo GetBatteryCharge()
        {
            string[] fields = SplitFields(Answer(Execute("AT+CBC"), "+CBC:"));
            return new BatteryChargeInfo(fields.Length > 1 ? ParseInt(fields[1]) : 0);
        }

        public SignalQualityInfo GetSignalQuality()
        {
            string[] fields = SplitFields(Answer(Execute("AT+CSQ"), "+CSQ:"));
            return new SignalQualityInfo(ParseInt(fields[0]));
        }

        public PinStatus GetPinStatus()
        {
            string answer = Answer(Execute("AT+CPIN?"), "+CPIN:").Trim('"', ' ');
            int index = Array.IndexOf(PinAnswers, answer.ToUpperInvariant());
            if (index < 0)
            {
                throw new CommException("Unknown PIN status \"" + answer + "\" from the device.");
            }

            return (PinStatus)index;
        }

        public void EnterPin(string pin)
        {
            Execute("AT+CPIN=\"" + pin + "\"");
        }

        /// <summary>
        /// Sends one SMS-SUBMIT in PDU mode through the SMSC stored in the phone. A PDU that cannot
        /// be encoded (bad number, too much text) throws CommException like a device error.
        /// </summary>
        public void SendMessage(SmsSubmitPdu pdu)
        {
            byte[] tpdu;
            try
            {
                tpdu = pdu.EncodeTpdu();
            }
            catch (ArgumentException error)
            {
                throw new CommException("The message cannot be sent: " + error.Message, error);
            }

            Execute("AT+CMGF=0");
            lock (commandLock)
            {
                string command = "AT+CMGS=" + tpdu.Length.ToString(CultureInfo.InvariantCulture);
                Send(command + "\r");
                if (!WaitForPrompt(command))
                {
                    // Leave the device's text entry, or it would take the next command as PDU.
                    Send("\u001b");
                    throw new CommException("No \"> \" prompt from the device after " + command + " within " +
                        timeout + " ms.");
                }

                Send("00" + PduCodec.ToHex(tpdu) + "\u001a");
                WaitForResult(command);
            }
        }

        /// <summary>Lists the messages in storage ("SM" or "ME") with the given status.</summary>
        public DecodedShortMessage[] ReadMessages(PhoneMessageStatus status, string storage)
        {
            SelectStorage(storage);
            Execute("AT+CMGF=0");
            List<string> lines = Execute("AT+CMGL=" + ((int)status).ToString(CultureInfo.InvariantCulture));
            var messages = new List<DecodedShortMessage>();
            for (int i = 0; i + 1 < lines.Count; i++)
            {
                if (!lines[i].StartsWith("+CMGL:", StringComparison.Ordinal))
                {
                    continue;
                }

                string[] fields = SplitFields(lines[i].Substring(6));
                SmsPdu pdu;
                try
                {
                    pdu = SmsPdu.Decode(lines[++i]);
                }
                catch (ArgumentException)
                {
                    // A stored PDU that does not decode is left out rather than failing the list.
                    continue;
                }

                var listed = (PhoneMessageStatus)ParseInt(fields[1]);
                messages.Add(new DecodedShortMessage(ParseInt(fields[0]), pdu, listed, storage));
            }

            return messages.ToArray();
        }

        public void DeleteMessage(int index, string storage)
        {
            SelectStorage(storage);
            Execute("AT+CMGD=" + index.ToString(CultureInfo.InvariantCulture));
        }

        public void DeleteMessages(DeleteScope scope, string storage)
        {
            SelectStorage(storage);
            Execute("AT+CMGD=1," + ((int)scope).ToString(CultureInfo.InvariantCulture));
        }

        private void SelectStorage(string storage)
        {
            Execute("AT+CPMS=\"" + storage + "\"");
        }

        /// <summary>The single information line of an answer, without its "+XXX:" prefix if any.</summary>
        private string SingleLine(string command, string prefix)
        {
            foreach (string line in Execute(command))
            {
                return line.StartsWith(prefix, StringComparison.Ordinal) ? line.Substring(prefix.Length).Trim() : line;
            }

            throw new CommException("No information in the answer to " + command + ".");
        }

        private static string Answer(List<string> lines, string prefix)
        {
            foreach (string line in lines)
            {
                if (line.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return line.Substring(prefix.Length).Trim();
                }
            }

            throw new CommException("The device's answer has no " + prefix + " line.");
        }

        private static string[] SplitFields(string text)
        {
            string[] fields = text.Split(',');
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = fields[i].Trim().Trim('"');
            }

            return fields;
        }

        private static int ParseInt(string text)
        {
            int value;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new CommException("Unexpected number \"" + text + "\" in the device's answer.");
            }

            return value;
        }

        /// <summary>Sends a command and returns its information lines (echo and blank lines left out).</summary>
        private List<string> Execute(string command)
        {
            lock (commandLock)
            {
                Send(command + "\r");
                return WaitForResult(command);
            }
        }

        /// <summary>Drops anything left from earlier (late answers, unsolicited codes) and writes text.</summary>
        private void Send(string text)
        {
            if (output == null)
            {
                throw new CommException("The port " + portName + " is not open.");
            }

            lock (bufferLock)
            {
                received.Length = 0;
            }

            byte[] data = Encoding.ASCII.GetBytes(text);
            try
            {
                output.Write(data, 0, data.Length);
                output.Flush();
            }
            catch (IOException error)
            {
                throw new CommException("Cannot write to " + portName + ": " + error.Message, error);
            }
        }

        private List<string> WaitForResult(string command)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            lock (bufferLock)
            {
                while (true)
                {
                    string text = received.ToString();
                    int end = text.LastIndexOf('\n');
                    var lines = new List<string>();
                    foreach (string raw in (end < 0 ? "" : text.Substring(0, end)).Split('\n'))
                    {
                        string line = raw.Trim();
                        if (line.Length == 0 || line == command)
                        {
                            continue;
                        }

                        if (line == "OK")
                        {
                            return lines;
                        }

                        if (line == "ERROR" || line.StartsWith("+CME ERROR", StringComparison.Ordinal) ||
                            line.StartsWith("+CMS ERROR", StringComparison.Ordinal))
                        {
                            throw new CommException("The device answered " + command + " with " + line + ".");
                        }

                        lines.Add(line);
                    }

                    WaitForData(command, deadline);
                }
            }
        }

        /// <summary>True when "> " came; false on timeout; throws when the device answers an error.</summary>
        private bool WaitForPrompt(string command)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            lock (bufferLock)
            {
                while (received.ToString().IndexOf('>') < 0)
                {
                    string text = received.ToString();
                    if (text.Contains("ERROR"))
                    {
                        // Let WaitForResult read the whole error line and throw.
                        WaitForResult(command);
                    }

                    try
                    {
                        WaitForData(command, deadline);
                    }
                    catch (CommException) when (readError == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>Waits (holding bufferLock) until the reader adds data; throws at the deadline.</summary>
        private void WaitForData(string command, DateTime deadline)
        {
            if (readError != null)
            {
                throw new CommException("The port " + portName + " stopped working: " + readError);
            }

            int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
            if (left <= 0 || !Monitor.Wait(bufferLock, left))
            {
                if (readError != null)
                {
                    throw new CommException("The port " + portName + " stopped working: " + readError);
                }

                throw new CommException("No answer from the device to " + command + " within " + timeout + " ms.");
            }
        }

        /// <summary>
        /// Reads the port into the buffer. poll() with a short timeout keeps read() from blocking,
        /// so Close can stop this thread: a read blocked on a pty would hold the file open.
        /// </summary>
        private void ReadLoop(object state)
        {
            var stream = (FileStream)state;
            int fd = stream.SafeFileHandle.DangerousGetHandle().ToInt32();
            var fds = new[] { new PollFd { Fd = fd, Events = PollIn } };
            var buffer = new byte[4096];
            string error = null;
            while (!closing && error == null)
            {
                fds[0].Revents = 0;
                int ready = poll(fds, (UIntPtr)1, PollInterval);
                if (ready < 0)
                {
                    int errno = Marshal.GetLastWin32Error();
                    error = errno == 4 ? null : "poll failed with errno " + errno;
                    continue;
                }

                if (ready == 0)
                {
                    continue;
                }

                if ((fds[0].Revents & PollIn) == 0)
                {
                    error = (fds[0].Revents & PollHup) != 0 ? "hang-up" : "poll reported an error";
                    continue;
                }

                try
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        error = "end of file";
                        continue;
                    }

                    lock (bufferLock)
                    {
                        received.Append(Latin1.GetString(buffer, 0, count));
                        Monitor.PulseAll(bufferLock);
                    }
                }
                catch (IOException readFailure)
                {
                    error = readFailure.Message;
                }
            }

            if (error != null)
            {
                lock (bufferLock)
                {
                    readError = error;
                    Monitor.PulseAll(bufferLock);
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, UIntPtr count, int timeoutMilliseconds);
    }
}
