/*
 * Runs a background thread that checks the server connection every second while enabled by Start
 * and until Stop. Each cycle compares the current time with AllData.oDateTimeLastInfo, the shared
 * time of the last received info. If more than 5000 ms have passed, a separate thread asks
 * ModelAccess to reconnect. Each enabled cycle also sends a CheckAlive order through ModelAccess,
 * so Start must supply it before any cycle runs enabled.
 */
#region Using Directives

using System;
using System.Threading;

using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;

#endregion

namespace ThyroWCFLibrary.InternalAccess
{
    internal class ThreadCheckAlive : IDisposable
    {
        #region Constructor and Destructors
        /// <summary>
        /// Class used to cyclically check the Alive state of the server/client proxy communication path
        /// </summary>
        public ThreadCheckAlive()
        {
            try
            {
                // The thread is created once and loops until m_bStopThread is set; while m_bRun is
                // false a cycle only sleeps.
                m_oThreadCheckAlive = new System.Threading.Thread(ThreadLoopCheckAlive);
                m_oThreadCheckAlive.Name = "CheckAliveThread";
                m_oThreadCheckAlive.IsBackground = true;	// Will automatically stop when process dies
                m_oThreadCheckAlive.Start();    // Start receiving thread
            }
            catch (Exception ex)
            {
                Helper.ConsoleWriteLine("Exception ThreadCheckAlive: " + ex.Message);
            }
        }
        ~ThreadCheckAlive()
        {
            // Setting the flag ends the loop after at most its current one-second sleep; the
            // thread is not joined.
            m_bStopThread = true;
        }
        public void Dispose()
        {
            m_bStopThread = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts cyclic OC_CheckAlive
        /// </summary>
        internal void Start(ModelAccess oModelAccess)
        {
            lock (m_oLock)
            {
                m_oModelAccess = oModelAccess;
                Helper.ConsoleWriteLine("ThreadCheckAlive.Start");
                // The last-info time is set 20 s ahead, so the 5000 ms check fires only after
                // about 25 s without new info (for example, Start at t=0 fires at t>25 s).
                AllData.oDateTimeLastInfo = System.DateTime.Now.AddSeconds(20);
                m_bRun = true;
            }
        }
        /// <summary>
        /// Stops cyclic OC_CheckAlive
        /// </summary>
        internal void Stop()
        {
            lock (m_oLock)
            {
                Helper.ConsoleWriteLine("ThreadCheckAlive.Stop");
                m_bRun = false;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Cyclically called by System.Threading.Thread
        /// Sends OC_CheckAlive every 1000 ms and reconnects if no info arrived for more than 5000 ms
        /// </summary>
        private void ThreadLoopCheckAlive()
        {
            bool bRun;
            while (!m_bStopThread)
            {
                lock (m_oLock)
                {
                    // m_bRun is copied under the lock so DoOrder below runs outside it; a Stop
                    // during DoOrder takes effect on the next cycle.
                    bRun = m_bRun;
                    if (bRun)
                    {
                        System.DateTime oDateTimeNow = System.DateTime.Now;
                        double dTimeSpan = (oDateTimeNow - AllData.oDateTimeLastInfo).TotalMilliseconds;
                        if (dTimeSpan > 5000)
                        {
                            InformDisconnectFromServer();
                        }
                    }
                }
                if (bRun)
                    m_oModelAccess.DoOrder("",new Link(), OrderCode.CheckAlive);
                Thread.Sleep(1000);
            }
        }
        private void InformDisconnectFromServer()
        {

            // The reconnect runs on its own thread so a slow reconnect does not block the loop,
            // which still holds m_oLock here.
            System.Threading.ThreadStart oThreadStart = delegate()
            {
                try
                {
                    m_oModelAccess.ReConnect(new Exception("Exception.CheckAlive"));
                }
                catch (Exception ex)
                {
                    Helper.ConsoleWriteLine("Exception ThreadCheckAlive.InfoDisconnectFromServer: " + ex.Message);
                }
            };
            try
            {
                // Moving the last-info time 20 s ahead before the thread starts keeps the
                // following cycles from starting another reconnect for about 25 s.
                AllData.oDateTimeLastInfo = System.DateTime.Now.AddSeconds(20);
                Thread t = new Thread(oThreadStart);
                t.Name = "CheckAliveDisconnectThread";
                t.Start();
            }
            catch (Exception ex)
            {
                Helper.ConsoleWriteLine("Exception ThreadCheckAlive.InfoDisconnectFromServer: " + ex.Message);
            }
        }
        #endregion

        #region Private Declarations
        private object m_oLock = new object();                  // lock mechanism
        System.Threading.Thread m_oThreadCheckAlive;            // Thread for ThreadLoopCheckAlive
        private bool m_bStopThread;                             // if true thread is ended  
        /// <summary>
        /// The timeout check and the CheckAlive orders happen only while this is true.
        /// </summary>
        private bool m_bRun;                                    // Prevents disconnect processing while not active
        private ModelAccess m_oModelAccess = null;     // Model interface
        #endregion
    }
}
