/*
 * Parses a boot block from the start of a firmware image. It reads the length and CRC words,
 * checks a CRC-32 over the length bytes that follow them, then reads boot mode, date and time and
 * fills 32 FirmwareBlock records. SetData returns the first non-OK code it meets. Fields it has
 * not reached keep the zero or null values that ClearAll set.
 */
using System;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.FirmwareFile
{
    public class BootBlock
    {
        #region const
        /// <summary>
        /// Number of firmware block slots; SetData fills every one of them on success.
        /// </summary>
        public const int FIRMWARE_MAX = 32;
        #endregion //const

        #region variables
        internal UInt32 m_unBootBlockLength;
        internal UInt32 m_unBootBlockCRC;
        internal UInt32 m_unBootMode;
        internal UInt32 m_unBootBlockDate;
        internal UInt32 m_unBootBlockTime;
        internal DateTime m_oDateTime;
        internal FirmwareBlock[] m_aoFirmwareBlock;
        #endregion // variables

        #region constructor
        internal BootBlock()
        {
            this.ClearAll();
        }
        #endregion // constructor

        #region Methodes
        /// <summary>
        /// initialisieren des Bootblocks
        /// </summary>
        private void ClearAll()
        {
            this.m_unBootBlockLength = 0;
            this.m_unBootBlockCRC = 0;
            this.m_unBootMode = 0;
            this.m_unBootBlockDate = 0;
            this.m_unBootBlockTime = 0;
            // Leaves 32 null slots, so after a failed SetData every slot from the failing block on
            // is null.
            this.m_aoFirmwareBlock = new FirmwareBlock[FIRMWARE_MAX];
        }

        /// <summary>
        /// set the boot block data
        /// </summary>
        /// <param name="aucData">array with bootblock data</param>
        /// <returns>return code</returns>
        internal ReturnCode SetData(byte[] aucData, UInt64 ulAddressStart)
        {
            Int32 i;
            ReturnCode oReturnCode;
            CRC32_Firmware oCrc = new CRC32_Firmware();

            this.ClearAll();

            // Word 0 holds the length and word 1 the CRC. CalcCRC starts at word 2, so the CRC
            // word is not part of its own checksum.
            this.m_unBootBlockLength = Helper.GetIntFromArray(aucData, 0);              // Size of this data structure
            this.m_unBootBlockCRC    = Helper.GetIntFromArray(aucData, Helper.INT32_SIZE);    // This is the CRC-32 checksum over the subsequent data

            // Prüfsumme über Bootblock bilden und mit lBootBlockCRC vergleichen
            oReturnCode = oCrc.CalcCRC(aucData, 2 * Helper.INT32_SIZE, (Int32)m_unBootBlockLength);

            // Any error from the CRC routine is passed on unchanged, before any field after the
            // CRC is read.
            if (oReturnCode != ReturnCode.OK)
                return oReturnCode;

            // On a mismatch the mode, date, time and all firmware blocks stay cleared.
            if (oCrc.GetCRC() != m_unBootBlockCRC)
                return ReturnCode.FirmwareCRCBootBlock;

            this.m_unBootMode      = Helper.GetIntFromArray(aucData, 2 * Helper.INT32_SIZE);           // Boot configuration
            this.m_unBootBlockDate = Helper.GetIntFromArray(aucData, 3 * Helper.INT32_SIZE);           // Date in bootblock format: YYYY-MM-DD
            this.m_unBootBlockTime = Helper.GetIntFromArray(aucData, 4 * Helper.INT32_SIZE);           // Time in bootblock format: hh:mm:ss.mm

            // The date and time are built from raw bytes, not from the decoded words. The year is
            // the first two date bytes read high-byte first, then month and day follow. Hour,
            // minute and second come next, and the last time byte times 10 becomes milliseconds,
            // so a byte of 50 gives 500 ms. Out-of-range bytes make the DateTime constructor
            // throw, which is not caught here.
            this.m_oDateTime = new DateTime((aucData[(3 * Helper.INT32_SIZE)] << 8) +
                                                 aucData[(3 * Helper.INT32_SIZE) + 1],
                                                 aucData[(3 * Helper.INT32_SIZE) + 2],
                                                 aucData[(3 * Helper.INT32_SIZE) + 3],
                                                 aucData[(4 * Helper.INT32_SIZE)],
                                                 aucData[(4 * Helper.INT32_SIZE) + 1],
                                                 aucData[(4 * Helper.INT32_SIZE) + 2],
                                                 aucData[(4 * Helper.INT32_SIZE) + 3] * 10
                );
            // Parameters on firmware fragments
            for (i = 0; i < FIRMWARE_MAX; i++)
            {
                m_aoFirmwareBlock[i] = new FirmwareBlock();
                // Block i starts at word 16 + 16*i, so block 0 sits at 16 words and block 31 at
                // 512 words. With four-byte words this gives 64 header bytes plus 32*64 = 2048
                // block bytes, the sum used by lAddressBootblockEnd.
                oReturnCode = m_aoFirmwareBlock[i].SetData(aucData, (16 + (i * 4 * 4)) * Helper.INT32_SIZE, ulAddressStart);

                if (oReturnCode != ReturnCode.OK)
                    return oReturnCode;

            }
            return ReturnCode.OK;
        }
        #endregion // Methodes
    }
}
