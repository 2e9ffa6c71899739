/*
 * Client side of the Thyro service over a duplex WCF net.tcp channel, implementing the Connection
 * operations. The constructor only stores address, port and credentials. ReConnect builds the
 * channel: it writes the embedded app.config resource to a file beside the assembly and loads that
 * file as the configuration. It then creates a duplex channel factory bound to a callback object,
 * sets Windows credentials, opens the factory and creates the proxy m_oClient. Each remote
 * operation resets m_nErrorCount, calls the proxy in a loop and hands any exception to
 * CheckException, repeating while that returns OK. Channel building and teardown run under
 * m_oLock.
 */
using System;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.ThyroServiceReference;
using System.Configuration;
using System.IO;

namespace ThyroWCFLibrary.InternalAccess
{
    internal class ConnectionChannel : Connection, IDisposable
    {
        /// <summary>
        /// Created by ReConnect and cleared by DoDispose. While it is null, a call through it
        /// throws NullReferenceException, which the operation loops pass to CheckException like any
        /// other exception.
        /// </summary>
        IThyroService m_oClient;

        private Configuration m_oConfiguration;
        private DuplexChannelFactory<IThyroService> m_oChannelFactory;
        /// <summary>
        /// Path that ReConnect writes the embedded configuration to on every rebuild; the finalizer
        /// deletes the file.
        /// </summary>
        private string m_strPathConfig;

