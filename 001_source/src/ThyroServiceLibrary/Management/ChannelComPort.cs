/*
 * Implements Channel over a serial port. Open creates the port at the baud rate selected by
 * SwitchBaudRate, which walks the inherited m_anBaudRate and skips zero entries. SendTelegramNow
 * writes a frame and feeds the reply byte by byte into the Telegram parser until it finishes. It
 * counts failed exchanges and restarts the port through Restore once too many occur in a row.
 * CheckEraseDone scans bytes already waiting for the ERASE_DONE marker. Open, Close, IsOpen and
 * CheckEraseDone serialize on the inherited m_oLock.
 */
using System;
using System.IO.Ports;

using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management
{
    class ChannelComPort : Channel
    {
        /// <summary>
        /// Max number of errors before the port is restored
        /// </summary>
        const int MAX_ErrorCounter = 3;

        // serielle Schnittstelle
        private SerialPort m_oSerialPort;
        // Index der aktuellen Baudrate in m_anBaudRate
        private int m_nBaudRateIndex = 0;
        // Löschen des Flash beendet (Byte ERASE_DONE empfangen)
        private bool m_bEraseDone = false;

        /// <summary>
        /// Only the port information is stored here; the port itself is created in Open.
        /// </summary>
        public ChannelComPort(PortInformation oPortInformation)
        {
            m_oPortInformation = oPortInformation;
        }

        /// <summary>
        /// start: first baud rate, else the next one that is set
        /// </summary>
        /// <returns>false: no baud rate left</returns>
        internal override bool SwitchBaudRate(bool bStart)
        {
            // Example with rates [9600, 0, 19200] and index 0: a next request skips the 0 and
            // selects index 2. The request after that runs past the end and returns false, leaving
            // the index unchanged.
            int nIndex = bStart ? 0 : m_nBaudRateIndex + 1;
            while (nIndex < m_anBaudRate.Length && m_anBaudRate[nIndex] == 0)
            {
                nIndex++;
            }
            if (nIndex >= m_anBaudRate.Length)
            {
                return false;
            }
            m_nBaudRateIndex = nIndex;
            return true;
        }

        internal override ReturnCode Open()
        {
            // Success returns ComPort_IsOpen; an already open port gives ComPort_WasOpen, and a
            // stop request or an index past the rate table gives ComPort_CantOpen.
            ReturnCode oRC = ReturnCode.ComPort_IsOpen;
            lock (m_oLock)
            {
                if (m_oSerialPort != null)
                {
                    oRC = ReturnCode.ComPort_WasOpen;
                }
                else if (bStop || m_nBaudRateIndex >= m_anBaudRate.Length)
                {
                    oRC = ReturnCode.ComPort_CantOpen;
                }
                else
                {
                    try
                    {
                        m_oSerialPort = new SerialPort(m_strPortName, m_anBaudRate[m_nBaudRateIndex], Parity.None, 8, StopBits.One);
                        // A device that stays silent makes ReadByte throw after 800 ms, which
                        // SendTelegramNow counts as an error.
                        m_oSerialPort.ReadTimeout = 800;
                        m_oSerialPort.WriteTimeout = 400;
                        m_oSerialPort.Open();
                    }
                    catch (Exception oException)
                    {
                        TelegramLog.WriteError(m_strPortName, "Can't open");
                        Helper.AddServerDebugLogEntry(oException, null);
                        // Closes a port object that was created but failed to open, so IsOpen
                        // stays false; lock is re-entrant on the same thread, so calling Close
                        // inside m_oLock works.
                        Close();
                        oRC = ReturnCode.ComPort_CantOpen;
                    }
                }
            }
            return oRC;
        }

        internal override void Close()
        {
            lock (m_oLock)
            {
                if (m_oSerialPort != null)
                {
                    try
                    {
                        // Any exception from closing is only logged; the field is cleared either
                        // way.
                        m_oSerialPort.Close();
                    }
                    catch (Exception oException)
                    {
                        Helper.AddServerDebugLogEntry(oException, null);
                    }
                    m_oSerialPort = null;
                }
            }
        }

        internal override bool IsOpen()
        {
            lock (m_oLock)
            {
                return (m_oSerialPort != null);
            }
        }

        protected override void Restore()
        {
            // The counter is cleared first, so a failing reopen starts counting again from zero.
            // If Open fails, m_oSerialPort stays null and SendTelegramNow returns null from then
            // on.
            m_nErrorCounter = 0;
            Close();
            Open();
        }

        internal override bool CheckEraseDone()
        {
            lock (m_oLock)
            {
                try
                {
                    // Only bytes already buffered are read, and reading stops at the first
                    // ERASE_DONE; any bytes after it stay until the next DiscardInBuffer.
                    while (!m_bEraseDone && m_oSerialPort != null && m_oSerialPort.BytesToRead > 0)
                    {
                        m_bEraseDone = (m_oSerialPort.ReadByte() == GlobalConstant.ERASE_DONE);
                    }
                }
                catch (Exception oException)
                {
                    Helper.AddServerDebugLogEntry(oException, null);
                }
                bool bEraseDone = m_bEraseDone;
                // The flag is cleared after it is read, so each ERASE_DONE is reported to one call
                // only.
                m_bEraseDone = false;
                return bEraseDone;
            }
        }

        /// <summary>
        /// Send the telegram over the serial port now
        /// </summary>
        protected override Telegram SendTelegramNow(Telegram oTelegram)
        {
            if (m_oSerialPort == null)
            {
                return null;
            }
            try
            {
                // Drops stale bytes so the parser starts on the reply to this frame.
                m_oSerialPort.DiscardInBuffer();
                // The byte counter wraps from 255 to 0; Telegram rejects a reply whose CB differs
                // from this value.
                oTelegram.SetCB(++m_ucCB);
                byte[] aucBytes = oTelegram.GetOutput();
                m_oSerialPort.Write(aucBytes, 0, aucBytes.Length);
                TelegramLog.WriteOutput(m_strPortName, aucBytes);
                byte ucByte;
                do
                {
                    ucByte = (byte)m_oSerialPort.ReadByte();
                    TelegramLog.AddInput(m_strPortName, ucByte);
                }
                while (oTelegram.SetNewInput(ucByte));
                TelegramLog.WriteInput(m_strPortName);
                // GetStatus after a complete frame is the device's info byte, so a non-OK device
                // status also counts as a failure; an OK reply resets the run.
                m_nErrorCounter = (oTelegram.GetStatus() == ReturnCode.OK) ? 0 : m_nErrorCounter + 1;
            }
            catch (Exception oException)
            {
                TelegramLog.WriteInput(m_strPortName);
                TelegramLog.WriteError(m_strPortName, "Exception  " + oException.Message + "\n");
                m_nErrorCounter++;
            }
            // Example: three failures in a row leave the counter at 3, and a fourth makes it 4 and
            // triggers Restore.
            if (m_nErrorCounter > MAX_ErrorCounter)
            {
                TelegramLog.WriteError(m_strPortName, "Communikation (RestorePort)");
                Restore();
            }
            // The telegram is returned even after a failure; the caller reads the outcome from
            // GetStatus.
            return oTelegram;
        }
    }
}
