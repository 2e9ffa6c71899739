#region Using Directives

using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.ThyroServiceReference;

#endregion

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Firmware used by Controller
    /// </summary>
    public class Firmware
    {
        #region Private Declarations

        private uint m_unFirmwareID;             // ID of the firmware used

        private ulong m_ulIDBlockAdr;            // Device address of the ID block

        private uint m_unIDBlockLength;          // Length of the ID block

        private ulong m_ulBootBlockAdr;          // Device address of the boot block

        private uint m_unBootBlockLength;        // Length of the boot block

        private ulong m_ulProgramBlockAdr;       // Device address of the program block

        private uint m_unProgramBlockLength;     // Length of the program block

        private FirmwareState m_oFirmwareState;  // Current state of the firmware
        private System.DateTime m_oDateTime = new System.DateTime(0);    // Creation date and time of the program code

        private System.DateTime m_oDateTimeBL = new System.DateTime(0);    // Creation date and time of the boot loader code

        private byte m_ucProgress;               // Progress of firmware task as percentage. 101 means done, >101 means error

        private ReturnCode m_oRC_Progress;
        #endregion

        #region Public Events

        /// <summary>
        /// Firmware changed knowledge to be notified.
        /// Change related property. Behaviour is like "changed" parameter of corresponding property.
        /// </summary>
        [field: System.NonSerialized]
        public event System.EventHandler m_eFirmwareChanged;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for Firmware definition
        /// </summary>
        public Firmware()
        {
            m_unFirmwareID = uint.MaxValue;
        }
        #endregion
        #region Public Properties

        public string strFirmwareResource { get { if ((ulong)m_unFirmwareID < (ulong)c_astrInstanceName.Length) return c_astrInstanceName[m_unFirmwareID]; else return "DeviceFirmwareNameUnknown"; } }

        /// <summary>
        /// Firmware ID
        /// </summary>
        public uint unFirmwareID { get { return m_unFirmwareID; } }

        /// <summary>
        /// Device address of the ID block
        /// </summary>
        public ulong ulIDBlockAdr { get { return m_ulIDBlockAdr; } }

        /// <summary>
        /// Length of the ID block
        /// </summary>
        public uint unIDBlockLength { get { return m_unIDBlockLength; } }

        /// <summary>
        /// Device address of the boot block
        /// </summary>
        public ulong ulBootBlockAdr { get { return m_ulBootBlockAdr; } }

        /// <summary>
        /// Length of the boot block
        /// </summary>
        public uint unBootBlockLength { get { return m_unBootBlockLength; } }

        /// <summary>
        /// Device address of the program block
        /// </summary>
        public ulong ulProgramBlockAdr { get { return m_ulProgramBlockAdr; } }

        /// <summary>
        /// Length of the program block
        /// </summary>
        public uint unProgramBlockLength { get { return m_unProgramBlockLength; } }

        /// <summary>
        /// Current state of the firmware
        /// </summary>
        public FirmwareState oFirmwareState { get { return m_oFirmwareState; } }

        /// <summary>
        /// Creation date and time of the program code
        /// Returns 1.1.1 if no device.
        /// </summary>
        public System.DateTime oDateTime { get { return m_oDateTime; } }

        /// <summary>
        /// Creation date and time of the boot loader code
        /// Returns 1.1.1 if no device.
        /// </summary>
        public System.DateTime oDateTimeBL { get { return m_oDateTimeBL; } }

        /// <summary>
        /// Progress of current firmware task: between 0 and 100 percent
        /// If firmware task is finished the value is 101
        /// If firmware task was finished with an error the value is greater than 101
        /// </summary>
        public byte ucProgress { get { return m_ucProgress; } }

        public ReturnCode oRC_Progress { get { return m_oRC_Progress; } }
        #endregion

        #region Public Events
        /// <summary>
        /// Event arguments for firmware changes
        /// </summary>
        public class FirmwareEventArgs : System.EventArgs
        {
            public string info;
            public FirmwareEventArgs(string myInfo)
            {
                info = myInfo;
            }
        }
        #endregion

        #region Private Declarations
        private static readonly string[] c_astrInstanceName = new string[]
{ "" 
,"" 
,"L2_InstanceName_Thyro-PX"
,"" 
,"L200_InstanceName_Card_Small_dASM"
,"" 
,"L110_InstanceName_IO"
,"" 
,"L3_InstanceName_Thyro-A_2015"
,"" 
,"L3_InstanceName_Thyro-A_2015"
,"" 
,"L3_InstanceName_Thyro-A_2015"
,"" 
,"" 
,"" 
,"" 
,"" 
,"L201_InstanceName_DC_Elimination"
,"" 
,"L1_InstanceName_BasicBusmodule"
,"" 
,"" 
,"" 
,"L2_InstanceName_Thyro-PX"
,"" 
,"" 
,"" 
,"L0_InstanceName_Aplus"
,"" 
,"L0_InstanceName_Aplus"
,"" 
,"" 
,"" 
,"L0_InstanceName_Aplus"
,"" 
};
        #endregion
        #region Internal Methods
        /// <summary>
        /// Called by ClientProxy when an all-Firmware info was received from server
        /// </summary>
        /// <param name="oInfoOther">Parameters include all needed information</param>
        /// <returns>True if data of 1 Firmware was all available and OK.</returns>
        internal bool AllChanged(InfoOther oInfoOther)
        {
            bool bReturnValue = true;
            try
            {
                if (oInfoOther.astrData.Length >= 9)
                {
                    m_unFirmwareID = System.Convert.ToUInt32(oInfoOther.astrData[0]);
                    m_ulIDBlockAdr = System.Convert.ToUInt64(oInfoOther.astrData[1]);
                    m_unIDBlockLength = System.Convert.ToUInt32(oInfoOther.astrData[2]);
                    m_ulBootBlockAdr = System.Convert.ToUInt64(oInfoOther.astrData[3]);
                    m_unBootBlockLength = System.Convert.ToUInt32(oInfoOther.astrData[4]);
                    m_ulProgramBlockAdr = System.Convert.ToUInt64(oInfoOther.astrData[5]);
                    m_unProgramBlockLength = System.Convert.ToUInt32(oInfoOther.astrData[6]);
                    m_oFirmwareState = (ThyroWCFLibrary.Model.FirmwareState)System.Convert.ToUInt32(oInfoOther.astrData[7]);
                    m_oDateTime = Helper.StringToDateTime(oInfoOther.astrData[8]);
                    if (oInfoOther.astrData.Length >= 10)
                        m_oDateTimeBL = Helper.StringToDateTime(oInfoOther.astrData[9]);
                    else
                        m_oDateTimeBL = new System.DateTime(0);
                }
                else
                    bReturnValue = false;
            }
            catch
            {
                bReturnValue = false;
            }
            if (m_eFirmwareChanged != null)
            {
                Firmware.FirmwareEventArgs myEventArgs = new Firmware.FirmwareEventArgs("FirmwareAllChanged");
                m_eFirmwareChanged(this, myEventArgs);  // Notify event
            }
            return bReturnValue;
        }

        /// <summary>
        /// Called by ClientProxy when firmware progress info was received
        /// </summary>
        /// <param name="oInfoOther">Parameters include all needed information</param>
        /// <returns>True if data of 1 Firmware was all available and OK.</returns>
        internal bool ProgressChanged(InfoOther oInfoOther)
        {
            bool bReturnValue = true;
            try
            {
                m_oRC_Progress = (ReturnCode)oInfoOther.m_unReturnCode;
                if (oInfoOther.aucData.Length >= 1)
                {
                    m_ucProgress = oInfoOther.aucData[0];
                }
                else
                    bReturnValue = false;
            }
            catch
            {
                bReturnValue = false;
            }
            if (m_eFirmwareChanged != null)
            {
                Firmware.FirmwareEventArgs myEventArgs = new Firmware.FirmwareEventArgs("FirmwareProgressChanged");
                m_eFirmwareChanged(this, myEventArgs);  // Notify event
            }
            return bReturnValue;
        }

        public void FirmwareChangedNoDevice()
        {
            m_oRC_Progress = ReturnCode.FirmwareError;
            if (m_eFirmwareChanged != null)
            {
                Firmware.FirmwareEventArgs myEventArgs = new Firmware.FirmwareEventArgs("FirmwareProgressChanged");
                m_eFirmwareChanged(this, myEventArgs);  // Notify event
            }
        }

        public bool ProgressClear()
        {
            bool bReturnValue = true;
            try
            {
                switch (oRC_Progress)
                {
                    case ReturnCode.OK:
                    case ReturnCode.FirmwareUpdateIsDone:
                        m_oRC_Progress = ReturnCode.OK;
                        m_ucProgress = 0;
                        break;
                    case ReturnCode.FirmwareError:
                        m_oRC_Progress = ReturnCode.OK;
                        break;
                    default:
                        return false;
                }
            }
            catch
            {
                bReturnValue = false;
            }
            if (m_eFirmwareChanged != null)
            {
                Firmware.FirmwareEventArgs myEventArgs = new Firmware.FirmwareEventArgs("FirmwareProgressChanged");
                m_eFirmwareChanged(this, myEventArgs);  // Notify event
            }
            return bReturnValue;
        }
        internal void SetFirmwareID(uint unFirmwareID)
        {
            m_unFirmwareID = unFirmwareID;
        }
        internal void SetIDBlockAdr(ulong ulIDBlockAdr, uint unIDBlockLength)
        {
            m_ulIDBlockAdr = ulIDBlockAdr;
            m_unIDBlockLength = unIDBlockLength;
        }
        internal void SetBootBlock(ulong ulBootBlockAdr, uint unBootBlockLength)
        {
            m_ulBootBlockAdr = ulBootBlockAdr;
            m_unBootBlockLength = unBootBlockLength;
        }
        internal void SetProgramBlock(ulong ulProgramBlockAdr, uint unProgramBlockLength)
        {
            m_ulProgramBlockAdr = ulProgramBlockAdr;
            m_unProgramBlockLength = unProgramBlockLength;
        }
        internal void SetFirmwareState(ThyroWCFLibrary.Model.FirmwareState oFirmwareState)
        {
            m_oFirmwareState = oFirmwareState;
        }
        internal void SetDateTime(System.DateTime oDateTime)
        {
            m_oDateTime = oDateTime;
        }
        #endregion
    }
}
