// Stand-in for a GSM modem's firmware: answers the AT commands of 3GPP TS 27.007 and TS 27.005 (PDU
// mode) that SMSGadget uses, on standard input and output; socat joins it to a pseudo-terminal.
// Written from those specifications; it stores the PDUs it is given and does not decode them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ModemStandIn
{
    internal sealed class Program
    {
        private const string Usage =
            "usage: Modem.exe [--messages FILE] [--sent FILE] [--pin PIN] [--smsc NUMBER] [--fail-sends N]\n" +
            "  --messages FILE  messages to start with, one a line: <SM|ME> <stat 0-3> <hex PDU with SMSC part>\n" +
            "  --sent FILE      every PDU given to AT+CMGS is appended here as one hex line\n" +
            "  --pin PIN        the SIM asks for this PIN before SMS commands work\n" +
            "  --smsc NUMBER    service centre address (default +491710760000)\n" +
            "  --fail-sends N   the first N AT+CMGS answer +CMS ERROR: 38";

        private static readonly Dictionary<string, int> Capacity =
            new Dictionary<string, int> { { "SM", 30 }, { "ME", 100 } };

        private readonly Dictionary<string, SortedDictionary<int, StoredMessage>> storages =
            new Dictionary<string, SortedDictionary<int, StoredMessage>>
            {
                { "SM", new SortedDictionary<int, StoredMessage>() },
                { "ME", new SortedDictionary<int, StoredMessage>() }
            };

        private readonly string[] memories = { "SM", "SM", "SM" };
        private readonly StringBuilder response = new StringBuilder();
        private Stream output;
        private string sentFile;
        private string pin;
        private bool pinPending;
        private string smsc = "+491710760000";
        private int failSends;
        private int messageReference;

        // Octets announced by AT+CMGS while the PDU is being typed; -1 in command mode.
        private int pduLength = -1;

        private static int Main(string[] args)
        {
            var modem = new Program();
            try
            {
                modem.ReadArguments(args);
            }
            catch (Exception error) when (error is ArgumentException || error is IOException)
            {
                Console.Error.WriteLine("Modem: " + error.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            modem.Run(Console.OpenStandardInput(), Console.OpenStandardOutput());
            return 0;
        }

        private void ReadArguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (i + 1 >= args.Length)
                {
                    throw new ArgumentException("missing value after " + args[i]);
                }

                string value = args[++i];
                switch (args[i - 1])
                {
                    case "--messages":
                        LoadMessages(value);
                        break;
                    case "--sent":
                        sentFile = value;
                        break;
                    case "--pin":
                        pin = value;
                        pinPending = true;
                        break;
                    case "--smsc":
                        smsc = value;
                        break;
                    case "--fail-sends":
                        if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out failSends))
                        {
                            throw new ArgumentException("--fail-sends needs a number");
                        }

                        break;
                    default:
                        throw new ArgumentException("unknown option " + args[i - 1]);
                }
            }
        }

        private void LoadMessages(string file)
        {
            int lineNumber = 0;
            foreach (string raw in File.ReadAllLines(file))
            {
                lineNumber++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int stat;
                string storage = fields[0].ToUpperInvariant();
                if (fields.Length != 3 || !storages.ContainsKey(storage) || !int.TryParse(fields[1], out stat) ||
                    stat < 0 || stat > 3 || TpduLength(fields[2]) < 0)
                {
                    throw new ArgumentException(file + " line " + lineNumber + ": expected <SM|ME> <stat 0-3> <hex PDU>");
                }

                SortedDictionary<int, StoredMessage> messages = storages[storage];
                messages.Add(messages.Count + 1, new StoredMessage { Stat = stat, Pdu = fields[2].ToUpperInvariant() });
            }
        }

        /// <summary>Octets after the SMSC part of a hex PDU, or -1 when it is not one.</summary>
        private static int TpduLength(string hex)
        {
            if (hex.Length < 2 || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
            {
                return -1;
            }

            int length = hex.Length / 2 - 1 - Convert.ToInt32(hex.Substring(0, 2), 16);
            return length > 0 ? length : -1;
        }

        private void Run(Stream input, Stream output)
        {
            this.output = output;
            var buffer = new byte[1024];
            var text = new StringBuilder();
            int count;
            while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    char c = (char)buffer[i];
                    if (pduLength >= 0)
                    {
                        if (c == '\u001a')
                        {
                            Submit(text.ToString());
                            text.Clear();
                        }
                        else if (c == '\u001b')
                        {
                            pduLength = -1;
                            text.Clear();
                            Final("OK");
                        }
                        else if (!char.IsWhiteSpace(c))
                        {
                            text.Append(c);
                        }
                    }
                    else if (c == '\r' || c == '\n')
                    {
                        // Command lines are not echoed back here, whereas a modem by default
                        // (V.250 E1) echoes what it receives before answering.
                        if (text.Length > 0)
                        {
                            Command(text.ToString().Trim());
                            text.Clear();
                        }
                    }
                    else if (c == '\b')
                    {
                        text.Length = Math.Max(0, text.Length - 1);
                    }
                    else
                    {
                        text.Append(c);
                    }
                }

                Flush();
            }
        }

        private void Command(string line)
        {
            string upper = line.ToUpperInvariant();
            if (!upper.StartsWith("AT", StringComparison.Ordinal))
            {
                Final("ERROR");
                return;
            }

            string name = upper.Substring(2);
            int equals = line.IndexOf('=');
            string[] args = equals < 0 ? new string[0] :
                line.Substring(equals + 1).Split(',').Select(a => a.Trim().Trim('"')).ToArray();
            if (equals >= 0)
            {
                name = upper.Substring(2, equals - 2) + "=";
            }

            bool smsCommand = name.StartsWith("+CPMS", StringComparison.Ordinal) ||
                name.StartsWith("+CMG", StringComparison.Ordinal) && !name.StartsWith("+CMGF", StringComparison.Ordinal);
            if (smsCommand && pinPending)
            {
                CmeError(11);
                return;
            }

            switch (name)
            {
                case "":
                    Final("OK");
                    break;
                case "+CGMI":
                    // The manufacturer, model, battery and signal answers are fixed values here,
                    // where a modem reports its own identity and measured levels.
                    Info("StandIn");
                    break;
                case "+CGMM":
                    Info("GSM Modem StandIn");
                    break;
                case "+CSCA?":
                    Info("+CSCA: \"" + smsc + "\"," + (smsc.StartsWith("+", StringComparison.Ordinal) ? 145 : 129));
                    break;
                case "+CSCA=":
                    smsc = args[0];
                    Final("OK");
                    break;
                case "+CBC":
                    Info("+CBC: 0,85");
                    break;
                case "+CSQ":
                    Info("+CSQ: 21,0");
                    break;
                case "+CPIN?":
                    Info(pinPending ? "+CPIN: SIM PIN" : "+CPIN: READY");
                    break;
                case "+CPIN=":
                    EnterPin(args[0]);
                    break;
                case "+CMGF=":
                    // Only PDU mode 0 is accepted; text mode 1, which TS 27.005 also defines,
                    // answers ERROR here.
                    Final(args[0] == "0" ? "OK" : "ERROR");
                    break;
                case "+CPMS=":
                    SelectStorages(args);
                    break;
                case "+CMGS=":
                    int length;
                    if (!int.TryParse(args[0], out length) || length < 1 || length > 164)
                    {
                        Final("ERROR");
                        break;
                    }

                    pduLength = length;
                    response.Append("\r\n> ");
                    break;
                case "+CMGL=":
                    List(args[0]);
                    break;
                case "+CMGD=":
                    Delete(args);
                    break;
                default:
                    // Any other command answers ERROR here, including plain V.250 ones such as ATZ
                    // or ATE0 that modems accept.
                    Final("ERROR");
                    break;
            }
        }

        private void EnterPin(string given)
        {
            if (!pinPending)
            {
                CmeError(3);
            }
            else if (given == pin)
            {
                pinPending = false;
                Final("OK");
            }
            else
            {
                // A wrong PIN can be retried without limit here, whereas a SIM blocks after three
                // wrong tries and then asks for the PUK.
                CmeError(16);
            }
        }

        private string Occupancy(string storage)
        {
            return storages[storage].Count + "," + Capacity[storage];
        }

        private void SelectStorages(string[] args)
        {
            if (args.Length > 3 || args.Any(a => !storages.ContainsKey(a.ToUpperInvariant())))
            {
                CmsError(302);
                return;
            }

            for (int i = 0; i < args.Length; i++)
            {
                memories[i] = args[i].ToUpperInvariant();
            }

            Info("+CPMS: " + string.Join(",", memories.Select(Occupancy)));
        }

        private void List(string statText)
        {
            int stat;
            if (!int.TryParse(statText, out stat) || stat < 0 || stat > 4)
            {
                CmsError(302);
                return;
            }

            foreach (KeyValuePair<int, StoredMessage> entry in storages[memories[0]])
            {
                StoredMessage message = entry.Value;
                if (stat == 4 || message.Stat == stat)
                {
                    Line("+CMGL: " + entry.Key + "," + message.Stat + ",," + TpduLength(message.Pdu));
                    Line(message.Pdu);
                    message.Stat = message.Stat == 0 ? 1 : message.Stat;
                }
            }

            Final("OK");
        }

        /// <summary>AT+CMGD=index[,delflag]: delflag 1-4 deletes read / +sent / +unsent / all.</summary>
        private void Delete(string[] args)
        {
            int index;
            int flag = 0;
            SortedDictionary<int, StoredMessage> messages = storages[memories[0]];
            if (!int.TryParse(args[0], out index) || args.Length > 1 && !int.TryParse(args[1], out flag) ||
                flag < 0 || flag > 4)
            {
                CmsError(302);
                return;
            }

            if (flag == 0)
            {
                if (!messages.Remove(index))
                {
                    CmsError(321);
                    return;
                }
            }
            else
            {
                foreach (int key in messages.Keys.ToList())
                {
                    int stat = messages[key].Stat;
                    if (flag == 4 || stat == 1 || flag >= 2 && stat == 3 || flag == 3 && stat == 2)
                    {
                        messages.Remove(key);
                    }
                }
            }

            Final("OK");
        }

        /// <summary>The PDU typed after AT+CMGS=n, ended by Ctrl-Z.</summary>
        private void Submit(string hex)
        {
            int announced = pduLength;
            pduLength = -1;
            if (TpduLength(hex) != announced)
            {
                CmsError(304);
            }
            else if (failSends > 0)
            {
                failSends--;
                CmsError(38);
            }
            else
            {
                // The PDU is only appended to a file and never goes to a network; the reference in
                // the reply counts from 1 to 255 and then wraps to 1, whereas TS 27.005 allows 0
                // to 255.
                if (sentFile != null)
                {
                    File.AppendAllText(sentFile, hex.ToUpperInvariant() + "\n");
                }

                messageReference = messageReference % 255 + 1;
                Info("+CMGS: " + messageReference);
            }
        }

        private void Line(string text)
        {
            response.Append("\r\n").Append(text).Append("\r\n");
        }

        /// <summary>One information line, then OK.</summary>
        private void Info(string text)
        {
            Line(text);
            Final("OK");
        }

        private void Final(string code)
        {
            Line(code);
        }

        private void CmeError(int code)
        {
            Final("+CME ERROR: " + code);
        }

        private void CmsError(int code)
        {
            Final("+CMS ERROR: " + code);
        }

        private void Flush()
        {
            byte[] data = Encoding.GetEncoding(28591).GetBytes(response.ToString());
            response.Clear();
            output.Write(data, 0, data.Length);
            output.Flush();
        }

        private sealed class StoredMessage
        {
            public int Stat { get; set; }

            public string Pdu { get; set; }
        }
    }
}
