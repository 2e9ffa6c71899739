/*
 * Finds networked devices by sending the ASCII text "Thyro-Request" as a UDP broadcast to port
 * 8552 on the broadcast address of every local unicast address. Each reply that is exactly
 * "Thyro-Response" makes the server-wide Server.s_oPortList open an Ethernet port for the sender's
 * address, on a new thread. One BroadcastInfo per send keeps the socket, the receive buffer and an
 * identity token, and all of them are listed in m_oBroadcastInfoList under m_oLockBIL. CheckIPs
 * first closes earlier sockets, then sends, then calls StopCheckIPs, which closes sockets more
 * than a second old after a two-second wait.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ThyroServiceLibrary.HelperClass;

namespace ThyroServiceLibrary.Management
{
    class PortListEthernet : PortList
    {
        /// <summary>
        /// State for one broadcast socket. m_oState is a unique object passed as the async state,
        /// so the receive callback can find its entry by reference, and oDateTime records when the
        /// entry was listed.
        /// </summary>
        internal class BroadcastInfo
        {
          internal Socket m_oSocket;
          internal IPEndPoint m_oIPEndPoint;
          internal EndPoint m_oBindEndPoint;
          internal int m_nPortReceive;
          internal IPAddress m_oIP;
          internal IPAddress m_oSubnetMask;
          internal byte[] m_aucBuffer = new byte[1024];
          internal Object m_oState = new Object();
          internal DateTime oDateTime;
        }

        private List<BroadcastInfo> m_oBroadcastInfoList = new List<BroadcastInfo>();
        private Object m_oLockBIL = new Object();

        /// <summary>
        /// Checks a single address given as text. Text that does not parse is ignored without a
        /// message, and a valid address is checked on its own named thread.
        /// </summary>
        public void CheckIP(string strIP)
        {
            IPAddress oIPAddress;
            try
            {
                oIPAddress = IPAddress.Parse(strIP);
            }
            catch
            {
                return;
            }
            try
            {
                new Thread(delegate()
                {
                    try
                    {
                        Server.s_oPortList.CheckEthernetIsOpen(oIPAddress);
                    }
                    catch (Exception oException)
                    {
                        Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + oException.Message);
                    }
                }) { Name = "CheckIPThread " + oIPAddress.ToString() }.Start();
            }
            catch (Exception oException)
            {
                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + oException.Message);
            }
        }
        public void CheckIPs()
        {
            try
            {
                // Runs on a background thread: close and drop every earlier socket, broadcast on
                // each interface address, then schedule cleanup. An exception while walking the
                // interfaces ends sending early, but StopCheckIPs is still called.
                new Thread(delegate()
                {
                    lock (m_oLockBIL)
                    {
                        while (m_oBroadcastInfoList.Count > 0)
                        {
                            m_oBroadcastInfoList[0].m_oSocket.Close();
                            m_oBroadcastInfoList.RemoveAt(0);
                        }
                    }
                    try
                    {
                        foreach (System.Net.NetworkInformation.NetworkInterface oNI in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                        {
                            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation oUIAI in oNI.GetIPProperties().UnicastAddresses)
                            {
                                Console.WriteLine(oUIAI.Address);
                                BroadCastSend(oUIAI.Address, oUIAI.IPv4Mask);
                            }
                        }
                    }
                    catch
                    {
                    }
                    StopCheckIPs();
                }) { Name = "CheckIPsStartThread" }.Start();
            }
            catch (Exception oException)
            {
                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + oException.Message);
            }
        }

        /// <summary>
        /// After a 2 s sleep, closes and removes entries listed more than 1 s earlier. Entries from
        /// this round qualify unless a later round stamped them more recently, so replies are
        /// accepted for roughly two seconds.
        /// </summary>
        public void StopCheckIPs()
        {
            try
            {
                new Thread(delegate()
                {
                    Thread.Sleep(2000);
                    lock (m_oLockBIL)
                    {
                        DateTime oDateTimeNow = DateTime.Now;
                        for (int nIdx = m_oBroadcastInfoList.Count - 1; nIdx >= 0; nIdx--)
                        {
                            BroadcastInfo oBroadcastInfo = m_oBroadcastInfoList[nIdx];
                            TimeSpan oDiff = oDateTimeNow - oBroadcastInfo.oDateTime;
                            if (oDiff.TotalMilliseconds > 1000.0)
                            {
                                oBroadcastInfo.m_oSocket.Close();
                                m_oBroadcastInfoList.RemoveAt(nIdx);
                            }
                        }
                    }
                }) { Name = "CheckIPsStopThread" }.Start();
            }
            catch (Exception oException)
            {
                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + oException.Message);
            }
        }

        /// <summary>
        /// Sends one broadcast from a new IPv4 UDP socket, then listens for replies on that same
        /// socket.
        /// </summary>
        private void BroadCastSend(IPAddress oIP, IPAddress oSubnetMask)
        {
            BroadcastInfo oBroadcastInfo = new BroadcastInfo();
            string strSend = "Thyro-Request";
            byte[] aucBytesToSend = System.Text.Encoding.ASCII.GetBytes(strSend);

            int nPortSend = 8552;

            // A null result means there is no usable mask, and then no socket is opened.
            IPAddress oBroadcastAddress = GetBroadcastAddress(oIP, oSubnetMask);
            if (oBroadcastAddress == null)
            {
                return;
            }
            oBroadcastInfo.m_oIP = oIP;
            oBroadcastInfo.m_oSubnetMask = oSubnetMask;
            try
            {
                oBroadcastInfo.m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                oBroadcastInfo.m_oIPEndPoint = new IPEndPoint(oBroadcastAddress, nPortSend);
                oBroadcastInfo.m_oSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                oBroadcastInfo.m_oSocket.SendTo(aucBytesToSend, oBroadcastInfo.m_oIPEndPoint); // SEND
                Console.WriteLine("Broadcast sent :" + oBroadcastInfo.m_oSocket.LocalEndPoint);

                // SendTo on an unbound socket binds it to a system-chosen local port; that port is
                // read back so replies sent to it can be received.
                oBroadcastInfo.m_nPortReceive = ((IPEndPoint)oBroadcastInfo.m_oSocket.LocalEndPoint).Port;

                oBroadcastInfo.m_oBindEndPoint = new IPEndPoint(IPAddress.Any, oBroadcastInfo.m_nPortReceive);
                // The entry is listed before BeginReceiveFrom so that the callback, which searches
                // the list, can find it.
                lock (m_oLockBIL)
                {
                    oBroadcastInfo.oDateTime = DateTime.Now;
                    m_oBroadcastInfoList.Add(oBroadcastInfo);
                }
                oBroadcastInfo.m_oSocket.BeginReceiveFrom(oBroadcastInfo.m_aucBuffer, 0, oBroadcastInfo.m_aucBuffer.Length, SocketFlags.None, ref oBroadcastInfo.m_oBindEndPoint, new AsyncCallback(MessageReceivedCallback), oBroadcastInfo.m_oState);
            }
            catch (Exception oException)
            {
                Helper.TraceWriteLine("BroadCastSend: " + oException.Message);
                if (oBroadcastInfo.m_oSocket != null)
                {
                    oBroadcastInfo.m_oSocket.Close();
                }
            }
        }
        private IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            if (address == null || subnetMask == null)
            {
                return null;
            }
            byte[] adressBytes = address.GetAddressBytes();
            byte[] maskBytes = subnetMask.GetAddressBytes();

            // Returns null when the byte lengths differ, for example a 16-byte address paired with
            // a 4-byte mask.
            if (adressBytes.Length != maskBytes.Length)
            {
                return null;
            }

            byte[] broadcastAddress = new byte[adressBytes.Length];

            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(adressBytes[i] | (maskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Matches the finished receive to its entry by state reference, processes the reply, then
        /// re-arms the receive so more replies on the same socket are read. Once StopCheckIPs has
        /// removed an entry, its callback finds no match and nothing is re-armed.
        /// </summary>
        private void MessageReceivedCallback(IAsyncResult result)
        {
            try
            {
                Helper.TraceWriteLine("MessageReceivedCallback");
                BroadcastInfo oBroadcastInfo = null;
                lock (m_oLockBIL)
                {
                    foreach (BroadcastInfo oBroadcastInfoIter in m_oBroadcastInfoList)
                    {
                        if (oBroadcastInfoIter.m_oState == result.AsyncState)
                        {
                            StartEthernet(result, oBroadcastInfoIter); // hier wird neuer Port erzeugt !!!
                            oBroadcastInfo = oBroadcastInfoIter;
                        }
                    }
                    if (oBroadcastInfo != null)
                    {
                        oBroadcastInfo.m_oSocket.BeginReceiveFrom(oBroadcastInfo.m_aucBuffer, 0, oBroadcastInfo.m_aucBuffer.Length, SocketFlags.None, ref oBroadcastInfo.m_oBindEndPoint, new AsyncCallback(MessageReceivedCallback), oBroadcastInfo.m_oState);
                    }
                }
            }
            catch (SocketException oException)
            {
                Console.WriteLine("Error: {0} {1}", oException.ErrorCode, oException.Message);
            }
        }
        /// <summary>
        /// Ends the receive, takes the sender's address, and accepts the datagram only if its
        /// length and every byte equal "Thyro-Response"; anything else is dropped silently.
        /// </summary>
        private void StartEthernet(IAsyncResult result, BroadcastInfo oBroadcastInfo)
        {
            byte[] aucBytesToReceive = System.Text.Encoding.ASCII.GetBytes("Thyro-Response");
            Helper.TraceWriteLine("StartEthernet");
            try
            {
                if (oBroadcastInfo == null)
                {
                    return;
                }
                EndPoint copy = (EndPoint)(new IPEndPoint(0L, 0));
                int nMessageLength = oBroadcastInfo.m_oSocket.EndReceiveFrom(result, ref copy); // Message slang
                IPAddress oIPAddress = ((IPEndPoint)copy).Address;
                if (nMessageLength == aucBytesToReceive.Length)
                {
                    for (int nIdx = 0; nIdx < nMessageLength; nIdx++)
                    {
                        if (oBroadcastInfo.m_aucBuffer[nIdx] != aucBytesToReceive[nIdx])
                        {
                            return;
                        }
                    }

                    try
                    {
                        // The port check runs on its own thread, so this callback, which holds
                        // m_oLockBIL, does not wait on PortList's m_oLock.
                        new Thread(delegate()
                        {
                            try
                            {
                                Server.s_oPortList.CheckEthernetIsOpen(oIPAddress);
                            }
                            catch (Exception oException)
                            {
                                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + oException.Message);
                            }
                        }) { Name = "CheckIPThread " + oIPAddress.ToString() }.Start();
                    }
                    catch (Exception oException)
                    {
                        Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + oException.Message);
                    }
                }
            }
            catch (SocketException oException)
            {
                Console.WriteLine("Error: {0} {1}", oException.ErrorCode, oException.Message);
            }
        }
    }
}
