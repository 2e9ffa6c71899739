/*
 * Talks to a device over TCP port 8552, sending one telegram at a time and feeding its reply byte
 * by byte into that telegram. Open, Close and IsOpen share the socket fields under m_oLock.
 * SendTelegramNow drains stale input, stamps and writes the telegram, then reads until the
 * telegram needs no more input. Each failure raises an error counter, and past MAX_ErrorCounter
 * Restore either reconnects once or calls Remove, which closes the socket and hands the port name
 * to Server.s_oThreadCheckPorts. Good or benign replies clear both counters.
 */
using System;
using System.Net.Sockets;
using System.IO;

using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management
{
	/// <summary>
	/// m_nRestoreCounter acts as a state flag: -1 means a reconnect is still allowed, and 0 or more
	/// means Open refuses.
	/// </summary>
	class ChannelEthernet:Channel
	{
		/// <summary>
		/// Max number of errors before the port is restored
		/// </summary>
		const int MAX_ErrorCounter = 3;
		/// <summary>
		/// Counter to open the device again (ignore open failure)
		/// </summary>
		const int MAX_RestoreCounter = 0;

		// Host TCP-Client-Socket
		private TcpClient m_oClientSocket;
		// Netzwerkstream welcher vom Matrixprozess gelesen wird
		private NetworkStream m_oServerStream;
		// StreamWriter in welchen Zeichenketten geschrieben werden können
		private StreamWriter m_oServerStreamWriter;
		// StreamReader in welchen Zeichenketten gelesen werden können
		private StreamReader m_oServerStreamReader;

		public ChannelEthernet(PortInformation oPortInformation)
		{
			m_oPortInformation = oPortInformation;
		}

		/// <summary>
		/// Open the channel ethernet
		/// </summary>
		/// <returns></returns>
		internal override ReturnCode Open()
		{
			// Stays ComPort_IsOpen only when a new connection is made; Restore checks for exactly
			// this value.
			ReturnCode oRC = ReturnCode.ComPort_IsOpen;
			lock (m_oLock)
			{
				if (m_oClientSocket != null)
				{
					oRC = ReturnCode.ComPort_WasOpen;
				}
				else if (m_nRestoreCounter >= 0)
				{
					oRC = ReturnCode.ComPort_CantOpen;
				}
				else if (bStop)
				{
					oRC = ReturnCode.ComPort_CantOpen;
				}
				else
				{
					try
					{
						m_oClientSocket = new TcpClient();
						m_oClientSocket.Connect(m_oIPAddress, 8552);

						m_oServerStream = m_oClientSocket.GetStream();
						// Timeouts are in milliseconds; a read that waits longer than 800 ms
						// throws, which ends the reply loop in SendTelegramNow.
						m_oServerStream.ReadTimeout = 800;
						m_oServerStream.WriteTimeout = 400;

						m_oServerStreamWriter = new StreamWriter(m_oServerStream);
						m_oServerStreamReader = new StreamReader(m_oServerStream);

					}
					catch (Exception oException)
					{
						TelegramLog.WriteError(m_strPortName, "Can't open");
						Helper.AddServerDebugLogEntry(oException, null);
						// Discards a half-built connection so IsOpen stays false; the nested lock
						// in Close is fine because C# locks are re-entrant.
						Close();
						oRC = ReturnCode.ComPort_CantOpen;
					}
				}
			}
			return oRC;
		}

		/// <summary>
		/// close the channel
		/// </summary>
		internal override void Close()
		{
			lock (m_oLock)
			{
				if (m_oClientSocket != null)
				{
					try
					{
						TelegramLog.WriteString(m_strPortName, "--- Port closed ---", true);
						m_oClientSocket.Close();
					}
					catch (Exception oException)
					{
                        Helper.AddServerDebugLogEntry(oException, null);
					}
					// The fields are cleared even if closing threw, so IsOpen reports closed and a
					// later Open can connect again.
					m_oServerStream = null;
					m_oServerStreamWriter = null;
					m_oServerStreamReader = null;
					m_oClientSocket = null;
				}
			}
		}

		/// <summary>
		/// is the com port open
		/// </summary>
		/// <returns>true: open</returns>
		internal override bool IsOpen()
		{
			lock (m_oLock)
			{
				return (m_oClientSocket != null);
			}
		}
		/// <summary>
		/// Remove port
		/// </summary>
		private void Remove()
		{
			m_nRestoreCounter = 0;
			// With the counter at its maximum, the next IncreaseErrorCounter goes straight to
			// Restore.
			m_nErrorCounter = MAX_ErrorCounter;
			Close();
			Server.s_oThreadCheckPorts.AddRestorePort(m_strPortName);
		}
		/// <summary>
		/// Renew the connection
		/// </summary>
		protected override void Restore()
		{
			m_nErrorCounter = 0;
			// MAX_RestoreCounter is 0, so only a counter of -1 passes: it closes, reopens once and
			// becomes 0, and the next Restore falls through to Remove.
			if (m_nRestoreCounter < MAX_RestoreCounter)
			{
				Close();
				ReturnCode oRC = Open();
				m_nRestoreCounter++;
				if (oRC == ReturnCode.ComPort_IsOpen)
				{
					return;
				}
			}
			Remove();
		}
		/// <summary>
		/// Increase error counter, try to restore the port if to many errors
		/// </summary>
		private void IncreaseErrorCounter()
		{
			// Errors one to three only count; the fourth in a row triggers Restore.
			if (m_nErrorCounter < MAX_ErrorCounter)
			{
				m_nErrorCounter++;
			}
			else
			{
				TelegramLog.WriteError(m_strPortName, "Communikation (RestorePort)");
				Restore();
			}
		}
		/// <summary>
		/// Clear the error counter
		/// </summary>
		private void ClearErrorCounter()
		{
			m_nErrorCounter = 0;
			// Resetting to -1 allows one more reconnect attempt in Restore and lets Open connect
			// again.
			m_nRestoreCounter = -1;
		}

		/// <summary>
        /// Send the telegram over the ethernet connection now
		/// </summary>
		/// <param name="oTelegram">the telegram</param>
		protected override Telegram SendTelegramNow(Telegram oTelegram)
		{
			// With no socket the telegram is dropped and no counter changes.
			if (m_oClientSocket == null)
			{
				return null;
			}
			byte[] aucBytes;
			byte ucByte;
			byte[] aucByte = new byte[2];
			ReturnCode oRC;
			try
			{
				int nCounter;
				// Clear buffer
				for (nCounter = 0; nCounter < 2000; nCounter++)
				{
					if (m_oServerStream.DataAvailable == false)
					{
						break;
					}
					ucByte = (Byte)m_oServerStreamReader.Read();
					TelegramLog.AddInput(m_strPortName, ucByte);
				}
				TelegramLog.WriteBuffer(m_strPortName);

				// Input left over after 2000 characters is discarded without logging.
				if (m_oServerStream.DataAvailable == true)
				{
					TelegramLog.WriteError(m_strPortName, "InBuf to long " + m_oClientSocket.ReceiveBufferSize + "\n");
					while (m_oServerStream.DataAvailable == true)
					{
						ucByte = (Byte)m_oServerStreamReader.Read();
					}
				}

                // Each telegram gets the next value of m_ucCB before its output is built.
                oTelegram.SetCB(++m_ucCB);
				// Send telegram
                aucBytes = oTelegram.GetOutput();
				if (aucBytes != null)
				{
					m_oServerStream.Write(aucBytes, 0, aucBytes.Length);
					m_oServerStream.Flush();
					TelegramLog.WriteOutput(m_strPortName, aucBytes);
				}
				// Wait for telegram, timeout in stream
				try
				{
					do
					{
                        // Read returns the byte count, 0 or 1, and 0 means the stream has ended;
                        // the loop also stops once SetNewInput returns false.
                        ucByte = (byte)m_oServerStream.Read(aucByte, 0, 1);
                        if(ucByte > 0)
                        {
						    TelegramLog.AddInput(m_strPortName, aucByte[0]);
                        }
					}
                    while (ucByte > 0 && oTelegram.SetNewInput(aucByte[0]));

					TelegramLog.WriteInput(m_strPortName);

                    oRC = oTelegram.GetStatus();
					if (oRC != ReturnCode.OK)
					{
                        TelegramLog.WriteError(m_strPortName, oTelegram.GetStatus() + "\n");
						// These statuses are device replies rather than link failures, so they
						// reset the counters instead of counting as errors.
						if ((oRC == ReturnCode.Datalogger) ||
                            (oRC == ReturnCode.CommandStarted) ||
							(oRC == ReturnCode.CommandRunning) ||
							(oRC == ReturnCode.BOOTLOADER_IDNotSet))
						{
							ClearErrorCounter();
						}
						else
						{
							IncreaseErrorCounter();
						}
					}
					else
					{
						ClearErrorCounter();
					}
				}
				catch (Exception oException1)
				{
					Helper.TraceWriteLine("Exception:  Timeout read " + m_strPortName + "  " + oException1.Message);
					TelegramLog.WriteInput(m_strPortName);
					TelegramLog.WriteError(m_strPortName, "Timeout read  " + oException1.Message + "\n");
					IncreaseErrorCounter();
					TelegramLog.Flush();
				}
			}
			catch (TimeoutException oTimeoutException)
			{
				// The debug entry is written only once oTelegram.nRetryCounter has reached
				// nRetryCounterMax; each outer catch returns null.
				if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
				{
					Helper.AddServerDebugLogEntry(oTimeoutException, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
				}

				Helper.TraceWriteLine("Exception:  Timeout write " + m_strPortName);
				TelegramLog.WriteError(m_strPortName, "Timeout write  " + oTimeoutException.Message);
				IncreaseErrorCounter();
				TelegramLog.Flush();
				return null;
			}
			catch (IOException oIOException)
			{
				if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
				{
					Helper.AddServerDebugLogEntry(oIOException, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
				}

				Helper.TraceWriteLine("Exception:  IOException write " + m_strPortName);
				TelegramLog.WriteError(m_strPortName, "IOException write  " + oIOException.Message);
				IncreaseErrorCounter();
				TelegramLog.Flush();
				return null;
			}
			catch (Exception oException2)
			{
				if (oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax)
				{
					Helper.AddServerDebugLogEntry(oException2, " Port=" + m_strPortName + "  " + oTelegram.GetDebugInfo());
				}

				Helper.TraceWriteLine("Exception:  Exception write " + m_strPortName);
				TelegramLog.WriteError(m_strPortName, "Exception write  " + oException2.Message);
				IncreaseErrorCounter();
				TelegramLog.Flush();
				return null;
			}
			return oTelegram;
		}
	}
}
