#region Using Directives

using System;
using System.ServiceModel;

using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.ThyroServiceReference;

#endregion

namespace ThyroWCFLibrary.InternalAccess
{

    /// <summary>
    /// Common interface for communication paths ThyroServiceClient (via WCF/IIS) and ThyroServerInterface (Direct)
    /// </summary>
    internal class Connection: IDisposable
    {
        #region Internal Declarations                   // Connection parameters
        internal ThyroWCFLibrary.ThyroServiceReference.IThyroServiceCallback m_oThyroServiceCallback;
        internal ThyroCallBackThread m_oThyroCallBack;
        internal string m_strConnectionAdress = ""; // The connections remote host
        internal ushort m_usConnectionPort;        // The connections remote port
        internal string m_strConnectionUser;            // The connections user
        internal string m_strConnectionPassword;    // The connections password
        internal string m_strConnectionDomain;          // The connections domain
        internal int m_nErrorCount;                             // Counter of communication errors. This interface will allow a few errors before declaring itself as diconnected.
        internal bool m_bCallbackActive;                        // Is to be set to true if Callback ability is active
        internal object m_oLock = new object();                 // Lock. There are frequent accesses to this object by other threads.
        #endregion

        /// <summary>
        /// Leaves every field at its default value.
        /// </summary>
        public Connection()
        {
        }
        /// <summary>
        /// Constructor for Connection class
        /// </summary>
        /// <param name="strAdress">IP adress of remote host. "127.1.2.3" means "localhost"</param>
        /// <param name="usPort">IP/TCP port of connection at remote host. Use for direct access (without ThyroServer)</param>
        /// <param name="strUser">User of connection at remote host</param>
        /// <param name="strPassword">Password of connection at remote host</param>
        /// <param name="strDomain">Domain of connection at remote host</param>
        public Connection(string strAdress, ushort usPort, string strUser = null, string strPassword = null, string strDomain = null)
        {
            m_strConnectionAdress = strAdress;
            m_usConnectionPort = usPort;
            m_strConnectionUser = strUser;
            m_strConnectionPassword = strPassword;
            m_strConnectionDomain = strDomain;
            // A null user discards any password and domain given. With a user set, a null password
            // or domain becomes "".
            if (m_strConnectionUser == null)        // assume wildcards if user = null
            {
                m_strConnectionPassword = null;
                m_strConnectionDomain = null;
            }
            else
            {                                       // Change null strings to empty strings
                if (m_strConnectionPassword == null)
                    m_strConnectionPassword = "";
                if (m_strConnectionDomain == null)
                    m_strConnectionDomain = "";
            }
            m_oThyroServiceCallback = null;
        }
        /// <summary>
        /// Runs on the finalizer thread. Dispose does not suppress finalization, so DoDispose can
        /// run twice for one object and overrides must allow that.
        /// </summary>
        ~Connection()
        {
            Helper.ConsoleWriteLine("Connection.~Connection");
            DoDispose();
        }
        public void Dispose()
        {
            Helper.ConsoleWriteLine("Connection.Dispose");
            DoDispose();
        }
        internal void ClearErrorCount()
        {
            m_nErrorCount = 0;
        }
        internal void ActivateCallback()
        {
            lock (m_oLock)
            {
                m_bCallbackActive = true;
                // Without a callback thread only the flag is set.
                if(m_oThyroCallBack != null)
                m_oThyroCallBack.ActivateCallback();
            }
        }
        /// <summary>
        /// For DLL internal use only.
        /// Clears the error count and (re)connects the client - server conection
        /// </summary>
        /// <returns>true if connected</returns>
        internal bool DoConnect()
        {
            m_nErrorCount = 0;
            return ReConnect();
        }

        /// <summary>
        /// The base version never connects: it raises m_nErrorCount to at most 1 and reports
        /// failure.
        /// </summary>
        internal virtual bool ReConnect()
        {
            if (m_nErrorCount < 1)
                m_nErrorCount++;
            return false;
        }

