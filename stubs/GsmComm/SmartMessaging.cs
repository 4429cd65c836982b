// Stand-in for the GsmComm library (GsmComm.PduConverter.SmartMessaging): written from the form's
// calls and 3GPP TS 23.040 (concatenated short messages, 9.2.3.24.1); not that library's code.
using System;
using System.Collections.Generic;

namespace GsmComm.PduConverter.SmartMessaging
{
    public static class SmartMessageFactory
    {
        private static readonly object ReferenceLock = new object();
        private static int lastReference = new Random().Next(256);

        /// <summary>GSM 7-bit text as one PDU, or as linked parts of 153 septets each.</summary>
        public static SmsSubmitPdu[] CreateConcatTextMessage(string text, string destinationAddress)
        {
            return CreateConcatTextMessage(text, false, destinationAddress);
        }

        /// <summary>
        /// Text as one PDU when it fits (160 septets, or 70 UCS2 characters), else as parts of 153
        /// septets or 67 UCS2 characters, each with a concatenation header (IEI 0x00, 8-bit reference).
        /// </summary>
        public static SmsSubmitPdu[] CreateConcatTextMessage(string text, bool unicode, string destinationAddress)
        {
            text = text ?? "";
            byte dataCodingScheme = unicode ? (byte)8 : (byte)0;
            List<string> parts = Split(text, unicode);
            if (parts.Count == 1)
            {
                return new[] { new SmsSubmitPdu(text, destinationAddress, dataCodingScheme) };
            }

            if (parts.Count > 255)
            {
                throw new ArgumentException("The text needs more than 255 parts.");
            }

            byte reference;
            lock (ReferenceLock)
            {
                lastReference = (lastReference + 1) % 256;
                reference = (byte)lastReference;
            }

            var pdus = new SmsSubmitPdu[parts.Count];
            for (int i = 0; i < parts.Count; i++)
            {
                pdus[i] = new SmsSubmitPdu(parts[i], destinationAddress, dataCodingScheme);
                pdus[i].UserDataHeader = new byte[] { 0x00, 0x03, reference, (byte)parts.Count, (byte)(i + 1) };
            }

            return pdus;
        }

        private static List<string> Split(string text, bool unicode)
        {
            int total = 0;
            foreach (char c in text)
            {
                total += unicode ? 1 : PduCodec.SeptetCount(c);
            }

            var parts = new List<string>();
            if (total <= (unicode ? 70 : 160))
            {
                parts.Add(text);
                return parts;
            }

            int partSize = unicode ? 67 : 153;
            int start = 0;
            int size = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int charSize = unicode ? 1 : PduCodec.SeptetCount(text[i]);

                // An escape pair or a surrogate pair is never split between two parts.
                int needed = unicode && char.IsHighSurrogate(text[i]) ? 2 : charSize;
                if (size + needed > partSize)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i;
                    size = 0;
                }

                size += charSize;
            }

            parts.Add(text.Substring(start));
            return parts;
        }
    }
}
