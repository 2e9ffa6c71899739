/*
 * WCF session service that passes tool requests to the shared Server.s_oPortList and runs firmware
 * updates sent in parts. Each instance calls Server.Up when created and Server.Down once on
 * disposal, opens a callback publisher and starts a one-second timer. Through DoOrder, UpdateClear
 * creates a FileUpdate and UpdateFilePart appends data. UpdateStart checks size and CRC and hands
 * the buffer to the port list, and UpdateCheckDone reports the state. Started updates wait in
 * m_listFileUpdate, which the timer polls for timeouts, then removes and reports once finished or
 * failed.
 */
using System;
using System.IO;
using System.Threading;
using System.Security.Principal;
using System.Security.Permissions;
using System.ServiceModel;
using System.Collections.Generic;
using System.Diagnostics;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.FirmwareFile;
using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Management;

namespace ThyroServiceLibrary.Service.WCF
{
    /// <summary>
    /// Calls of one session share this object, including m_oFileUpdate, while Server.s_oPortList is
    /// static and shared by all sessions. The timer callback runs on another thread, so
    /// m_listFileUpdate is only touched under its lock.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.PerSession)]
    public class ThyroService : IThyroService, IDisposable
    {
        /// <summary>
        /// Null when the callback channel could not be opened; DoOrder then skips CompleteInit, and
        /// SetVersion ends in its exception path.
        /// </summary>
        private PublisherWCF m_oPublisherWCF = null;
        private bool m_bDisposed = false;
        /// <summary>
        /// Transfer of this session; each UpdateClear replaces it, while an update already started
        /// stays in m_listFileUpdate.
        /// </summary>
        private FileUpdate m_oFileUpdate = null;
        private Timer m_oStateTimer = null;
        private List<FileUpdate> m_listFileUpdate = new List<FileUpdate>();  // list of FileUpdate's

        /// <summary>
        /// If the callback channel cannot be obtained, the exception is logged, the publisher stays
        /// null and the timer is never created, so started updates are not polled.
        /// </summary>
        public ThyroService() : base()
        {
            Server.Up();

            try
            {
                m_oPublisherWCF = new PublisherWCF(OperationContext.Current.GetCallbackChannel<IThyroServiceCallback>());
                // make timer
                m_oStateTimer = new Timer(CheckStatus, null, 1000, 1000);
            }
            catch (Exception oException)
            {
                Helper.AddApplicationEventLogEntry("Exception Service.WCF: Couldn't open callback channel.\r\n" + oException.Message, EventLogEntryType.Error);
                m_oPublisherWCF = null;
            }
        }

        ~ThyroService()
        {
            DoDispose();
        }

        public void Dispose()
        {
            DoDispose();
        }

        /// <summary>
        /// Each step checks its own field, so repeated calls from Dispose and the finalizer do
        /// nothing more. The timer stops first so CheckStatus stops firing, and m_bDisposed limits
        /// Server.Down to one call. A CloseQueue failure is logged without stopping the rest.
        /// </summary>
        protected void DoDispose()
        {
            if (null != m_oStateTimer)
            {
                m_oStateTimer.Dispose();
                m_oStateTimer = null;
            }

            if (false == m_bDisposed)
            {
                m_bDisposed = true;
                Server.Down();
            }

            if (null != m_oPublisherWCF)
            {
                try
                {
                    m_oPublisherWCF.CloseQueue();
                }
                catch (Exception oException)
                {
                    Helper.AddApplicationEventLogEntry("Exception Service.WCF: DoDispose.\r\n" + oException.Message, EventLogEntryType.Error);
                }
                m_oPublisherWCF = null;
            }
        }

        #region Own methods

        /// <summary>
        /// The role demand fails before the body runs and is not caught here. Exceptions inside are
        /// logged and the caller gets UNKNOWN.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "ThyroToolGroup")]
        public uint ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress)
        {
            uint unRC = (uint)ReturnCode.UNKNOWN;

            try
            {
                unRC = (uint)Server.s_oPortList.ChangeAddress(strPortName, new Link(aucLink), ucNewAddress);
            }
            catch (Exception oException)
            {
                Helper.AddApplicationEventLogEntry("Exception Service.WCF: ChangeAddress.\r\n" + oException.Message, EventLogEntryType.Error);
            }
            return unRC;
        }

