/*
 * Parses Intel HEX text records one line at a time and reads flash block descriptors out of the
 * decoded firmware image. IntelHexLine.SetNewLine clears the previous state, checks the
 * characters, then decodes the record into byte count, address, type, data and checksum, and
 * returns the first failing ReturnCode. For an extended linear address record it also derives the
 * upper 16 address bits. FirmwareBlock.SetData reads one descriptor from a byte array at a given
 * position and verifies a CRC32 over the flash region that the descriptor points to.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.ThyroServiceReference;

namespace ThyroWCFLibrary
{
    namespace FirmwareFile
    {
        public class IntelHexLine
        {
            #region Variablen
            /// <summary>
            /// Byte count from the first decoded byte; it sets how many data bytes follow the
            /// 4-byte header.
            /// </summary>
            internal Byte m_ucByteCount;
            /// <summary>
            /// 16-bit record address built big-endian from decoded bytes 1 and 2, so bytes 0x12,
            /// 0x34 give 0x1234.
            /// </summary>
            internal int m_nAdressePart;
            /// <summary>
            /// Set only by type 4 records, where it holds the two data bytes shifted into the upper
            /// 16 bits of a 32-bit address.
            /// </summary>
            internal long m_lAdresseStart;

            /// <summary>
            /// ClearAll resets this to 0xFF, a value that the type switch in ParseLine does not
            /// accept.
            /// </summary>
            internal Byte m_ucTyp;
            internal Byte m_ucCRC;

            protected string m_strLine = "";

            /// <summary>
            /// ClearAll sets this to null, so after a line fails before decoding it stays null
            /// until ParseLine allocates it.
            /// </summary>
            internal byte[] m_aucDatenfeld = new byte[0];
            #endregion
            #region Konstruktoren
            internal IntelHexLine()
            {
            }
            #endregion
            #region Funktionen
            /// <summary>
            /// Resets all fields, then runs the character check and the parse in that order and
            /// returns the first non-OK code. After a failure, the fields may be partly filled.
            /// </summary>
            public ReturnCode SetNewLine(string strLine)
            {
                ReturnCode myReturnCode;
                // Clearing first keeps values from the previously parsed line from surviving a
                // failed parse.
                ClearAll();
                m_strLine = strLine;

                myReturnCode = CheckChars();
                if (myReturnCode != ReturnCode.OK)
                {
                    return myReturnCode;
                }
                myReturnCode = ParseLine();
                if (myReturnCode != ReturnCode.OK)
                {
                    return myReturnCode;
                }
                return ReturnCode.OK;
            }
            private ReturnCode CheckChars()
            {
                // The colon must be the first character; an empty line gives IndexOf -1 and is
                // reported as a missing colon.
                if (m_strLine.IndexOf(":") != 0)
                {
                    return ReturnCode.FirmwareLineNoColon;
                }
                // Searches from index 1, so any second colon anywhere in the line is rejected.
                if (m_strLine.IndexOf(":", 1) > 0)
                {
                    return ReturnCode.FirmwareLineToManyColon;
                }
                // Only hex digits and the colon are allowed, so whitespace such as a trailing
                // carriage return gives FirmwareLineWrongChar.
                if (Regex.IsMatch(m_strLine, @"^[a-fA-F0-9:]+$") == false)
                {
                    return ReturnCode.FirmwareLineWrongChar;
                }
                return ReturnCode.OK;
            }
            private void ClearAll()
            {
                m_strLine = "";
                m_ucByteCount = 0;
                m_nAdressePart = 0;
                m_lAdresseStart = 0;
                m_ucTyp = 0xFF;
                m_aucDatenfeld = null;
                m_ucCRC = 0x00;
            }
            private ReturnCode ParseLine()
            {
                char[] strLineArray = m_strLine.ToArray();
                int i;
                Byte myCRC;

                // A colon followed by whole hex pairs always has an odd length; an even length
                // means half a byte, e.g. ":00000001FF" is 11 characters and gives 5 bytes.
                if ((strLineArray.Length & 1) == 0)
                {
                    return ReturnCode.FirmwareLineLength;
                }

                // Skips the colon and converts each following character pair into one byte.
                Byte[] myStringAsByteArray = new Byte[(strLineArray.Length - 1) / 2];
                for (i = 0; i < myStringAsByteArray.Length; i++)
                {
                    myStringAsByteArray[i] = CharsToByte(strLineArray[1 + i * 2], strLineArray[2 + i * 2]);
                }
                // Needs at least count, two address bytes, type and checksum (5 bytes), plus as
                // many data bytes as the count byte announces. Bytes after the checksum are not
                // examined.
                if (myStringAsByteArray.Length < 5 || myStringAsByteArray.Length < 5 + myStringAsByteArray[0])
                {
                    return ReturnCode.FirmwareLineLength;
                }

                m_ucByteCount = myStringAsByteArray[0];
                m_nAdressePart = (myStringAsByteArray[1] << 8) + myStringAsByteArray[2];
                m_ucTyp = myStringAsByteArray[3];
                m_aucDatenfeld = new Byte[m_ucByteCount];
                for (i = 0; i < m_ucByteCount; i++)
                {
                    m_aucDatenfeld[i] = myStringAsByteArray[4 + i];
                }
                // After the loop i equals the byte count, so index 4 + count is the checksum byte.
                m_ucCRC = myStringAsByteArray[4 + i];

                // The checksum is the two's complement of the byte sum of all bytes before it,
                // modulo 256. For ":00000001FF" the sum is 0x01, and -0x01 as a byte is 0xFF,
                // which matches.
                myCRC = 0;
                for (i = 0; i < (4 + m_ucByteCount); i++)
                {
                    myCRC += myStringAsByteArray[i];
                }
                myCRC = (Byte)(-(myCRC));

                if (myCRC != m_ucCRC)
                {
                    return ReturnCode.FirmwareLineCRC;
                }

                // Only data (0), end (1), extended linear address (4) and start linear address (5)
                // records are accepted; any other type returns FirmwareLineTyp.
                switch (m_ucTyp)
                {
                    case 0://Datenblock
                        return ReturnCode.OK;
                    case 1://Ende
                        return ReturnCode.OK;
                    case 4://Erweiterte Lineare Adresse
                        if (m_ucByteCount != 2)
                        {
                            return ReturnCode.FirmwareLineLength;
                        }
                        if (m_nAdressePart != 0x0000)
                        {
                            return ReturnCode.FirmwareLineAddress;
                        }
                        // Data bytes 0x08, 0x00 give 0x0800, and the shift makes the start address
                        // 0x08000000.
                        m_lAdresseStart = (m_aucDatenfeld[0] << 8) + m_aucDatenfeld[1];
                        m_lAdresseStart <<= 16;
                        if (m_lAdresseStart < 0)
                        {
                            return ReturnCode.FirmwareLineAddress;
                        }
                        return ReturnCode.OK;
                    case 5://Start Linear Adresse
                        if (m_ucByteCount != 4)
                        {
                            return ReturnCode.FirmwareLineLength;
                        }
                        if (m_nAdressePart != 0x00)
                        {
                            return ReturnCode.FirmwareLineAddress;
                        }
                        return ReturnCode.OK;
                    default:
                        {
                            return ReturnCode.FirmwareLineTyp;
                        }
                }
            }
            /// <summary>
            /// Combines two hex characters and parses them, e.g. '3' and 'C' give 0x3C. CheckChars
            /// has already limited the line to hex digits.
            /// </summary>
            private Byte CharsToByte(char c1, char c2)
            {
                string strValue = c1.ToString() + c2;
                return Convert.ToByte(Int32.Parse(strValue, System.Globalization.NumberStyles.AllowHexSpecifier));
            }
            #endregion
        }

        /// <summary>
        /// Holds one flash block descriptor decoded from the firmware image and checks the block's
        /// CRC32 against the image data.
        /// </summary>
        public class FirmwareBlock
        {
            #region Variablen
            internal UInt32 m_unFWID;
            internal UInt32 m_unFlashLength;
            internal UInt64 m_ulFlashSourceAdr;
            internal UInt64 m_ulFlashDestinationAdr;
            internal UInt32 m_unCRC;
            #endregion
            #region Konstruktoren
            internal FirmwareBlock()
            {
                ClearAll();
            }
            #endregion
            #region Funktionen
            private void ClearAll()
            {
                // An ID of 0xFFFFFFFF marks an empty descriptor. SetData stops at it with OK and
                // leaves the other fields at zero.
                m_unFWID = 0xFFFFFFFF;
                m_unFlashLength = 0x00;
                m_ulFlashSourceAdr = 0x00;
                m_ulFlashDestinationAdr = 0x00;
                m_unCRC = 0x00;
            }
            /// <summary>
            /// Reads the ID at nPos, length at +4, source address at +8, destination address at +16
            /// and CRC at +24. Then it computes the CRC32 over the source region inside aucData.
            /// ulAddressStart is the address that aucData[0] corresponds to.
            /// </summary>
            internal ReturnCode SetData(Byte[] aucData, int nPos, UInt64 ulAddressStart)
            {
                ReturnCode oRC;
                CRC32_Firmware oCRC32 = new CRC32_Firmware();
                
                ClearAll();

                m_unFWID = Helper.GetIntFromArray(aucData, nPos);
                if (m_unFWID == 0xFFFFFFFF)
                {
                    return ReturnCode.OK;
                }
                m_unFlashLength = Helper.GetIntFromArray(aucData, nPos + 4);
                m_ulFlashSourceAdr = Helper.GetLongFromArray(aucData, nPos + 8);
                m_ulFlashDestinationAdr = Helper.GetLongFromArray(aucData, nPos + 16);
                m_unCRC = Helper.GetIntFromArray(aucData, nPos + 24);
                
                // The source address is absolute, so subtracting the image start gives the array
                // index. For example, start 0x08000000 and source 0x08004000 give offset 0x4000. A
                // failure code from CalcCRC is passed on unchanged.
                oRC = oCRC32.CalcCRC(aucData, (int)(m_ulFlashSourceAdr - ulAddressStart), (int)m_unFlashLength);
                if (oRC != ReturnCode.OK)
                {
                    return oRC;
                }
                // A computed CRC that differs from the stored one is reported as
                // FirmwareCRCBootBlock.
                if (oCRC32.GetCRC() != m_unCRC)
                {
                    return ReturnCode.FirmwareCRCBootBlock;
                }

                return ReturnCode.OK;
            }
            #endregion
        }
    }
}
