using System;
using System.Text;

using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.HelperClass;

/// @file
/// @brief Enthält die Klasse Telegram.
///
/// Rahmen (alle Mehrbytewerte big-endian):
///   Anfrage: Start 0xF0 | Reserve 0x00 | Address | CB | FC | Link (5 Byte, 255 = nicht gesetzt) | Data_Length (2 Byte) | Data | CRC | Stop 0x0F
///   Antwort: Start 0xF0 | Reserve      | Address | CB | Data_Length (2 Byte) | Data | Info (Status des Geräts) | CRC | Stop 0x0F
/// Ohne Link werden alle fünf Linkbytes mit 255 gesendet (das ganze Gerät).
/// CRC: XOR aller Bytes von Reserve bis einschließlich des letzten Bytes vor dem CRC.
/// Die Antwort muss das CB der Anfrage tragen, Data_Length höchstens MAX_DATA_LENGTH.

namespace ThyroServiceLibrary.Management
{
    /// @brief Ein Telegramm an ein Gerät und seine Antwort.
    internal class Telegram
    {
        #region fields
        /// Größte erlaubte Datenlänge einer Antwort (eine Parameterstruktur mit 255 Parametern braucht 6391 Byte)
        public const int MAX_DATA_LENGTH = 8192;

        private FC m_oFC;
        private Link m_oLink;
        private byte[] m_aucDataOut;
        private byte m_ucCB;
        /// Adressbyte des Rahmens
        internal byte ucAddress;

        /// Zähler der Versuche
        public int nRetryCounter = 0;
        /// Maximale Anzahl der Versuche
        public int nRetryCounterMax = 3;

        private TELEGRAM_POS_IN m_oPosIn;
        private ReturnCode m_oStatus;
        private int m_nLengthBytes;
        private int m_nLengthIn;
        private int m_nPosIn;
        private byte[] m_aucDataIn;
        private byte m_ucInfo;
        private byte m_ucCRC;
        #endregion

        #region constructors
        public Telegram(FC oFC)
            : this(oFC, new Link(), 0, null)
        {
        }

        public Telegram(FC oFC, Link oLink)
            : this(oFC, oLink, 0, null)
        {
        }

        public Telegram(FC oFC, ushort usLength, byte[] aucData)
            : this(oFC, new Link(), usLength, aucData)
        {
        }

        public Telegram(FC oFC, Link oLink, ushort usLength, byte[] aucData)
        {
            m_oFC = oFC;
            m_oLink = new Link(oLink);
            m_aucDataOut = new byte[usLength];
            if (aucData != null)
            {
                Array.Copy(aucData, m_aucDataOut, Math.Min(usLength, aucData.Length));
            }
            ResetInput();
        }
        #endregion

        #region output
        internal void SetCB(byte ucCB)
        {
            m_ucCB = ucCB;
        }

        internal byte[] GetOutput()
        {
            byte[] aucOut = new byte[12 + m_aucDataOut.Length + 2];
            int nPos = 0;
            aucOut[nPos++] = GlobalConstant.START_CONDITION;
            aucOut[nPos++] = 0;
            aucOut[nPos++] = ucAddress;
            aucOut[nPos++] = m_ucCB;
            aucOut[nPos++] = (byte)m_oFC;
            m_oLink.GetArray().CopyTo(aucOut, nPos);
            nPos += 5;
            Helper.GetArrayFromShort((ushort)m_aucDataOut.Length).CopyTo(aucOut, nPos);
            nPos += 2;
            m_aucDataOut.CopyTo(aucOut, nPos);
            nPos += m_aucDataOut.Length;
            byte ucCRC = 0;
            for (int i = 1; i < nPos; i++)
            {
                ucCRC ^= aucOut[i];
            }
            aucOut[nPos++] = ucCRC;
            aucOut[nPos] = GlobalConstant.STOP_CONDITION;
            return aucOut;
        }
        #endregion

        #region input
        /// @brief Neuer Versuch: Antwort verwerfen, Versuch zählen.
        internal void ClearTelegram()
        {
            nRetryCounter++;
            ResetInput();
        }

