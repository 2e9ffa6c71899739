/*
 * Turns an Intel HEX text stream into one contiguous byte image in two passes. The first pass only
 * tracks record types and addresses to find the lowest start and the end of the data. The second
 * pass allocates a buffer prefilled with 0xFF and copies each data record into it at its offset
 * from the start address. CheckFirmware then validates the image against a Firmware description
 * and parses the BootBlock out of it. lAddressFirmwareStart and IsDateTimeSame read that boot
 * block, so they only make sense after CheckFirmware succeeds.
 */
using System;
using System.IO;

using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.Management.Model;

namespace ThyroServiceLibrary.FirmwareFile
{
    public class IntelHex
    {
        protected IntelHexLine m_oIntelHexLine = new IntelHexLine();
        protected BootBlock m_oBootBlock = new BootBlock();

        private StreamReader m_oStreamReader = null;
        private Stream m_oStream = null;

        /// <summary>
        /// Base address taken from the last type 04 record. The value -1 means no base is known
        /// yet, and data records are then rejected.
        /// </summary>
        protected Int64 m_lAddress = -1;
        protected Int64 m_lAddressStart = -1;
        /// <summary>
        /// Holds the address one past the last data byte. For example, a single 16-byte record at
        /// 0x10000 gives a start of 0x10000 and an end of 0x10010.
        /// </summary>
        protected Int64 m_lAddressEnd = -1;
        protected byte[] m_aucData = null;

        public Int64 lAddressStart { get { return m_lAddressStart; } }
        public Int64 lAddressEnd { get { return m_lAddressEnd; } }
        /// <summary>
        /// Pure arithmetic on the start address: start + 64 + 2048. For example, a start of 0x8000
        /// gives 0x8840.
        /// </summary>
        public Int64 lAddressBootblockEnd { get { return m_lAddressStart + (Int64)64 + (Int64)2 * (Int64)1024; } }
        /// <summary>
        /// Index 0 of the boot block's firmware blocks is only filled after CheckFirmware has
        /// called SetData.
        /// </summary>
        public Int64 lAddressFirmwareStart { get { return (Int64)m_oBootBlock.m_aoFirmwareBlock[0].m_ulFlashSourceAdr; } }

        protected void ClearAll()
        {
            m_lAddress = -1;
            m_lAddressStart = -1;
            m_lAddressEnd = -1;
            m_aucData = null;
        }

        public bool OpenStream(Stream oStream)
        {
            m_oStream = oStream;

            // A reader is created only when none exists. CloseStream resets it to null so that the
            // next OpenStream builds a new one.
            if (m_oStreamReader == null)
            {
                try
                {
                    m_oStreamReader = new StreamReader(m_oStream);
                }
                catch
                {
                    m_oStreamReader = null;
                    return false;
                }
            }

            return true;
        }

        public void CloseStream()
        {
            if (m_oStreamReader != null)
            {
                try
                {
                    m_oStreamReader.Close();
                }
                catch
                {
                }
                finally
                {
                    m_oStreamReader = null;
                }
            }
        }

