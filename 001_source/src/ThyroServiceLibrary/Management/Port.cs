/*
 * Wraps one communication channel and runs device detection, request/reply exchange and model
 * lookups over it. InitChannel picks the channel type from the port information, and Start probes
 * each baud rate through CheckConnection and TryConnect until a device answers. On success Start
 * keeps or creates a Device model and starts a cyclic reader on this port. Telegram traffic,
 * opening, closing and erase checks share m_oLockChannel, so exchanges from different threads
 * never interleave. The Read helpers send one function code each through SendTelegram and return
 * null on any failed or malformed reply.
 */
using System;
using System.Net;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.Distribution;
using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Management.Model;

namespace ThyroServiceLibrary.Management {
    class Port {
        /// <summary>
        /// Serializes every use of m_oChannel and every change to m_oThreadReadCyclic; m_oLockData
        /// separately guards the notifications in InformAll.
        /// </summary>
        private object m_oLockChannel = new object();
        /// <summary>
        /// Assigned only by InitChannel; the properties below read through it, so they throw
        /// NullReferenceException if InitChannel has not run.
        /// </summary>
        private Channel m_oChannel;
        private ThreadReadCyclic m_oThreadReadCyclic;
        /// <summary>
        /// Stays null until the first successful Start and is then reused on later restarts, so the
        /// model survives a Stop/Start cycle.
        /// </summary>
        internal Device m_oDevice;
        internal Inform m_oInform = new Inform();

        public string m_strPortName { get { return m_oChannel.m_strPortName; } }
        public int[] m_anBaudRate { get { return m_oChannel.m_anBaudRate; } }
        public string m_strDeviceID { get { return m_oChannel.m_strDeviceID; } }
        public IPAddress m_oIPAddress { get { return m_oChannel.m_oIPAddress; } }
        public bool bVirtual { get { return m_oChannel.bVirtual; } }

        protected object m_oLockData = new object();
        /// <summary>
        /// Written into every outgoing telegram by SendTelegram; defaults to 0.
        /// </summary>
        protected byte m_ucAddress = 0;

        public Port() {
        }
        /// <summary>
        /// Checks run in a fixed order: an IP address wins, then a first sub-device other than 255
        /// selects a virtual channel, then a name containing "COM" in any case selects a serial
        /// port. Example: no IP, 255, name "com3" gives ChannelComPort. Null information, or a name
        /// without "COM", gives a plain Channel.
        /// </summary>
        protected void InitChannel(PortInformation oPortInformation) {
            if (null == oPortInformation) {
                m_oChannel = new Channel();
                return;
            }

            if (null != oPortInformation.m_oIPAddress) {
                m_oChannel = new ChannelEthernet(oPortInformation);
                return;
            }
            else if (255 != oPortInformation.m_ucFirstSubDevice) {
                m_oChannel = new ChannelVirtual(oPortInformation);
                return;
            }
            else if (oPortInformation.m_strPortName.ToUpper().Contains("COM")) {
                // Only this branch closes a previous channel before replacing it; the other
                // branches overwrite m_oChannel without closing it.
                if (null != m_oChannel) {
                    m_oChannel.Close();
                    m_oChannel = null;
                }
                m_oChannel = new ChannelComPort(oPortInformation);
                return;
            }
            m_oChannel = new Channel();
        }
        internal ReturnCode Start() {
            lock (m_oLockChannel) {
                TelegramLog.WriteString(m_strPortName, "--- Port started ---", true);
                // An already open channel returns at once, so no probing is done and no second
                // reader thread is created.
                if (m_oChannel.IsOpen()) {
                    return ReturnCode.ComPort_WasOpen;
                }
                ReturnCode oReturnCode = CheckConnection();
                if (ReturnCode.ComPort_IsOpen == oReturnCode) {
                    // Both branches create a fresh reader thread and flag a structure change; only
                    // the first builds the Device, with an empty InfoDevice.
                    if (null == m_oDevice) {
                        m_oDevice = new Device(new InfoDevice(), m_strPortName);
                        // The cast requires this instance to be a PortService at runtime,
                        // otherwise it throws InvalidCastException.
                        m_oThreadReadCyclic = new ThreadReadCyclic((PortService)this);
                        m_oDevice.oDeviceChangeState = ChangeState.Struct;
                    }
                    else {
                        m_oThreadReadCyclic = new ThreadReadCyclic((PortService)this);
                        m_oDevice.oDeviceChangeState = ChangeState.Struct;
                    }
                }
                else {
                    // Stop takes m_oLockChannel again; C# locks are reentrant on the same thread,
                    // so this does not deadlock.
                    Stop();
                }
                return oReturnCode;
            }
        }

