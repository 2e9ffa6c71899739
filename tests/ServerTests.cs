using System;
using System.Linq;
using ThyroServiceLibrary.Data;
using Xunit;

namespace ThyroTests
{
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("Server")]
    public class ServerTests
    {
        /// <summary>
        /// Link of the SETPOINT parameter, used both to pick its AddParam information and to read
        /// it.
        /// </summary>
        private static readonly byte[] s_aucSetpoint = { 1, 0, 1, 0, 0 };
        private readonly ServerFixture m_oFixture;

        public ServerTests(ServerFixture oFixture)
        {
            m_oFixture = oFixture;
        }

        [Fact]
        public void Service_PublishesTheDevice_ReadsWritesAndRunsFunctions()
        {
            using (ServiceClient oClient = new ServiceClient())
            {
                oClient.ConnectDevice();
                // The first RemovePort information carries a name beginning with "Start 20" rather
                // than a port name.
                Assert.StartsWith("Start 20", oClient.WaitFor(InformationTyp.RemovePort).m_strPortName);
                Assert.Equal("127.0.0.1", oClient.WaitFor(InformationTyp.AddPort).m_strPortName);
                InfoDevice oDevice = (InfoDevice)oClient.WaitFor(InformationTyp.AddDevice).m_oObject;
                Assert.Equal("THYRO-AX-STANDIN", System.Text.Encoding.ASCII.GetString(oDevice.aucDeviceNumber));
                Assert.Equal(1, ((InfoGroupSubDevice)oClient.WaitFor(InformationTyp.AddGroupSubDevice).m_oObject).ucGroupSubDeviceID);
                Assert.Equal("Thyro-AX_L1", ((InfoSubDevice)oClient.WaitFor(InformationTyp.AddSubDevice).m_oObject).strInstanceName);
                // Several AddParam informations arrive, so the predicate picks the one whose link
                // equals the setpoint's.
                InfoParam oSetpoint = (InfoParam)oClient.WaitFor(e => e.m_unInfoTyp == (uint)InformationTyp.AddParam && e.m_aucLink.SequenceEqual(s_aucSetpoint)).m_oObject;
                Assert.Equal("SETPOINT", oSetpoint.strSymbol);
                // ulValue holds the float's bits in its low 32 bits; reinterpreting them gives
                // 50.0.
                Assert.Equal(50f, BitConverter.ToSingle(BitConverter.GetBytes((uint)oSetpoint.ulValue), 0));
                Assert.Equal(3, ((InfoParamLinkList)oClient.WaitFor(InformationTyp.AddDatalogger).m_oObject).aucValue.Length);
                Assert.Equal(9, ((InfoParamLinkList)oClient.WaitFor(InformationTyp.AddActualValues).m_oObject).aucValue.Length);
                oClient.WaitFor(InformationTyp.DeviceUpToDate);
                ulong ulRtc = oClient.oService.ReadParam("127.0.0.1", new byte[] { 1, 0, 1, 0, 5 }).m_ulValue; // unit TIME_UTC
                // The clock value counts Unix seconds and must be within a minute of now.
                Assert.True(Math.Abs(ulRtc - (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds) < 60, "RTC " + ulRtc);
                // Entries carry one value per link: 3 for the datalogger and 9 for the actual
                // values, matching the link lists above.
                Assert.Equal(3, ((InfoParamValueList)oClient.WaitFor(InformationTyp.AddDataloggerEntry).m_oObject).aulValue.Length);
                Assert.Equal(9, ((InfoParamValueList)oClient.WaitFor(InformationTyp.AddActualValuesEntry).m_oObject).aulValue.Length);

                ReturnReadParam oRead = oClient.oService.ReadParam("127.0.0.1", s_aucSetpoint);
                Assert.Equal(0u, oRead.m_unRC);
                Assert.Equal(oSetpoint.ulValue, oRead.m_ulValue);
                byte[] aucMode = { 1, 0, 1, 0, 1 };
                // A write returns 0 and is also published as ParamChanged with the new value.
                Assert.Equal(0u, oClient.oService.WriteParam("127.0.0.1", aucMode, 3));
                InfoParamValue oChanged = (InfoParamValue)oClient.WaitFor(e => e.m_unInfoTyp == (uint)InformationTyp.ParamChanged && e.m_aucLink.SequenceEqual(aucMode)).m_oObject;
                Assert.Equal(3ul, oChanged.ulValue);
                Assert.Equal(3ul, oClient.oService.ReadParam("127.0.0.1", aucMode).m_ulValue);
                // Link 1_0_0_0_0 refuses writes with WriteNotPossibleJet.
                Assert.Equal((uint)ReturnCode.WriteNotPossibleJet, oClient.oService.WriteParam("127.0.0.1", new byte[] { 1, 0, 0, 0, 0 }, 1));

                // Function codes go to link 1_0_255_255_255; DELETE_DL is followed by a
                // ClearDataloggerEntrys information.
                Assert.Equal(0u, oClient.oService.SendFunctionCode("127.0.0.1", new byte[] { 1, 0, 255, 255, 255 }, (byte)FC.DELETE_DL));
                oClient.WaitFor(InformationTyp.ClearDataloggerEntrys);
                Assert.Equal(0u, oClient.oService.SendFunctionCode("127.0.0.1", new byte[] { 1, 0, 255, 255, 255 }, (byte)FC.RESET));
                Assert.Equal(0u, oClient.oService.DoOrder("127.0.0.1", new byte[] { 0x80, 0x83 }, (byte)OrderCode.CommandSequence));
                Assert.Equal(0u, oClient.oService.ChangeAddress("127.0.0.1", new byte[] { 1, 0, 255, 255, 255 }, 5));
                // After the reset, the command sequence and the address change, the mode written
                // earlier still reads 3.
                Assert.Equal(3ul, oClient.oService.ReadParam("127.0.0.1", aucMode).m_ulValue);
                Assert.True(Math.Abs((oClient.oService.GetServerDateTime() - DateTime.Now).TotalMinutes) < 1);
                Assert.Equal(0u, oClient.oService.DoOrder("", null, (byte)OrderCode.CheckAlive));

                // A second client that sends SetVersion receives the start information, the port
                // and the device again.
                using (ServiceClient oSecond = new ServiceClient())
                {
                    Assert.Equal(0u, oSecond.oService.DoOrder("1", null, (byte)OrderCode.SetVersion));
                    Assert.StartsWith("Start", oSecond.WaitFor(InformationTyp.RemovePort).m_strPortName);
                    Assert.Equal("127.0.0.1", oSecond.WaitFor(InformationTyp.AddPort).m_strPortName);
                    oSecond.WaitFor(InformationTyp.AddDevice);
                }
            }
        }

        [Fact]
        public void Service_RefusesBadRequests()
        {
            using (ServiceClient oClient = new ServiceClient())
            {
                // A parameter byte of 255 and a three-byte link are both refused as invalid links.
                Assert.Equal((uint)ReturnCode.InformationLinkInvalid, oClient.oService.ReadParam("127.0.0.1", new byte[] { 1, 0, 1, 0, 255 }).m_unRC);
                Assert.Equal((uint)ReturnCode.InformationLinkInvalid, oClient.oService.WriteParam("127.0.0.1", new byte[] { 1, 0, 1 }, 1));
                // 0x11 is the one-value write code, which SendFunctionCode refuses with
                // ReturnCode.FC.
                Assert.Equal((uint)ReturnCode.FC, oClient.oService.SendFunctionCode("127.0.0.1", new byte[] { 1, 0, 255, 255, 255 }, 0x11));
                // RESET with a link that names a parameter instead of ending in 255s is refused.
                Assert.Equal((uint)ReturnCode.InformationLinkInvalid, oClient.oService.SendFunctionCode("127.0.0.1", new byte[] { 1, 0, 1, 0, 255 }, (byte)FC.RESET));
                // A port the server does not know gives Unknown_Port for reads and function codes
                // alike.
                Assert.Equal((uint)ReturnCode.Unknown_Port, oClient.oService.ReadParam("COM99", new byte[] { 1, 0, 1, 0, 0 }).m_unRC);
                Assert.Equal((uint)ReturnCode.Unknown_Port, oClient.oService.SendFunctionCode("COM99", new byte[] { 1, 0, 255, 255, 255 }, (byte)FC.RESET));
                // Order 99 gives Unknown_Order.
                Assert.Equal((uint)ReturnCode.Unknown_Order, oClient.oService.DoOrder("127.0.0.1", null, 99));
            }
        }
    }
}
