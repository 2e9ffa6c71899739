/*
 * Shared static helpers: ASCII conversion between strings and byte arrays, big-endian packing and
 * unpacking of 16-, 32- and 64-bit unsigned integers, a text format for DateTime values that
 * StringToDateTime reads back, and logging. All logging ends in Trace.WriteLine through
 * TraceWriteLine. WriteStringToLogFile adds a timestamp, and AddApplicationEventLogEntry also
 * writes to the Windows event log on a separate thread. Every caller shares the static culture and
 * event-source flag.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace ThyroServiceLibrary.HelperClass
{
    public static class Helper
    {
        /// <summary>
        /// German culture: its date separator is '.', so the '/' in the ParseExact pattern of
        /// StringToDateTime matches the dots written by DateTimeToString.
        /// </summary>
        private static CultureInfo m_oCultureInfo = CultureInfo.CreateSpecificCulture("de-DE");
        /// <summary>
        /// Set once this process has created the event source; later calls then skip
        /// CreateEventSource even if SourceExists still reports false.
        /// </summary>
        private static bool s_bCreateSource = false;
        public const int INT32_SIZE = 4;

        /// <summary>
        /// One byte per character; ASCIIEncoding encodes non-ASCII characters as '?'.
        /// </summary>
        public static byte[] StringToByteArray(string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Trailing NUL padding is cut first, so a fixed-size field like "A1\0\0" gives "A1". Bytes
        /// above 127 decode to '?', which the pattern then turns into '_'.
        /// </summary>
        public static string ByteArrayToString(byte[] arr)
        {
            char[] charsToTrim = { '\0' };
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            // Return the string, replacing every character other than word characters, '.', '@' and '-' with an underscore.
            return System.Text.RegularExpressions.Regex.Replace(enc.GetString(arr).TrimEnd(charsToTrim), @"[^\w\.@-]", "_");
        }

        /// <summary>
        /// Reads two bytes at nPos, most significant first: 0x12, 0x34 give 0x1234. The array must
        /// hold nPos + 2 bytes, or indexing throws.
        /// </summary>
        public static ushort GetShortFromArray(byte[] aucData, int nPos)
        {
            uint unValue = 0;

            unValue = aucData[nPos++];
            unValue = (unValue << 8) + aucData[nPos++];

            return (ushort)unValue;
        }

        /// <summary>
        /// Inverse of GetShortFromArray: 0x1234 gives { 0x12, 0x34 }.
        /// </summary>
        public static byte[] GetArrayFromShort(ushort usValue)
        {
            byte[] aucData = new byte[2];

            aucData[0] = (byte)(usValue >> 8);
            aucData[1] = (byte)(usValue);

            return aucData;
        }

        /// <summary>
        /// Big-endian over four bytes: 0x01, 0x02, 0x03, 0x04 give 0x01020304. FileUpdate reads the
        /// file size and the CRC this way.
        /// </summary>
        public static uint GetIntFromArray(byte[] aucData, int nPos)
        {
            uint unValue = 0;

            unValue = aucData[nPos++];
            unValue = (unValue << 8) + aucData[nPos++];
            unValue = (unValue << 8) + aucData[nPos++];
            unValue = (unValue << 8) + aucData[nPos++];

            return unValue;
        }

        public static byte[] GetArrayFromInt(uint unValue)
        {
            byte[] aucData = new byte[4];

            aucData[0] = (byte)(unValue >> 24);
            aucData[1] = (byte)(unValue >> 16);
            aucData[2] = (byte)(unValue >> 8);
            aucData[3] = (byte)(unValue);

            return aucData;
        }
        /// <summary>
        /// Shifts in eight bytes from nPos, so the earliest byte ends up in the highest bits.
        /// </summary>
        public static ulong GetLongFromArray(byte[] aucData, int nPos)
        {
            int nI;
            ulong ulValue = 0;

            for (nI = 0; nI < 8; nI++)
            {
                ulValue = (ulValue <<8) + aucData[nPos++];
            }

            return ulValue;
        }

        /// <summary>
        /// Fills from the last index down, taking the low byte each round, which gives the
        /// big-endian layout GetLongFromArray reads.
        /// </summary>
        public static byte[] GetArrayFromLong(ulong ulValue)
        {
            int nI;
            byte[] aucData = new byte[8];

            for (nI = 7; nI >= 0; nI--)
            {
                aucData[nI] = (byte)(ulValue);
                ulValue = (ulValue>>8);
            }

            return aucData;
        }

        /// <summary>
        /// Reads fixed positions: year 0–3, month 5–6, day 8–9, hour 11–12, minute 14–15, second
        /// 17–18 and milliseconds 20–22. Separators only have to be non-digits. If any field gives
        /// -1, or the DateTime constructor throws for out-of-range values, it falls back to
        /// ParseExact with the de-DE culture. An exception from that fallback reaches the caller.
        /// </summary>
        public static DateTime StringToDateTime(string strDateTime)
        {
            int[] lData = new int[7];
            bool bValid = true;
            DateTime oDateTime;

            try
            {
                lData[0] = StringToDateTimePart(strDateTime, 0, 4);
                lData[1] = StringToDateTimePart(strDateTime, 5, 2);
                lData[2] = StringToDateTimePart(strDateTime, 8, 2);
                lData[3] = StringToDateTimePart(strDateTime, 11, 2);
                lData[4] = StringToDateTimePart(strDateTime, 14, 2);
                lData[5] = StringToDateTimePart(strDateTime, 17, 2);
                lData[6] = StringToDateTimePart(strDateTime, 20, 3);

                foreach (int n in lData)
                {
                    if (n < 0)
                    {
                        bValid = false; 
                    }
                }
                if (bValid)
                {
                    oDateTime = new DateTime(lData[0], lData[1], lData[2], lData[3], lData[4], lData[5], lData[6]);
                }
                else
                {
                    oDateTime = DateTime.ParseExact(strDateTime, "yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfo);
                }

            }
            catch
            {
                oDateTime = DateTime.ParseExact(strDateTime, "yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfo);
            }
            return oDateTime;
        }

        /// <summary>
        /// Returns the number in the field, or -1. When the string runs past the field, the next
        /// character must not be a digit, so a longer number is rejected rather than cut. For start
        /// 20, length 3 in a 24-character string this check is skipped (24 is not greater than 24),
        /// so only three of the four fraction digits are read.
        /// </summary>
        private static int StringToDateTimePart(string strDateTime, int nStart, int nLength)
        {
            try
            {
                string strValue;

                if (strDateTime.Length > nStart + nLength + 1 )
                {
                    strValue = strDateTime.Substring(nStart + nLength, 1);
                    if (strValue.All(char.IsDigit))
                    {
                        return -1; 
                    }
                }
                else if (strDateTime.Length < nStart + nLength)
                {
                    return -1;
                }

                strValue = strDateTime.Substring(nStart, nLength);
                if (strValue.All(char.IsDigit))
                {
                    return int.Parse(strValue);
                }
            }
            catch
            {
            }
            return -1;
        }

        /// <summary>
        /// Milliseconds are written as three digits plus a literal 0, giving the four digits "ffff"
        /// expects; 45 ms becomes "0450". The dots are literal, not culture-dependent.
        /// </summary>
        public static string DateTimeToString(DateTime oDateTime)
        {
            string str = String.Format("{0:yyyy}.{0:MM}.{0:dd} {0:HH}:{0:mm}:{0:ss} {1,3:D3}0", oDateTime, oDateTime.Millisecond);
            return str;
        }

        /// <summary>
        /// A null strInfo adds nothing. A non-null exception is appended after a line break with
        /// its full ToString text.
        /// </summary>
        public static void AddServerDebugLogEntry(Exception ex, string strInfo = null)
        {
            WriteStringToLogFile("Debug: " + strInfo + ((ex == null) ? "" : "\r\n" + ex));
        }

        /// <summary>
        /// Output goes to the Trace listeners, prefixed with the local time in DateTimeToString
        /// format.
        /// </summary>
        public static void WriteStringToLogFile(string strLogMessage)
        {
            TraceWriteLine(DateTimeToString(DateTime.Now) + " " + strLogMessage);
        }

		/// <summary>
		/// Returns at once and starts a new thread per call, so entries from several calls may
		/// appear in any order. CreateEventSource takes the source first and the log second, so
		/// entries go under source "ThyroWindowsService" into "Application". On success the message
		/// is traced twice, plain and timestamped. The outer catch covers thread start failures.
		/// </summary>
		public static void AddApplicationEventLogEntry(string strMessage, EventLogEntryType oEventLogEntryType)
        {
            try
            {
                ThreadStart op_starter = () =>
                {
                    try
                    {
                        string strEventLogName = "ThyroWindowsService";
                        string strSourceName = "Application";
                    
                        if (false == EventLog.SourceExists(strEventLogName))
                        {
                            if (false == s_bCreateSource)
                            {
				                EventLog.CreateEventSource(strEventLogName, strSourceName);
                                TraceWriteLine("CreatedEventSource " + strEventLogName);
                                s_bCreateSource = true;
				            }
			            }
                        using (EventLog oEventLog = new EventLog())
                        {
			                oEventLog.Source = strEventLogName;
			                oEventLog.WriteEntry(strMessage, oEventLogEntryType, 0);
                        }

			            TraceWriteLine(strMessage);

                        WriteStringToLogFile(strMessage);
                    }
                    catch (Exception oException)
                    {
                        TraceWriteLine("Helper.NewEventLogEntry Exception: " + oException.Message);
                        WriteStringToLogFile(strMessage);
                    }
                };
                Thread thread = new Thread(op_starter);
                thread.Name = "ServerApplicationLogThread";
                thread.Start();
            }
            catch (Exception oException)
            {
				TraceWriteLine("Helper.NewEventLogEntry Exception: " + oException.Message);
            }
        }

        public static void TraceWriteLine(string strMessage)
        {
            Trace.WriteLine(strMessage);
        }
    }
}
