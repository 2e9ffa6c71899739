/*
 * Reads one block descriptor out of a firmware image and checks the CRC of the flash region it
 * describes. SetData resets all fields, reads the ID, length, source and destination addresses and
 * stored CRC at fixed offsets from nPos, then compares the stored CRC with one that CRC32_Firmware
 * computes over the described bytes.
 */
using System;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.HelperClass;

namespace ThyroServiceLibrary.FirmwareFile
{
    public class FirmwareBlock
    {
        internal uint m_unFWID;
        internal uint m_unFlashLength;
        internal ulong m_ulFlashSourceAdr;
        internal ulong m_ulFlashDestinationAdr;
        internal uint m_unCRC;

        internal FirmwareBlock()
        {
            ClearAll();
        }

        private void ClearAll()
        {
            m_unFWID = UInt32.MaxValue;
            m_unFlashLength = 0;
            m_ulFlashSourceAdr = 0;
            m_ulFlashDestinationAdr = 0;
            m_unCRC = 0;
        }

        internal ReturnCode SetData(byte[] aucData, int nPos, UInt64 ulAddressStart)
        {
            ReturnCode oRC;
            CRC32_Firmware oCRC32_Firmware = new CRC32_Firmware();

            ClearAll();

            m_unFWID = Helper.GetIntFromArray(aucData, nPos);

            // An ID of UInt32.MaxValue marks an unused slot: it is accepted with no CRC check, and
            // the other fields stay zero from ClearAll.
            if (m_unFWID == UInt32.MaxValue)
            {
                return ReturnCode.OK;
            }

            m_unFlashLength = Helper.GetIntFromArray(aucData, nPos + 4);
            m_ulFlashSourceAdr = Helper.GetLongFromArray(aucData, nPos + 8);
            m_ulFlashDestinationAdr = Helper.GetLongFromArray(aucData, nPos + 16);

            m_unCRC = Helper.GetIntFromArray(aucData, nPos + 24);

            // The source address is absolute, so subtracting ulAddressStart gives the array index;
            // source 0x08004000 with start 0x08000000 checks bytes from index 0x4000.
            oRC = oCRC32_Firmware.CalcCRC(aucData, (int)(m_ulFlashSourceAdr - ulAddressStart), (int)m_unFlashLength);

            if (oRC != ReturnCode.OK)
            {
                return oRC;
            }

            if (oCRC32_Firmware.GetCRC() != m_unCRC)
            {
                return ReturnCode.FirmwareCRCBootBlock;
            }

            return ReturnCode.OK;
        }
    }
}
