/*
 * Covers the client model: a SubscriberWCF receives server Information records and builds the tree
 * of devices, sub devices, param assemblies and Params that ModelAccess returns, raising
 * ModelChanged as it goes. Further tests check the change history's overflow event and the
 * callback thread holding records until it is activated. They also cover Param's value
 * conversions, the text and byte forms of Link and LinkShort, and that the server's Information
 * contract deserializes into the proxy types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.Model;
using Xunit;
using Proxy = ThyroWCFLibrary.ThyroServiceReference;
using Server = ThyroServiceLibrary.Data;

namespace ThyroTests
{
    [Collection("Client")]
    public class ClientModelTests
    {
        private static Proxy.Information Info(InformationTyp oTyp, string strPort, string strLink, object oObject)
        {
            return new Proxy.Information { m_unInfoTyp = (uint)oTyp, m_strPortName = strPort, m_aucLink = strLink == null ? null : new Link(strLink).GetArray(), m_oObject = oObject };
        }

        [Fact]
        public void SubscriberWCF_BuildsTheModelThatModelAccessReturns()
        {
            const string PORT = "COM42";
            ModelAccess oModelAccess = new ModelAccess();
            List<string> listChanged = new List<string>();
            // Collects each strInfo from ModelChanged so the asserts below can check that adding
            // the port and refreshing the device were both reported.
            oModelAccess.ModelChanged += (s, e) => listChanged.Add(((ModelAccess.MyEventArgs)e).strInfo);
            SubscriberWCF oSubscriber = new SubscriberWCF();
            const ulong PROPERTY_WRITE_U32 = 0x0A | (2 << 8);
            // LIMIT is added before MODE. LIMIT's value goes from 100 to 120 through ParamChanged,
            // and the datalogger and actual-value entries then hand their values to the linked
            // params in link order.
            foreach (Proxy.Information oInfo in new[] {
                Info(InformationTyp.AddPort, PORT, null, null),
                Info(InformationTyp.AddDevice, PORT, null, new Proxy.InfoDevice { aucDeviceNumber = new byte[] { 65 }, aucFC = new byte[] { 0 } }),
                Info(InformationTyp.AddGroupSubDevice, PORT, "1", new Proxy.InfoGroupSubDevice { ucGroupSubDeviceID = 1, strGroupSubDeviceName = "Thyro" }),
                Info(InformationTyp.AddSubDevice, PORT, "1_0", new Proxy.InfoSubDevice { ucInstance = 0, aucDeviceNumber = new byte[] { 66 }, aucFC = new byte[] { 5 }, strInstanceName = "L1", strConnectionName = "" }),
                Info(InformationTyp.AddGroupParamAssembly, PORT, "1_0_1", new Proxy.InfoGroupParamAssembly { ucGroupParamAssemblyID = 1, strGroupParamAssemblyName = "Settings" }),
                Info(InformationTyp.AddParamAssembly, PORT, "1_0_1_0", new Proxy.InfoParamAssembly { ucInstance = 0, strInstanceName = "Control" }),
                Info(InformationTyp.AddParam, PORT, "1_0_1_0_3", new Proxy.InfoParam { ucParamID = 3, strSymbol = "LIMIT", ulProperty = PROPERTY_WRITE_U32, ulValue = 100, ulMax = 200 }),
                Info(InformationTyp.AddParam, PORT, "1_0_1_0_1", new Proxy.InfoParam { ucParamID = 1, strSymbol = "MODE", ulProperty = PROPERTY_WRITE_U32, ulValue = 1 }),
                Info(InformationTyp.ParamChanged, PORT, "1_0_1_0_3", new Proxy.InfoParamValue { ulValue = 120, bChanged = true, oDateTime = DateTime.UtcNow }),
                Info(InformationTyp.AddDatalogger, PORT, "1_0", new Proxy.InfoParamLinkList { aucValue = new[] { new Link("1_0_1_0_1").GetArray(), new Link("1_0_1_0_3").GetArray() } }),
                Info(InformationTyp.AddDataloggerEntry, PORT, "1_0", new Proxy.InfoParamValueList { aulValue = new ulong[] { 2, 130 }, oDateTime = DateTime.UtcNow }),
                Info(InformationTyp.AddActualValues, PORT, "1_0", new Proxy.InfoParamLinkList { aucValue = new[] { new Link("1_0_1_0_3").GetArray() } }),
                Info(InformationTyp.AddActualValuesEntry, PORT, "1_0", new Proxy.InfoParamValueList { aulValue = new ulong[] { 140 }, oDateTime = DateTime.UtcNow }),
                Info(InformationTyp.DeviceRefresh, PORT, null, null) })
            {
                oSubscriber.NewInformation(oInfo);
            }

            Assert.Contains("Port added", listChanged);
            Assert.Contains("Device refreshed", listChanged);
            Assert.Equal(LocationType.COM, oModelAccess.GetLocation(PORT).oLocationType);
            Assert.Equal(new byte[] { 65 }, oModelAccess.GetDevice(PORT).aucDeviceNumber);
            SubDevice oSubDevice = oModelAccess.GetSubDevice(PORT, new Link("1_0"));
            ParamAssembly oPA = oModelAccess.GetParamAssembly(PORT, new Link("1_0_1_0"));
            // listParam ends up sorted by ucParamID, 1 then 3, even though LIMIT arrived first.
            Assert.Equal(new byte[] { 1, 3 }, oPA.listParam.ConvertAll(e => e.ucParamID).ToArray());
            // oParentPA is the same ParamAssembly instance that GetParamAssembly returns.
            Assert.Same(oPA, oModelAccess.GetParam(PORT, new Link("1_0_1_0_3")).oParentPA);
            Assert.Equal(typeof(Param), new Link("1_0_1_0_3").GetLinkType());
            Assert.Single(oSubDevice.oDataLogger.listParamSetEntry);
            Assert.Single(oSubDevice.oActualValues.listParamSetEntry);
            // LIMIT holds 140, from the last record that named it, the actual-values entry. MODE
            // holds 2, which only the datalogger entry supplied.
            Assert.Equal(140ul, oModelAccess.GetParam(PORT, new Link("1_0_1_0_3")).ulValue);
            Assert.Equal(2ul, oModelAccess.GetParam(PORT, new Link("1_0_1_0_1")).ulValue);
            Assert.True(oModelAccess.GetGroupParamAssembly(PORT, new Link("1_0_1")).ShowGroupParamAssembly());

            // a full change history reports the entry it drops
            Param oLimit = oModelAccess.GetParam(PORT, new Link("1_0_1_0_3"));
            // Fills the change history up to unMaxEntry before subscribing, so the handler below
            // counts only the removal caused by the one extra entry.
            while (oSubDevice.oChangeHistory.listParamChangeEntry.Count < oSubDevice.oChangeHistory.unMaxEntry)
            {
                oSubDevice.AddChangeHistoryEntry(DateTime.Now, oLimit, oLimit);
            }
            int nRemoved = 0;
            oSubDevice.oChangeHistory.ChangeHistoryChanged += (s, e) => nRemoved += ((ChangeHistory.ChangeHistoryEventArgs)e).info == "ChangeHistoryEntryRemoved" ? 1 : 0;
            oSubDevice.AddChangeHistoryEntry(DateTime.Now, oLimit, oLimit);
            Assert.Equal(1, nRemoved);

            // what the server sends before the callback is activated reaches the model on activation
            ThyroWCFLibrary.InternalAccess.ThyroCallBackThread oCallBack = new ThyroWCFLibrary.InternalAccess.ThyroCallBackThread();
            oCallBack.NewInfo(Info(InformationTyp.AddPort, "COM46", null, null));
            System.Threading.Thread.Sleep(300);
            oCallBack.ActivateCallback();
            ClientServerTests.WaitUntil(() => oModelAccess.GetLocation("COM46") != null, 5);
            oCallBack.Stop();
            // Removes COM46 again so the shared model no longer lists it after this test.
            oSubscriber.NewInformation(Info(InformationTyp.RemovePort, "COM46", null, null));
        }

        [Fact]
        public void Param_ConvertsTheGivenValue_AndChecksASignedPercentAgainstItsRange()
        {
            // ValueToStringConverter formats the value passed in, 5, and not the param's own
            // ulValue of 7.
            Param oText = new Param(new Proxy.InfoParam { ucParamID = 4, strSymbol = "TEXT", ulProperty = (2 << 8) | (25u << 13), ulValue = 7 }, new Link("1_0_1_0"));
            Assert.Equal("5", oText.ValueToStringConverter(5ul));
            Param oGain = new Param(new Proxy.InfoParam { ucParamID = 5, strSymbol = "GAIN", ulProperty = (6 << 8) | (22u << 13), ulMax = 0x8000 }, new Link("1_0_1_0"));
            // For GAIN with ulMax 0x8000, the text 50 converts to 50f, while 40000 is out of range
            // and yields null instead of throwing.
            Assert.Equal(50f, oGain.StringToValueConverter("50", true));
            Assert.Null(oGain.StringToValueConverter("40000", true));
        }

        [Fact]
        public void Link_TextFormsAndLinkType()
        {
            Link oLink = new Link("1_0_192_0_5");
            // The resource form drops the instance parts, so parsing L1x192x5 back gives 255 where
            // the instances were.
            Assert.Equal("1_0_192_0_5", oLink.GetString());
            Assert.Equal("L1x192x5", oLink.GetResourceString());
            Assert.Equal(new byte[] { 1, 255, 192, 255, 5 }, new Link("L1x192x5").GetArray());
            // Combining the base link 3_9_7 with the suffix x_255 gives 3, 255, 7, 255, 255.
            Assert.Equal(new byte[] { 3, 255, 7, 255, 255 }, new Link(new Link("3_9_7"), "x_255").GetArray());
            // The link type follows the number of parts: none is a Device, one to four parts are
            // the levels below, and five parts are a Param, as the model test shows.
            Assert.Equal(typeof(Device), new Link().GetLinkType());
            Assert.Equal(typeof(GroupSubDevice), new Link("1").GetLinkType());
            Assert.Equal(typeof(SubDevice), new Link("1_0").GetLinkType());
            Assert.Equal(typeof(GroupParamAssembly), new Link("1_0_2").GetLinkType());
            Assert.Equal(typeof(ParamAssembly), new Link("1_0_2_0").GetLinkType());
            // 0x01002009 reads as the hex digit groups 01, 0, 02, 0, 09, matching 1_0_2_0_9; in
            // 0x01FFFFFF every group after 01 is all F, and ToString shows only 1.
            Assert.Equal("1_0_2_0_9", new Link(new LinkShort(0x01002009)).GetString());
            Assert.Equal("1", new LinkShort(0x01FFFFFF).ToString());
        }

        [Fact]
        public void Information_FromTheServerContract_IsReadByTheProxy()
        {
            Server.Information oSent = new Server.Information
            {
                m_unInfoTyp = (uint)Server.InformationTyp.AddParam,
                m_strPortName = "127.0.0.1",
                m_aucLink = new byte[] { 1, 0, 1, 0, 3 },
                m_oObject = new Server.InfoParam { ucParamID = 3, strSymbol = "LIMIT", ulValue = 100, bChanged = true }
            };
            // Writes the server type and reads the proxy type from one stream, so this passes only
            // if both data contracts agree on names and namespaces; setting Position to 0 rewinds
            // the stream for ReadObject.
            MemoryStream oStream = new MemoryStream();
            new DataContractSerializer(typeof(Server.Information)).WriteObject(oStream, oSent);
            oStream.Position = 0;
            Proxy.Information oRead = (Proxy.Information)new DataContractSerializer(typeof(Proxy.Information)).ReadObject(oStream);
            Assert.Equal(oSent.m_aucLink, oRead.m_aucLink);
            // The nested m_oObject must also come back as a Proxy.InfoParam carrying its fields.
            Proxy.InfoParam oParam = Assert.IsType<Proxy.InfoParam>(oRead.m_oObject);
            Assert.Equal("LIMIT", oParam.strSymbol);
            Assert.Equal(100ul, oParam.ulValue);
            Assert.True(oParam.bChanged);
        }
    }
}
