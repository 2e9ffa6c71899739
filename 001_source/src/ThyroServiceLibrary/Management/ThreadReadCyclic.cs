/*
 * Runs one background thread per cyclic port, which alternates between update work and normal read
 * cycles. It runs until either its own flag or the global Server.s_bContinue is cleared. The
 * constructor starts the thread at once. Dispose clears the flag and blocks until the loop has
 * finished its current pass and sleep.
 */
using System;
using System.Threading;
using System.Diagnostics;
using ThyroServiceLibrary.HelperClass;

/// @file 
/// @brief Enthält die Klasse ThreadReadCyclic.

namespace ThyroServiceLibrary.Management
{
    /// @brief Thread für das zyklische Lesen eines Ports.
    internal class ThreadReadCyclic : IDisposable
    {
        private Thread m_oThreadReadCyclic;
        private PortReadCyclic m_oPort;
        /// Flag für Fortsetzen der Schleife
        public bool m_bContinue = true;

        /// @brief Konstruktor, startet den Thread.
        /// @param oPort Zyklisch zu lesender Port
        public ThreadReadCyclic(PortReadCyclic oPort)
        {
            m_oPort = oPort;
            try
            {
                m_oThreadReadCyclic = new Thread(new ThreadStart(ThreadLoop));
                m_oThreadReadCyclic.Name = "ServerReadCyclicThread_" + oPort.m_strPortName;
                m_oThreadReadCyclic.IsBackground = true;
                m_oThreadReadCyclic.Start();
            }
            catch (Exception e)
            {
                Helper.AddServerDebugLogEntry(e, null);
            }
        }

        /// @brief Beendet den Thread und wartet auf sein Ende.
        public void Dispose()
        {
            m_bContinue = false;
            m_oThreadReadCyclic.Join();
        }

        /// @brief Schleife des Threads.
        private void ThreadLoop()
        {
            try
            {
                while (m_bContinue && Server.s_bContinue)
                {
                    DateTime oStart = DateTime.Now;
                    try
                    {
                        // While the port reports an update, UpdateLoop is called back to back with
                        // no pause. Normal reading through NextCycle resumes only once bUpdate is
                        // false.
                        if (m_oPort.bUpdate)
                        {
                            while (m_oPort.bUpdate)
                            {
                                m_oPort.UpdateLoop();
                            }
                        }
                        else
                        {
                            m_oPort.NextCycle();
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception in one pass is logged, and the loop goes on with the next
                        // pass.
                        Helper.AddServerDebugLogEntry(e, null);
                    }
                    DateTime oEnd = DateTime.Now;
                    TimeSpan oDuration = oEnd - oStart;
                    // Pads each pass to about 500 ms: a 380 ms pass sleeps 120 ms, while a 480 ms
                    // pass would give 20 ms and is raised to the 50 ms minimum.
                    int nSleep = 500 - (int)oDuration.TotalMilliseconds;
                    if (nSleep < 50)
                    {
                        nSleep = 50;
                    }
                    Thread.Sleep(nSleep);
                }
            }
            catch (ThreadAbortException e)
            {
                // An aborted thread leaves the loop and is recorded in the application event log.
                Helper.AddApplicationEventLogEntry("ThreadReadCyclic:ThreadLoop ThreadAbortException\r\nEvent:" + e, EventLogEntryType.Error);
            }
        }
    }
}