        /// <summary>
        /// SwitchBaudRate is called with true before the first attempt and with false between
        /// attempts. Example: with three rates where only the third answers, TryConnect runs three
        /// times. When SwitchBaudRate returns false, the last failing code is returned.
        /// </summary>
        private ReturnCode CheckConnection() {
            m_oChannel.SwitchBaudRate(true);
            ReturnCode oReturnCode = TryConnect();
            while (ReturnCode.ComPort_IsOpen != oReturnCode) {
                if (!m_oChannel.SwitchBaudRate(false)) {
                    return oReturnCode;
                }
                oReturnCode = TryConnect();
            }
            return oReturnCode;
        }

        internal ReturnCode TryConnect() {
            // Closing first makes each attempt start from a fresh open, even when a previous
            // attempt left the channel open.
            m_oChannel.Close();
            ReturnCode oReturnCode = m_oChannel.Open();
            if (ReturnCode.ComPort_IsOpen == oReturnCode) {
                byte[] abDeviceNumber = ReadDeviceNumber(new Link());
                // A device counts as found if it returns a device number or reports boot mode, so
                // a device in boot mode can still be connected. Otherwise the open result is
                // replaced by a device-mismatch code while the channel stays open.
                if ((null == abDeviceNumber) && !(IsFirmwareInBootMode())) {
                    oReturnCode = ReturnCode.ComPort_DeviceIsNotFromLANNEREL;
                }
            }
            return oReturnCode;
        }

        internal void Stop() {
            // Called before taking the lock, so it does not wait for a telegram exchange that
            // holds m_oLockChannel.
            m_oChannel.Stop();
            lock (m_oLockChannel) {
                if (null != m_oThreadReadCyclic) {
                    // The reader is only signalled to end through its flag; Stop does not wait for
                    // that thread to finish.
                    m_oThreadReadCyclic.m_bContinue = false;
                }
                m_oThreadReadCyclic = null;
                m_oChannel.Close();
                TelegramLog.Flush();
                TelegramLog.WriteString(m_strPortName, "--- Port stoped ---", true);
            }
        }
        internal void Open() {
            lock (m_oLockChannel) {
                m_oChannel.Open();
                TelegramLog.Flush();
                TelegramLog.WriteString(m_strPortName, "--- Port Open ---", true);
            }
        }
        internal void Close() {
            lock (m_oLockChannel) {
                m_oChannel.Close();
                TelegramLog.Flush();
                TelegramLog.WriteString(m_strPortName, "--- Port Close ---", true);
            }
        }

