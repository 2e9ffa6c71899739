/*
 * Serves client requests on one opened port. Each request becomes a Telegram sent through the
 * inherited SendTelegram. GetReturnCode turns the reply into a ReturnCode and also checks the
 * reply length where one is fixed. Successful writes and function codes update the cached model
 * under m_oLockData and report the change through m_oInform with the port name. Command sequences
 * are sent once and then polled while the device reports them as started or running.
 */
using System;
using System.Threading;

using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Management.Model;

namespace ThyroServiceLibrary.Management
{
    /// @brief Ein geöffneter Port mit den Aufträgen der Clients.
    internal class PortService : PortReadCyclic
    {
        public PortService(PortInformation oPortInformation)
        {
            InitChannel(oPortInformation);
        }

        #region public
        /// @brief Die folgenden Telegramme gehen an die neue Adresse (Adressbyte des Rahmens).
        internal ReturnCode ChangeAddress(Link oLink, byte ucNewAddress)
        {
            // Only the stored frame address changes, so later telegrams from this port carry the
            // new address byte; nothing is sent here and OK is returned.
            m_ucAddress = ucNewAddress;
            return ReturnCode.OK;
        }

        internal ReturnReadParam ReadParam(Link oLink)
        {
            ReturnReadParam oReturnReadParam = new ReturnReadParam();
            Telegram oTelegram = SendTelegram(new Telegram(FC.READ_PAR_VALUE_ONE, oLink));
            // A single value must come back as exactly four data bytes; any other length yields
            // DataLength even when the device reported OK.
            ReturnCode oRC = GetReturnCode(oTelegram, 4);
            oReturnReadParam.m_unRC = (uint)oRC;
            if (ReturnCode.OK == oRC)
            {
                oReturnReadParam.m_ulValue = Helper.GetIntFromArray(oTelegram.GetDataIn(), 0);
                Param oParam = GetParam(oLink);
                if (null != oParam)
                {
                    // With a cached parameter, the raw value is passed through CheckSigned;
                    // without one, the raw value is returned unchanged.
                    oReturnReadParam.m_ulValue = oParam.CheckSigned(oReturnReadParam.m_ulValue);
                }
            }
            return oReturnReadParam;
        }

        internal ReturnReadParamAssembly ReadParamAssembly(Link oLink)
        {
            ReturnReadParamAssembly oReturnReadParamAssembly = new ReturnReadParamAssembly();
            Telegram oTelegram = SendTelegram(new Telegram(FC.READ_PAR_VALUE_ALL, oLink));
            ReturnCode oRC = GetReturnCode(oTelegram, -1);
            byte[] aucData = (ReturnCode.OK == oRC) ? oTelegram.GetDataIn() : null;
            // The reply is a count byte followed by five bytes per parameter: the ID, then the
            // value bytes. For a count of 3, the data must be 1 + 3*5 = 16 bytes, with IDs at
            // offsets 1, 6 and 11 and values starting at 2, 7 and 12. An empty reply or any other
            // length becomes DataLength.
            if ((null != aucData) && ((aucData.Length < 1) || (aucData.Length != 1 + aucData[0] * 5)))
            {
                oRC = ReturnCode.DataLength;
            }
            oReturnReadParamAssembly.m_unRC = (uint)oRC;
            if (ReturnCode.OK == oRC)
            {
                int nCount = aucData[0];
                oReturnReadParamAssembly.m_aucParamID = new byte[nCount];
                oReturnReadParamAssembly.m_aulValue = new ulong[nCount];
                for (int i = 0; i < nCount; i++)
                {
                    oReturnReadParamAssembly.m_aucParamID[i] = aucData[1 + i * 5];
                    oReturnReadParamAssembly.m_aulValue[i] = Helper.GetIntFromArray(aucData, 2 + i * 5);
                }
            }
            return oReturnReadParamAssembly;
        }

        internal ReturnCode WriteParam(Link oLink, ulong ulValue)
        {
            // Only the low 32 bits of the value are sent.
            byte[] aucData = Helper.GetArrayFromInt((uint)ulValue);
            Telegram oTelegram = SendTelegram(new Telegram(FC.WRITE_PAR_VALUE_ONE, oLink, (ushort)aucData.Length, aucData));
            ReturnCode oRC = GetReturnCode(oTelegram, -1);
            if (ReturnCode.OK == oRC)
            {
                lock (m_oLockData)
                {
                    Param oParam = GetParam(oLink);
                    // The cache is updated and clients are informed only when the written value,
                    // after CheckSigned, differs from the cached one. Rewriting the same value
                    // therefore sends no notification.
                    if ((null != oParam) && (oParam.ulValue != oParam.CheckSigned(ulValue)))
                    {
                        oParam.ValueChanged(ulValue);
                        m_oInform.InformParamChanged(m_strPortName, oParam);
                    }
                }
            }
            return oRC;
        }

        internal ReturnCode SendFunctionCode(Link oLink, FC oFC)
        {
            Telegram oTelegram = SendTelegram(new Telegram(oFC, oLink));
            ReturnCode oRC = GetReturnCode(oTelegram, -1);
            if (ReturnCode.OK == oRC)
            {
                m_oInform.InformSendFunction(m_strPortName, oLink, oFC);
                // After a successful data-logger delete, the cached entries are cleared too, so
                // clients stop showing entries the device no longer has.
                if (FC.DELETE_DL == oFC)
                {
                    lock (m_oLockData)
                    {
                        SubDevice oSubDevice = GetSubDevice(oLink);
                        if ((null != oSubDevice) && (null != oSubDevice.oDataLogger))
                        {
                            oSubDevice.oDataLogger.ClearEntrys();
                            m_oInform.InformClearDataloggerEntrys(m_strPortName, oSubDevice.oLink);
                        }
                    }
                }
            }
            return oRC;
        }

        /// @brief Befehlsfolge senden und ihren Status abfragen, bis sie beendet ist.
        internal ReturnCode SendCommandSequence(byte[] aucCS)
        {
            Telegram oTelegram = SendTelegram(new Telegram(FC.COMMAND_SEQUENCE, (ushort)aucCS.Length, aucCS));
            ReturnCode oRC = GetReturnCode(oTelegram, -1);
            // Polls at most 50 times, 100 ms apart, which is about five seconds. If the sequence
            // is still running after that, the last CommandStarted or CommandRunning code is
            // returned.
            for (int nLoop = 0; (nLoop < 50) && ((ReturnCode.CommandStarted == oRC) || (ReturnCode.CommandRunning == oRC)); nLoop++)
            {
                Thread.Sleep(100);
                oTelegram = SendTelegram(new Telegram(FC.READ_COMMAND_STATUS));
                oRC = GetReturnCode(oTelegram, -1);
            }
            return oRC;
        }
        #endregion

        #region private
        /// @brief Status einer Antwort, mit Prüfung der Datenlänge (-1 = beliebig).
        private ReturnCode GetReturnCode(Telegram oTelegram, int nDataLength)
        {
            if (null == oTelegram)
            {
                return ReturnCode.ComPort_NotOpen;
            }
            ReturnCode oRC = oTelegram.GetStatus();
            // The length is checked only for an OK reply and a length of 0 or more; -1 accepts any
            // length.
            if ((ReturnCode.OK == oRC) && (0 <= nDataLength) && (oTelegram.GetDataIn().Length != nDataLength))
            {
                return ReturnCode.DataLength;
            }
            return oRC;
        }
        #endregion
    }
}
