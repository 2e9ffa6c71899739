using System.Linq;
using System.Text;
using System.Threading;

namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Class that controls Calibration.
    /// cares about own Threads.
    /// </summary>
    public class AlignmentDevice
    {
        /// <summary>
        /// These fields are cleared and refilled by SetSubDevice. Until a call to it succeeds,
        /// m_oCalibration stays null and every operation reports Unknown_Device.
        /// </summary>
        private string m_strLocation;
        private Model.Link m_oLink;
        private IMeasureSignal m_oIMS;
        private Cal m_oCalibration;
        /// <summary>
        /// Result of the last started operation. The worker thread writes it when the operation
        /// returns. It is set to UNKNOWN when the thread could not be created or started. It keeps
        /// its old value until one of these happens.
        /// </summary>
        private Model.ReturnCode m_oThreadRC;

        private DeviceType m_oDeviceType;

        /// <summary>
        /// m_oThread to control running Calibration.
        /// </summary>
        private Thread m_oThread;

        public string strLocation
        {
            get { return m_strLocation; }
        }

        public Model.Link oLink
        {
            // Hands out a new Link built from the stored one, not the stored instance itself.
            get { return new Model.Link(m_oLink); }
        }

        public IMeasureSignal oIMS
        {
            get { return m_oIMS; }
        }

        public DeviceType oDeviceType
        {
            get { return m_oDeviceType; }
        }

        public Thread oThread
        {
            // The most recently started worker thread. Callers can poll or Join it to know when
            // oThreadRC holds the result of that operation.
            get { return m_oThread; }
        }

        public Model.ReturnCode oThreadRC
        {
            get { return m_oThreadRC; }
        }

        /// <summary>
        /// Creates the right Calibration for the SubDevice.
        /// </summary>
        /// <param name="oIMS">IMeasureSignal for measuring inputs.</param>
        /// <param name="strLocation">FilePath, Location, Portname.</param>
        /// <param name="oLinkIn">Link of the SubDevice.</param>
        internal Model.ReturnCode SetSubDevice(IMeasureSignal oIMS, string strLocation, Model.Link oLinkIn)
        {
            // Everything is reset first, so a failed call leaves no calibration from an earlier
            // sub device behind.
            m_strLocation = null;
            m_oLink = null;
            m_oDeviceType = DeviceType.UNKNOWN;
            m_oIMS = null;
            m_oCalibration = null;

            if (oIMS == null) return Model.ReturnCode.IOSignalNoMeasureInterface;

            Model.Location oLocation = Model.AllData.m_oLocationList.GetLocation(strLocation);
            if (oLocation == null) return Model.ReturnCode.Unknown_Location;
            if (!oLocation.bIsDevice) return Model.ReturnCode.NotPosibleWithFile;

            Model.SubDevice oSubDevice = Model.AllData.m_oLocationList.GetSubDevice(strLocation, oLinkIn);
            if (oSubDevice == null) return Model.ReturnCode.Unknown_SubDevice;

            Model.Param oParamT;
            Model.Param oParamBLL;

            // The device type is read from the link of oLinkIn with parts 3 to 5 set to 0. A new
            // Link is modified, so the caller's oLinkIn stays unchanged.
            Model.Link oLinkT = new Model.Link(oLinkIn);
            oLinkT.uc3GroupParamAssemblyID = 0;
            oLinkT.uc4ParamAssemblyInstance = 0;
            oLinkT.uc5ParamID = 0;
            // Built from the zeroed link, so only parts 3 to 5 need to be set below.
            Model.Link oLinkBLL = new Model.Link(oLinkT);

            oParamT = oSubDevice.GetParam(oLinkT);
            if (oParamT == null) return Model.ReturnCode.Unknown_SubDevice;

            // Location, link and IMS are stored only once the type param exists. The later
            // Unknown_SubDevice returns leave them set while m_oCalibration stays null.
            m_strLocation = strLocation;
            m_oLink = oLinkIn;
                        
            m_oIMS = oIMS;

            ulong ulDeviceT = oParamT.ulValue;

            // Only device type 0 gets a calibration. Any other value returns Unknown_SubDevice.
            if (ulDeviceT == 0)
            {
                // Param 1/0/4 selects the variant: 0, 1 and 2 map to L1, L2 and L3. Any other
                // value returns with m_oDeviceType still UNKNOWN.
                oLinkBLL.uc3GroupParamAssemblyID = 1;
                oLinkBLL.uc4ParamAssemblyInstance = 0;
                oLinkBLL.uc5ParamID = 4;
                oParamBLL = oSubDevice.GetParam(oLinkBLL);
                if (oParamBLL == null) return Model.ReturnCode.Unknown_SubDevice;

                ulong ulBnumber = oParamBLL.ulValue;
                switch (ulBnumber)
                {
                    case 0:
                        m_oDeviceType = DeviceType.THYRO_AX_L1;
                        break;
                    case 1:
                        m_oDeviceType = DeviceType.THYRO_AX_L2;
                        break;
                    case 2:
                        m_oDeviceType = DeviceType.THYRO_AX_L3;
                        break;
                    default:
                        return Model.ReturnCode.Unknown_SubDevice;
                }

                // Created last, so a calibration exists only when location, link, IMS and device
                // type are all set.
                m_oCalibration = new Cal_G0_AX(this);
            }
            else return Model.ReturnCode.Unknown_SubDevice;
                      
            return Model.ReturnCode.OK;
        }

        /// <summary>
        /// For Starting the calibration it is necessary to create a Thread.
        /// </summary>
        /// <param name="oThreadStart">Calibration to call in the thread.</param>
        /// <param name="strName">Name of function.</param>
        private void StartNewThread(ThreadStart oThreadStart, string strName)
        {
            try
            {
                // Any exception while creating, naming or starting the thread ends in the catch.
                // The thread name includes the link text, e.g. "CalSetpointThread " followed by
                // m_oLink.GetString().
                Thread oThread = new Thread(oThreadStart);
                oThread.Name = strName + " " + m_oLink.GetString();
                oThread.Start();
                // Assigned only after Start returns. Starting another operation replaces the
                // reference to the previous thread.
                m_oThread = oThread;
            }
            catch
            {
                m_oThread = null;
                m_oThreadRC = Model.ReturnCode.UNKNOWN;
            }

        }

        /// <summary>
        /// Write Device specific Defaults in the the Calibration Params.
        /// before this function the params have to be read from the SubDevice.
        /// </summary>
        internal void SetDefaultAll()
        {
            // Every operation below follows this pattern. The call returns at once, and the
            // outcome appears later in m_oThreadRC from the worker thread.
            ThreadStart oThreadStart = () =>
            {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = m_oCalibration.SetDefaultAll();
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "SetDefaultAllThread");
        }

        /// <summary>
        /// Calibration the Analog Input UI-Offset that means the minimal current at output A0 ZERO set current. (Calibration_UIOffset)
        /// </summary>
        /// <param name="oIOS">IO_Signal to control the Analog Input.</param>
        /// <param name="dStartMaxAbs">AbsoluteTolerance for Start.</param>
        /// <param name="dEndMaxAbs">AbsoluteTolerance for End.</param>
        internal void CalUIOffset(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            ThreadStart oThreadStart = () =>
                {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = m_oCalibration.CalOffset(oIOS, dStartMaxAbs, dEndMaxAbs);
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "CalUIOffsetThread");
        }

        /// <summary>
        /// Calibration the Analog Input UI-Scale that means the minimal current at output A0 MAX set current. (Calibration_UIScale)
        /// </summary>
        /// <param name="oIOS">IO_Signal to control the Analog Input.</param>
        /// <param name="dStartMaxRel">RelativeTolerance for Start.</param>
        /// <param name="dEndMaxRel">RelativeTolerance for End.</param>
        internal void CalUIScaleInside(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            ThreadStart oThreadStart = () =>
                {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = m_oCalibration.CalScaleInside(oIOS, dStartMaxRel, dEndMaxRel);
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "CalUIScaleInsideThread");
        }

        /// <summary>
        /// Calibration the Analog Input UI-Scale that means the minimal current at output A0 MAX set current. (Calibration_UIScale)
        /// </summary>
        /// <param name="oIOS">IO_Signal to control the Analog Input.</param>
        /// <param name="dStartMaxRel">RelativeTolerance for Start.</param>
        /// <param name="dEndMaxRel">RelativeTolerance for End.</param>
        internal void CalUIScaleTransformer(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            ThreadStart oThreadStart = () =>
            {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = m_oCalibration.CalScaleTransformer(oIOS, dStartMaxRel, dEndMaxRel);
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "CalUIScaleTransformerThread");
        }

        /// <summary>
        /// Calibration the Analog Input UI-Offset that means the minimal current at output A0 ZERO set current. (Calibration_UIOffset)
        /// </summary>
        /// <param name="oIOS">IO_Signal to control the Analog Input.</param>
        /// <param name="dStartMaxAbs">AbsoluteTolerance for Start.</param>
        /// <param name="dEndMaxAbs">AbsoluteTolerance for End.</param>
        internal void CalUIOffsetEff(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            ThreadStart oThreadStart = () =>
            {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = m_oCalibration.CalOffsetEff(oIOS, dStartMaxAbs, dEndMaxAbs);
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "CalUIOffsetEffThread");
        }

        /// <summary>
        /// Calibration the Analog Output 0-20mA.
        /// @For &lt; 3mA Set (dAnalogOutputHigh) measured (dStartMeasured).
        /// @For &gt; 17mA Set measured (dEndMeasured) Set (dAnalogOutputLow).
        /// </summary>
        /// <param name="oIOS">IO_Signal to control the Analog Input.</param>
        internal void CalAnalogOutput(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            ThreadStart oThreadStart = () =>
            {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = m_oCalibration.CalAnalogOutput(oIOS, dStartMaxRel, dEndMaxRel);
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "CalAnalogOutputThread");
        }

        /// <summary>
        /// Calibrate Setpoint 800 at analog input.
        /// </summary>
        /// <param name="oIOS">IO_Signal to control the Analog Input.</param>
        /// <param name="dStartMaxRel">RelativeTolerance for Start.</param>
        /// <param name="dEndMaxRel">RelativeTolerance for End.</param>
        internal void CalSetpoint(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            ThreadStart oThreadStart = () =>
            {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = m_oCalibration.CalSetpoint(oIOS, dStartMaxRel, dEndMaxRel);
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "CalSetpointThread");
        }

        /// <summary>
        /// Calibration the Analog Input UI-Temperature that means Temperature == 25°C. (Calibration_T)
        /// </summary>
        /// <param name="oIOS">IO_Signal to control the Analog Input.</param>
        /// <param name="dStartMaxAbs">AbsoluteTolerance for Start.</param>
        /// <param name="dEndMaxAbs">AbsoluteTolerance for End.</param>
        internal void CalTemperature(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            ThreadStart oThreadStart = () =>
            {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = m_oCalibration.CalTemperature(oIOS, dStartMaxAbs, dEndMaxAbs);
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "CalTemperatureThread");
        }

        /// <summary>
        /// RestoreParam the Default for the SubDevice.
        /// </summary>
        internal void RestoreParam()
        {
            // HWParam.RestoreParam does not use m_oCalibration. The check still makes restoring
            // possible only after a successful SetSubDevice.
            ThreadStart oThreadStart = () =>
            {
                if (m_oCalibration != null)
                {
                    m_oThreadRC = HWParam.RestoreParam(m_strLocation, m_oLink);
                }
                else
                {
                    m_oThreadRC = Model.ReturnCode.Unknown_Device;
                }
            };
            StartNewThread(oThreadStart, "RestoreParamThread");
        }
    } //class AlignmentDevice
} //namespace ThyroWCFLibrary.Alignment
