using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.ExternalController;

namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Issues one calibration step to every collected AlignmentDevice and returns one ReturnCode
    /// per device, in the same order as listAD.
    /// </summary>
    public class Alignment : IDisposable
    {
        List<AlignmentDevice> m_listAD = new List<AlignmentDevice>();
        object m_oLock = new object();                                  // Lock für Thread-Access auf Alignment
        object m_oLockThread = new object();                            // Lock für Thread-Ausführung (Eine nach der anderen)
        /// <summary>
        /// Static, so the last non-null ModelAccess passed to any instance is shared by all
        /// instances.
        /// </summary>
        internal static ModelAccess s_oModelAccess;

        public Alignment(ModelAccess oModelAccess)
        {
            if (oModelAccess != null)
            {
                s_oModelAccess = oModelAccess;
            }
        }
        ~Alignment()
        {
            ClearParam();
        }
        public void Dispose()
        {
            ClearParam();
        }
        public ReturnCode GetSubDevices(IMeasureSignal oIMS, DeviceType oDeviceType = DeviceType.UNKNOWN)
        {
            // Runs outside m_oLock and on every call, before the device list is rebuilt.
            ClearParam();
            lock (m_oLock)
            {
                m_listAD.Clear();

                if (oIMS == null)
                {
                    // The list is already empty here, so later calibration calls return empty
                    // result lists.
                    return ReturnCode.IOSignalNoMeasureInterface;
                }

                // Alle oSubDevice
                List<Location> listLocationIn = AllData.m_oLocationList.listLocation;
                foreach (Location oLocation in listLocationIn)
                {
                    if (oLocation.bIsDevice)
                    {
                        List<GroupSubDevice> listGroupSubDevice = oLocation.oDevice.listGroupSubDevice;
                        foreach (GroupSubDevice oGSD in listGroupSubDevice)
                        {
                            List<SubDevice> listSubDevice = oGSD.listSubDevice;

                            foreach (SubDevice oSD in listSubDevice)
                            {
                                AlignmentDevice oAD = new AlignmentDevice();
                                ReturnCode oRC = oAD.SetSubDevice(oIMS, oLocation.strLocation, oSD.oLink);
                                // Sub-devices that SetSubDevice rejects are left out without
                                // notice.
                                if (oRC == ReturnCode.OK)
                                {
                                    m_listAD.Add(oAD);
                                }
                            }
                        }
                    }
                }

                // Alignment -> Master oder Slave
                if (oDeviceType != DeviceType.UNKNOWN)
                {
                    for (int i = 0; i < m_listAD.Count; i++)
                    {
                        if (m_listAD[i].oDeviceType != oDeviceType)
                        {
                            m_listAD.RemoveAt(i);
                            // Stepping back keeps the index on the element that shifted into
                            // place; e.g. removing index 2 of 5 moves the former index 3 to 2.
                            i--;
                        }
                    }
                }
            }
            return ReturnCode.OK;
        }
        /// <summary>
        /// Joins each device thread in list order; a device without a thread yields UNKNOWN. Join
        /// blocks until that thread ends.
        /// </summary>
        private List<ReturnCode> GetListReturnCode(int nTimeOut)
        {
            List<ReturnCode> listRet = new List<ReturnCode>();
            Thread oThread;

            foreach (AlignmentDevice oAD in m_listAD)
            {
                oThread = oAD.oThread;
                if (oThread == null)
                {
                    listRet.Add(ReturnCode.UNKNOWN);
                }
                else
                {
                    oThread.Join();
                    if (oThread.IsAlive == false)
                    {
                        listRet.Add(oAD.oThreadRC);
                    }
                    else
                    {
                        listRet.Add(ReturnCode.UNKNOWN);
                    }
                }
            }
            return listRet;
        }
        public List<ReturnCode> SetDefaultAll()
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            // All devices are started before any result is collected; m_oLock is held throughout,
            // so GetSubDevices and listAD wait until every device thread has ended.
            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.SetDefaultAll();
                }

                listRet = GetListReturnCode(2000);
            }
            return listRet;
        }
        public List<ReturnCode> CalUIOffset(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalUIOffset(oIOS, dStartMaxAbs, dEndMaxAbs);
                }

                listRet = GetListReturnCode(5000);
            }
            return listRet;
        }
        public List<ReturnCode> CalUIScaleInside(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalUIScaleInside(oIOS, dStartMaxRel, dEndMaxRel);
                }

                listRet = GetListReturnCode(5000);
            }
            return listRet;
        }
        public List<ReturnCode> CalUIScaleTransformer(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalUIScaleTransformer(oIOS, dStartMaxRel, dEndMaxRel);
                }

                listRet = GetListReturnCode(5000);
            }
            return listRet;
        }
        public List<ReturnCode> CalUIOffsetEff(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalUIOffsetEff(oIOS, dStartMaxAbs, dEndMaxAbs);
                }

                listRet = GetListReturnCode(5000);
            }
            return listRet;
        }
        public List<ReturnCode> CalAnalogOutput(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalAnalogOutput(oIOS, dStartMaxRel, dEndMaxRel);
                }

                listRet = GetListReturnCode(5000);
            }
            return listRet;
        }
        public List<ReturnCode> CalSetpoint(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalSetpoint(oIOS, dStartMaxRel, dEndMaxRel);
                }

                listRet = GetListReturnCode(5000);
            }
            return listRet;
        }
        public List<ReturnCode> CalTemperature(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.CalTemperature(oIOS, dStartMaxAbs, dEndMaxAbs);
                }

                listRet = GetListReturnCode(5000);
            }
            return listRet;
        }
        public List<ReturnCode> RestoreParam()
        {
            List<ReturnCode> listRet = new List<ReturnCode>();

            lock (m_oLock)
            {
                foreach (AlignmentDevice oAD in m_listAD)
                {
                    oAD.RestoreParam();
                }

                listRet = GetListReturnCode(5000);
            }
            return listRet;
        }
        public List<AlignmentDevice> listAD
        {
            get
            {
                // Returns a copy of the list so callers can iterate while another call rebuilds
                // it; the AlignmentDevice objects themselves are shared.
                List<AlignmentDevice> listRet = new List<AlignmentDevice>();
                lock (m_oLock)
                {
                    foreach (AlignmentDevice oAD in m_listAD)
                        listRet.Add(oAD);
                }
                return listRet;
            }
        }

        public void ClearParam()
        {
            HWParam.ClearParam(null, null);
        }
    }
}
