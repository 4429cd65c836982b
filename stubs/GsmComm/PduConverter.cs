// Stand-in for the GsmComm library (GsmComm.PduConverter): written from the form's calls and
// 3GPP TS 23.038 (GSM 7-bit alphabet, data coding scheme) and TS 23.040 (TPDU layouts); not that
// library's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GsmComm.PduConverter
{
    /// <summary>
    /// A short message TPDU. Decode reads one as the AT interface gives it in PDU mode (TS 27.005),
    /// with the service centre address in front.
    /// </summary>
    public abstract class SmsPdu
    {
        private string userDataText = "";

        public byte DataCodingScheme { get; set; }

        public string UserDataText
        {
            get { return userDataText; }
            protected set { userDataText = value ?? ""; }
        }

        /// <summary>User data header without its length octet, or null when there is none.</summary>
        internal byte[] UserDataHeader { get; set; }

        /// <summary>
        /// Decodes a hex PDU that starts with the SMSC address part (a "00" octet when there is none)
        /// into an SmsDeliverPdu, SmsSubmitPdu or SmsStatusReportPdu, chosen by TP-MTI.
        /// </summary>
        public static SmsPdu Decode(string hexPdu)
        {
            byte[] data = PduCodec.FromHex(hexPdu);
            try
            {
                int pos = 1 + data[0];
                switch (data[pos] & 0x03)
                {
                    case 0:
                        return new SmsDeliverPdu(data, pos);
                    case 1:
                        return new SmsSubmitPdu(data, pos);
                    case 2:
                        return new SmsStatusReportPdu(data, pos);
                    default:
                        throw new ArgumentException("Reserved message type indicator in PDU.");
                }
            }
            catch (IndexOutOfRangeException)
            {
                throw new ArgumentException("The PDU is shorter than its fields say.");
            }
        }

        /// <summary>Reads TP-UDL and TP-UD at pos, as given by the first octet's UDHI bit.</summary>
        private protected void ReadUserData(byte[] data, int pos, bool headerPresent)
        {
            byte[] header;
            UserDataText = PduCodec.DecodeUserData(data, pos, DataCodingScheme, headerPresent, out header);
            UserDataHeader = header;
        }
    }

    /// <summary>SMS-SUBMIT (TS 23.040 9.2.2.2): a message to send, or a stored outgoing one.</summary>
    public class SmsSubmitPdu : SmsPdu
    {
        public SmsSubmitPdu(string userDataText, string destinationAddress)
            : this(userDataText, destinationAddress, 0)
        {
        }

        public SmsSubmitPdu(string userDataText, string destinationAddress, byte dataCodingScheme)
        {
            UserDataText = userDataText;
            DestinationAddress = destinationAddress;
            DataCodingScheme = dataCodingScheme;
        }

        internal SmsSubmitPdu(byte[] data, int pos)
        {
            byte first = data[pos++];
            pos++; // TP-MR
            DestinationAddress = PduCodec.DecodeAddress(data, ref pos);
            pos++; // TP-PID
            DataCodingScheme = data[pos++];
            switch ((first >> 3) & 0x03)
            {
                case 2:
                    pos += 1; // relative validity period
                    break;
                case 1:
                case 3:
                    pos += 7; // enhanced or absolute validity period
                    break;
            }

            ReadUserData(data, pos, (first & 0x40) != 0);
        }

        public string DestinationAddress { get; set; }

        /// <summary>
        /// The TPDU without SMSC part, with the user data encoded per the current data coding scheme.
        /// No validity period, TP-MR 0 (the device sets it). Throws ArgumentException for a bad
        /// address or user data longer than 140 octets.
        /// </summary>
        internal byte[] EncodeTpdu()
        {
            var tpdu = new List<byte>();
            tpdu.Add((byte)(UserDataHeader != null ? 0x41 : 0x01));
            tpdu.Add(0);
            tpdu.AddRange(PduCodec.EncodeAddress(DestinationAddress));
            tpdu.Add(0);
            tpdu.Add(DataCodingScheme);
            tpdu.AddRange(PduCodec.EncodeUserData(UserDataText, UserDataHeader, DataCodingScheme));
            return tpdu.ToArray();
        }
    }

    /// <summary>SMS-DELIVER (TS 23.040 9.2.2.1): a received message.</summary>
    public class SmsDeliverPdu : SmsPdu
    {
        internal SmsDeliverPdu(byte[] data, int pos)
        {
            byte first = data[pos++];
            OriginatingAddress = PduCodec.DecodeAddress(data, ref pos);
            pos++; // TP-PID
            DataCodingScheme = data[pos++];
            SCTimestamp = SmsTimestamp.Decode(data, pos);
            ReadUserData(data, pos + 7, (first & 0x40) != 0);
        }

        public string OriginatingAddress { get; private set; }

        public SmsTimestamp SCTimestamp { get; private set; }
    }

    /// <summary>SMS-STATUS-REPORT (TS 23.040 9.2.2.3): the network's report on a sent message.</summary>
    public class SmsStatusReportPdu : SmsPdu
    {
        internal SmsStatusReportPdu(byte[] data, int pos)
        {
            byte first = data[pos++];
            MessageReference = data[pos++];
            RecipientAddress = PduCodec.DecodeAddress(data, ref pos);
            SCTimestamp = SmsTimestamp.Decode(data, pos);
            // TP-DT (7 octets) and TP-ST (1 octet) follow.
            pos += 15;

            // Optional TP-PI: says which of TP-PID, TP-DCS and TP-UDL follow.
            if (pos < data.Length)
            {
                byte indicator = data[pos++];
                if ((indicator & 0x01) != 0)
                {
                    pos++;
                }

                if ((indicator & 0x02) != 0)
                {
                    DataCodingScheme = data[pos++];
                }

                if ((indicator & 0x04) != 0)
                {
                    ReadUserData(data, pos, (first & 0x40) != 0);
                }
            }
        }

        public byte MessageReference { get; private set; }

        public string RecipientAddress { get; private set; }

        public SmsTimestamp SCTimestamp { get; private set; }
    }

    /// <summary>A TP-SCTS style time stamp (TS 23.040 9.2.3.11): the sender's local time.</summary>
    public class SmsTimestamp
    {
        public SmsTimestamp(int year, int month, int day, int hour, int minute, int second)
        {
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
        }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int Day { get; private set; }

        public int Hour { get; private set; }

        public int Minute { get; private set; }

        public int Second { get; private set; }

        /// <summary>"yyyy-MM-dd HH:mm:ss" in the sender's local time, without the zone.</summary>
        public string ToSortableString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}",
                Year, Month, Day, Hour, Minute, Second);
        }

        internal static SmsTimestamp Decode(byte[] data, int pos)
        {
            // The seventh octet, the time zone, is not read.
            return new SmsTimestamp(2000 + Swapped(data[pos]), Swapped(data[pos + 1]), Swapped(data[pos + 2]),
                Swapped(data[pos + 3]), Swapped(data[pos + 4]), Swapped(data[pos + 5]));
        }

        private static int Swapped(byte value)
        {
            return (value & 0x0F) * 10 + (value >> 4);
        }
    }

    /// <summary>Field codecs shared by the PDU types and the smart messaging factory.</summary>
    internal static class PduCodec
    {
        // TS 23.038 6.2.1 default alphabet, indexed by septet value; 0x1B is the escape to the
        // extension table.
        private const string Gsm7 =
            "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001bÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
            "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

        // TS 23.038 6.2.1.1 extension table: septet after 0x1B, and the character it stands for.
        private const string Gsm7ExtensionCodes = "\u000a\u0014\u0028\u0029\u002f\u003c\u003d\u003e\u0040\u0065";
        private const string Gsm7ExtensionChars = "\f^{}\\[~]|€";

        internal const int Gsm7Bit = 0;
        internal const int EightBit = 1;
        internal const int Ucs2 = 2;

        /// <summary>The alphabet a data coding scheme selects (TS 23.038 section 4).</summary>
        internal static int Alphabet(byte dcs)
        {
            int group = dcs >> 4;
            if (group < 8)
            {
                int alphabet = (dcs >> 2) & 0x03;
                return alphabet == 3 ? Gsm7Bit : alphabet;
            }

            if (group == 0x0E)
            {
                return Ucs2;
            }

            if (group == 0x0F)
            {
                return (dcs & 0x04) != 0 ? EightBit : Gsm7Bit;
            }

            return Gsm7Bit;
        }

        /// <summary>Septets for text; characters outside the alphabet become '?'.</summary>
        internal static List<byte> ToSeptets(string text)
        {
            var septets = new List<byte>();
            foreach (char c in text)
            {
                AddSeptets(septets, c);
            }

            return septets;
        }

        /// <summary>How many septets a character takes: 1, or 2 for the extension table.</summary>
        internal static int SeptetCount(char c)
        {
            return Gsm7.IndexOf(c) < 0 && Gsm7ExtensionChars.IndexOf(c) >= 0 ? 2 : 1;
        }

        private static void AddSeptets(List<byte> septets, char c)
        {
            int index = c == '\u001b' ? -1 : Gsm7.IndexOf(c);
            if (index >= 0)
            {
                septets.Add((byte)index);
                return;
            }

            int extension = Gsm7ExtensionChars.IndexOf(c);
            if (extension >= 0)
            {
                septets.Add(0x1B);
                septets.Add((byte)Gsm7ExtensionCodes[extension]);
                return;
            }

            septets.Add((byte)Gsm7.IndexOf('?'));
        }

        internal static string FromSeptets(IList<byte> septets)
        {
            var text = new StringBuilder();
            for (int i = 0; i < septets.Count; i++)
            {
                int value = septets[i] & 0x7F;
                if (value == 0x1B && i + 1 < septets.Count)
                {
                    int extension = Gsm7ExtensionCodes.IndexOf((char)(septets[++i] & 0x7F));
                    // An unknown extension code shows as the default-table character (TS 23.038).
                    text.Append(extension >= 0 ? Gsm7ExtensionChars[extension] : Gsm7[septets[i] & 0x7F]);
                }
                else
                {
                    text.Append(value == 0x1B ? ' ' : Gsm7[value]);
                }
            }

            return text.ToString();
        }

        /// <summary>Packs septets into octets, starting fillBits into the first octet.</summary>
        internal static byte[] Pack(IList<byte> septets, int fillBits)
        {
            int bits = fillBits + septets.Count * 7;
            var packed = new byte[(bits + 7) / 8];
            for (int i = 0; i < septets.Count; i++)
            {
                int bit = fillBits + i * 7;
                int value = (septets[i] & 0x7F) << (bit % 8);
                packed[bit / 8] |= (byte)value;
                if (value > 0xFF)
                {
                    packed[bit / 8 + 1] |= (byte)(value >> 8);
                }
            }

            return packed;
        }

        internal static List<byte> Unpack(byte[] data, int pos, int count, int fillBits)
        {
            var septets = new List<byte>(count);
            for (int i = 0; i < count; i++)
            {
                int bit = fillBits + i * 7;
                int value = data[pos + bit / 8] >> (bit % 8);
                if (bit % 8 > 1)
                {
                    value |= data[pos + bit / 8 + 1] << (8 - bit % 8);
                }

                septets.Add((byte)(value & 0x7F));
            }

            return septets;
        }

        /// <summary>
        /// TP-UDL followed by TP-UD for text under dcs, with header (without its length octet) in
        /// front when not null.
        /// </summary>
        internal static byte[] EncodeUserData(string text, byte[] header, byte dcs)
        {
            int headerOctets = header == null ? 0 : header.Length + 1;
            var userData = new List<byte>();
            if (header != null)
            {
                userData.Add((byte)header.Length);
                userData.AddRange(header);
            }

            int length;
            switch (Alphabet(dcs))
            {
                case Ucs2:
                    userData.AddRange(Encoding.BigEndianUnicode.GetBytes(text ?? ""));
                    length = userData.Count;
                    break;
                case EightBit:
                    foreach (char c in text ?? "")
                    {
                        userData.Add(c < 256 ? (byte)c : (byte)'?');
                    }

                    length = userData.Count;
                    break;
                default:
                    int fill = (7 - headerOctets * 8 % 7) % 7;
                    List<byte> septets = ToSeptets(text ?? "");
                    userData.AddRange(Pack(septets, fill));
                    length = (headerOctets * 8 + fill) / 7 + septets.Count;
                    break;
            }

            if (userData.Count > 140)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "The user data takes {0} octets; one message holds at most 140.", userData.Count));
            }

            userData.Insert(0, (byte)length);
            return userData.ToArray();
        }

        /// <summary>Decodes TP-UDL and TP-UD at pos; header gets the user data header or null.</summary>
        internal static string DecodeUserData(byte[] data, int pos, byte dcs, bool headerPresent, out byte[] header)
        {
            int length = data[pos++];
            int headerOctets = 0;
            header = null;
            if (headerPresent && length > 0)
            {
                headerOctets = data[pos] + 1;
                header = new byte[headerOctets - 1];
                Array.Copy(data, pos + 1, header, 0, header.Length);
            }

            int alphabet = Alphabet(dcs);
            if (alphabet == Gsm7Bit)
            {
                int fill = (7 - headerOctets * 8 % 7) % 7;
                int skipped = (headerOctets * 8 + fill) / 7;
                return FromSeptets(Unpack(data, pos, Math.Max(0, length - skipped), headerOctets * 8 + fill));
            }

            int count = Math.Max(0, Math.Min(length, data.Length - pos) - headerOctets);
            if (alphabet == Ucs2)
            {
                return Encoding.BigEndianUnicode.GetString(data, pos + headerOctets, count & ~1);
            }

            var text = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                text.Append((char)data[pos + headerOctets + i]);
            }

            return text.ToString();
        }

        /// <summary>
        /// TP-DA style address: digit count, type of address (0x91 international when the number
        /// starts with '+', else 0x81) and swapped semi-octets. Spaces, '-', '(' and ')' are dropped.
        /// </summary>
        internal static byte[] EncodeAddress(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                throw new ArgumentException("No destination address.");
            }

            var digits = new StringBuilder();
            foreach (char c in number.Trim())
            {
                if (" -()".IndexOf(c) < 0)
                {
                    digits.Append(c);
                }
            }

            bool international = digits.Length > 0 && digits[0] == '+';
            if (international)
            {
                digits.Remove(0, 1);
            }

            if (digits.Length == 0 || digits.Length > 20)
            {
                throw new ArgumentException("Invalid destination address \"" + number + "\".");
            }

            var address = new List<byte> { (byte)digits.Length, (byte)(international ? 0x91 : 0x81) };
            for (int i = 0; i < digits.Length; i += 2)
            {
                int low = SemiOctet(digits[i], number);
                int high = i + 1 < digits.Length ? SemiOctet(digits[i + 1], number) : 0x0F;
                address.Add((byte)(high << 4 | low));
            }

            return address.ToArray();
        }

        private static int SemiOctet(char c, string number)
        {
            int value = "0123456789*#abc".IndexOf(char.ToLowerInvariant(c));
            if (value < 0)
            {
                throw new ArgumentException("Invalid character '" + c + "' in address \"" + number + "\".");
            }

            return value;
        }

        /// <summary>Reads a TP-OA/TP-DA/TP-RA address at pos and moves pos past it.</summary>
        internal static string DecodeAddress(byte[] data, ref int pos)
        {
            int length = data[pos];
            byte type = data[pos + 1];
            int octets = (length + 1) / 2;
            int start = pos + 2;
            pos = start + octets;
            int numberType = (type >> 4) & 0x07;
            if (numberType == 5)
            {
                // Alphanumeric: GSM 7-bit characters packed into the semi-octets.
                return FromSeptets(Unpack(data, start, length * 4 / 7, 0));
            }

            var address = new StringBuilder(numberType == 1 ? "+" : "");
            for (int i = 0; i < length; i++)
            {
                int value = i % 2 == 0 ? data[start + i / 2] & 0x0F : data[start + i / 2] >> 4;
                if (value == 0x0F)
                {
                    break;
                }

                address.Append("0123456789*#abc"[value]);
            }

            return address.ToString();
        }

        internal static byte[] FromHex(string hex)
        {
            hex = (hex ?? "").Trim();
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("A hex PDU needs an even number of digits.");
            }

            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                string pair = hex.Substring(i * 2, 2);
                if (!byte.TryParse(pair, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[i]))
                {
                    throw new ArgumentException("Invalid hex digits in PDU: \"" + pair + "\".");
                }
            }

            return data;
        }

        internal static string ToHex(byte[] data)
        {
            var hex = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                hex.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }

            return hex.ToString();
        }
    }
}
