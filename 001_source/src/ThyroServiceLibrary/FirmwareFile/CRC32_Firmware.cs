using System;
using ThyroServiceLibrary.Data;

/// @file 
/// @brief Enthält die Klasse CRC32_Firmware.

namespace ThyroServiceLibrary.FirmwareFile
{
    /// <summary>
    /// Klasse zur CRC32 Berechnung einer Firmware.
    /// </summary>
    internal class CRC32_Firmware
    {
        /// <summary>
        /// m_unPart collects up to four bytes, m_nPos counts them, and m_unLength counts the 32-bit
        /// words fed into m_unCRC.
        /// </summary>
        private UInt32 m_unCRC;
        private UInt32 m_unLength;
        private UInt32 m_unPart;
        private int m_nPos;

        /// <summary>
        /// Setzt CRC zurück.
        /// </summary>
        public void ResetCRC()
        {
            m_unCRC = 0xffffffff;
            m_unLength = 0;
            m_nPos = 0;
            m_unPart = 0;
        }

        /// <summary>
        /// Gibt CRC zurück.
        /// </summary>
        public UInt32 GetCRC()
        {
            return m_unCRC;
        }

        /// <summary>
        /// Berechnet die CRC der angebenen Bytes.
        /// </summary>
        /// <returns>ReturnCode</returns>
        public ReturnCode CalcCRC(byte[] aucData, int nPosStart, int nLength)
        {
            // Every call starts from a fresh state, unlike NextInt and NextLong, which continue
            // the running CRC.
            ResetCRC();
            try
            {
                for (int nIndex = 0; nIndex < nLength; nIndex++)
                {
                    if (nPosStart + nIndex < aucData.Length)
                    {
                        NextByte((UInt32)aucData[nPosStart + nIndex]);
                    }
                    else
                    {
                        // Up to three bytes past the end of the array are filled with 0xff, so a
                        // length rounded up to a full word still succeeds; a range reaching
                        // further returns FirmwareError.
                        if (nPosStart + nIndex < aucData.Length + 3)
                        {
                            NextByte(0xff);
                        }
                        else
                        {
                            return ReturnCode.FirmwareError;
                        }
                    }
                }
            }
            catch
            {
                // A negative nPosStart, or a null array with nLength above zero, ends here.
                return ReturnCode.FirmwareCRCException;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Eine Byte an Data-Part hängen.
        /// </summary>
        /// <param name="unIn">Byte</param>
        private void NextByte(UInt32 unIn)
        {
            // A value above 0xff is not data: it pads the current partial word with 0xff until
            // that word is fed in; with no partial word nothing happens.
            if (unIn > 0xff)
            {
                while (m_nPos > 0)
                {
                    NextByte(0xff);
                }
                return;
            }
            // Bytes enter most significant first: 0x12, 0x34, 0x56, 0x78 give the word 0x12345678.
            m_unPart = (m_unPart << 8) | unIn;
            m_nPos++;
            // Only complete words change the CRC; bytes of an unfinished word stay in m_unPart.
            if (m_nPos > 3)
            {
                //Hashfunktion bzw. spezielle CRC-Funktion
                m_unCRC = Crc32Fast(m_unCRC, m_unPart);
                m_unLength++;
                m_nPos = 0;
                m_unPart = 0;
            }
        }

        /// <summary>
        /// Eine U_INT32 in CRC einspeisen.
        /// </summary>
        public void NextInt(UInt32 unIn)
        {
            m_unCRC = Crc32Fast(m_unCRC, unIn);
            m_unLength++;
        }

        /// <summary>
        /// Eine U_INT64 in CRC einspeisen.
        /// </summary>
        public void NextLong(UInt64 ulIn)
        {
            // The high word goes in before the low word; swapping them changes the result.
            m_unCRC = Crc32Fast(m_unCRC, (UInt32)(ulIn >> 32));
            m_unLength++;
            m_unCRC = Crc32Fast(m_unCRC, (UInt32)(ulIn & 0xffffffff));
            m_unLength++;
        }

        /// <summary>
        /// CRC32-Berechnung mit 64 Byte Tabelle.
        /// </summary>
        public UInt32 Crc32Fast(UInt32 unCrc, UInt32 unData)
        {
            /* Eine 64 Byte Tabelle.
             * Die Tabelle der Hashwerte für die oberen 4 Bit.
             */
            UInt32[] aunHashHigh = 
            {
                0x00000000,     0x04c11db7,    0x09823b6e,     0x0d4326d9,
                0x130476dc,     0x17c56b6b,    0x1a864db2,     0x1e475005,
                0x2608edb8,     0x22c9f00f,    0x2f8ad6d6,     0x2b4bcb61,
                0x350c9b64,     0x31cd86d3,    0x3c8ea00a,     0x384fbdbd
            };

            unCrc ^= (unData);

            // Each step consumes the top four bits, so the index is always 0..15 within the
            // 16-entry table; eight steps cover all 32 bits.
            unCrc = (unCrc << 4) ^ aunHashHigh[unCrc >> 28];
            unCrc = (unCrc << 4) ^ aunHashHigh[unCrc >> 28];
            unCrc = (unCrc << 4) ^ aunHashHigh[unCrc >> 28];
            unCrc = (unCrc << 4) ^ aunHashHigh[unCrc >> 28];
            unCrc = (unCrc << 4) ^ aunHashHigh[unCrc >> 28];
            unCrc = (unCrc << 4) ^ aunHashHigh[unCrc >> 28];
            unCrc = (unCrc << 4) ^ aunHashHigh[unCrc >> 28];
            unCrc = (unCrc << 4) ^ aunHashHigh[unCrc >> 28];

            /* Gibt den berechneten Hashwert zurück */
            return unCrc;
        }
    }
}