        private void ResetInput()
        {
            m_oPosIn = TELEGRAM_POS_IN.Start;
            m_oStatus = ReturnCode.Telegram_Error;
            m_nLengthBytes = 0;
            m_nLengthIn = 0;
            m_nPosIn = 0;
            m_aucDataIn = null;
            m_ucInfo = 0;
            m_ucCRC = 0;
        }

        private bool SetError(ReturnCode oReturnCode)
        {
            m_oStatus = oReturnCode;
            m_oPosIn = TELEGRAM_POS_IN.Error;
            return false;
        }

        /// @brief Nimmt ein empfangenes Byte auf.
        /// @return true, solange weitere Bytes erwartet werden
        internal bool SetNewInput(byte ucIn)
        {
            switch (m_oPosIn)
            {
                case TELEGRAM_POS_IN.Start:
                    if (ucIn != GlobalConstant.START_CONDITION)
                    {
                        return SetError(ReturnCode.Telegram_NoStart);
                    }
                    m_ucCRC = 0;
                    m_oPosIn = TELEGRAM_POS_IN.Reserve;
                    return true;
                case TELEGRAM_POS_IN.Reserve:
                    m_oPosIn = TELEGRAM_POS_IN.Address;
                    break;
                case TELEGRAM_POS_IN.Address:
                    m_oPosIn = TELEGRAM_POS_IN.CB;
                    break;
                case TELEGRAM_POS_IN.CB:
                    if (ucIn != m_ucCB)
                    {
                        return SetError(ReturnCode.Telegram_WrongCB);
                    }
                    m_oPosIn = TELEGRAM_POS_IN.Data_Length;
                    break;
                case TELEGRAM_POS_IN.Data_Length:
                    m_nLengthIn = (m_nLengthIn << 8) + ucIn;
                    if (++m_nLengthBytes == 2)
                    {
                        if (m_nLengthIn > MAX_DATA_LENGTH)
                        {
                            return SetError(ReturnCode.Telegram_Length);
                        }
                        m_aucDataIn = new byte[m_nLengthIn];
                        m_oPosIn = (m_nLengthIn > 0) ? TELEGRAM_POS_IN.Data : TELEGRAM_POS_IN.Info;
                    }
                    break;
                case TELEGRAM_POS_IN.Data:
                    m_aucDataIn[m_nPosIn++] = ucIn;
                    if (m_nPosIn == m_nLengthIn)
                    {
                        m_oPosIn = TELEGRAM_POS_IN.Info;
                    }
                    break;
                case TELEGRAM_POS_IN.Info:
                    m_ucInfo = ucIn;
                    m_oPosIn = TELEGRAM_POS_IN.CRC;
                    break;
                case TELEGRAM_POS_IN.CRC:
                    if (ucIn != m_ucCRC)
                    {
                        return SetError(ReturnCode.Telegram_CRC);
                    }
                    m_oPosIn = TELEGRAM_POS_IN.Stop;
                    return true;
                case TELEGRAM_POS_IN.Stop:
                    if (ucIn != GlobalConstant.STOP_CONDITION)
                    {
                        return SetError(ReturnCode.Telegram_NoStop);
                    }
                    m_oPosIn = TELEGRAM_POS_IN.End;
                    m_oStatus = (ReturnCode)m_ucInfo;
                    return false;
                default:
                    return false;
            }
            m_ucCRC ^= ucIn;
            return true;
        }

        /// @brief Status der Antwort: OK, Status des Geräts oder Rahmenfehler.
        internal ReturnCode GetStatus()
        {
            return m_oStatus;
        }

        /// @brief Daten der Antwort, null solange keine vollständige Antwort vorliegt.
        internal byte[] GetDataIn()
        {
            if (m_oPosIn != TELEGRAM_POS_IN.End)
            {
                return null;
            }
            return m_aucDataIn;
        }

        internal string GetDebugInfo()
        {
            StringBuilder oStringBuilder = new StringBuilder();
            oStringBuilder.AppendFormat("FC={0} Link={1} CB={2} Retry={3}/{4} Status={5}",
                m_oFC, m_oLink.GetString(), m_ucCB, nRetryCounter, nRetryCounterMax, m_oStatus);
            return oStringBuilder.ToString();
        }
        #endregion
    }
}