        protected ReturnCode ReadAll()
        {
            // Stays FirmwareError if the stream has no lines, so an empty file never reports OK.
            ReturnCode eReturn = ReturnCode.FirmwareError;

            try
            {
                // Rewinds in case the stream was read before.
                m_oStream.Position = 0;

                while (m_oStreamReader.EndOfStream == false)
                {
                    eReturn = ReadNextLine();
                    if (eReturn != ReturnCode.OK)
                    {
                        break;
                    }

                    eReturn = AddAddressArea();
                    if (eReturn != ReturnCode.OK)
                    {
                        break;
                    }
                }

                if (eReturn == ReturnCode.OK)
                {
                    m_oStream.Position = 0;
                    // The first reader sits at the end and may still hold buffered text, so the
                    // second pass needs a new reader on the rewound stream.
                    m_oStreamReader = new StreamReader(m_oStream);
                    // Sized end minus start plus one. With the example above, that is 0x10010 -
                    // 0x10000 + 1 = 17 bytes.
                    m_aucData = new byte[m_lAddressEnd - m_lAddressStart + 1];
                    for (int i = 0; i < m_aucData.Length; i++)
                    {
                        // Any address range that no record covers keeps the value 0xFF.
                        m_aucData[i] = 0xFF;
                    }

                    while (m_oStreamReader.EndOfStream == false)
                    {
                        eReturn = ReadNextLine();
                        if (eReturn != ReturnCode.OK)
                        {
                            break;
                        }

                        eReturn = AddCode();
                        if (eReturn != ReturnCode.OK)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as a parse exception or an image too large to allocate, is
                // reported as FirmwareException.
                return ReturnCode.FirmwareException;
            }

            return eReturn;
        }

        /// <summary>
        /// Reads one line and lets IntelHexLine decode it. Without a reader it returns OK without
        /// reading anything. Any exception from reading or decoding becomes FirmwareException.
        /// </summary>
        ReturnCode ReadNextLine()
        {
            String strLine = "";

            ReturnCode eReturn;

            if (m_oStreamReader != null)
            {
                try
                {
                    strLine = m_oStreamReader.ReadLine();
                    eReturn = m_oIntelHexLine.SetNewLine(strLine);
                }
                catch
                {
                    eReturn = ReturnCode.FirmwareException;
                }
            }
            else
            {
                return ReturnCode.OK;
            }

            return eReturn;
        }

        /// <summary>
        /// lArryPos is an index into the image, not an absolute address. The method returns null
        /// when nothing has been loaded or the range runs past the end. For example, with a
        /// 100-byte image, position 90 with length 10 succeeds, and length 11 returns null.
        /// </summary>
        public byte[] GetFirmwarePart(Int64 lArryPos, int nLength)
        {
            byte[] aucValues = new byte[nLength];

            if ((m_aucData == null) || (m_aucData.Length < lArryPos + nLength))
            {
                return null;
            }

            for (int i = 0; i < nLength; i++)
            {
                aucValues[i] = m_aucData[lArryPos + i];
            }

            return aucValues;
        }

        public ReturnCode CheckFirmware(Firmware oFirmware)
        {
            // The boot block address in the description must equal the lowest address in the file.
            if ((Int64)oFirmware.ulBootBlockAdr != m_lAddressStart)
            {
                return ReturnCode.FirmwareLineAddress;
            }

            // Returns an error whenever the program block's end (address plus length) is not
            // greater than m_lAddressEnd.
            if (oFirmware.ulProgramBlockAdr + oFirmware.unProgramBlockLength <= (UInt64)m_lAddressEnd)
            {
                return ReturnCode.FirmwareLineAddress;
            }

            // Parses the boot block from the start of the image. Its result feeds the firmware ID
            // check below, lAddressFirmwareStart and IsDateTimeSame.
            ReturnCode eReturn = m_oBootBlock.SetData(m_aucData, (UInt64)m_lAddressStart);
            if (eReturn != ReturnCode.OK)
            {
                return eReturn;
            }

            // Only the ID of the first firmware block is compared.
            if (oFirmware.unFirmwareID != m_oBootBlock.m_aoFirmwareBlock[0].m_unFWID)
            {
                return ReturnCode.FirmwareIDWrong;
            }

            return ReturnCode.OK;
        }

        public bool IsDateTimeSame(Firmware oFirmware)
        {
            if (oFirmware.oDateTime == m_oBootBlock.m_oDateTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the first pass. A data record's absolute address is the type 04 base plus its
        /// 16-bit address part. For example, base 0x10000, part 0x0100 and 16 bytes give a start
        /// candidate of 0x10100 and an end candidate of 0x10110. Types 01 and 05 are ignored, and
        /// any other type, such as 02 or 03, fails with FirmwareLineTyp.
        /// </summary>
        protected ReturnCode AddAddressArea()
        {
            switch (m_oIntelHexLine.m_ucTyp)
            {
                case 0x00:		//Datenzeile
                    if (m_lAddress < 0)
                    {
                        return ReturnCode.FirmwareLineAddress;
                    }
                    Int64 lCheckStartAddress = m_lAddress + m_oIntelHexLine.m_nAdressePart;
                    if ((m_lAddressStart < 0) || (lCheckStartAddress < m_lAddressStart))
                    {
                        m_lAddressStart = lCheckStartAddress;
                    }
                    lCheckStartAddress += m_oIntelHexLine.m_ucByteCount;
                    // m_lAddressEnd starts at -1, so the first data record always sets it.
                    if (lCheckStartAddress > m_lAddressEnd)
                    {
                        m_lAddressEnd = lCheckStartAddress;
                    }
                    break;

                case 0x01:		//Dateiende
                case 0x05:		//Startadresse
                    break;

                case 0x04:		//m_lAddressStart Segment
                    m_lAddress = m_oIntelHexLine.m_lAdresseStart;
                    break;

                default:
                    return ReturnCode.FirmwareLineTyp;
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Handles the second pass. It uses the same address rules as AddAddressArea, but checks
        /// each record against the range found in the first pass and copies its bytes into
        /// m_aucData.
        /// </summary>
        protected ReturnCode AddCode()
        {
            Int64 lStartAddress;

            ReturnCode eReturn = ReturnCode.OK;

            switch (m_oIntelHexLine.m_ucTyp)
            {
                case 0x00:		//Datenzeile
                    if (m_lAddress < 0)
                    {
                        return ReturnCode.FirmwareLineAddress;
                    }
                    lStartAddress = m_lAddress + m_oIntelHexLine.m_nAdressePart;
                    if ((m_lAddressStart < 0) || (lStartAddress < m_lAddressStart))
                    {
                        return ReturnCode.FirmwareLineAddress;
                    }
                    if (lStartAddress + (Int64)m_oIntelHexLine.m_ucByteCount > m_lAddressEnd)
                    {
                        return ReturnCode.FirmwareLineAddress;
                    }
                    // Converts the absolute address into an index into the image buffer.
                    lStartAddress = lStartAddress - m_lAddressStart;
                    for (int i = 0; i < m_oIntelHexLine.m_ucByteCount; i++)
                    {
                        // An extra guard so that no write ever goes outside the buffer.
                        if (lStartAddress + i >= m_aucData.Length)
                        {
                            return ReturnCode.FirmwareLineAddress;
                        }
                        m_aucData[lStartAddress + i] = m_oIntelHexLine.m_aucDatenfeld[i];
                    }
                    break;

                case 0x01:		//Dateiende
                case 0x05:		//Startadresse
                    break;

                case 0x04:		//m_lAddressStart Segment
                    m_lAddress = m_oIntelHexLine.m_lAdresseStart;
                    break;

                default:
                    eReturn = ReturnCode.FirmwareLineTyp;
                    break;
            }

            return eReturn;
        }

    }
}
