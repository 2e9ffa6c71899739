/*
 * Keeps the set of open serial, Ethernet and virtual ports in step with the devices that are
 * actually present. GetPortList queries WMI Plug and Play entities, takes the COM name out of each
 * display name, and keeps only ports that are allowed by the registry lists or that match the
 * known-device table. CheckPortList closes tracked serial ports that have disappeared, then opens
 * new ones. Each open runs on its own worker thread, and a per-port thread registry stops two
 * attempts for the same port from running together. The open-port list is shared across threads
 * and is guarded by m_oLock.
 */
namespace ThyroServiceLibrary.Management
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Linq;
    using ThyroServiceLibrary.Distribution;
    using ThyroServiceLibrary.HelperClass;
    using System.Management;
    using ThyroServiceLibrary.Data;
    using System.Reflection;
    using System.Diagnostics;
    using System.Net;
    using ThyroWCFLibrary.HelperClass;

    class PortList
    {
        /// <summary>
        /// One row of the known-device table: a device-ID prefix, a manufacturer prefix where an
        /// empty value matches any manufacturer, and three baud rates that GetPortList copies into
        /// PortInformation.m_anBaudRate.
        /// </summary>
        struct USBDevice
        {
            public string strDeviceID;
            public string strManufacturer;
            public int[] anBaudRate;

            public USBDevice(string strManufacturer, string strDeviceID, int nBaudRate1, int nBaudRate2, int nBaudRate3)
            {
                this.strManufacturer = strManufacturer;
                this.strDeviceID = strDeviceID;
                this.anBaudRate = new int[3];
                this.anBaudRate[0] = nBaudRate1;
                this.anBaudRate[1] = nBaudRate2;
                this.anBaudRate[2] = nBaudRate3;
            }
        };
        private List<USBDevice> m_oUSBDeviceList = new List<USBDevice>();
        /// <summary>
        /// Baud rates given to every port named in MyRegistry.astrPortUse, whatever device sits
        /// behind it.
        /// </summary>
        private USBDevice m_oUSBDeviceDefault = new USBDevice("", "", 115200, 3000000, 38400);

        /// <summary>
        /// Ports whose PortService.Start returned ComPort_IsOpen. The list is read and changed
        /// under m_oLock, and each entry is also locked on itself while it is stopped and removed.
        /// </summary>
        protected List<PortService> m_oOpenPortList = new List<PortService>();
        protected Object m_oLock = new Object();

        /// <summary>
        /// GetPortList compares each detected device against every row in this table, not just the
        /// first row that matches.
        /// </summary>
        internal PortList()
        {
            m_oUSBDeviceList.Add(new USBDevice("", "ACPI\\PNP0501", 115200, 38400, 0));
            m_oUSBDeviceList.Add(new USBDevice("Texas Instruments", "USB\\VID_2047&PID_0300", 115200, 0, 0));
            m_oUSBDeviceList.Add(new USBDevice("STMicroelectronics", "USB\\VID_0483&PID_5740", 115200, 0, 0));
            m_oUSBDeviceList.Add(new USBDevice("FTDI", "FTDIBUS", 115200, 0, 0));
            m_oUSBDeviceList.Add(new USBDevice("Prolific", "USB\\VID_067B&PID_2303", 115200, 38400, 0));
            m_oUSBDeviceList.Add(new USBDevice("Moxa Inc.", "MXUPSER\\MXUPORT", 115200, 0, 0));
        }

        /// <summary>
        /// One pending open attempt: the worker thread, the time it was created, and the port name
        /// it is opening.
        /// </summary>
        private class USBThread
        {
          public Thread oThread;
          public DateTime oDateTime;
          public string strPort;
          public USBThread(Thread oThread, string strPort)
          {
            this.oThread = oThread;
            this.oDateTime = DateTime.Now;
            this.strPort = strPort;
          }
        }

        /// <summary>
        /// Registry of open-attempt threads, looked up by port name, so CheckPortIsOpen starts at
        /// most one listed attempt per port.
        /// </summary>
        private class ListUSBThread
        {
          private List<USBThread> m_listUSBThread = new List<USBThread>();
          public USBThread Get(string strPort)
          {
            foreach (USBThread oUSBThread in m_listUSBThread)
            {
              if (oUSBThread.strPort.Equals(strPort))
              {
                return oUSBThread;
              }
            }
            return null;
          }
          /// <summary>
          /// Walks backwards so that removing an entry does not shift the ones not yet visited.
          /// Finished threads are dropped. A thread older than 10 s is joined for only 10 ms, so
          /// this call never blocks for long, and a thread that is still running stays listed until
          /// a later call finds it stopped.
          /// </summary>
          public void Stop()
          {
            for (int nIdx = m_listUSBThread.Count - 1; nIdx >= 0; --nIdx)
            {
              USBThread oThread = m_listUSBThread.ElementAt(nIdx);
              if (oThread.oThread.ThreadState == System.Threading.ThreadState.Stopped)
              {
                Helper.WriteStringToLogFile("__CheckPortIsOpen " + oThread.oThread.ThreadState);
                m_listUSBThread.Remove(oThread);
              }
              else
              {
                TimeSpan oSpan = DateTime.Now - oThread.oDateTime;
                if (oSpan.TotalSeconds > 10.0)
                {
                  Helper.WriteStringToLogFile("__ListUSBThread Join " + (DateTime.Now - oThread.oDateTime).TotalSeconds);
                  oThread.oThread.Join(10);
                }
              }
              Helper.WriteStringToLogFile("__CheckPortIsOpen Stop " + m_listUSBThread.Count);
            }
          }
          public void Add(USBThread oUSBThread)
          {
            if (oUSBThread != null)
            {
              m_listUSBThread.Add(oUSBThread);
            }
          }
        }

        private ListUSBThread m_oListUSBThread = new ListUSBThread();
        /// <summary>
        /// Wraps the address in a one-entry list whose port name is the address text, so an address
        /// that is already open is recognised by that string and is not opened again.
        /// </summary>
        public void CheckEthernetIsOpen(IPAddress oIPAddress)
        {
            List<PortInformation> oNewPortList = new List<PortInformation>();
            PortInformation oPortInformation =
            new PortInformation();
            oPortInformation.m_oIPAddress = oIPAddress;
            oPortInformation.m_strPortName = oPortInformation.m_oIPAddress.ToString();
            oNewPortList.Add(oPortInformation);
            lock (m_oLock)
            {
                CheckPortIsOpen(oNewPortList);
            }
        }
        /// <summary>
        /// Same as CheckEthernetIsOpen, but for a named virtual port that carries its first
        /// sub-device and version.
        /// </summary>
        public void CheckVirtualIsOpen(string strPortName, byte m_ucFirstSubDevice, byte ucVersion)
        {
            List<PortInformation> oNewPortList = new List<PortInformation>();
            PortInformation oPortInformation = new PortInformation();
            oPortInformation.m_strPortName = strPortName;
            oPortInformation.m_ucFirstSubDevice = m_ucFirstSubDevice;
            oPortInformation.m_ucVersion = ucVersion;
            oNewPortList.Add(oPortInformation);
            lock (m_oLock)
            {
                CheckPortIsOpen(oNewPortList);
            }
        }

        /// <summary>
        /// For each listed port that is not yet open, starts a worker thread that builds and starts
        /// a PortService. Callers hold m_oLock, so a worker's own lock on m_oLock waits until the
        /// caller releases it before the port is added.
        /// </summary>
        private void CheckPortIsOpen(List<PortInformation> oNewPortList)
        {
            try
            {
                for (int nIdx = 0; nIdx < oNewPortList.Count; ++nIdx)
                {
                    PortInformation oPortNew = oNewPortList[nIdx];
                    PortService oPortFind = m_oOpenPortList.Find(delegate(PortService oPort)
                    {
                        return oPort.m_strPortName.Equals(oPortNew.m_strPortName);
                    });
                    if (oPortFind == null) // (COM1 != ...)
                    {
                        // Runs on the worker thread. Only a port that reports ComPort_IsOpen is
                        // added and announced through InformAddPort; otherwise the service is
                        // stopped again.
                        ThreadStart oStart = delegate()
                        {
                            PortService oPortService = null;
                            try
                            {
                                oPortService = new PortService(oPortNew);    // Constructor PortService()
                                ReturnCode oRC = oPortService.Start(); // Open Port
                                if (oRC == ReturnCode.ComPort_IsOpen)  // Port ist offen, COM1 ist da
                                {
                                    Helper.TraceWriteLine("Open new port " + oPortNew.m_strPortName);
                                    lock (m_oLock)
                                    {
                                        m_oOpenPortList.Add(oPortService);
                                        oPortService.m_oInform.InformAddPort(oPortService.m_strPortName, null);
                                    }
                                }
                                else
                                {
                                    Helper.TraceWriteLine("Can't open new port " + oPortNew.m_strPortName);
                                    oPortService.Stop();
                                }
                            }
                            catch (ThreadAbortException oException1)
                            {
                                Helper.AddApplicationEventLogEntry("PortList:CheckPortIsOpen ThreadAbortException\r\nEvent:" + oException1, EventLogEntryType.Error);
                            }
                            catch (Exception oException2)
                            {
                                Helper.TraceWriteLine("Can't open new port " + oPortNew.m_strPortName + "/n/r" + oException2.Message);
                            }
                            return;
                        };
                        Thread oThread = new Thread(oStart) { Name = "OpenPort " + oPortNew.m_strPortName };
                        // Prunes finished threads first. A port whose earlier attempt is still
                        // listed is skipped, and the new thread is then never started.
                        m_oListUSBThread.Stop();
                        if (m_oListUSBThread.Get(oPortNew.m_strPortName) == null)
                        {
                            USBThread oUSBThread = new USBThread(oThread, oPortNew.m_strPortName);
                            oThread.Start();
                            m_oListUSBThread.Add(oUSBThread);
                        }
                    }
                }
            }
            catch (ThreadAbortException oException1)
            {
                Helper.AddApplicationEventLogEntry("PortList:CheckPortIsOpen ThreadAbortException\r\nEvent:" + oException1, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Closes tracked serial ports that are missing from the fresh WMI list. Ports that have an
        /// IP address or are virtual are left alone, because WMI never lists them.
        /// </summary>
        private void CheckPortMustClose(List<PortInformation> oNewPortList)
        {
            bool bRestart = true;
            // Removing from m_oOpenPortList inside foreach would break the enumerator, so the loop
            // stops after each removal and starts the scan again until a full pass removes
            // nothing.
            while (bRestart)
            {
                bRestart = false;
                foreach (PortService oPortOld in m_oOpenPortList)
                {
                    if (oPortOld.m_oIPAddress == null && oPortOld.bVirtual == false)
                    {
                        PortInformation oPortFind = oNewPortList.Find(delegate(PortInformation oPort)
                        {
                            return oPort.m_strPortName.Equals(oPortOld.m_strPortName);
                        });
                        if (oPortFind == null)
                        {
                            lock (oPortOld)
                            {
                                oPortOld.Stop();
                                m_oOpenPortList.Remove(oPortOld);
                                oPortOld.m_oInform.InformRemovePort(oPortOld.m_strPortName, null);
                                Helper.TraceWriteLine("Close port " + oPortOld.m_strPortName);
                            }
                            bRestart = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops, removes and announces every open port, using the same restart-after-removal loop
        /// as CheckPortMustClose. Callers hold m_oLock.
        /// </summary>
        private void CloseAll()
        {
            bool bRestart = true;
            while (bRestart)
            {
                bRestart = false;
                foreach (PortService oPortOld in m_oOpenPortList)
                {
                    lock (oPortOld)
                    {
                        oPortOld.Stop();
                        m_oOpenPortList.Remove(oPortOld);
                        oPortOld.m_oInform.InformRemovePort(oPortOld.m_strPortName, null);
                        Helper.TraceWriteLine("Close port " + oPortOld.m_strPortName);
                    }
                    bRestart = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Closes the first open port whose stored device ID occurs inside the given ID, matched by
        /// substring after backslash normalisation.
        /// </summary>
        internal void DeviceIDMustClose(string strDeviceID)
        {
            string strMyDeviceID = "";
            lock (m_oLock)
            {
                try
                {
                    // Collapses each doubled backslash into one, so the text can be compared with
                    // device IDs as WMI reports them. A failure here is logged and the scan still
                    // runs.
                    strMyDeviceID = strDeviceID.Replace("\\\\", "\\");
                }
                catch (Exception oException)
                {
                    Helper.AddServerDebugLogEntry(oException);
                }
                try
                {
                    foreach (PortService oPortOld in m_oOpenPortList)
                    {
                        if (oPortOld.m_strDeviceID != null && strMyDeviceID.Contains(oPortOld.m_strDeviceID))
                        {
                            lock (oPortOld)
                            {
                                oPortOld.Stop();
                                m_oOpenPortList.Remove(oPortOld);
                                oPortOld.m_oInform.InformRemovePort(oPortOld.m_strPortName, null);
                                Helper.TraceWriteLine("Close port " + oPortOld.m_strPortName);
                            }
                            // Leaving right after the removal keeps the foreach from continuing
                            // over a list it has just changed, so at most one port is closed per
                            // call.
                            break;
                        }
                    }
                }
                catch (Exception oException)
                {
                    Helper.AddServerDebugLogEntry(oException);
                }
            }
        }
        /// <summary>
        /// Closes at most one port whose name matches exactly; the break after the removal keeps
        /// the enumerator valid.
        /// </summary>
        internal void PortMustClose(string strPort)
        {
            lock (m_oLock)
            {
                foreach (PortService oPortOld in m_oOpenPortList)
                {
                    if (strPort.Equals(oPortOld.m_strPortName))
                    {
                        lock (oPortOld)
                        {
                            oPortOld.Stop();
                            m_oOpenPortList.Remove(oPortOld);
                            oPortOld.m_oInform.InformRemovePort(oPortOld.m_strPortName, null);
                            Helper.TraceWriteLine("Close port " + oPortOld.m_strPortName);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the candidate serial ports from Win32_PNPEntity. Any entity that lacks a
        /// manufacturer, device ID, matching PNPDeviceID, name or "(COM…)" part is skipped.
        /// </summary>
        private List<PortInformation> GetPortList()
        {
            List<PortInformation> oPortList = new List<PortInformation>();
            ManagementScope oManagementScope = new ManagementScope("\\\\localhost\\root\\cimv2");
            oManagementScope.Connect();
            ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_PNPEntity");
            EnumerationOptions oEnumOptions = new EnumerationOptions();
            // With ReturnImmediately off, Get blocks until the query completes instead of
            // returning while results are still arriving.
            oEnumOptions.ReturnImmediately = false;
            ManagementObjectSearcher oManagementObjectSearch = new ManagementObjectSearcher(oManagementScope, oQuery, oEnumOptions);
            ManagementObjectCollection oManagementObjectCollection = oManagementObjectSearch.Get();
            try
            {
                string[] astrPortBlock = MyRegistry.astrPortBlock;
                string[] astrPortUse = MyRegistry.astrPortUse;
                foreach (ManagementObject oMO in oManagementObjectCollection)
                using (oMO)
                {
                    PortInformation oPort = new PortInformation();
                    oPort.m_strManufacturer = oMO["Manufacturer"] as string;
                    if (oPort.m_strManufacturer == null)
                    {
                        continue;
                    }
                    oPort.m_strDeviceID = oMO["DeviceID"] as string;
                    if (oPort.m_strDeviceID == null)
                    {
                        continue;
                    }
                    string strPNPDeviceID = oMO["PNPDeviceID"] as string;
                    // Keeps only entities whose PNPDeviceID is equal to their DeviceID.
                    if (strPNPDeviceID == null || strPNPDeviceID != oPort.m_strDeviceID)
                    {
                        continue;
                    }
                    oPort.m_strName = oMO["Name"] as string; // "Prolific USB-to-Serial Comm Port (COM3)"
                    if (oPort.m_strName == null)
                    {
                        continue;
                    }
                    // Example: a name ending in "(COM12)" gives nIdx1 at "(", then strTmp is
                    // "COM12)", nIdx2 is 5, and the port name is "COM12". A name with no ")" after
                    // it gives -1 and is skipped.
                    int nIdx1 = oPort.m_strName.IndexOf("(COM");
                    if (nIdx1 < 0)
                    {
                        continue;
                    }
                    string strTmp = oPort.m_strName.Substring(nIdx1 + 1); // COM3)
                    int nIdx2 = strTmp.IndexOf(")");
                    if (nIdx2 <= 0)
                    {
                        continue;
                    }
                    oPort.m_strPortName = strTmp.Substring(0, nIdx2); // COM3
                    // The registry block list wins over everything else: a blocked port is never
                    // returned, even if it is also listed in astrPortUse.
                    if (astrPortBlock.Contains(oPort.m_strPortName))
                    {
                        continue;
                    }
                    if (astrPortUse.Contains(oPort.m_strPortName))
                    {
                        oPort.m_anBaudRate = m_oUSBDeviceDefault.anBaudRate;
                        oPortList.Add(oPort);
                    }
                    else
                    {
                        // A port that is not forced in by the registry is returned once for every
                        // table row where its device ID starts with the row's prefix and its
                        // manufacturer matches, and it takes that row's baud rates.
                        foreach (USBDevice oDevice in m_oUSBDeviceList)
                        {
                            if (oPort.m_strDeviceID.StartsWith(oDevice.strDeviceID))
                            {
                                if (oDevice.strManufacturer.Equals("") || oPort.m_strManufacturer.StartsWith(oDevice.strManufacturer))
                                {
                                    oPort.m_anBaudRate = oDevice.anBaudRate;
                                    oPortList.Add(oPort);
                                }
                            }
                        }
                    }
                }
            }
            catch (ObjectDisposedException oException)
            {
                Helper.AddServerDebugLogEntry(oException);
                // ManagementObjectEnumerator: Owner removed while collection is being enumerated. Call Reset() on you ManagementObjectCollection object to update enumerator.
                // no list: CheckPortList keeps the open ports until the next check
                throw;
            }
            finally
            {
                oManagementObjectCollection.Dispose();
                oManagementObjectSearch.Dispose();
            }
            return oPortList;
        }

        /// <summary>
        /// Periodic entry point: read WMI, then close vanished ports before opening new ones, both
        /// under one hold of m_oLock. Any exception is logged and swallowed.
        /// </summary>
        internal void CheckPortList()
        {
            Helper.WriteStringToLogFile("__CheckPortList");
            try
            {
                List<PortInformation> oNewPortList = GetPortList();
                // While Server.nCounter is below 1, every tracked port is closed and nothing is
                // opened.
                if (Server.nCounter < 1)
                { // Nur zu Beginn
                    lock (m_oLock)
                    {
                        CloseAll();
                    }
                    return;
                }
                // When WMI yields no candidates, a removal for "COM*" is sent through a fresh
                // Port's informer; the close and open steps still run afterwards.
                if (oNewPortList.Count < 1)
                {
                    Port oPort = new Port();
                    oPort.m_oInform.InformRemovePort("COM*", null);
                }
                lock (m_oLock)
                {
                    CheckPortMustClose(oNewPortList);
                    CheckPortIsOpen(oNewPortList);
                }
            }
            catch (Exception oException)
            {
                Helper.AddServerDebugLogEntry(oException);
            }
        }
        /// <summary>
        /// First sends a "Start" message with the assembly build time through InformRemovePort to
        /// the given publisher, then lets each open port report its own state under m_oLock.
        /// </summary>
        public void InformAll(Publisher oPublisher)
        {
            Inform oInform = new Inform();
            oInform.InformRemovePort("Start " + Helper.DateTimeToString(BuildDateTime.GetBuildDateTime(Assembly.GetExecutingAssembly())), oPublisher);
            lock (m_oLock)
            {
                foreach (PortService oPort in m_oOpenPortList)
                {
                    oPort.InformAll(oPublisher);
                }
            }
        }
        /// <summary>
        /// Sends an alive message only when a publisher is given; with null it does nothing.
        /// </summary>
        public void InformAlive(Publisher oPublisher)
        {
            Inform oInform = new Inform();
            if (oPublisher != null)
            {
                oInform.InformAlive(oPublisher);
            }
        }
    }
}
