/*
 * Builds a client connection and runs its blocking connect on a background thread, so the caller
 * waits on a manual-reset event instead of on the connect itself. The event is set when the
 * connect finishes, when ThreadAbort is called, or at once when the connection cannot be created.
 * The connect result is stored in oRC. After ThreadWaitOne returns, the caller reads bAbort and
 * oRC to tell these cases apart.
 */
using System;
using System.Threading;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;

namespace ThyroWCFLibrary.InternalAccess
{
    /// <summary>
    /// Connects to the server on its own thread, so that the caller can abort a connect that hangs.
    /// </summary>
    internal class ThreadConnection
    {
        #region Member
        private Thread m_oThread;
        private EventWaitHandle m_oWaitHandle = new ManualResetEvent(false);
        private bool m_bAbort = false;
        private Connection m_oConnection;
        /// <summary>
        /// Stays UNKNOWN until the connect thread finishes, so a waiter released by ThreadAbort
        /// sees UNKNOWN.
        /// </summary>
        private ReturnCode m_oRC = ReturnCode.UNKNOWN;
        #endregion

        #region Properties
        internal bool bAbort { get { return m_bAbort; } }
        internal Connection oConnection { get { return m_oConnection; } }
        internal ReturnCode oRC { get { return m_oRC; } }
        #endregion

        /// <summary>
        /// Creates the connection (ConnectionServiceReference: endpoint from the program's own .config,
        /// ConnectionChannel: configuration embedded in this library) and connects it on a new thread
        /// </summary>
        internal ThreadConnection(string strAdress, ushort usPort, string strUser, string strPassword, string strDomain, bool bUseConfigFromFile)
        {
            try
            {
                if (bUseConfigFromFile)
                    m_oConnection = new ConnectionServiceReference(strAdress, usPort, strUser, strPassword, strDomain);
                else
                    m_oConnection = NewConnectionChannel(strAdress, usPort, strUser, strPassword, strDomain);
            }
            catch (Exception e)
            {
                Helper.ConsoleWriteLine("Exception ThreadConnection: " + e.Message);
                // A plain Connection is stored so that oConnection is not null. The event is set
                // so that ThreadWaitOne does not block on a thread that was never started.
                m_oConnection = new Connection();
                m_oRC = ReturnCode.Exception;
                m_oWaitHandle.Set();
                return;
            }
            m_oThread = new Thread(new ThreadStart(ThreadLoop));
            m_oThread.Name = "ThreadConnection";
            m_oThread.IsBackground = true;
            m_oThread.Start();
        }

        private static Connection NewConnectionChannel(string strAdress, ushort usPort, string strUser, string strPassword, string strDomain)
        {
            return new ConnectionChannel(strAdress, usPort, strUser, strPassword, strDomain);
        }

        private void ThreadLoop()
        {
            ReturnCode oRC;
            try
            {
                oRC = m_oConnection.DoConnect() ? ReturnCode.OK : ReturnCode.DisconnectFromServer;
            }
            catch (Exception e)
            {
                Helper.ConsoleWriteLine("Exception ThreadConnection.DoConnect: " + e.Message);
                oRC = m_oConnection.CheckException(e);
                // A thrown exception never yields OK: if CheckException maps it to OK, the result
                // becomes DisconnectFromServer.
                if (oRC == ReturnCode.OK)
                    oRC = ReturnCode.DisconnectFromServer;
            }
            m_oRC = oRC;
            m_oWaitHandle.Set();
        }

        internal void ThreadWaitOne()
        {
            m_oWaitHandle.WaitOne();
        }

        /// <summary>
        /// Only releases the waiter; the background thread keeps connecting and may still overwrite
        /// oRC later.
        /// </summary>
        internal void ThreadAbort(bool bAbort)
        {
            m_bAbort = bAbort;
            m_oWaitHandle.Set();
        }
    }
}
