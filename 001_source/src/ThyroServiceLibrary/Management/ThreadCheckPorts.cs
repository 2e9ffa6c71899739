/*
 * Watches WMI for USB controller device changes and keeps the shared port list in step on a
 * background loop. The constructor installs a new PortListService as Server.s_oPortList, prepares
 * the watcher and starts the loop; the watcher runs only while Server.nCounter is non-zero,
 * because the loop starts it when the counter leaves zero and stops it when it returns there. The
 * event handler and AddRestorePort mostly leave work for the loop through a recheck flag and a
 * port queue. Dispose ends the loop by clearing Server.s_bContinue.
 */
using System;
using System.Threading;
using System.Collections;
using System.Management;

using ThyroServiceLibrary.HelperClass;



namespace ThyroServiceLibrary.Management
{
    class ThreadCheckPorts : IDisposable
    {
        #region fields

        private Thread m_oThreadManagement;
        private ManagementEventWatcher m_oWatcher;
        /// <summary>
        /// Set by creation events and by the loop's idle count; the loop clears it when it rechecks
        /// the port list.
        /// </summary>
        private bool m_bCheckPortList;
        private Queue m_oRemovePortQueue = new Queue();
        /// <summary>
        /// Serialises Start, Stop and Dispose; Monitor locks are re-entrant, so Dispose can call
        /// Stop while holding this lock.
        /// </summary>
        private object m_oLockWatcher = new object();
        #endregion

        #region constructor
        public ThreadCheckPorts()
        {
            Server.s_oPortList = new PortListService();
            try
            {
                // Reports creation, deletion and modification of Win32_USBControllerDevice
                // instances, with WMI polling for them at one-second intervals.
                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "__InstanceOperationEvent";
                query.WithinInterval = new TimeSpan(0, 0, 0, 1);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerDevice'";
                ManagementScope scope = new ManagementScope(@"root\CIMV2");
                scope.Options.EnablePrivileges = true;
                m_oWatcher = new ManagementEventWatcher(scope, query);
                m_oWatcher.EventArrived += new EventArrivedEventHandler(HandleEvent);

                m_oThreadManagement = new Thread(ThreadLoopManagement);
                m_oThreadManagement.Name = "ServerManagementThread";
                m_oThreadManagement.IsBackground = true;
                m_oThreadManagement.Start();
            }
            catch (Exception ex)
            {
                Helper.AddServerDebugLogEntry(ex, null);
            }
        }

        #endregion

        #region public methods
        public void Dispose()
        {
            lock (m_oLockWatcher)
            {
                Server.s_bContinue = false;
                Stop();
                if (null != m_oWatcher)
                {
                    m_oWatcher.Dispose();
                }
                m_oWatcher = null;
            }
        }
        /// <summary>
        /// The port list is rechecked before the watcher starts, so the list reflects ports already
        /// present before any event arrives.
        /// </summary>
        private void Start()
        {
            lock (m_oLockWatcher)
            {
                try
                {
                    Server.s_oPortList.CheckPortList();
                    m_oWatcher.Start();
                }
                catch (Exception ex)
                {
                    Helper.AddServerDebugLogEntry(ex, null);
                }
            }
        }
        private void Stop()
        {
            lock (m_oLockWatcher)
            {
                try
                {
                    // Stopping the watcher first keeps new events out during the final recheck,
                    // after which the telegram log's ports are cleared.
                    m_oWatcher.Stop();
                    Thread.Sleep(500);
                    Server.s_oPortList.CheckPortList();
                    Thread.Sleep(500);
                    TelegramLog.ClearAllPorts();
                }
                catch (Exception ex)
                {
                    Helper.AddServerDebugLogEntry(ex, null);
                }
            }
        }
        /// <summary>
        /// Only queues the name; the loop later passes it to PortMustClose while Server.nCounter is
        /// above zero, or discards it if the counter is zero.
        /// </summary>
        public void AddRestorePort(string strPort)
        {
            lock (m_oRemovePortQueue)
            {
                m_oRemovePortQueue.Enqueue(strPort);
            }
            Helper.WriteStringToLogFile("AddRestorePort " + strPort);
        }
        #endregion

