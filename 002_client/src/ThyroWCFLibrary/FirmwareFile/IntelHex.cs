/*
 * Loads an Intel HEX firmware file from a stream into one contiguous byte image and reads its boot
 * block. After OpenStream, ReadAll makes two passes. The first tracks the lowest start and highest
 * end address of all data records, using extended linear address records as the base. The second
 * rewinds, allocates a buffer filled with 0xff, and copies each record to its address minus the
 * start. CheckFirmware and GetFirmwareInfo parse the boot block from the start of that image, and
 * GetFirmwarePart copies slices of it. m_lAddress and m_oIntelHexLine carry state from one line to
 * the next.
 */
using System;
using System.IO;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.FirmwareFile
{
    public class IntelHex
    {
        #region Declaration
        /// <summary>
        /// Created once by OpenStream; ReadAll replaces it for its second pass.
        /// </summary>
        StreamReader m_oStreamReader;
        Stream m_oStream;
        #endregion // Declaration

        #region variables

        protected IntelHexLine m_oIntelHexLine = new IntelHexLine();
        protected BootBlock m_oBootBlock = new BootBlock();
        protected byte[] m_aucData;

        /// <summary>
        /// A value of -1 means not set; while m_lAddress is -1, data records are rejected.
        /// </summary>
        protected Int64 m_lAddress = -1;
        protected Int64 m_lAddressStart = -1;                                                      // Anfangsadresse
        /// <summary>
        /// Exclusive end, one past the last data byte.
        /// </summary>
        protected Int64 m_lAddressEnd = -1;                                                        // Endadresse+1
        #endregion // variables

        #region properties
        /// <summary>
        /// Start Addresse im Code für Boot-Block
        /// </summary>
        public Int64 lAddressStart { get { return m_lAddressStart; } }

        /// <summary>
        /// End Addresse im Code
        /// </summary>
        public Int64 lAddressEnd { get { return m_lAddressEnd; } }

        /// <summary>
        /// End Addresse des Boot-Blocks
        /// </summary>
        public Int64 lAddressBootblockEnd { get { return (m_lAddressStart + 64 + 2048); } }

        /// <summary>
        /// Start Addresse im Code für Fimware-Bloecke
        /// </summary>
        public Int64 lAddressFirmwareStart { get { return ((long)m_oBootBlock.m_aoFirmwareBlock[0].m_ulFlashSourceAdr); } }

        #endregion // properties

        #region functions
        /// <summary>
        /// Resets the addresses and drops the image; the stream, reader and boot block are kept.
        /// </summary>
        protected void ClearAll()
        {
            m_lAddress = -1;
            m_lAddressStart = -1;
            m_lAddressEnd = -1;
            m_aucData = null;
        }

        /// <summary>
        /// A reader is only created when none exists, so CloseStream must run before a new stream
        /// for the reader to read from it. Only a failing StreamReader constructor returns false.
        /// </summary>
        public bool OpenStream(Stream oStream)
        {
            this.m_oStream = oStream;

            if (this.m_oStreamReader == null)
            {
                try
                {
                    this.m_oStreamReader = new StreamReader(m_oStream);
                }
                catch
                {
                    this.m_oStreamReader = null;
                    return false;
                }
            }
            return true;
        }

        public void CloseStream()
        {
            // Quelldatei schliessen
            if (m_oStreamReader != null)
            {
                try
                {
                    // Closing the StreamReader also closes the underlying stream. Errors are
                    // swallowed, and the reader is cleared either way.
                    this.m_oStreamReader.Close();
                }
                catch
                {
                }

                this.m_oStreamReader = null;
            }
        }

        /// <summary>
        /// Einlesen der Bootblockdaten
        /// </summary>
        /// <returns></returns>
        protected ReturnCode ReadAll()
        {
            UInt64 i;
            // Starts as FirmwareError, so an empty stream returns that error and no buffer is
            // allocated.
            ReturnCode oReturnCode = ReturnCode.FirmwareError;

            try
            {
                // Quelldatei lesen um Anfangs und Endadresse zu finden
                this.m_oStream.Position = 0;
                while (!m_oStreamReader.EndOfStream)
                {
                    oReturnCode = ReadNextLine();
                    if (oReturnCode != ReturnCode.OK)
                        break;

                    oReturnCode = AddAddressArea();
                    if (oReturnCode != ReturnCode.OK)
                        break;
                }

                // The copy pass runs only if every line of the address pass was OK, so the start
                // and end are final before allocation.
                if (oReturnCode == ReturnCode.OK)
                {
                    // allocate buffer
                    this.m_oStream.Position = 0;
                    // A new reader is needed because the old one has already buffered data, and
                    // resetting Position alone does not clear that buffer.
                    this.m_oStreamReader = new StreamReader(m_oStream);
                    // Bytes that no record covers stay 0xff.
                    m_aucData = new byte[m_lAddressEnd - m_lAddressStart + 1];

                    // fill buffer with 0xff
                    for (i = 0; i < (UInt64)m_aucData.Length; i++)
                        m_aucData[i] = 0xff;

                    // Quelldatei lesen und in array schreiben
                    while (!m_oStreamReader.EndOfStream)
                    {
                        oReturnCode = ReadNextLine();
                        if (oReturnCode != ReturnCode.OK)
                            break;

                        oReturnCode = AddCode();
                        if (oReturnCode != ReturnCode.OK)
                            break;

                    }
                }
            }
            catch
            {
                // Any exception, including a failed allocation or a null reader, turns into
                // FirmwareException.
                return ReturnCode.FirmwareException;
            }

            return oReturnCode;
        }

        /// <summary>
        /// Einlesen einer Zeile
        /// </summary>
        /// <returns></returns>
        private ReturnCode ReadNextLine()
        {
            String strLine = "";

            // Without a reader nothing is read and OK is returned, so m_oIntelHexLine still holds
            // the previous line.
            if (m_oStreamReader != null)
            {
                try
                {
                    strLine = m_oStreamReader.ReadLine();
                    return m_oIntelHexLine.SetNewLine(strLine);
                }
                catch
                {
                    return ReturnCode.FirmwareException;
                }
            }
            else
                return (ReturnCode.OK);
        }

        /// <summary>
        /// lArryPos is an index into the image, that is an address minus lAddressStart, not an
        /// absolute address. For example, 0x40 with length 16 copies bytes 64..79. If there is no
        /// image or the range runs past the image, null is returned.
        /// </summary>
        public byte[] GetFirmwarePart(Int64 lArryPos, Int32 nLength)
        {
            byte[] aucData = new byte[nLength];

            if (m_aucData == null || m_aucData.Length < (lArryPos + nLength))       // Datensatz zur gesuchten Adresse gefunden?
                return null;                                                        // Ende -> Datensatz unbekannt

            for (Int32 i = 0; i < nLength; i++)
                aucData[i] = m_aucData[lArryPos + i];

            return aucData;

        }

        /// <summary>
        /// check if the Firmware is suitable for the device
        /// </summary>
        /// <param name="oFirmware"></param>
        /// <returns></returns>
        public ReturnCode CheckFirmware(Firmware oFirmware)
        {
            ReturnCode oReturnCode;

            // The first byte of the image must lie at the boot block address the device expects.
            if ((UInt64)(this.m_lAddressStart) != oFirmware.ulBootBlockAdr)
                return ReturnCode.FirmwareLineAddress;

            // The file is rejected unless its exclusive end lies below the device's program block
            // address plus length.
            if (oFirmware.ulProgramBlockAdr + oFirmware.unProgramBlockLength <= (UInt64)this.m_lAddressEnd)
                return ReturnCode.FirmwareLineAddress;

            // The boot block is parsed here, which also sets the date and time that IsDateTimeSame
            // compares.
            oReturnCode = m_oBootBlock.SetData(this.m_aucData, (ulong)m_lAddressStart);
            if (oReturnCode != ReturnCode.OK)
                return oReturnCode;

            // Only the first firmware block's ID is compared with the device's ID.
            if (oFirmware.unFirmwareID != m_oBootBlock.m_aoFirmwareBlock[0].m_unFWID)
                return ReturnCode.FirmwareIDWrong;

            return ReturnCode.OK;
        }

        public bool IsDateTimeSame(Firmware oFirmware)
        {
            // Before a boot block has been parsed, m_oDateTime holds default(DateTime), because
            // ClearAll does not set it.
            if (m_oBootBlock.m_oDateTime == oFirmware.oDateTime)
                return true;

            return false;
        }

        /// <summary>
        /// First pass: widens the address range and does not store data.
        /// </summary>
        protected ReturnCode AddAddressArea()
        {
            Int64 lAdrEnde;

            switch (m_oIntelHexLine.m_ucTyp)
            {
                // Datensatz?
                case 0:         // line with code
                    if (m_lAddress < 0)              // Ist Adresse am Zeilenanfang vorhanden?
                        return ReturnCode.FirmwareLineAddress;
                    else
                    {
                        // For example, base 0x08000000 plus a line address part of 0x10 with 16
                        // bytes gives start candidate 0x08000010 and end 0x08000020.
                        lAdrEnde = m_lAddress + (Int64)m_oIntelHexLine.m_nAdressePart;

                        if (m_lAddressStart < 0 || lAdrEnde < m_lAddressStart)
                            m_lAddressStart = lAdrEnde;

                        lAdrEnde += m_oIntelHexLine.m_ucByteCount;  // Endadresse

                        if (lAdrEnde > m_lAddressEnd)
                            m_lAddressEnd = lAdrEnde;

                        return (ReturnCode.OK);
                    }

                // Erweiterte lineare Adresse?           
                case 4:
                    // The line's m_lAdresseStart becomes the base for the data records that
                    // follow.
                    m_lAddress = m_oIntelHexLine.m_lAdresseStart;
                    return (ReturnCode.OK);

                // In C# the position of default in the switch has no effect. Record types 2 and 3,
                // extended segment and start segment address, fall here and are rejected.
                default:
                    return ReturnCode.FirmwareLineTyp;

                // End Of File / Startadresse?
                case 1:
                case 5:
                    return ReturnCode.OK;

            }
        }

        /// <summary>
        /// Second pass: rechecks each record against the range from the first pass, then copies its
        /// bytes into the image.
        /// </summary>
        protected ReturnCode AddCode()
        {
            Int32 i;
            Int64 lAdrEnde, lAdrDateiArray;

            switch (m_oIntelHexLine.m_ucTyp)
            {
                // Datensatz?
                case 0:         // line with code
                    if (m_lAddress < 0)              // Ist Adresse am Zeilenanfang vorhanden?
                        return ReturnCode.FirmwareLineAddress;

                    lAdrDateiArray = m_lAddress + (Int64)m_oIntelHexLine.m_nAdressePart;

                    if (m_lAddressStart < 0 || lAdrDateiArray < m_lAddressStart)
                        return ReturnCode.FirmwareLineAddress;

                    lAdrEnde = lAdrDateiArray + m_oIntelHexLine.m_ucByteCount; // Endadresse

                    if (lAdrEnde > m_lAddressEnd)
                        return ReturnCode.FirmwareLineAddress;

                    // Converts the absolute address into an image index.
                    lAdrDateiArray -= m_lAddressStart;

                    for (i = 0; i < m_oIntelHexLine.m_ucByteCount; i++)
                    {
                        // Guards the buffer even though the end check above has already passed.
                        if ((lAdrDateiArray + i) >= m_aucData.Length)
                            return ReturnCode.FirmwareLineAddress;

                        m_aucData[lAdrDateiArray + i] = m_oIntelHexLine.m_aucDatenfeld[i];
                    }

                    return (ReturnCode.OK);

                // Erweiterte lineare Adresse?           
                case 4:
                    m_lAddress = m_oIntelHexLine.m_lAdresseStart;
                    return(ReturnCode.OK);

                default:
                    return ReturnCode.FirmwareLineTyp;

                // End Of File / Startadresse?
                case 1:
                case 5: 
                    return (ReturnCode.OK);

            }
        }

        /// <summary>
        /// get information from the firmware
        /// </summary>
        /// <returns></returns>
        internal Firmware GetFirmwareInfo()
        {
            // Parses the boot block again and sets the program block length to UInt32.MaxValue.
            // Any failure or exception, such as a missing image or an invalid date, gives null.
            ReturnCode oReturnCode;
            Firmware oFirmware = new Firmware();

            try
            {
                oReturnCode = m_oBootBlock.SetData(this.m_aucData, (ulong)m_lAddressStart);
                if (oReturnCode != ReturnCode.OK)
                    return null;

                oFirmware.SetFirmwareID(m_oBootBlock.m_aoFirmwareBlock[0].m_unFWID);
                oFirmware.SetBootBlock((UInt64)this.m_lAddressStart, m_oBootBlock.m_unBootBlockLength);
                // The program start is the flash source address of the first firmware block.
                oFirmware.SetProgramBlock((UInt64)this.lAddressFirmwareStart, UInt32.MaxValue);
                oFirmware.SetDateTime(this.m_oBootBlock.m_oDateTime);
            }
            catch
            {
                return null;
            }

            return oFirmware;
        }
        #endregion // Methodes
    }
}
