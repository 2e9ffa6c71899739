/*
 * Parses one Intel HEX record, given as text, into its byte count, 16-bit address part, record
 * type, data bytes and checksum, and for type 4 records it also derives the upper address bits.
 * SetNewLine is the entry point: it clears all fields, then runs the character check and, only if
 * that passes, the byte-level parse. It returns the first ReturnCode that is not OK. The parsed
 * values stay in the internal fields for reading after the call. After a failed call they hold
 * whatever the parse reached, and the data field may still be null.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ThyroServiceLibrary.Data;

/// @file 
/// @brief Enthält die Klasse IntelHexLine.

namespace ThyroServiceLibrary.FirmwareFile
{
    /// <summary>
    /// Klasse für eine Zeile einer Intel-HEX-Datei.
    /// </summary>
    public class IntelHexLine
    {
        internal byte m_ucByteCount;
        internal int m_nAdressePart;
        /// <summary>
        /// Set only for type 4 records, to the two data bytes shifted left by 16; every other
        /// record type leaves it 0.
        /// </summary>
        internal long m_lAdresseStart;
        internal byte m_ucTyp;
        internal byte m_ucCRC;
        protected string m_strLine = "";
        internal byte[] m_aucDatenfeld = new byte[0];

        /// <summary>
        /// Konstruktor.
        /// </summary>
        internal IntelHexLine()
        {
        }

        /// <summary>
        /// Setzt eine neue Zeile und wertet sie aus.
        /// </summary>
        /// <param name="strLine">Zeile der Intel-HEX-Datei</param>
        /// <returns>ReturnCode</returns>
        public ReturnCode SetNewLine(string strLine)
        {
            ClearAll();
            m_strLine = strLine;
            ReturnCode oReturnCode = CheckChars();
            if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }
            oReturnCode = ParseLine();
            if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Prüft die Zeichen der Zeile.
        /// </summary>
        /// <returns>ReturnCode</returns>
        private ReturnCode CheckChars()
        {
            // The first colon must be at index 0, so an empty line, which gives -1, also fails
            // here.
            if (m_strLine.IndexOf(":") != 0)
            {
                return ReturnCode.FirmwareLineNoColon;
            }
            // Searching from index 1 finds any colon after the leading one.
            if (m_strLine.IndexOf(":", 1) > 0)
            {
                return ReturnCode.FirmwareLineToManyColon;
            }
            // Once the colons are checked, only hex digits of either case are left as allowed
            // characters.
            if (!Regex.IsMatch(m_strLine, "^[a-fA-F0-9:]+$"))
            {
                return ReturnCode.FirmwareLineWrongChar;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Setzt alle Felder zurück.
        /// </summary>
        private void ClearAll()
        {
            m_strLine = "";
            m_ucByteCount = 0;
            m_nAdressePart = 0;
            m_lAdresseStart = 0;
            // 0xff is not an accepted record type, so a line that fails before the type is read
            // keeps a type that matches no record.
            m_ucTyp = 0xff;
            // Stays null rather than empty until ParseLine allocates it from the byte count, so
            // code that reads it after a failed SetNewLine must expect null.
            m_aucDatenfeld = null;
            m_ucCRC = 0;
        }

        /// <summary>
        /// Zerlegt die Zeile in ihre Felder und prüft die Prüfsumme.
        /// </summary>
        /// <returns>ReturnCode</returns>
        private ReturnCode ParseLine()
        {
            int nIndex;
            byte ucSum;
            char[] acLine = m_strLine.ToArray();
            // A valid line is one colon plus whole hex pairs, which makes its length odd; an even
            // length means half a byte is left over.
            if ((acLine.Length & 1) == 0)
            {
                return ReturnCode.FirmwareLineLength;
            }
            // The leading colon is dropped from the count; for example, ":00000001FF" has 11
            // characters and gives 5 bytes.
            byte[] aucLine = new byte[(acLine.Length - 1) / 2];
            for (nIndex = 0; nIndex < aucLine.Length; nIndex++)
            {
                aucLine[nIndex] = CharsToByte(acLine[1 + nIndex * 2], acLine[2 + nIndex * 2]);
            }
            // Five bytes are fixed (count, two address bytes, type and checksum), and the count
            // byte adds its data bytes on top. The first test keeps aucLine[0] from being read on
            // a line that is too short.
            if (aucLine.Length < 5 || aucLine.Length < 5 + aucLine[0])
            {
                return ReturnCode.FirmwareLineLength;
            }
            m_ucByteCount = aucLine[0];
            // The address is big-endian: the first byte is the high byte.
            m_nAdressePart = (aucLine[1] << 8) + aucLine[2];
            m_ucTyp = aucLine[3];
            m_aucDatenfeld = new byte[m_ucByteCount];
            for (nIndex = 0; nIndex < m_ucByteCount; nIndex++)
            {
                m_aucDatenfeld[nIndex] = aucLine[4 + nIndex];
            }
            // After the copy loop, nIndex equals the byte count, so this reads the byte right
            // after the data, which is the checksum.
            m_ucCRC = aucLine[4 + nIndex];
            ucSum = 0;
            for (nIndex = 0; nIndex < 4 + m_ucByteCount; nIndex++)
            {
                ucSum += aucLine[nIndex];
            }
            // The checksum is the two's complement of the mod-256 sum of count, address, type and
            // data. For ":00000001FF" the sum is 1, and (byte)-1 is 0xFF, which matches.
            ucSum = (byte)(-ucSum);
            if (ucSum != m_ucCRC)
            {
                return ReturnCode.FirmwareLineCRC;
            }
            switch (m_ucTyp)
            {
                // Data records and end-of-file records need no further checks.
                case 0:
                case 1:
                    return ReturnCode.OK;

                // An extended linear address record needs exactly two data bytes and an address
                // field of 0. For example, ":020000040800F2" has data 08 00 and gives a start of
                // 0x08000000.
                case 4:
                    if (m_ucByteCount != 2)
                    {
                        return ReturnCode.FirmwareLineLength;
                    }
                    if (m_nAdressePart != 0)
                    {
                        return ReturnCode.FirmwareLineAddress;
                    }
                    m_lAdresseStart = (((long)m_aucDatenfeld[0] << 8) + m_aucDatenfeld[1]) << 16;
                    if (m_lAdresseStart < 0)
                    {
                        return ReturnCode.FirmwareLineAddress;
                    }
                    return ReturnCode.OK;

                // A start linear address record needs four data bytes and an address field of 0;
                // its value is kept only in the data field.
                case 5:
                    if (m_ucByteCount != 4)
                    {
                        return ReturnCode.FirmwareLineLength;
                    }
                    if (m_nAdressePart != 0)
                    {
                        return ReturnCode.FirmwareLineAddress;
                    }
                    return ReturnCode.OK;

                // Every other type, including 2 and 3, is rejected.
                default:
                    return ReturnCode.FirmwareLineTyp;
            }
        }

        /// <summary>
        /// Wandelt zwei Hex-Zeichen in ein Byte.
        /// </summary>
        private byte CharsToByte(char c1, char c2)
        {
            // CheckChars has already limited the characters to hex digits, so Convert only
            // receives valid hex here.
            string strHex = c1.ToString() + c2;
            return (byte)Convert.ToInt32(strHex, 16);
        }
    }
}
