/*
 * Wraps a duplex WCF net.tcp client to the remote service. The constructor only stores the
 * address, port and credentials. ReConnect builds and opens the client with a callback instance
 * context, and DoDispose closes or aborts it and stops the callback thread. Each remote operation
 * first resets m_nErrorCount and then calls the client. On an exception it asks CheckException for
 * a code, retries while that code is OK, and returns the code otherwise. m_oLock guards the
 * creation and teardown of m_oClient.
 */
using System;
using System.ServiceModel;
using System.Security.Principal;
using System.Net;
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.InternalAccess
{
	internal class ConnectionServiceReference : Connection, IDisposable
	{
		#region Member

		private ThyroServiceClient	m_oClient = null;

		#endregion

		/// <summary>
		/// Normalizes credentials so ReConnect only has to check the user. With no user, the
		/// password and domain are dropped. With a user, a missing password or domain becomes an
		/// empty string, e.g. ("host", 8000, "op") keeps user "op" with password "" and domain "".
		/// </summary>
		public
		ConnectionServiceReference( string strAdress,
																ushort usPort,
																string strUser = null,
																string strPassword = null,
																string strDomain = null)
			: base()
		{
			m_strConnectionAdress	= strAdress;
			m_usConnectionPort		= usPort;
			m_strConnectionUser			= strUser;
			m_strConnectionPassword	= strPassword;
			m_strConnectionDomain		= strDomain;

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

			// Cleared here; ReConnect hands whatever callback is set at that time to each new
			// callback thread.
			m_oThyroServiceCallback = null;
		}

		/// <summary>
		/// Runs the same teardown as DoDispose, so the client and callback thread are also released
		/// when the object is collected without an explicit dispose.
		/// </summary>
		~ConnectionServiceReference()
		{
			Helper.ConsoleWriteLine("Connection.~Connection");
			DoDispose();
		}

		internal override bool
		ReConnect()
		{
			WindowsIdentity oIdent;
			System.ServiceModel.InstanceContext oInstance;

      // Allows one rebuild per reset of m_nErrorCount. Every operation method resets it to 0, so a
      // second reconnect within the same call returns false.
      if (m_nErrorCount < 1) 
      {
        m_nErrorCount++;

				// Every reconnect creates a new callback thread and instance context. The callback
				// is reactivated only if m_bCallbackActive was set before.
				m_oThyroCallBack = new ThyroCallBackThread();
				m_oThyroCallBack.SetCallback(m_oThyroServiceCallback);
				if (m_bCallbackActive == true)
					m_oThyroCallBack.ActivateCallback();

				oInstance = new InstanceContext(m_oThyroCallBack);
				lock (m_oLock)
				{
					m_oClient = new ThyroServiceClient(oInstance, "ThyroServiceLibrary.netTCPEndpoint", "net.tcp://" + m_strConnectionAdress.ToString() + ":" + m_usConnectionPort.ToString() + "/ThyroServiceLibrary");

					oIdent = WindowsIdentity.GetCurrent();
					string[] words = oIdent.Name.Split('\\');

					// Without a user, the process's default Windows credentials are used;
					// otherwise the stored user, password and domain are used.
					if (m_strConnectionUser == null)
						m_oClient.ClientCredentials.Windows.ClientCredential = (NetworkCredential)CredentialCache.DefaultCredentials;
					else
						m_oClient.ClientCredentials.Windows.ClientCredential =
							new System.Net.NetworkCredential(m_strConnectionUser, m_strConnectionPassword, m_strConnectionDomain);
				}
				// Open runs outside the lock, and any exception it throws reaches the caller.
				m_oClient.Open();
        return true;
      }
      return false;
		}

		internal override void
		DoDispose()
		{
			lock (m_oLock)
			{
				Helper.ConsoleWriteLine("Connection.DoDispose");
				if (m_oClient != null)
				{
					// A graceful Close is tried first. If it throws or leaves the channel not
					// Closed, Abort forces it down. Errors are only logged so the teardown
					// continues.
					if (m_oClient.State != System.ServiceModel.CommunicationState.Closed)
					{
						try
						{
							m_oClient.Close();
						}
						catch (Exception e)
						{
							Helper.ConsoleWriteLine("Exception Connection.DoDispose: " + e.Message);
						}
					}
					if (m_oClient.State != System.ServiceModel.CommunicationState.Closed)
					{
						try
						{
							m_oClient.Abort();
						}
						catch (Exception e)
						{
							Helper.ConsoleWriteLine("Exception Connection.DoDispose: " + e.Message);
						}
					}

					m_oClient = null;
					// The callback thread is stopped only in this branch, that is, only when a
					// client existed.
					if (m_oThyroCallBack != null)
					{
						m_bCallbackActive = false;
						m_oThyroCallBack.Stop();
						m_oThyroCallBack = null;
					}
				}
			}
		}

		internal override ReturnCode ChangeAddress(string strLocation, Link oLink, byte ucNewAddress)
		{
			ReturnCode rc = ReturnCode.OK;
			m_nErrorCount = 0;
			// Retry loop: CheckException maps the exception to a code. OK means try again; any
			// other code ends the loop and is returned.
			do
			{
				try
				{
					return (ReturnCode)m_oClient.ChangeAddress(strLocation, oLink.GetArray(), ucNewAddress);
				}
				catch (Exception e)
				{
					Helper.ConsoleWriteLine("Exception Connection.ChangeAddress: " + e.Message);
					rc = CheckException(e);
				}
			} while (rc == ReturnCode.OK);
			return rc;
		}

		internal override ReturnReadParam ReadParam(string strLocation, Link oLink)
		{
			ReturnReadParam retVal = new ReturnReadParam();
			ReturnCode rc = ReturnCode.OK;
			m_nErrorCount = 0;
			do
			{
				try
				{
					// Success returns the server's result directly. After a final failure, the
					// otherwise empty retVal carries only the error code in m_unRC.
					return m_oClient.ReadParam(strLocation, oLink.GetArray());
				}
				catch (Exception e)
				{
					Helper.ConsoleWriteLine("Exception Connection.ReadParam: " + e.Message);
					rc = CheckException(e);
				}
			} while (rc == ReturnCode.OK);
			retVal.m_unRC = (uint)rc;
			return retVal;
		}

		internal override ReturnCode WriteParam(string strLocation, Link oLink, ulong ulValue)
		{
			ReturnCode rc = ReturnCode.OK;
			m_nErrorCount = 0;
			do
			{
				try
				{
					return (ReturnCode)m_oClient.WriteParam(strLocation, oLink.GetArray(), ulValue);
				}
				catch (Exception e)
				{
					Helper.ConsoleWriteLine("Exception Connection.WriteParam: " + e.Message);
					rc = CheckException(e);
				}
			} while (rc == ReturnCode.OK);
			return rc;
		}

		internal override ReturnCode SendFunctionCode(string strLocation, Link oLink, Model.FC oFC)
		{
			ReturnCode rc = ReturnCode.OK;
			m_nErrorCount = 0;
			do
			{
				try
				{
					// The function code is sent as its byte value.
					return (ReturnCode)m_oClient.SendFunctionCode(strLocation, oLink.GetArray(), (byte)oFC);
				}
				catch (Exception e)
				{
					Helper.ConsoleWriteLine("Exception Connection.SendFunctionCode: " + e.Message);
					rc = CheckException(e);
				}
			} while (rc == ReturnCode.OK);
			return rc;
		}

		internal override ReturnCode SendOrder(string strLocation, byte[] aucData, OrderCode oOC)
		{
			ReturnCode rc = ReturnCode.OK;
			m_nErrorCount = 0;
			do
			{
				try
				{
					// The order goes to the service's DoOrder with the order code as a byte.
					return (ReturnCode)m_oClient.DoOrder(strLocation, aucData, (byte)oOC);
				}
				catch (Exception e)
				{
					Helper.ConsoleWriteLine("Exception Connection.DoOrder: " + e.Message);
					rc = CheckException(e);
				}
			} while (rc == ReturnCode.OK);
			return rc;
		}

		internal override DateTime GetServerDateTime()
		{
			ReturnCode rc = ReturnCode.OK;
			m_nErrorCount = 0;
			do
			{
				try
				{
					return m_oClient.GetServerDateTime();
				}
				catch (Exception e)
				{
					Helper.ConsoleWriteLine("Exception Connection.GetServerDateTime: " + e.Message);
					rc = CheckException(e);
				}
			} while (rc == ReturnCode.OK);
			// When retries stop, the local clock is returned, so callers cannot tell a failure
			// from a real server time.
			return DateTime.Now;
		}
	}
}
