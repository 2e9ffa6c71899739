/*
 * Tests the telegram framing, the parameter model, the publishers that push information to
 * callbacks, and the channel, port and COM service layers against a device reached over TCP.
 * TelegramTests builds reply frames with Reply and pushes them byte by byte through Feed, and the
 * structure test reuses Reply to answer requests on its own listener. The publisher tests share
 * the static Server.s_oPublisherList, so their callbacks skip information they did not ask for.
 * ServerChannelTests joins the "Server" collection, so its tests share one ServerFixture and never
 * run at the same time as ServerTests.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ThyroServiceLibrary;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.Management;
using ThyroServiceLibrary.Management.Model;
using ThyroServiceLibrary.Service.COM;
using ThyroServiceLibrary.Service.WCF;
using Xunit;

namespace ThyroTests
{
    public class TelegramTests
    {
        /// <summary>
        /// Builds a reply frame: start byte 0xF0, two zero bytes, the CB, a length of 0 and the
        /// data count, the data, the info byte, a CRC byte and stop byte 0x0F. The CRC is the XOR
        /// of every byte after the start byte up to the info byte; for Reply(7, {1,2,3,4}, 0) that
        /// is 0^0^7^0^4^1^2^3^4^0 = 7.
        /// </summary>
        internal static byte[] Reply(byte ucCB, byte[] aucData, byte ucInfo)
        {
            byte[] aucFrame = new byte[] { 0xF0, 0, 0, ucCB, 0, (byte)aucData.Length }.Concat(aucData).Concat(new byte[] { ucInfo, 0, 0x0F }).ToArray();
            // Starts at 1 to leave out the start byte and stops before the CRC slot, which is
            // still 0, so XOR-ing into it leaves the checksum there.
            for (int i = 1; i < aucFrame.Length - 2; i++)
            {
                aucFrame[aucFrame.Length - 2] ^= aucFrame[i];
            }
            return aucFrame;
        }

        /// <summary>
        /// Pushes a reply into a read telegram that expects CB 7, one byte at a time, until
        /// SetNewInput returns false or the bytes run out; the telegram's status then tells how the
        /// frame was judged.
        /// </summary>
        private static Telegram Feed(byte[] aucReply)
        {
            Telegram oTelegram = new Telegram(FC.READ_PAR_VALUE_ONE, new Link("1_0_1_0_0"));
            oTelegram.SetCB(7);
            int nPos = 0;
            while (nPos < aucReply.Length && oTelegram.SetNewInput(aucReply[nPos++]))
            {
            }
            return oTelegram;
        }

        [Fact]
        public void Request_HoldsThePlainFrame()
        {
            // The request puts the function code at index 4, the five link bytes after it and a
            // two-byte data length; the length 4 sends only the first four data bytes, so 99 is
            // left out. CRC: 0^0^9^0x11^1^0^1^0^3^0^4^0^0^0^7 = 0x18.
            Telegram oTelegram = new Telegram(FC.WRITE_PAR_VALUE_ONE, new Link(1, 0, 1, 0, 3), 4, new byte[] { 0, 0, 0, 7, 99 });
            oTelegram.SetCB(9);
            Assert.Equal(new byte[] { 0xF0, 0, 0, 9, 0x11, 1, 0, 1, 0, 3, 0, 4, 0, 0, 0, 7, 0x18, 0x0F }, oTelegram.GetOutput());
            // A telegram made without a link carries 255 in all five link bytes.
            Assert.Equal(new byte[] { 255, 255, 255, 255, 255 }, new Telegram(FC.BOOTLOADER_READ_ID).GetOutput().Skip(5).Take(5).ToArray());
        }

        [Fact]
        public void Reply_IsAccepted_OrGivesTheCodeOfItsFault()
        {
            Telegram oGood = Feed(Reply(7, new byte[] { 1, 2, 3, 4 }, 0));
            Assert.Equal(ReturnCode.OK, oGood.GetStatus());
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, oGood.GetDataIn());
            // An info byte of 4 turns an otherwise valid frame into ReturnCode.Datalogger.
            Assert.Equal(ReturnCode.Datalogger, Feed(Reply(7, new byte[0], 4)).GetStatus());

            byte[] aucReply = Reply(7, new byte[] { 1, 2, 3, 4 }, 0);
            // A stray 0x0F before 0xF0 makes the first byte wrong, which is refused at once.
            Assert.Equal(ReturnCode.Telegram_NoStart, Feed(new byte[] { 0x0F }.Concat(aucReply).ToArray()).GetStatus());
            // The reply carries CB 8 while the telegram was set to 7.
            Assert.Equal(ReturnCode.Telegram_WrongCB, Feed(Reply(8, new byte[] { 1, 2, 3, 4 }, 0)).GetStatus());
            // Only the head arrives, with length bytes 0x40 and 0; the length alone is enough to
            // refuse it.
            Assert.Equal(ReturnCode.Telegram_Length, Feed(new byte[] { 0xF0, 0, 0, 7, 0x40, 0 }).GetStatus());
            byte[] aucBadCRC = (byte[])aucReply.Clone();
            // Flipping every bit of the CRC keeps the frame length right, so only the checksum
            // fails.
            aucBadCRC[aucBadCRC.Length - 2] ^= 0xFF;
            Assert.Equal(ReturnCode.Telegram_CRC, Feed(aucBadCRC).GetStatus());
            byte[] aucNoStop = (byte[])aucReply.Clone();
            aucNoStop[aucNoStop.Length - 1] = 0;
            Assert.Equal(ReturnCode.Telegram_NoStop, Feed(aucNoStop).GetStatus());
            // Five bytes stop inside the head; Feed leaves its loop because the bytes run out, and
            // an incomplete frame gives Telegram_Error and no data.
            Telegram oCut = Feed(aucReply.Take(5).ToArray());
            Assert.Equal(ReturnCode.Telegram_Error, oCut.GetStatus());
            Assert.Null(oCut.GetDataIn());
        }
    }

    public class ServerModelTests
    {
        [Fact]
        public void ModelFromInfos_FindsParamByLink()
        {
            // The sub-device has link 1, its group ID 1 and the assembly instance 0, so the
            // parameter with ID 3 gets link 1_0_1_0_3.
            SubDevice oSubDevice = new SubDevice(new InfoSubDevice { ucInstance = 0, aucFC = new byte[] { 5 }, aucDeviceNumber = new byte[] { 1 } }, new Link(1), "P");
            GroupParamAssembly oGPA = new GroupParamAssembly(new InfoGroupParamAssembly { ucGroupParamAssemblyID = 1 }, oSubDevice.oLink);
            ParamAssembly oPA = new ParamAssembly(new InfoParamAssembly { ucInstance = 0, strInstanceName = "Control" }, oGPA.oLink);
            oPA.AddParam(new InfoParam { ucParamID = 0, strSymbol = "SETPOINT" });
            oPA.AddParam(new InfoParam { ucParamID = 3, strSymbol = "LIMIT", ulValue = 100 });
            // A second parameter with ID 3 is not added: the list keeps two entries and the lookup
            // still finds LIMIT.
            oPA.AddParam(new InfoParam { ucParamID = 3, strSymbol = "TWICE" });
            oGPA.AddParamAssembly(oPA);
            // An assembly whose link names group 2 is refused by group 1, which leaves one
            // assembly in the list.
            oGPA.AddParamAssembly(new ParamAssembly(new InfoParamAssembly { ucInstance = 1 }, new Link(1, 0, 2, 255, 255)));
            Assert.Single(oGPA.listParamAssembly);
            oSubDevice.AddGroupParamAssembly(oGPA);

            Param oParam = oSubDevice.GetParam(new Link("1_0_1_0_3"));
            Assert.Equal("LIMIT", oParam.strSymbol);
            Assert.Equal("1_0_1_0_3", oParam.oLink.GetString());
            Assert.Equal(2, oPA.listParam.Count);
            // Lookup gives null both for an unknown parameter ID and for a group that is not
            // there.
            Assert.Null(oSubDevice.GetParam(new Link("1_0_1_0_4")));
            Assert.Null(oSubDevice.GetParam(new Link("1_0_2_0_3")));
        }
    }

    public class PublisherTests
    {
        /// <summary>
        /// Collects each information the publisher pushes into a blocking queue, so the test thread
        /// can wait for it.
        /// </summary>
        private class Callback : IThyroServiceCallback
        {
            public readonly BlockingCollection<Information> listInfo = new BlockingCollection<Information>();
            public void NewInfo(Information oInfo) { listInfo.Add(oInfo); }
            public string Next()
            {
                Information oInfo;
                // Waits up to five seconds; a publisher that sends nothing fails the test here.
                Assert.True(listInfo.TryTake(out oInfo, 5000));
                return oInfo.m_strPortName;
            }
            /// <summary>
            /// Skips information whose name does not begin with "for ", such as what other tests or
            /// the server put on the shared publisher list, and returns the first one that does.
            /// </summary>
            public string NextOfTest()
            {
                string strName;
                while (!(strName = Next()).StartsWith("for "))
                {
                }
                return strName;
            }
        }

        [Fact]
        public void PublisherWCF_GetsStartFirst_AndOnlyWhatIsForItOrForAll()
        {
            Callback oCallbackA = new Callback(), oCallbackB = new Callback();
            PublisherWCF oPublisherA = new PublisherWCF(oCallbackA), oPublisherB = new PublisherWCF(oCallbackB);
            oPublisherA.CompleteInit();
            oPublisherB.CompleteInit();
            // CompleteInit makes each publisher send an information named "Start ..." before
            // anything else.
            Assert.StartsWith("Start ", oCallbackA.Next());
            Assert.StartsWith("Start ", oCallbackB.Next());
            Thread.Sleep(300);
            // The last argument picks the receiving publisher; null sends to every publisher on
            // the list.
            Server.s_oPublisherList.AddInformation(InformationTyp.AddPort, "for A", null, null, oPublisherA);
            Server.s_oPublisherList.AddInformation(InformationTyp.AddPort, "for all", null, null, null);
            Assert.Equal("for A", oCallbackA.NextOfTest());
            Assert.Equal("for all", oCallbackA.NextOfTest());
            // B's first test information is "for all", so "for A" never reached it.
            Assert.Equal("for all", oCallbackB.NextOfTest());
            oPublisherA.CloseQueue();
            oPublisherB.CloseQueue();
        }

        [Fact]
        public void CheckAlive_IsSentOnlyAfterSilence()
        {
            Callback oCallback = new Callback();
            PublisherWCF oPublisher = new PublisherWCF(oCallback);
            oPublisher.CompleteInit();
            Assert.StartsWith("Start ", oCallback.Next());
            // Off the shared list, the publisher gets no broadcast information, so the wait that
            // follows is real silence.
            Server.s_oPublisherList.Remove(oPublisher);
            Thread.Sleep(1300);
            // Drains whatever arrived before, so the next take can only see the alive information.
            while (oCallback.listInfo.TryTake(out Information oOld, 0))
            {
            }
            // The first call after the silence is delivered with type 0xFFFF; the second, right
            // after it, finds no silence and sends nothing within half a second.
            oPublisher.AddInformationAlive();
            Information oAlive;
            Assert.True(oCallback.listInfo.TryTake(out oAlive, 5000));
            Assert.Equal(0xFFFFu, oAlive.m_unInfoTyp);
            oPublisher.AddInformationAlive();
            Assert.False(oCallback.listInfo.TryTake(out oAlive, 500));
            oPublisher.CloseQueue();
        }
    }

    [Collection("Server")]
    public class ServerChannelTests
    {
        /// <summary>
        /// Takes the fixture only to join the "Server" collection, so these tests share the
        /// ServerFixture instance with ServerTests and run one after another with them.
        /// </summary>
        public ServerChannelTests(ServerFixture oFixture)
        {
        }

        [Fact]
        public void ChannelEthernet_ReadsDeviceNumberAndValueFromTheStandIn()
        {
            Server.s_ucNextTelegramm = 2;
            ChannelEthernet oChannel = new ChannelEthernet(new PortInformation { m_oIPAddress = IPAddress.Loopback, m_strPortName = "127.0.0.1" });
            // Open reports ComPort_IsOpen for the connection it made.
            Assert.Equal(ReturnCode.ComPort_IsOpen, oChannel.Open());
            Telegram oNumber = oChannel.SendTelegram(new Telegram(FC.READ_DEVICE_NUMBER));
            // The device number arrives as ASCII bytes.
            Assert.Equal("THYRO-AX-STANDIN", System.Text.Encoding.ASCII.GetString(oNumber.GetDataIn()));
            Telegram oValue = oChannel.SendTelegram(new Telegram(FC.READ_PAR_VALUE_ONE, new Link("1_0_0_0_0")));
            Assert.Equal(ReturnCode.OK, oValue.GetStatus());
            Assert.Equal(new byte[] { 0, 0, 0, 1 }, oValue.GetDataIn());
            // A link whose first byte is 9 names no sub-device of this device and comes back as
            // ReturnCode.Link.
            Assert.Equal(ReturnCode.Link, oChannel.SendTelegram(new Telegram(FC.READ_PAR_VALUE_ONE, new Link("9_0_1_0_4"))).GetStatus());
            oChannel.Close();

            // a device that closes the connection before the stop byte: its last byte (CRC 0x0F) is not read again as stop
            TcpListener oListener = new TcpListener(IPAddress.Parse("127.0.0.9"), 8552);
            oListener.Start();
            // The written frame is 0xF0, two zeros, CB 1, length 0 and 1, data 0x0F, info 0 and
            // CRC 0^0^1^0^1^0x0F^0 = 0x0F; the client then closes without a stop byte.
            new Thread(() => { using (TcpClient oDevice = oListener.AcceptTcpClient()) { Thread.Sleep(200); oDevice.GetStream().Write(new byte[] { 0xF0, 0, 0, 1, 0, 1, 0x0F, 0, 0x0F }, 0, 9); } }).Start();
            oChannel = new ChannelEthernet(new PortInformation { m_oIPAddress = IPAddress.Parse("127.0.0.9"), m_strPortName = "127.0.0.9" });
            Assert.Equal(ReturnCode.ComPort_IsOpen, oChannel.Open());
            // Any status but OK passes, since the missing stop byte must not be taken from the
            // last byte read.
            Assert.NotEqual(ReturnCode.OK, oChannel.SendTelegram(new Telegram(FC.READ_DEVICE_NUMBER)).GetStatus());
            oChannel.Close();
            oListener.Stop();
        }

        [Fact]
        public void PortReadData_StructureEndingAfterAName_GivesNoDeviceNorSubDevice()
        {
            Server.s_ucNextTelegramm = 2;
            // a device whose structure lists one group and ends right after its name, without the count byte
            TcpListener oListener = new TcpListener(IPAddress.Parse("127.0.0.10"), 8552);
            oListener.Start();
            // A background thread, so a device still blocked in Read does not keep the test
            // process alive.
            new Thread(() =>
            {
                using (TcpClient oDevice = oListener.AcceptTcpClient())
                {
                    NetworkStream oStream = oDevice.GetStream();
                    // Reads exactly n bytes unless the stream ends; a Read of 0 stops the loop and
                    // leaves the rest zero, so a closed connection gives a head starting with 0
                    // and ends the reply loop.
                    Func<int, byte[]> Take = n =>
                    {
                        byte[] auc = new byte[n];
                        for (int i = 0, nRead = 1; i < n && nRead > 0; i += nRead)
                        {
                            nRead = oStream.Read(auc, i, n - i);
                        }
                        return auc;
                    };
                    byte[] aucHead;
                    // The 12-byte request head holds the start byte, the CB at index 3, the
                    // function code at 4, the link at 5 to 9 and the data length at 10 and 11.
                    while ((aucHead = Take(12))[0] == 0xF0)
                    {
                        // Drops the request data plus its CRC and stop byte.
                        Take((aucHead[10] << 8) + aucHead[11] + 2);
                        // READ_FUNCTION_CODES is answered with one zero byte, READ_STRUCTURE with
                        // 17 bytes starting with 1, any other request with 16 zero bytes.
                        byte[] aucData = new byte[aucHead[4] == (byte)FC.READ_FUNCTION_CODES ? 1 : aucHead[4] == (byte)FC.READ_STRUCTURE ? 17 : 16];
                        aucData[0] = (byte)(aucHead[4] == (byte)FC.READ_STRUCTURE ? 1 : 0);
                        // Echoing the request's CB lets the port accept each reply.
                        byte[] aucReply = TelegramTests.Reply(aucHead[3], aucData, 0);
                        oStream.Write(aucReply, 0, aucReply.Length);
                    }
                }
            }) { IsBackground = true }.Start();
            PortService oPort = new PortService(new PortInformation { m_oIPAddress = IPAddress.Parse("127.0.0.10"), m_strPortName = "127.0.0.10" });
            oPort.Open();
            // Both reads give null because the structure is cut short.
            Assert.Null(oPort.ReadDataDevice());
            Assert.Null(oPort.ReadDataSubDevice(new Link("1_0")));
            oPort.Close();
            oListener.Stop();
        }

        [Fact]
        public void ThyroServiceCom_ReadsAndWritesInProcess()
        {
            using (ThyroServiceCom oCom = new ThyroServiceCom())
            {
                // ContinuousTelegramm needs no port or data and is accepted with OK.
                Assert.Equal(ReturnCode.OK, oCom.DoOrder(null, null, (byte)OrderCode.ContinuousTelegramm));
                // CheckIP adds the loopback port to the shared port list; reads may fail until its
                // device has been read, hence the polling.
                Server.s_oPortList.CheckIP("127.0.0.1");
                byte[] aucLimit = { 1, 0, 1, 0, 3 };
                ReturnReadParam oRead = null;
                // Polls every 100 ms, up to 100 times (about ten seconds), until a read returns RC
                // 0.
                for (int i = 0; i < 100 && (oRead == null || oRead.m_unRC != 0); i++)
                {
                    Thread.Sleep(100);
                    oRead = oCom.ReadParam("127.0.0.1", aucLimit);
                }
                Assert.Equal(0u, oRead.m_unRC);
                // Writing value + 1 and reading it back shows the write reached the device.
                Assert.Equal(ReturnCode.OK, oCom.WriteParam("127.0.0.1", aucLimit, oRead.m_ulValue + 1));
                Assert.Equal(oRead.m_ulValue + 1, oCom.ReadParam("127.0.0.1", aucLimit).m_ulValue);
                // COM7 is not on the port list, so the write gives Unknown_Port.
                Assert.Equal(ReturnCode.Unknown_Port, oCom.WriteParam("COM7", aucLimit, 1));
            }
        }
    }
}
