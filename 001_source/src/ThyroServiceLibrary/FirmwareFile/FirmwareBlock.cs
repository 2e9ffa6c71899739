using System;

namespace ThyroServiceLibrary.FirmwareFile
{
    public class FirmwareBlock
    {
        internal uint m_unFWID;
        internal uint m_unFlashLength;
        internal ulong m_ulFlashSourceAdr;
        internal ulong m_ulFlashDestimationAdr;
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
            m_ulFlashDestimationAdr = 0;
            m_unCRC = 0;
        }

        internal ThyroServiceLibrary.Data.ReturnCode SetData(byte[] aucData, int nPos, UInt64 ulAddressStart)
        {
            ThyroServiceLibrary.Data.ReturnCode nResult;
            CRC32_Firmware oCRC32_Frimware = new CRC32_Firmware();

            ClearAll();

            m_unFWID = ThyroServiceLibrary.HelperClass.Helper.GetIntFromArray(aucData, nPos);

            if (m_unFWID == UInt32.MaxValue)
            {
                return ThyroServiceLibrary.Data.ReturnCode.OK;
            }

            m_unFlashLength = ThyroServiceLibrary.HelperClass.Helper.GetIntFromArray(aucData, nPos + 4);
            m_ulFlashSourceAdr = ThyroServiceLibrary.HelperClass.Helper.GetLongFromArray(aucData, nPos + 8);
            m_ulFlashDestimationAdr = ThyroServiceLibrary.HelperClass.Helper.GetLongFromArray(aucData, nPos + 16);

            m_unCRC = ThyroServiceLibrary.HelperClass.Helper.GetIntFromArray(aucData, nPos + 24);

            nResult = oCRC32_Frimware.CalcCRC(aucData, (int)(m_ulFlashSourceAdr - ulAddressStart), (int)m_unFlashLength);

            if (nResult != ThyroServiceLibrary.Data.ReturnCode.OK)
            {
                return nResult;
            }

            if (oCRC32_Frimware.GetCRC() != m_unCRC)
            {
                return ThyroServiceLibrary.Data.ReturnCode.FirmwareCRCBootBlock;
            }

            return ThyroServiceLibrary.Data.ReturnCode.OK;
        }
    }
}
