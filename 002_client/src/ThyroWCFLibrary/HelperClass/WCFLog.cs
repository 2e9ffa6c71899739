/*
 * Buffers log text per port name and appends it to that port's log file from a separate writer
 * loop. Enqueue finds or creates the port's WCFLogFile entry and queues a line, and wakes the
 * writer once more than 20 lines are waiting. ThreadLoop writes every entry on each wake-up, and
 * WriteInfo drains one entry's queue into a single append. The entry list and each entry's queue
 * are guarded by locking on the collection itself.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ThyroWCFLibrary.HelperClass
{
    static class WCFLog
    {
        /// <summary>
        /// Per-port state: the target file name, the pending line queue and fields for input bytes
        /// and timing.
        /// </summary>
        class WCFLogFile
        {
            public WCFLogFile(string strPort)
            {
                m_strPort = strPort;
            }
            public string m_strPort = null;
            public string m_strLogFile = null;
            public string m_strLogFilePath = null;
            public DateTime m_oDateTime = DateTime.Now;
            public List<byte> m_listIn = new List<byte>();

            /// <summary>
            /// Pending lines for this port; every access locks on this queue object.
            /// </summary>
            public Queue m_oInfoQueue = new Queue();

            public string m_strDurationTime = "";
        }

        #region Variable

        /// <summary>
        /// Registry of all port entries; locked by every lookup and by the snapshot property.
        /// </summary>
        static private List<WCFLogFile> s_listLogFile = new List<WCFLogFile>();
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne; a Set made while the loop is still writing
        /// stays signalled and is not lost.
        /// </summary>
        static EventWaitHandle s_waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Cleared to end ThreadLoop after its current pass.
        /// </summary>
        static bool s_bContinue = true;

        #endregion

        #region listLogFile

        /// <summary>
        /// Returns a copy taken under the lock, so files can be written without holding the
        /// registry lock while other threads add ports.
        /// </summary>
        static private List<WCFLogFile> listWCFLogFile
        {
            get 
            {
                var list = new List<WCFLogFile>();

                // Queue sperren
                lock (s_listLogFile)
                {
                    foreach (var Info in s_listLogFile)
                    {
                        list.Add(Info);
                    }
                }
                return list;
            }
        }

        #endregion

        #region LogFile

        /// <summary>
        /// Get-or-create under one lock, so two callers with the same port name cannot add
        /// duplicate entries.
        /// </summary>
        static private WCFLogFile GetLogFile(string strPort)
        {
            WCFLogFile oWCFLogFile;
            // Queue sperren
            lock (s_listLogFile)
            {
                oWCFLogFile = s_listLogFile.Find(e => e.m_strPort.Equals(strPort));

                if (oWCFLogFile == null)
                {
                    oWCFLogFile = new WCFLogFile(strPort);
                    s_listLogFile.Add(oWCFLogFile);
                }
            }
            return oWCFLogFile;
        }

        /// <summary>
        /// Lookup only; unlike GetLogFile it never adds an entry.
        /// </summary>
        static private bool ExistLogFile(string strPort)
        {
            WCFLogFile oWCFLogFile;
            // Queue sperren
            lock (s_listLogFile)
            {
                oWCFLogFile = s_listLogFile.Find(e => e.m_strPort.Equals(strPort));
            }
            return(oWCFLogFile != null);
        }

        #endregion

        #region Public

        static public void ClearAllPorts()
        {
        }

        //------------------------------------------------------------------------
        static public void Flush()
        {
        }

        //------------------------------------------------------------------------
        static string DateTimeToLog()
        {            
            return "";
        }

        //------------------------------------------------------------------------
        static public void WriteOutput( string strPort, byte[] aucTelegram)
        {
        }

        //------------------------------------------------------------------------
        static public void AddInput(string strPort, byte ucIn)
        {
        }

        //------------------------------------------------------------------------
        static public void WriteInput(string strPort)
        {
        }

        //------------------------------------------------------------------------
        static public void WriteBuffer(string strPort)
        {
        }

        //------------------------------------------------------------------------
        static public void WriteInputLine(string strPort, string strStart, bool bOutNothing = true)
        {
        }

        //------------------------------------------------------------------------
        static public void WriteError(string strPort, string strText)
        {
        }

        //------------------------------------------------------------------------
        static public void WriteString(string strPort, string strText, bool bCreateFile = true)
        {
        }

        #endregion Public

        #region PRIVATE

        //------------------------------------------------------------------------
        static private void Enqueue(string strPort, string strText)
        {

            // Port names containing a backslash are dropped without queuing.
            if (strPort.Contains("\\"))
            {
                return;
            }

            var oWCFLogFile = GetLogFile(strPort);
            if (oWCFLogFile != null)
            {
                // Queue sperren
                lock (oWCFLogFile.m_oInfoQueue)
                {
                    oWCFLogFile.m_oInfoQueue.Enqueue(strText);

                    // Small batches stay queued until the count exceeds 20, which saves one file
                    // open per line.
                    if (oWCFLogFile.m_oInfoQueue.Count > 20)
                    {
                        // Thread aufwecken
                        s_waitHandle.Set();
                    }
                }
            }
        }

        //------------------------------------------------------------------------
        static private string GetNextInformation()
        {
            // Thread LogFile-Schreibroutinen aufrufen

            string strBuffer = null;

            // Writes every registered port from a snapshot; the returned buffer stays null.
            foreach (var oLogFile in listWCFLogFile)
            {
                WriteInfo(oLogFile);
            }                
 
            return strBuffer;

        }

        #endregion

        #region Loop

        //------------------------------------------------------------------------
        static private void ThreadLoop()
        {
            // Flushes all queues, then sleeps until Enqueue signals; s_bContinue is checked again
            // before waiting.
            while (s_bContinue)
            {
                // Schreibe alle LogFiles mit den vorhandenen Texten
                
                GetNextInformation();    
            
                // Schlafen
                try
                {
                    if (s_bContinue)
                    {
                        s_waitHandle.WaitOne();
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }
        #endregion

        #region WRITE

        /// <summary>
        /// Appends all pending lines of one port in a single write; exceptions are reported to the
        /// console and not rethrown.
        /// </summary>
        static private void WriteInfo(WCFLogFile oWCFLogFile)
        {
            string strWriteLine = "";

            try
            {
                // Entries without a file name are skipped, and their queued lines stay queued.
                if (oWCFLogFile.m_strLogFile == null)
                {
                    return;
                }

                StreamWriter sw;

                // Both branches open the file for appending; the first one also creates it if
                // missing.
                if (!File.Exists(oWCFLogFile.m_strLogFile))
                {
                    sw = new StreamWriter(oWCFLogFile.m_strLogFile, true);
                }
                else
                {
                    sw = File.AppendText(oWCFLogFile.m_strLogFile);
                }

                {
                    try
                    {
                        // Queue sperren
                        lock (oWCFLogFile.m_oInfoQueue)
                        {
                            // Lines are collected under the queue lock and written after it is
                            // released, so Enqueue is not blocked by file I/O.
                            while (oWCFLogFile.m_oInfoQueue.Count > 0)
                            {
                                strWriteLine += (string)oWCFLogFile.m_oInfoQueue.Dequeue() + "\r\n";
                            }
                        }
                        sw.Write(strWriteLine);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("WCFLogFile " + e.Message);
                    }
                }

                sw.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("WCFLogFile " + e.Message);
            }
        }
                
        #endregion
    }
}
