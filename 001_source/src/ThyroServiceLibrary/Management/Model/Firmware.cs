/*
 * Holds a monitor device's firmware description, filled from raw byte arrays: an ID, the address
 * and length of the ID, boot and program blocks, a state, and two build timestamps. Each setter
 * checks the array length first. On a wrong size it returns false and leaves its field as it was,
 * except SetFirmwareDateTimeBL, which resets its date first. Each setter writes its own fields
 * only, so they can be called in any order. The values are read back only through the get
 * properties.
 */
using System;
using System.CodeDom.Compiler;
using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Data;

/// @file 
/// @brief Enthält die Model-Klasse Firmware.

namespace ThyroServiceLibrary.Management.Model
{
    /// @brief Klasse für Firmware eines Monitorgeräts.
    /// @ingroup ThyroServiceLibrary
    public class Firmware
    {
        private UInt32 m_unFirmwareID;
        private UInt64 m_ulIDBlockAdr;
        private UInt32 m_unIDBlockLength;
        private UInt64 m_ulBootBlockAdr;
        private UInt32 m_unBootBlockLength;
        private UInt64 m_ulProgramBlockAdr;
        private UInt32 m_unProgramBlockLength;
        private FirmwareState m_oFirmwareState;
        /// <summary>
        /// Tick 0, which is DateTime.MinValue, marks a firmware date that was never set
        /// successfully.
        /// </summary>
        private DateTime m_oDateTime = new DateTime(0);
        /// <summary>
        /// Tick 0 only until the first call of SetFirmwareDateTimeBL, which replaces it with its
        /// fixed default even when it fails.
        /// </summary>
        private DateTime m_oDateTimeBL = new DateTime(0);

        /// @brief Get Property für @ref m_unFirmwareID.
        public UInt32 unFirmwareID
        {
            get
            {
                return m_unFirmwareID;
            }
        }

        /// @brief Get Property für @ref m_ulIDBlockAdr.
        public UInt64 ulIDBlockAdr
        {
            get
            {
                return m_ulIDBlockAdr;
            }
        }

        /// @brief Get Property für @ref m_unIDBlockLength.
        public UInt32 unIDBlockLength
        {
            get
            {
                return m_unIDBlockLength;
            }
        }

        /// @brief Get Property für @ref m_ulBootBlockAdr.
        public UInt64 ulBootBlockAdr
        {
            get
            {
                return m_ulBootBlockAdr;
            }
        }

        /// @brief Get Property für @ref m_unBootBlockLength.
        public UInt32 unBootBlockLength
        {
            get
            {
                return m_unBootBlockLength;
            }
        }

        /// @brief Get Property für @ref m_ulProgramBlockAdr.
        public UInt64 ulProgramBlockAdr
        {
            get
            {
                return m_ulProgramBlockAdr;
            }
        }

        /// @brief Get Property für @ref m_unProgramBlockLength.
        public UInt32 unProgramBlockLength
        {
            get
            {
                return m_unProgramBlockLength;
            }
        }

        /// @brief Get Property für @ref m_oFirmwareState.
        public FirmwareState oFirmwareState
        {
            get
            {
                return m_oFirmwareState;
            }
        }

        /// @brief Get Property für @ref m_oDateTime.
        public DateTime oDateTime
        {
            get
            {
                return m_oDateTime;
            }
        }

        /// @brief Get Property für @ref m_oDateTimeBL.
        public DateTime oDateTimeBL
        {
            get
            {
                return m_oDateTimeBL;
            }
        }

        /// @brief Standard Konstruktor.
        public Firmware()
        {
            //Initialize the ID to a dummy value
            m_unFirmwareID = 0xffffffff;
        }

        /// @brief Setzt die Firmware ID.
        public void SetId(UInt32 unID)
        {
            this.m_unFirmwareID = unID;
        }

        /// @brief Setzt den Firmware Structurblock.
        public bool SetFlashStruct(byte[] aucData)
        {
            if (aucData == null || aucData.Length != 36)
            {
                return false;
            }
            // The 36 bytes are three pairs of an 8-byte address and a 4-byte length, at offsets
            // 0/8, 12/20 and 24/32. The byte order is whatever the Helper readers use.
            m_ulIDBlockAdr = Helper.GetLongFromArray(aucData, 0);
            m_unIDBlockLength = Helper.GetIntFromArray(aucData, 8);
            m_ulBootBlockAdr = Helper.GetLongFromArray(aucData, 12);
            m_unBootBlockLength = Helper.GetIntFromArray(aucData, 20);
            m_ulProgramBlockAdr = Helper.GetLongFromArray(aucData, 24);
            m_unProgramBlockLength = Helper.GetIntFromArray(aucData, 32);
            return true;
        }

        /// @brief Setzt nächsten Status.
        public bool SetState(byte[] aucData)
        {
            if (aucData == null || aucData.Length != 4)
            {
                return false;
            }
            // Any 32-bit value is cast, so a value with no named FirmwareState member is stored as
            // it is.
            m_oFirmwareState = (FirmwareState)Helper.GetIntFromArray(aucData, 0);
            return true;
        }

        /// <summary>
        /// Reads an 8-byte timestamp: the year as two big-endian bytes, then month, day, hour,
        /// minute and second, then a count of 10 ms steps.
        /// </summary>
        public bool SetFirmwareDateTime(byte[] aucData)
        {
            if (aucData == null || aucData.Length != 8)
            {
                return false;
            }
            int year = (aucData[0] << 8) + aucData[1];
            // The lowest accepted year, 2000, is sent as 0x07 0xD0 (7*256+208).
            if (year < 2000 || year > 3000)
            {
                return false;
            }
            if (!(aucData[2] > 0 && aucData[2] <= 12))
            {
                return false;
            }
            if (!(aucData[3] > 0 && aucData[3] <= 31))
            {
                return false;
            }
            // The month and day tests only bound the ranges. A day past the end of its month, or
            // an hour, minute, second or millisecond value out of range, makes the constructor
            // throw; the catch then returns false and keeps the earlier value.
            try
            {
                // Byte 7 counts 10 ms steps, so 25 gives 250 ms, and anything above 99 reaches
                // 1000 ms and throws.
                m_oDateTime = new DateTime((aucData[0] << 8) + aucData[1], aucData[2], aucData[3], aucData[4], aucData[5], aucData[6], aucData[7] * 10);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a 4-byte date: the year as two big-endian bytes, then month and day, with no time
        /// part.
        /// </summary>
        public bool SetFirmwareDateTimeBL(byte[] aucData)
        {
            // The date is reset first, so every failed call leaves this default in place of an
            // earlier date, unlike SetFirmwareDateTime.
            m_oDateTimeBL = new DateTime(2000, 1, 1);
            if (aucData == null || aucData.Length != 4)
            {
                return false;
            }
            int year = (aucData[0] << 8) + aucData[1];
            if (year < 2000 || year > 3000)
            {
                return false;
            }
            if (!(aucData[2] > 0 && aucData[2] <= 12))
            {
                return false;
            }
            if (!(aucData[3] > 0 && aucData[3] <= 31))
            {
                return false;
            }
            try
            {
                m_oDateTimeBL = new DateTime((aucData[0] << 8) + aucData[1], aucData[2], aucData[3]);
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