        #region event handling 

        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                string sEventType = e.NewEvent.ClassPath.ClassName;
                // The switch runs once for each property holding a ManagementBaseObject, so an
                // event carrying several such properties is handled several times.
                foreach (PropertyData pd in e.NewEvent.Properties)
                {
                    ManagementBaseObject instance = null;
                    if ((instance = pd.Value as ManagementBaseObject) != null)
                    {
                        Helper.TraceWriteLine(sEventType.ToString() + " event occurred.");
                        switch (sEventType)
                        {
                            case "__InstanceCreationEvent":
                                Helper.WriteStringToLogFile("__InstanceCreationEvent");
                                lock (m_oRemovePortQueue)
                                {
                                    m_bCheckPortList = true;
                                }
                                 break;
                            case "__InstanceDeletionEvent":
                                Helper.WriteStringToLogFile("__InstanceDeletionEvent");
                                // A missing Dependent value skips the call.
                                string strArg = instance["Dependent"] as string;
                                if (strArg == null) break;
                                Server.s_oPortList.DeviceIDMustClose(strArg);
                                break;
                                
                            case "__InstanceModificationEvent" :
                                Helper.WriteStringToLogFile("__InstanceModificationEvent");
                                break;
                        }
                        // While the counter is zero the loop ignores the flag, so events then
                        // recheck the list here directly.
                        if (Server.nCounter == 0)
                        {
                            Server.s_oPortList.CheckPortList();
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                Helper.AddServerDebugLogEntry(ex, null);
            }
        }
        #endregion

        #region private methods

        private void ThreadLoopManagement()
        {
            int nOldCounter = 0;
            int nActCounter = 0;
            int nTryCounter = 0;

            while (Server.s_bContinue)
            {
                try
                {
                    nActCounter = Server.nCounter;
                    // Only transitions matter: 0 to n starts the watcher, n to 0 stops it, and a
                    // change between two non-zero values does neither.
                    if (nOldCounter != nActCounter)
                    {
                        if (nActCounter == 0)
                        {
                            Stop();
                        }
                        else if (nOldCounter == 0)
                        {
                            Start();
                        }
                    }
                    nOldCounter = nActCounter;
                    if (nOldCounter > 0)
                    {
                        // Without events the list is still rechecked: after five passes without a
                        // check the flag is forced on, so every sixth pass rechecks; while
                        // Server.bSuspend is set the check is skipped and the count keeps cycling.
                        if (!Server.bSuspend && m_bCheckPortList)
                        {
                            m_bCheckPortList = false;
                            Thread.Sleep(500);
                            Server.s_oPortList.CheckPortList();
                            nTryCounter = 0;
                        }
                        else
                        {
                            nTryCounter++;
                            if (nTryCounter > 4)
                            {
                                nTryCounter = 0;
                                m_bCheckPortList = true;
                            }
                        }
                        // The count is read and each item dequeued under the lock, but
                        // PortMustClose runs outside it so AddRestorePort callers are not blocked
                        // during that call.
                        int nCount;
                        lock (m_oRemovePortQueue)
                        {
                            nCount = m_oRemovePortQueue.Count;
                        }

                        while (nCount > 0)
                        {
                            string strPort;
                            lock (m_oRemovePortQueue)
                            {
                                strPort = (string)m_oRemovePortQueue.Dequeue();
                                nCount = m_oRemovePortQueue.Count;
                            }
                            Server.s_oPortList.PortMustClose(strPort);
                        }
                    }
                    else
                    {
                        // With a zero counter, queued ports and any pending recheck are discarded.
                        lock (m_oRemovePortQueue)
                        {
                            m_oRemovePortQueue.Clear();
                        }
                        m_bCheckPortList = false;
                    }
                    Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                    Helper.AddServerDebugLogEntry(ex, null);
                }
            }
        }

        #endregion

    }

}