        internal virtual void DoDispose()
        {

        }
        /// <summary>Sets the callback interface for events from the server</summary>
        public void SetCallback(ThyroServiceReference.IThyroServiceCallback oThyroServiceCallback)
        {
            lock (m_oLock)
            {
                m_oThyroServiceCallback = oThyroServiceCallback;
                // m_oThyroCallBack must be set before this call; neither constructor creates it. A
                // null here throws after m_oThyroServiceCallback has already been replaced.
                m_oThyroCallBack.SetCallback( oThyroServiceCallback);
            }
        }

        internal ReturnCode CheckException(System.Exception e)
        {
            // Exact type comparison: subclasses such as FaultException<T> do not match and fall
            // through to the reconnect path.
            Type type = e.GetType();
            if (type == typeof(System.ServiceModel.Security.SecurityAccessDeniedException))
            {
                return ReturnCode.SecurityAccessDeniedException;
            }
            else
            {
                if (type == typeof(System.ServiceModel.FaultException))
                {
                    return ReturnCode.FaultException;
                }
                else
                {
                    try
                    {
                        // Any other exception is treated as a lost connection. OK is returned only
                        // when ReConnect succeeds.
                        if (ReConnect() == false)
                            return ReturnCode.DisconnectFromServer;
                    }
                    catch (System.Exception e2)
                    {
                        // A throwing ReConnect is classified again, which calls ReConnect again.
                        // This ends only when ReConnect returns or throws one of the two fault
                        // types above.
                        return CheckException( e2);
                    }
                }
            }
            return ReturnCode.OK;
        }
        /// <summary>Same as ModelAccess.ChangeAddress</summary>
        internal virtual ReturnCode ChangeAddress(string strLocation, Link oLink, byte ucNewAddress)
        {
            // The base implementation sends nothing; like the other operations here it clears the
            // error count and reports OK.
            ReturnCode oReturnCode = ReturnCode.OK;        //  <Ready to send or return value of user provided post-processing function
            m_nErrorCount = 0;
            return oReturnCode;
        }

        /// <summary>Same as ModelAccess.ReadParam</summary>
        internal virtual ReturnReadParam ReadParam(string strLocation, Link oLink)
        {
            ReturnReadParam oReturnReadParam = new ReturnReadParam();
            ReturnCode oReturnCode = ReturnCode.OK;        //  <Ready to send or return value of user provided post-processing function
            m_nErrorCount = 0;
            // The ReturnCode is carried as its uint value.
            oReturnReadParam.m_unRC = (uint)oReturnCode;
            return oReturnReadParam;
        }

        /// <summary>Same as ModelAccess.WriteParam</summary>
        internal virtual ReturnCode WriteParam(string strLocation, Link oLink, ulong ulValue)
        {
            ReturnCode oReturnCode = ReturnCode.OK;        //  <Ready to send or return value of user provided post-processing function
            m_nErrorCount = 0;
            return oReturnCode;
        }

        /// <summary>Same as ModelAccess.SendFunctionCode</summary>
        internal virtual ReturnCode SendFunctionCode(string strLocation, Link oLink, FC oFC)
        {
            ReturnCode oReturnCode = ReturnCode.OK;        //  <Ready to send or return value of user provided post-processing function
            m_nErrorCount = 0;
            return oReturnCode;
        }

        /// <summary>Same as ModelAccess.SendOrder</summary>
        internal virtual ReturnCode SendOrder(string strLocation, byte[] aucData, OrderCode oOC)
        {
            ReturnCode oReturnCode = ReturnCode.OK;            //  <Ready to send or return value of user provided post-processing function
            m_nErrorCount = 0;
            return oReturnCode;
        }

        internal virtual System.DateTime GetServerDateTime()
        {
            m_nErrorCount = 0;
            // The base returns the local clock, not the server's.
            return System.DateTime.Now;
        }
    }
}