        /// <summary>
        /// Sends under m_oLockChannel and retries until an accepted status arrives or nRetryCounter
        /// reaches nRetryCounterMax. The loop only ends if the calls inside it advance that
        /// counter. Once retries run out, the last reply is returned, which may be null or carry an
        /// error status, so callers must check both.
        /// </summary>
        protected Telegram SendTelegram(Telegram oTelegram) {
            Telegram oTelegramIn = null;
            ReturnCode oReturnCode = ReturnCode.OK;
            lock (m_oLockChannel) {
                while (oTelegram.nRetryCounter < oTelegram.nRetryCounterMax) {
                    // Cleared and re-addressed on every attempt, so a retry never resends data
                    // left from the previous exchange.
                    oTelegram.ClearTelegram();
                    oTelegram.ucAddress = m_ucAddress;
                    oTelegramIn = m_oChannel.SendTelegram(oTelegram);
                    if (null != oTelegramIn) {
                        oReturnCode = oTelegramIn.GetStatus();
                        switch (oReturnCode) {
                        // Besides OK, logger, running-command and bootloader states count as valid
                        // replies. Callers that accept only OK reject them afterwards.
                        case ReturnCode.OK:
                        case ReturnCode.Datalogger:
                        case ReturnCode.CommandStarted:
                        case ReturnCode.CommandRunning:
                        case ReturnCode.BOOTLOADER_IDNotSet:
                        case ReturnCode.BOOTLOADER_VersionUnknown:
                            return oTelegramIn;

                        default:
                            break;
                        }
                    }
                }
                // Only a reply whose status is not OK is written to the debug log. A run that got
                // no reply at all logs nothing here.
                if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax) {
                    if (null != oTelegramIn) {
                        if (ReturnCode.OK != oReturnCode) {
                            Helper.AddServerDebugLogEntry(null, " Port=" + m_strPortName + "  " + oTelegramIn.GetDebugInfo());
                        }
                    }
                }

                return oTelegramIn;
            }
        }
        /// <summary>
        /// The reply holds a count byte followed by that many function codes. Example: [3, a, b, c]
        /// has length 4, equal to 1 + 3, so [a, b, c] is returned. A length that disagrees with the
        /// count gives null.
        /// </summary>
        protected byte[] ReadFC(Link oLink) {
            byte[] abData;
            int iFCsCount;

            Telegram oTelegram = new Telegram((FC)(byte)FC.READ_FUNCTION_CODES, oLink);
            oTelegram = SendTelegram(oTelegram);
            if (null == oTelegram) {
                return null;
            }
            if (ReturnCode.OK != oTelegram.GetStatus()) {
                return null;
            }
            abData = oTelegram.GetDataIn();
            if (null == abData) {
                TelegramLog.WriteError(m_strPortName, "ReadFC no Data\n");
                return null;
            }
            if (1 > abData.Length) {
                TelegramLog.WriteError(m_strPortName, "ReadFC no Data\n");
                return null;
            }
            iFCsCount = abData[0];
            if (abData.Length != ((1) + iFCsCount)) {
                TelegramLog.WriteError(m_strPortName, "ReadFC wrong Data length\n");
                return null;
            }
            byte[] aucFC = new byte[iFCsCount];
            for (int i = 0; i < iFCsCount; i++) {
                aucFC[i] = abData[1 + i];
            }

            return aucFC;
        }
        /// <summary>
        /// Accepts 1 to 32 bytes and returns the received data array itself. An empty or longer
        /// reply gives null, which TryConnect treats as no device.
        /// </summary>
        protected byte[] ReadDeviceNumber(Link oLink) {
            byte[] abData;

            Telegram oTelegram = new Telegram((FC)(byte)FC.READ_DEVICE_NUMBER, oLink);
            oTelegram = SendTelegram(oTelegram);
            if (null == oTelegram) {
                return null;
            }
            if (ReturnCode.OK != oTelegram.GetStatus()) {
                return null;
            }
            abData = oTelegram.GetDataIn();
            if (null == abData) {
                TelegramLog.WriteError(m_strPortName, "ReadDeviceNumber no Data\n");
                return null;
            }
            if (1 > abData.Length || 32 < abData.Length) {
                TelegramLog.WriteError(m_strPortName, "ReadDeviceNumber wrong Data length\n");
                return null;
            }
            byte[] abDeviceNumber = new byte[abData.Length];
            for (int i = 0; i < abData.Length; i++) {
                abDeviceNumber[i] = abData[i];
            }

            return abData;
        }
        /// <summary>
        /// Sent without a Link. Exactly 4 reply bytes are read as an integer from offset 0 and
        /// tested for the BootMode flag; any failure yields false.
        /// </summary>
        protected bool IsFirmwareInBootMode() {
            byte[] abData;

            Telegram oTelegram = new Telegram((FC)(byte)FC.BOOTLOADER_READ_STATE);
            oTelegram = SendTelegram(oTelegram);
            if (null == oTelegram) {
                return false;
            }
            if (ReturnCode.OK != oTelegram.GetStatus()) {
                return false;
            }
            abData = oTelegram.GetDataIn();
            if (null == abData) {
                TelegramLog.WriteError(m_strPortName, "IsFirmwareInBootMode no Data\n");
                return false;
            }
            if (4 != abData.Length) {
                TelegramLog.WriteError(m_strPortName, "IsFirmwareInBootMode wrong Data length\n");
                return false;
            }
            FirmwareState oFirmwareState = (FirmwareState)Helper.GetIntFromArray(abData, 0);

            return (0 != (oFirmwareState & FirmwareState.BootMode));
        }
        /// <summary>
        /// A 16-byte reply holds 15 name bytes and a parameter count. The count must be 0 or the
        /// name is rejected. The 16th byte of aucName stays 0.
        /// </summary>
        protected string ReadInstantName(Link oLink) {
            byte[] abData;

            Telegram oTelegram = new Telegram((FC)(byte)FC.READ_PAR_STRUCTURE, oLink);
            oTelegram = SendTelegram(oTelegram);
            if (null == oTelegram) {
                return null;
            }
            if (ReturnCode.OK != oTelegram.GetStatus()) {
                return null;
            }
            abData = oTelegram.GetDataIn();
            if (null == abData) {
                TelegramLog.WriteError(m_strPortName, "ReadInstantName no Data\n");
                return null;
            }
            if (16 != abData.Length) {
                TelegramLog.WriteError(m_strPortName, "ReadInstantName wrong Data length\n");
                return null;
            }
            int iIndex = 0;
            byte[] aucName = new byte[16];
            for (int iByte = 0; iByte < (16) - 1; iByte++) {
                aucName[iByte] = abData[iIndex++];
            }
            byte ucNameAddParamCount = abData[iIndex++];
            if (0 != ucNameAddParamCount) {
                TelegramLog.WriteError(m_strPortName, "ReadInstantName wrong Param count\n");
                return null;
            }
            return Helper.ByteArrayToString(aucName);
        }
        /// <summary>
        /// Without a function code list, or when it lacks READ_PATH_NAME, this returns "" and sends
        /// nothing. Failures return null, so callers can tell unsupported from failed.
        /// </summary>
        protected string ReadConnectionName(Link oLink, byte[] aucFC) {
            if ((null == aucFC) || (0 > Array.IndexOf(aucFC, (byte)FC.READ_PATH_NAME))) {
                return "";
            }
            byte[] abData;
            Telegram oTelegram = new Telegram((FC)(byte)FC.READ_PATH_NAME, oLink);
            oTelegram = SendTelegram(oTelegram);
            if (null == oTelegram) {
                return null;
            }
            if (ReturnCode.OK != oTelegram.GetStatus()) {
                return null;
            }
            abData = oTelegram.GetDataIn();
            if (null == abData) {
                TelegramLog.WriteError(m_strPortName, "ReadConnectionName no Data\n");
                return null;
            }
            // The reply must be exactly 15 bytes; all of them are converted, with no parameter
            // count as in ReadInstantName.
            if (15 != abData.Length) {
                TelegramLog.WriteError(m_strPortName, "ReadConnectionName wrong Data length\n");
                return null;
            }
            return Helper.ByteArrayToString(abData);
        }


