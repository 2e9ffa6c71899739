/*
 * Static conversion and logging helpers. Integer packing is big-endian: the Get...FromArray
 * readers take the most significant byte first from nPos, and the GetArrayFrom... writers emit the
 * same order, so a value survives a round trip. DateTimeToString and StringToDateTime form a pair:
 * the text DateTimeToString writes is read back by fixed-position fields, with a culture-based
 * ParseExact as fallback. IsError classifies ReturnCode values, and AddApplicationEventLogEntry
 * writes to the Windows Application event log from a background thread.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using ThyroWCFLibrary.Alignment;
using ThyroWCFLibrary.Model;

namespace ThyroWCFLibrary.HelperClass
{
    public static class Helper
    {
        public const int INT32_SIZE = 4;
        /// <summary>
        /// Read only by the ParseExact fallback. In a custom format "/" stands for the culture's
        /// date separator, which for de-DE is ".", so "yyyy/MM/dd" matches the dotted dates
        /// DateTimeToString writes.
        /// </summary>
        static CultureInfo m_oCultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE");

        //--------------------------------------------------------------------------------------------
        // simple helper functions for all Applications
        //--------------------------------------------------------------------------------------------
        public static byte[] StringToByteArray(string str)
        {
            // ASCII encoding gives one byte per character, and characters above 127 become '?'.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }
        //--------------------------------------------------------------------------------------------
        public static string ByteArrayToString(byte[] arr)
        {
            // Only trailing NUL characters are stripped, so a zero-padded fixed-length field
            // decodes to its text; NULs in the middle stay.
            char[] charsToTrim = { (char)0 };
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetString(arr).TrimEnd(charsToTrim);
        }
        //--------------------------------------------------------------------------------------------
        public static ushort GetShortFromArray(byte[] aucData, int nPos)
        {
            // Reads two bytes at nPos, e.g. {0x12, 0x34} gives 0x1234. There is no bounds check,
            // so fewer than two bytes from nPos throws IndexOutOfRangeException, and the same
            // holds for the int and long readers.
            uint unResult = 0;
            unResult = aucData[nPos++];
            unResult = (unResult << 8) + aucData[nPos++];
            return (ushort)unResult;
        }
        //--------------------------------------------------------------------------------------------
        public static byte[] GetArrayFromShort(ushort usValue)
        {
            byte[] aucData = new byte[2] { (byte)(usValue >> 8), (byte)(usValue) };
            return aucData;
        }
        //--------------------------------------------------------------------------------------------
        public static uint GetIntFromArray(byte[] aucData, int nPos)
        {
            // Four bytes, most significant first, e.g. {0x00, 0x00, 0x01, 0x02} gives 258.
            uint unResult = 0;
            unResult = aucData[nPos++];
            unResult = (unResult << 8) + aucData[nPos++];
            unResult = (unResult << 8) + aucData[nPos++];
            unResult = (unResult << 8) + aucData[nPos++];
            return unResult;
        }
        //--------------------------------------------------------------------------------------------
        public static byte[] GetArrayFromInt(uint unValue)
        {
            byte[] aucData = new byte[4] { (byte)(unValue >> 24), (byte)(unValue >> 16), (byte)(unValue >> 8), (byte)(unValue) };
            return aucData;
        }
        //--------------------------------------------------------------------------------------------
        public static ulong GetLongFromArray(byte[] aucData, int nPos)
        {
            ulong ulResult = 0;
            for (int i = 0; i < 8; i++)
            {
                ulResult = (ulResult << 8) + aucData[nPos++];
            }
            return ulResult;
        }
        //--------------------------------------------------------------------------------------------
        public static byte[] GetArrayFromLong(ulong ulValue)
        {
            byte[] aucData = new byte[8];
            // Fills from the last index backwards with the lowest byte each time, giving the
            // most-significant-first layout GetLongFromArray reads.
            for (int i = 7; i >= 0; i--)
            {
                aucData[i] = (byte)ulValue;
                ulValue >>= 8;
            }
            return aucData;
        }
        //--------------------------------------------------------------------------------------------
        public static DateTime StringToDateTime(string strDateTime)
        {
            int[] anDateTime = new int[7];
            bool bDateOk = true;
            try
            {
                // Offsets match DateTimeToString: year 0–3, month 5–6, day 8–9, hour 11–12, minute
                // 14–15, second 17–18 and milliseconds 20–22. The separator characters between
                // them are not checked.
                anDateTime[0] = StringToDateTimePart(strDateTime, 0, 4);
                anDateTime[1] = StringToDateTimePart(strDateTime, 5, 2);
                anDateTime[2] = StringToDateTimePart(strDateTime, 8, 2);
                anDateTime[3] = StringToDateTimePart(strDateTime, 11, 2);
                anDateTime[4] = StringToDateTimePart(strDateTime, 14, 2);
                anDateTime[5] = StringToDateTimePart(strDateTime, 17, 2);
                // For the 24-character text DateTimeToString writes, this field ends one character
                // before the end. The digit after it is therefore not checked, and the fourth
                // fraction digit is ignored.
                anDateTime[6] = StringToDateTimePart(strDateTime, 20, 3);
                foreach (var numberParsed in anDateTime)
                {
                    if (numberParsed < 0)
                        bDateOk = false;
                }
                DateTime dateTime;
                if (bDateOk)
                {
                    // A part that is out of range, such as month 13, makes the constructor throw.
                    // The catch then falls through to ParseExact, as does any -1 field.
                    dateTime = new DateTime(anDateTime[0], anDateTime[1], anDateTime[2], anDateTime[3], anDateTime[4], anDateTime[5], anDateTime[6]);
                    return dateTime;
                }
            }
            catch
            {
            }
            // ParseExact throws FormatException if this also fails. A null string reaches it too,
            // because StringToDateTimePart turns the null into -1 values.
            return System.DateTime.ParseExact(strDateTime, "yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfo);
        }
        //--------------------------------------------------------------------------------------------
        private static int StringToDateTimePart(string strDateTime, int nStart, int nLength)
        {
            try
            {
                // If more text follows the field, the character right after it must not be a
                // digit. Otherwise the field is longer than expected, e.g. a five-digit year, and
                // -1 is returned.
                if (strDateTime.Length > nStart + nLength + 1)
                {
                    string strNumberParsed = strDateTime.Substring(nStart + nLength, 1);
                    if (strNumberParsed.All(char.IsDigit))
                    {
                        return -1;
                    }
                }
                else if (strDateTime.Length < nStart + nLength)
                {
                    return -1;                               
                }
                string strNumber = strDateTime.Substring(nStart, nLength);
                // The all-digit check guards int.Parse. Any exception, e.g. from a null string, is
                // swallowed and also reported as -1.
                if (strNumber.All(char.IsDigit))
                {
                    return int.Parse(strNumber);
                }
                return -1;
            }
            catch { }
            return -1;
        }
        //--------------------------------------------------------------------------------------------
        public static string DateTimeToString(DateTime oDateTime)
        {
            // Milliseconds are padded to three digits and followed by a literal 0, giving four
            // fraction digits, e.g. 7 ms becomes "0070". This is the form the "ffff" fallback in
            // StringToDateTime reads back.
            string strResult = string.Format("{0:yyyy}.{0:MM}.{0:dd} {0:HH}:{0:mm}:{0:ss} {1,3:D3}0", oDateTime, oDateTime.Millisecond);
            return strResult;
        }
        //--------------------------------------------------------------------------------------------
        public static string StringToResource(string strTemp)
        {
            string str = strTemp;
            char c;

            // Space, double quote, ! ? . , ; and / each become '_', and other characters are kept,
            // e.g. "Max. Temp/1" becomes "Max__Temp_1".
            char[] chArrayReplaceUnderscore = " \"!?.,;/".ToCharArray();
            for (int i = 0; i < chArrayReplaceUnderscore.Length; i++)
            {
                c = chArrayReplaceUnderscore[i];
                str = str.Replace(c, '_');
            }
            return str;
        }
        //--------------------------------------------------------------------------------------------
        public static void ConsoleWriteLine(string strMessage)
        {
            System.Diagnostics.Trace.WriteLine(strMessage);
        }
        //--------------------------------------------------------------------------------------------
        public static bool IsError(this ReturnCode oRC)
        {
            // ParameterNotChanged counts as success alongside OK. Every other code is an error,
            // including CommandStarted and CommandRunning.
            if ((oRC != ReturnCode.OK) && (oRC != ReturnCode.ParameterNotChanged))
                return true;
            else
                return false;
        }
        //--------------------------------------------------------------------------------------------
        static bool s_bCreateSource = false;
        /// <summary>
        /// Each call starts its own thread, so the caller never waits on the event log. Every
        /// exception, from starting the thread or from writing, is swallowed, so a failed entry is
        /// simply lost.
        /// </summary>
        public static void AddApplicationEventLogEntry(string strMessage, EventLogEntryType oEventLogEntryType)
        {
            try
            {
                ThreadStart threadDelegate = new ThreadStart(delegate
                {
                    try
                    {
                        string strSource = "ThyroWCFLibraryCom";
                        string strLogDestination = "Application";
                        if (EventLog.SourceExists(strSource) == false)
                        {
                            // This flag limits CreateEventSource to one successful call per
                            // process. It is set only after that call returns, so an attempt that
                            // throws is tried again with the next entry.
                            if (s_bCreateSource == false)
                            {
                                EventLog.CreateEventSource(strSource, strLogDestination);
                                s_bCreateSource = true;
                            }
                        }
                        using (EventLog eventLog = new EventLog { Source = strSource })
                        {
                            eventLog.WriteEntry(strMessage, oEventLogEntryType, 0);
                        }
                    }
                    catch
                    {
                    }
                });

                Thread mythread = new Thread(threadDelegate)
                {
                    Name = "ServerApplicationLogThread"
                };
                mythread.Start();
            }
            catch
            {
            }
        }
    }
}