        //--------------------------------------------------------------------------------------------
        public ConnectionChannel(string strAdress, ushort usPort, string strUser = null, string strPassword = null, string strDomain = null)
            : base()
        {
            m_strConnectionAdress = strAdress;
            m_usConnectionPort = usPort;
            this.m_strConnectionUser = strUser;
            this.m_strConnectionPassword = strPassword;
            this.m_strConnectionDomain = strDomain;
            // Without a user name, password and domain are dropped and ReConnect uses the default
            // Windows credentials. With a user name, a missing password or domain becomes an empty
            // string for NetworkCredential.
            if (m_strConnectionUser == null)
            {
                m_strConnectionPassword = null;
                m_strConnectionDomain = null;
            }
            else
            {
                if (m_strConnectionPassword == null)
                    m_strConnectionPassword = "";
                if (m_strConnectionDomain == null)
                    m_strConnectionDomain = "";
            }

            m_oThyroServiceCallback = null;
            // Fixed file name next to the assembly that defines ModelAccess, so every instance
            // uses the same path.
            m_strPathConfig = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(typeof(ModelAccess)).Location), "ThyroWCFLibrary.dll.config");
        }
        //--------------------------------------------------------------------------------------------
        ~ConnectionChannel()
        {
            try
            {
                // Deletion errors are ignored so that DoDispose still runs.
                File.Delete(m_strPathConfig);
            }
            catch { }
            Helper.ConsoleWriteLine("Connection.~Connection");
            DoDispose();
        }
        //--------------------------------------------------------------------------------------------
        internal override bool ReConnect()
        {
            // Allows one rebuild per operation. Each operation resets m_nErrorCount to 0, so the
            // first call here rebuilds and counts it, and a further call before the next reset
            // returns false without touching the channel.
            if (m_nErrorCount < 1)
            {
                m_nErrorCount = m_nErrorCount + 1;

                // A new callback object is created for each rebuild. Its active state comes from
                // m_bCallbackActive, which DoDispose clears.
                m_oThyroCallBack = new ThyroCallBackThread();
                m_oThyroCallBack.SetCallback(m_oThyroServiceCallback);
                if (m_bCallbackActive)
                {
                    m_oThyroCallBack.ActivateCallback();
                }
                // Wraps the callback as the instance context of the duplex factory, so calls from
                // the server arrive at m_oThyroCallBack.
                InstanceContext oInstanceContentStatus = new InstanceContext(m_oThyroCallBack);

                lock (m_oLock)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    {
                        // Copies the resource in chunks of 0x10000 (65536) bytes. FileMode.Create
                        // truncates an existing file, so the file always matches the resource.
                        using (BinaryReader reader = new BinaryReader(assembly.GetManifestResourceStream("ThyroWCFLibrary.Resources.app.config")))
                        {
                            using (BinaryWriter writer = new BinaryWriter(new FileStream(m_strPathConfig, FileMode.Create)))
                            {
                                byte[] buffer = new byte[0x10000];
                                int len = reader.Read(buffer, 0, buffer.Length);
                                while (len > 0)
                                {
                                    writer.Write(buffer, 0, len);
                                    len = reader.Read(buffer, 0, buffer.Length);
                                }
                                writer.Flush();
                            }
                        }
                    }
                    //----------------------------------------------
                    string str = "net.tcp://" + m_strConnectionAdress.ToString() + ":" + m_usConnectionPort.ToString() + "/ThyroServiceLibrary";
                    EndpointAddress href = new EndpointAddress(str);
                    var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = m_strPathConfig };
                    // Must come after the copy, because it reads the file just written, and
                    // NewChannelFactory in turn reads m_oConfiguration.
                    m_oConfiguration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                    m_oChannelFactory = NewChannelFactory(oInstanceContentStatus, href);

                    // Credentials are set on the factory before Open, since opening makes them
                    // read-only.
                    if (m_strConnectionUser == null)
                    {
                        m_oChannelFactory.Credentials.Windows.ClientCredential = (NetworkCredential)CredentialCache.DefaultCredentials;
                    }
                    else
                    {
                        m_oChannelFactory.Credentials.Windows.ClientCredential = new NetworkCredential(m_strConnectionUser, m_strConnectionPassword, m_strConnectionDomain);
                    }

                    m_oChannelFactory.Open();

                    m_oClient = m_oChannelFactory.CreateChannel();
                }
                // True means a new channel was built. An exception in any step above propagates to
                // the caller, with the error already counted in m_nErrorCount.
                return true;
            }
            return false;
        }
        //--------------------------------------------------------------------------------------------
        // In a method of its own: where System.ServiceModel lacks ConfigurationDuplexChannelFactory (Mono), the
        // TypeLoadException then comes from this call, after ReConnect has counted the error, and CheckException
        // ends with DisconnectFromServer instead of failing to compile ReConnect again and again (stack overflow)
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DuplexChannelFactory<IThyroService> NewChannelFactory(InstanceContext oInstanceContext, EndpointAddress oAddress)
        {
            // Takes the endpoint named ThyroServiceLibrary.netTCPEndpoint from m_oConfiguration,
            // not from the application's own configuration file.
            return new ConfigurationDuplexChannelFactory<IThyroService>(oInstanceContext, "ThyroServiceLibrary.netTCPEndpoint", oAddress, m_oConfiguration);
        }
        //--------------------------------------------------------------------------------------------
        internal override void DoDispose()
        {
            lock (m_oLock)
            {
                Helper.ConsoleWriteLine("Connection.DoDispose");
                // Teardown happens only once ReConnect has created a callback. The null checks on
                // the factory cover a rebuild that threw before the factory was assigned.
                if (m_oThyroCallBack != null)
                {
                    // Close is tried first for an orderly shutdown. If it throws or leaves any
                    // state other than Closed, e.g. Faulted, the next block aborts the factory.
                    if (m_oChannelFactory != null && m_oChannelFactory.State != CommunicationState.Closed)
                    {
                        try
                        {
                            m_oChannelFactory.Close();
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception Connection.DoDispose: " + e.Message);
                        }
                    }
                    if (m_oChannelFactory != null && m_oChannelFactory.State != CommunicationState.Closed)
                    {
                        try
                        {
                            m_oChannelFactory.Abort();
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception Connection.DoDispose: " + e.Message);
                        }
                    }
                    m_oClient = null;

                    if (m_oThyroCallBack != null)
                    {
                        // Cleared so that the next ReConnect creates its callback inactive.
                        m_bCallbackActive = false;
                        m_oThyroCallBack.Stop();
                        m_oThyroCallBack = null;
                    }
                }
            }
        }
        //--------------------------------------------------------------------------------------------
        internal override ReturnCode ChangeAddress(string strLocation, Link oLink, byte ucNewAddress)
        {
            ReturnCode oRC = ReturnCode.OK;
            // A server reply returns at once, whatever its code. An exception leads to another try
            // only when CheckException answers OK; any other answer ends the loop with that code.
            m_nErrorCount = 0;
            do
            {
                try
                {
                    ReturnCode rc = (ReturnCode)m_oClient.ChangeAddress(strLocation, oLink.GetArray(), ucNewAddress);
                    return rc;
                }
                catch (System.Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.ChangeAddress: " + e.Message);
                    oRC = CheckException(e);
                }
            } while (oRC == ReturnCode.OK);

            return oRC;
        }
        //--------------------------------------------------------------------------------------------
        internal override ReturnReadParam ReadParam(string strLocation, Link oLink)
        {
            ReturnReadParam retValue = new ReturnReadParam();
            ReturnCode oRC = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    ReturnReadParam rc = m_oClient.ReadParam(strLocation, oLink.GetArray());
                    return rc;
                }
                catch (System.Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.ReadParam: " + e.Message);
                    oRC = CheckException(e);
                }
            } while (oRC == ReturnCode.OK);

            // On failure the result carries only the CheckException code, stored in m_unRC as
            // uint.
            retValue.m_unRC = (uint)oRC;
            return retValue;
        }
        //--------------------------------------------------------------------------------------------
        internal override ReturnCode WriteParam(string strLocation, Link oLink, ulong ulValue)
        {
            ReturnCode oRC = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    ReturnCode rc = (ReturnCode)m_oClient.WriteParam(strLocation, oLink.GetArray(), ulValue);
                    return rc;
                }
                catch (System.Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.WriteParam: " + e.Message);
                    oRC = CheckException(e);
                }
            } while (oRC == ReturnCode.OK);

            return oRC;
        }
        //--------------------------------------------------------------------------------------------
        internal override ReturnCode SendFunctionCode(string strLocation, Link oLink, FC oFC)
        {
            ReturnCode oRC = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    ReturnCode rc = (ReturnCode)m_oClient.SendFunctionCode(strLocation, oLink.GetArray(), (byte)oFC);
                    return rc;
                }
                catch (System.Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.SendFunctionCode: " + e.Message);
                    oRC = CheckException(e);
                }
            } while (oRC == ReturnCode.OK);

            return oRC;
        }
        //--------------------------------------------------------------------------------------------
        internal override ReturnCode SendOrder(string strLocation, byte[] aucData, OrderCode oOC)
        {
            ReturnCode oRC = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    // The OrderCode is sent as a byte to the server's DoOrder operation, and
                    // aucData is passed unchanged.
                    ReturnCode rc = (ReturnCode)m_oClient.DoOrder(strLocation, aucData, (byte)oOC);
                    return rc;
                }
                catch (System.Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.DoOrder: " + e.Message);
                    oRC = CheckException(e);
                }
            } while (oRC == ReturnCode.OK);

            return oRC;
        }
        //--------------------------------------------------------------------------------------------
        internal override DateTime GetServerDateTime()
        {
            ReturnCode oRC = ReturnCode.OK;
            m_nErrorCount = 0;
            do
            {
                try
                {
                    DateTime dateTime = m_oClient.GetServerDateTime();
                    return dateTime;
                }
                catch (System.Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Connection.GetServerDateTime: " + e.Message);
                    oRC = CheckException(e);
                }
            } while (oRC == ReturnCode.OK);

            // After a failure the local DateTime.Now is returned, and no return code reaches the
            // caller.
            return DateTime.Now;
        }
    }
}