        /// <summary>
        /// After an exception, the pre-filled object with UNKNOWN is returned; otherwise the port
        /// list's object replaces it.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "ThyroToolGroup")]
        public ReturnReadParam ReadParam(string strPortName, byte[] aucLink)
        {
            ReturnReadParam oReturnReadParam = new ReturnReadParam();

            oReturnReadParam.m_unRC = (uint)ReturnCode.UNKNOWN;
            try
            {
                oReturnReadParam = Server.s_oPortList.ReadParam(strPortName, new Link(aucLink));
            }
            catch (Exception oException)
            {
                Helper.AddApplicationEventLogEntry("Exception Service.WCF: ReadParam.\r\n" + oException.Message, EventLogEntryType.Error);
            }

            return oReturnReadParam;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "ThyroToolGroup")]
        public ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink)
        {
            ReturnReadParamAssembly oReturnReadParamAssembly = new ReturnReadParamAssembly();

            oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.UNKNOWN;
            try
            {
                oReturnReadParamAssembly = Server.s_oPortList.ReadParamAssembly(strPortName, new Link(aucLink));
            }
            catch (Exception oException)
            {
                Helper.AddApplicationEventLogEntry("Exception Service.WCF: ReadParamAssembly.\r\n" + oException.Message, EventLogEntryType.Error);
            }

            return oReturnReadParamAssembly;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "ThyroToolGroup")]
        public uint WriteParam(string strPortName, byte[] aucLink, ulong ulValue)
        {
            uint unRC = (uint)ReturnCode.UNKNOWN;

            try
            {
                unRC = (uint)Server.s_oPortList.WriteParam(strPortName, new Link(aucLink), ulValue);
            }
            catch (Exception oException)
            {
                Helper.AddApplicationEventLogEntry("Exception Service.WCF: WriteParam.\r\n" + oException.Message, EventLogEntryType.Error);
            }

            return unRC;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "ThyroToolGroup")]
        public uint SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC)
        {
            uint unRC = (uint)ReturnCode.UNKNOWN;

            try
            {
                unRC = (uint)Server.s_oPortList.SendFunctionCode(strPortName, new Link(aucLink), (FC)ucFC);
            }
            catch (Exception oException)
            {
                Helper.AddApplicationEventLogEntry("Exception Service.WCF: SendFunctionCode.\r\n" + oException.Message, EventLogEntryType.Error);
            }

            return unRC;
        }

        /// <summary>
        /// strPortName carries a port name, a version number for SetVersion, or is empty to mean
        /// all ports in CheckIPAddress. aucLink carries a link, file data, a size or CRC, or open
        /// parameters. Any exception gives UNKNOWN, and CompleteInit follows every order whatever
        /// its result.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "ThyroToolGroup")]
        public uint DoOrder(string strPortName, byte[] aucLink, byte ucOC)
        {
            ReturnCode oRC = ReturnCode.OK;

            try
            {
                switch ((OrderCode)ucOC)
                {
                    case OrderCode.CheckAlive:
                        Server.s_oPortList.InformAlive(m_oPublisherWCF);
                        break;
                    case OrderCode.OneTelegramm:
                    case OrderCode.ContinuousTelegramm:
                        // Stored in a static Server field, so the choice applies to all sessions.
                        Server.s_ucNextTelegramm = ucOC;
                        break;
                    case OrderCode.CheckIPAddress:
                        if ((null == strPortName) || (true == strPortName.Equals("")))
                        {
                            Server.s_oPortList.CheckIPs();
                        }
                        else
                        {
                            Server.s_oPortList.CheckIP(strPortName);
                        }
                        break;
                    case OrderCode.SetVersion:
                        // The version arrives as decimal text in strPortName; non-numeric text
                        // makes uint.Parse throw, which gives UNKNOWN.
                        m_oPublisherWCF.SetVersion(uint.Parse(strPortName));
                        break;
                    case OrderCode.UpdateClear:
                        // aucLink must be the 4-byte big-endian file size, e.g. { 0, 1, 0, 0 } for
                        // 65536 bytes.
                        m_oFileUpdate = new FileUpdate();
                        oRC = m_oFileUpdate.Init(strPortName, aucLink);
                        break;
                    case OrderCode.UpdateFilePart:
                        if (null == m_oFileUpdate)
                        {
                            oRC = ReturnCode.OrderState;
                        }
                        else
                        {
                            oRC = m_oFileUpdate.AddFilePart(strPortName, aucLink);
                        }
                        break;
                    case OrderCode.UpdateStart:
                        if (null == m_oFileUpdate)
                        {
                            oRC = ReturnCode.OrderState;
                        }
                        else
                        {
                            // aucLink is the 4-byte CRC here. Only when it matches and the port
                            // list accepts the buffer is the update marked running, timestamped
                            // and queued for CheckStatus. A refusal is stored as the state so that
                            // UpdateCheckDone reports it.
                            oRC = m_oFileUpdate.IsStreamComplete(strPortName, aucLink);
                            if (ReturnCode.OK == oRC)
                            {
                                oRC = Server.s_oPortList.UpdateFirmware(strPortName, m_oFileUpdate);
                                if (ReturnCode.OK == oRC)
                                {
                                    m_oFileUpdate.SetUpdateState(ReturnCode.FirmwareUpdateIsRunning);
                                    m_oFileUpdate.SetDateTime();
                                    lock (m_listFileUpdate)
                                    {
                                        m_listFileUpdate.Add(m_oFileUpdate);
                                    }
                                }
                                else
                                {
                                    m_oFileUpdate.SetUpdateState(oRC);
                                }
                            }
                        }
                        break;
                    case OrderCode.UpdateCheckDone:
                        if (null == m_oFileUpdate)
                        {
                            oRC = ReturnCode.OrderState;
                        }
                        else
                        {
                            // Reads the state that the timer keeps updating on the same object.
                            oRC = m_oFileUpdate.GetUpdateState(strPortName);
                        }
                        break;
                    case OrderCode.ChangeFwIds:
                        oRC = Server.s_oPortList.ChangeFwIds(strPortName, aucLink);
                        break;
                    case OrderCode.VirtualCanOpen:
                        // Uses bytes 0 and 4, so aucLink needs at least five bytes; a shorter
                        // array throws and gives UNKNOWN.
                        oRC = Server.s_oPortList.VirtualCanOpen(strPortName, aucLink[0], aucLink[4]);
                        break;
                    case OrderCode.VirtualOpen:
                        oRC = Server.s_oPortList.VirtualOpen(strPortName, aucLink[0], aucLink[4]);
                        break;
                    case OrderCode.VirtualClose:
                        oRC = Server.s_oPortList.VirtualClose(strPortName);
                        break;
                    case OrderCode.StartBootloader:
                        oRC = Server.s_oPortList.StartBootloader(strPortName);
                        break;
                    case OrderCode.CommandSequence:
                        oRC = Server.s_oPortList.SendCommandSequence(strPortName, aucLink);
                        break;
                    default:
                        oRC = ReturnCode.Unknown_Order;
                        break;
                }
            }
            catch (Exception oException)
            {
                oRC = ReturnCode.UNKNOWN;
                Helper.AddApplicationEventLogEntry("Exception Service.WCF: DoOrder.\r\n" + oException.Message, EventLogEntryType.Error);
            }

            // Acknowledge to publisher
            if (null != m_oPublisherWCF)
            {
                m_oPublisherWCF.CompleteInit();
            }

            return (uint)oRC;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "ThyroToolGroup")]
        public DateTime GetServerDateTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Removing an item ends the foreach, since the enumerator would fail after the list
        /// changes, and the while loop starts a new pass until one finds nothing. With A done and B
        /// running, pass one removes and reports A, pass two finds nothing. Each pass calls
        /// FileUpdate.CheckStatus on every entry again.
        /// </summary>
        private void CheckStatus(object stateInfo)
        {
            bool bFound = true;

            try
            {
                lock (m_listFileUpdate)
                {
                    while (true == bFound)
                    {
                        bFound = false;
                        foreach (FileUpdate oFileUpdate in m_listFileUpdate)
                        {
                            ReturnCode oRC = oFileUpdate.CheckStatus();
                            if ((ReturnCode.FirmwareUpdateIsDone == oRC) || (ReturnCode.FirmwareError == oRC))
                            {
                                // Send Message to ToolBox -> Inform about end of Update
                                m_listFileUpdate.Remove(oFileUpdate);
                                oFileUpdate.InformUpdateFirmware();
                                bFound = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception oException)
            {
                Helper.AddApplicationEventLogEntry("Exception Service.WCF: CheckStatus.\r\n" + oException.Message, EventLogEntryType.Error);
            }
            return;
        }
        #endregion
    }


    /// <summary>
    /// Collects one firmware file for one port: Init with the size, AddFilePart until the size is
    /// reached, then IsStreamComplete with the CRC. Most failures call Clear, after which only a
    /// new Init can continue.
    /// </summary>
    public class FileUpdate
    {
        private string m_strPortName = ""; // Name of the port (e.g. Port2.3 ...) where the firmware shall being updated 
        private uint m_unFileSize = 0;
        private uint m_unInPos = 0;
        private byte[] m_aucFileBuffer = null;
        private MemoryStream m_oMemoryStream = null;
        /// <summary>
        /// Also the value GetUpdateState returns and InformUpdateFirmware sends.
        /// </summary>
        private ReturnCode m_oRC_State = ReturnCode.FirmwareUpdateClear;
        /// <summary>
        /// 0xFF means no percent has been set.
        /// </summary>
        private byte m_ucInformPercent = 0xFF; // inform ToolBox about progress of updating an indivual firmware
        /// <summary>
        /// SetDateTime resets it when the update starts; CheckStatus measures its limits from it.
        /// </summary>
        private DateTime m_oDateTime = DateTime.Now; // for Timeout
    
     
        public int[] m_anErrorCount = new int[7];
    	
    	#region Init

        /// <summary>
        /// Keeps m_ucInformPercent and m_oDateTime. With the empty port name, later parts for a
        /// named port fail with OrderLocation.
        /// </summary>
        private void Clear()
        {
            m_strPortName = "";
            m_unFileSize = 0;
            m_unInPos = 0;
            m_aucFileBuffer = null;
            m_oMemoryStream = null;

            m_oRC_State = ReturnCode.FirmwareUpdateClear;
        }

        /// <summary>
        /// Clear runs first, so a wrong length leaves the object cleared, not in its old state.
        /// </summary>
        internal ReturnCode Init(string strPortName, byte[] aucData)
        {
            Clear();

            if (aucData.Length != 4)
            {
                return ReturnCode.OrderDataLength;
            }

            m_strPortName = strPortName;
            m_unFileSize = Helper.GetIntFromArray(aucData, 0);
            m_aucFileBuffer = null;
            m_oMemoryStream = new MemoryStream();

            m_oRC_State = ReturnCode.FirmwareUpdateIsInit;
            return ReturnCode.OK;
        }
        #endregion

        #region updateFirmware

        public byte[] GetBuffer()
        {
            return m_aucFileBuffer;
        }

        /// <summary>
        /// Any failed check clears everything, so the client must restart with UpdateClear. The sum
        /// is compared as long so it cannot wrap: with size 1000, 900 received and a 200-byte part,
        /// 1100 exceeds 1000 and the part is refused.
        /// </summary>
        internal ReturnCode AddFilePart(string strPortName, byte[] aucData)
        {
            if (false == m_strPortName.Equals(strPortName))
            {
                Clear();
                return ReturnCode.OrderLocation;
            }

            if (null == m_oMemoryStream)
            {
                Clear();
                return ReturnCode.OrderState;
            }

            if (aucData.Length < 1)
            {
                Clear();
                return ReturnCode.OrderDataLength;
            }

            if((long)m_unFileSize < (long)m_unInPos + aucData.Length)
            {
                Clear();
                return ReturnCode.OrderDataLength;
            }

            try
            {
                m_oMemoryStream.Write(aucData, 0, aucData.Length);
            }
            catch
            {
                Clear();
                return ReturnCode.FirmwareError;
            }
            m_unInPos += (uint)aucData.Length;
            return ReturnCode.OK;
        }

        /// <summary>
        /// Needs exactly m_unFileSize bytes received. The stream is copied to m_aucFileBuffer,
        /// which GetBuffer returns from then on. A CRC mismatch does not clear, so the data is kept
        /// and UpdateStart can be sent again.
        /// </summary>
        internal ReturnCode IsStreamComplete(string strPortName, byte[] aucData)
        {
            uint unCRC;
            ReturnCode oCRC_RC;
            CRC32_Firmware oCRC32_Firmware = new CRC32_Firmware();

            if (false == m_strPortName.Equals(strPortName))
            {
                Clear();
                return ReturnCode.OrderLocation;
            }

            if (null == m_oMemoryStream)
            {
                Clear();
                return ReturnCode.OrderState;
            }

            if (m_unFileSize != m_unInPos)
            {
                Clear();
                return ReturnCode.OrderState;
            }

            if (aucData.Length != 4)
            {
                Clear();
                return ReturnCode.OrderDataLength;
            }

            unCRC = Helper.GetIntFromArray(aucData, 0);

            m_aucFileBuffer = m_oMemoryStream.ToArray();

            oCRC_RC = oCRC32_Firmware.CalcCRC(m_aucFileBuffer, 0, (int)m_unFileSize);
            if (ReturnCode.OK != oCRC_RC)
            {
                return ReturnCode.FirmwareCRCFileTransfer;
            }
            if (unCRC != oCRC32_Firmware.GetCRC())
            {
                return ReturnCode.FirmwareCRCFileTransfer;
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Passing 0xFF keeps the stored percent.
        /// </summary>
        internal void SetUpdateState(ReturnCode oRC, byte ucInformPercent = 0xFF)
        {
            m_oRC_State = oRC;
            if (0xFF != ucInformPercent)
            {
                m_ucInformPercent = ucInformPercent;
            }
        }

        /// <summary>
        /// Unlike the other checks, a port mismatch here does not clear.
        /// </summary>
        internal ReturnCode GetUpdateState(string strPortName)
        {
            if (false == m_strPortName.Equals(strPortName))
            {
                return ReturnCode.OrderLocation;
            }
            return m_oRC_State;
        }
        #endregion

        #region Timeout

        /// <summary>
        /// Once more than 5 seconds have passed since m_oDateTime, in the running or
        /// flash-programming state, each call asks the port list to restart. After 20 seconds, an
        /// Unknown_Port answer sets FirmwareError. Started at t: t+6 restarts, and t+21 with an
        /// unknown port fails, after which the service removes and reports it.
        /// </summary>
        internal ReturnCode CheckStatus()
        {
            if (ReturnCode.FirmwareUpdateIsRunning == m_oRC_State)
            {
                TimeSpan oTimeSpan = DateTime.Now - m_oDateTime;
                if (5.0 < oTimeSpan.TotalSeconds)
                {
                    ReturnCode oRC = Server.s_oPortList.UpdateFirmwareRestart(m_strPortName, this);
                    if ((ReturnCode.Unknown_Port == oRC) && (20.0 < oTimeSpan.TotalSeconds))
                    {
                        SetUpdateState(ReturnCode.FirmwareError);
                    }
                }
            }
            else if (ReturnCode.FirmwareUpdateIsProgrammingFlash == m_oRC_State)
            {
                TimeSpan oTimeSpan = DateTime.Now - m_oDateTime;
                if (5.0 < oTimeSpan.TotalSeconds)
                {
                    ReturnCode oRC = Server.s_oPortList.UpdateFirmwareRestart(m_strPortName, this);
                    if ((ReturnCode.Unknown_Port == oRC) && (20.0 < oTimeSpan.TotalSeconds))
                    {
                        SetUpdateState(ReturnCode.FirmwareError);
                    }
                }
            }
            return m_oRC_State;
        }
        
        public void SetDateTime()
        {
            m_oDateTime = DateTime.Now;
        }

        /// <summary>
        /// Sends port, state and last percent; the service calls this after removing the entry from
        /// its list.
        /// </summary>
        public void InformUpdateFirmware()
        {
            Inform oInform = new Inform();
            oInform.InformUpdateFirmware(m_strPortName, m_oRC_State, m_ucInformPercent, null);
        }
        #endregion
    }


}
