using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.ExternalController;

namespace ThyroWCFLibrary.FirmwareFile
{
    /// <summary>
    /// Word-based CRC. Bytes are packed big-endian into 32-bit words, and only complete words are
    /// folded into the CRC. m_unLength counts words, not bytes.
    /// </summary>
    class CRC32_Firmware
    {
        uint m_unCRC;
        uint m_unLength;
        uint m_unPart;
        int m_nPos;

        public void ResetCRC()
        {
            m_unCRC = 0xFFFFFFFF;
            m_unLength = 0;
            m_nPos = 0;
            m_unPart = 0;
        }
        public uint GetCRC()
        {
            return m_unCRC;
        }
        /// <summary>
        /// Starts from a fresh state, so earlier input is discarded. Reading past the array is
        /// padded with 0xFF for up to 3 bytes. With Length 10, nPosStart 0 and nLength 12, bytes 10
        /// and 11 become 0xFF. With nLength 14, index 13 is 10 + 3, so the call returns
        /// FirmwareError. An exception, for example from a null array or a negative start, yields
        /// FirmwareCRCException.
        /// </summary>
        public ReturnCode CalcCRC(byte[] aucData, int nPosStart, int nLength)
        {
            ResetCRC();
            try
            {
                for (int i = 0; i < nLength; i++)
                {
                    if (nPosStart + i < aucData.Length)
                        NextByte(aucData[nPosStart + i]);
                    else if (nPosStart + i >= aucData.Length + 3)
                    {
                        return ReturnCode.FirmwareError;
                    }
                    else
                        NextByte(0xFF);
                }
            }
            catch
            {
                return ReturnCode.FirmwareCRCException;
            }
            return ReturnCode.OK;
        }
        /// <summary>
        /// A value above 0xFF acts as a flush. It pads the pending partial word with 0xFF until it
        /// is complete.
        /// </summary>
        private void NextByte(uint unIn)
        {
            if (unIn > 0xFF)
            {
                while (m_nPos > 0)
                {
                    NextByte(0xFF);
                }
                return;
            }
            // Earlier bytes end up in the high bits. For 0x12, 0x34, 0x56, 0x78 the word is
            // 0x12345678.
            m_unPart = (m_unPart << 8) + unIn;
            m_nPos++;
            if (m_nPos > 3)
            {
                m_unCRC = Crc32Fast(m_unCRC, m_unPart);
                m_unLength++;
                m_nPos = 0;
                m_unPart = 0;
            }
        }
        public void NextInt(uint unIn)
        {
            m_unCRC = Crc32Fast(m_unCRC, unIn);
            m_unLength++;
        }
        public void NextLong(ulong ulIn)
        {
            // The high word goes first, so the order matches two NextInt calls.
            m_unCRC = Crc32Fast(m_unCRC, (uint)(ulIn >> 32));
            m_unLength++;
            m_unCRC = Crc32Fast(m_unCRC, (uint)(ulIn & 0xFFFFFFFF));
            m_unLength++;
        }

        /// <summary>
        /// Each step consumes the top 4 bits. Eight steps cover the whole 32-bit word. No final XOR
        /// is applied here.
        /// </summary>
        public uint Crc32Fast(uint unCrc, uint unData)
        {
            uint[] aunTblCRCFast = {
            0x00000000, 0x04c11db7, 0x09823b6e, 0x0d4326d9,
            0x130476dc, 0x17c56b6b, 0x1a864db2, 0x1e475005,
            0x2608edb8, 0x22c9f00f, 0x2f8ad6d6, 0x2b4bcb61,
            0x350c9b64, 0x31cd86d3, 0x3c8ea00a, 0x384fbdbd};

            unCrc ^= unData;
            unCrc = (unCrc << 4) ^ aunTblCRCFast[(unCrc >> 28)];
            unCrc = (unCrc << 4) ^ aunTblCRCFast[(unCrc >> 28)];
            unCrc = (unCrc << 4) ^ aunTblCRCFast[(unCrc >> 28)];
            unCrc = (unCrc << 4) ^ aunTblCRCFast[(unCrc >> 28)];
            unCrc = (unCrc << 4) ^ aunTblCRCFast[(unCrc >> 28)];
            unCrc = (unCrc << 4) ^ aunTblCRCFast[(unCrc >> 28)];
            unCrc = (unCrc << 4) ^ aunTblCRCFast[(unCrc >> 28)];
            unCrc = (unCrc << 4) ^ aunTblCRCFast[(unCrc >> 28)];
            return unCrc;
        }
    }
}
