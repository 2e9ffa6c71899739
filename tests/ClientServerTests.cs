using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.Model;
using Xunit;
using Proxy = ThyroWCFLibrary.ThyroServiceReference;

namespace ThyroTests
{
    [Collection("Server")]
    public class ClientServerTests
    {
        private const string PORT = "127.0.0.1";
        private readonly ServerFixture m_oFixture;

        public ClientServerTests(ServerFixture oFixture)
        {
            m_oFixture = oFixture;
        }

        private class Callback : Proxy.IThyroServiceCallback
        {
            public readonly BlockingCollection<Proxy.Information> listInfo = new BlockingCollection<Proxy.Information>();
            public void NewInfo(Proxy.Information oInfo) { listInfo.Add(oInfo); }
        }

        private static void WaitUntil(Func<bool> oCondition, int nSeconds = 30, [System.Runtime.CompilerServices.CallerLineNumber] int nLine = 0)
        {
            for (int i = 0; i < nSeconds * 10 && !oCondition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(oCondition(), "line " + nLine);
        }

        [Fact]
        public void ModelAccess_ConnectsReadsWritesAndRunsFunctions()
        {
            ModelAccess oModelAccess = new ModelAccess();
            int nChanged = 0;
            oModelAccess.ModelChanged += (s, e) => Interlocked.Increment(ref nChanged);
            Assert.Equal(ReturnCode.DisconnectFromServer, oModelAccess.DoOrder("", new Link(), OrderCode.CheckAlive));
            oModelAccess.SetUseConfigFromFile(true);
            Assert.Equal(ReturnCode.OK, oModelAccess.ConnectServer("localhost", 8550));
            Assert.True(oModelAccess.IsConnected());
            Callback oCallback = new Callback();
            oModelAccess.SetCallback(oCallback);
            Assert.Equal(ReturnCode.OK, oModelAccess.DoOrder("", new Link(), OrderCode.ContinuousTelegramm));
            Assert.Equal(ReturnCode.OK, oModelAccess.DoOrder(PORT, new Link(), OrderCode.CheckIPAddress));
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_1_0_8")) != null);
            Assert.True(nChanged > 0);
            Assert.True(oCallback.listInfo.TryTake(out Proxy.Information oRaw, 5000));

            Assert.Contains(oModelAccess.GetLocationList().listLocation, e => e.strLocation == PORT);
            Assert.Equal("THYRO-AX-STANDIN", System.Text.Encoding.ASCII.GetString(oModelAccess.GetDevice(PORT).aucDeviceNumber));
            Assert.Equal("Thyro-AX", oModelAccess.GetGroupSubDevice(PORT, new Link("1")).strGroupSubDeviceName);
            Assert.Equal("Thyro-AX_L1", oModelAccess.GetSubDevice(PORT, new Link("1_0")).strInstanceName);
            Assert.Equal("Settings", oModelAccess.GetGroupParamAssembly(PORT, new Link("1_0_1")).strGroupParamAssemblyName);
            Assert.Equal("Control", oModelAccess.GetParamAssembly(PORT, new Link("1_0_1_0")).strInstanceName);

            Link oLimit = new Link("1_0_1_0_3");
            Proxy.ReturnReadParam oRead = oModelAccess.ReadParam(PORT, oLimit);
            Assert.Equal(0u, oRead.m_unRC);
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParam(PORT, oLimit, (uint)oRead.m_ulValue + 1));
            Assert.Equal(oRead.m_ulValue + 1, oModelAccess.ReadParam(PORT, oLimit).m_ulValue);
            Assert.Equal(ReturnCode.NotSame_Type, oModelAccess.WriteParam(PORT, oLimit, 1.5f));
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParam(PORT, new Link("1_0_1_0_0"), 60.0f));
            Assert.Equal(60.0f, BitConverter.ToSingle(BitConverter.GetBytes((uint)oModelAccess.ReadParam(PORT, new Link("1_0_1_0_0")).m_ulValue), 0));
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParam(PORT, new Link("1_0_1_0_6"), "Thyro-AX L2".ToCharArray()));
            WaitUntil(() => new string((char[])oModelAccess.GetParam(PORT, new Link("1_0_1_0_6")).GetValue()).TrimEnd('\0') == "Thyro-AX L2");
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParamLong(PORT, new Link("1_0_1_0_1"), 2));
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_1_0_1")).ulValue == 2);

            Link oSD = new Link("1_0");
            Assert.Equal(ReturnCode.OK, oModelAccess.RegulatorOff(PORT, oSD));
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_2_0_3")).ulValue == 0);
            Assert.Equal(ReturnCode.OK, oModelAccess.RegulatorOn(PORT, oSD));
            foreach (Func<string, Link, ReturnCode> oFunction in new Func<string, Link, ReturnCode>[] {
                oModelAccess.SaveFactory, oModelAccess.LoadFactory, oModelAccess.ClearOperatingHour, oModelAccess.StartHwTest,
                oModelAccess.ClearEnergyCounter, oModelAccess.ClearDatalogger, oModelAccess.Quit, oModelAccess.Reset, oModelAccess.Save, oModelAccess.LoadCustomer })
            {
                Assert.Equal(ReturnCode.OK, oFunction(PORT, oSD));
            }
            Assert.Equal(ReturnCode.OK, oModelAccess.SendCommandSequence(PORT, new byte[] { 0x80, 0x83 }));
            Assert.True(Math.Abs((oModelAccess.GetServerDateTime() - DateTime.Now).TotalMinutes) < 1);

            // the check-alive thread reconnects to the restarted host
            m_oFixture.Stop(m_oFixture.oHost);
            m_oFixture.StartHost();
            while (oCallback.listInfo.TryTake(out oRaw))
            {
            }
            WaitUntil(() => oCallback.listInfo.Any(e => e.m_strPortName != null && e.m_strPortName.StartsWith("Start ")), 40);
            Assert.True(oModelAccess.IsConnected());

            Assert.Equal(ReturnCode.OK, oModelAccess.DisconnectServer());
            Assert.False(oModelAccess.IsConnected());
            Assert.Null(oModelAccess.GetLocation(PORT));
            Assert.Equal(ReturnCode.DisconnectFromServer, oModelAccess.DoOrder("", new Link(), OrderCode.CheckAlive));
        }
    }
}