        /// <summary>
        /// The port is always announced; the device only once Start has created it.
        /// </summary>
        internal void InformAll(Publisher oPublisher) {
            lock (m_oLockData) {
                m_oInform.InformAddPort(m_strPortName, oPublisher);
                if (null != m_oDevice) {
                    m_oInform.InformAddDevice(m_strPortName, m_oDevice, oPublisher);
                }
            }
        }
        /// <summary>
        /// The Get methods walk the Device tree one Link field per level and return null at the
        /// first missing level. List.Find returns the first match, so a duplicate ID hides later
        /// entries.
        /// </summary>
        internal GroupSubDevice GetGroupSubDevice(Link oLink) {
            if (null == m_oDevice) {
                return null;
            }
            return m_oDevice.listGroupSubDevice.Find(
                delegate(GroupSubDevice oGroupSubDevice) {
                    return (oGroupSubDevice.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
                }
            );
        }
        internal SubDevice GetSubDevice(Link oLink) {
            GroupSubDevice oGroupSubDevice = GetGroupSubDevice(oLink);
            if (null == oGroupSubDevice) {
                return null;
            }
            return oGroupSubDevice.listSubDevice.Find(
                delegate(SubDevice oSubDevice) {
                    return (oSubDevice.ucInstance == oLink.uc2SubDeviceInstance);
                }
            );
        }
        internal GroupParamAssembly GetGroupParamAssembly(Link oLink) {
            SubDevice oSubDevice = GetSubDevice(oLink);
            if (null == oSubDevice) {
                return null;
            }
            return oSubDevice.listGroupParamAssembly.Find(
                delegate(GroupParamAssembly oGroupParamAssembly) {
                    return (oGroupParamAssembly.ucGroupParamAssemblyID == oLink.uc3GroupParamAssemblyID);
                }
            );
        }
        internal ParamAssembly GetParamAssembly(Link oLink) {
            GroupParamAssembly oGroupParamAssembly = GetGroupParamAssembly(oLink);
            if (null == oGroupParamAssembly) {
                return null;
            }
            return oGroupParamAssembly.listParamAssembly.Find(
                delegate(ParamAssembly oParamAssembly) {
                    return (oParamAssembly.ucInstance == oLink.uc4ParamAssemblyInstance);
                }
            );
        }
        /// <summary>
        /// Example: a Link with IDs 1, 0, 2, 0, 5 resolves group 1, sub-device instance 0, assembly
        /// group 2, assembly instance 0, then parameter 5.
        /// </summary>
        internal Param GetParam(Link oLink) {
            ParamAssembly oParamAssembly = GetParamAssembly(oLink);
            if (null == oParamAssembly) {
                return null;
            }
            return oParamAssembly.listParam.Find(
                delegate(Param oParam) {
                    return (oParam.ucParamID == oLink.uc5ParamID);
                }
            );
        }
        /// <summary>
        /// Taken under the channel lock so the erase check never interleaves with a telegram
        /// exchange.
        /// </summary>
        protected bool CheckEraseDone() {
            bool bEraseDone;
            lock (m_oLockChannel) {
                bEraseDone = m_oChannel.CheckEraseDone();
            }
            return bEraseDone;
        }
    }
}
