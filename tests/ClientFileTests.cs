/*
 * Checks ModelAccess on device files and on password visibility, using AddDevice to build a small
 * device model from a fixed series of Information records fed straight into a SubscriberWCF. The
 * file test saves that port's model to a unique temp file and loads it as a FILE location. It
 * changes values and limits, then saves and reloads to prove that each change persisted. It also
 * checks the codes returned for operations that files or ports refuse. The other tests show that a
 * failed load registers nothing and that a wrong password keeps protected params hidden.
 */
using System;
using System.IO;
using System.Linq;
using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.Model;
using Xunit;
using Proxy = ThyroWCFLibrary.ThyroServiceReference;

namespace ThyroTests
{
    /// <summary>
    /// Shares the Client collection with ClientModelTests, so xunit never runs the two classes at
    /// the same time.
    /// </summary>
    [Collection("Client")]
    public class ClientFileTests
    {
        /// <summary>
        /// These are the ulProperty values for the params AddDevice publishes. PW_U32 differs from
        /// W_U32 only in bit 0x40, and SetPassword_Wrong_KeepsPasswordParamsHidden shows that the
        /// param carrying it stays hidden.
        /// </summary>
        private const ulong W_U32 = 0x0A | (2 << 8), W_CHAR = 0x0A | (25u << 13), PW_U32 = 0x4A | (2 << 8), AV_U32 = 0x12 | (2 << 8);

        /// <summary>
        /// Wraps one record as the server would send it; a null link string leaves m_aucLink null
        /// for records about the port or the device itself.
        /// </summary>
        private static Proxy.Information Info(InformationTyp oTyp, string strPort, string strLink, object oObject)
        {
            return new Proxy.Information { m_unInfoTyp = (uint)oTyp, m_strPortName = strPort, m_aucLink = strLink == null ? null : new Link(strLink).GetArray(), m_oObject = oObject };
        }

        /// <summary>A device in the model of a COM location, as the server publishes it.</summary>
        internal static void AddDevice(string strPort, ulong ulLimit)
        {
            SubscriberWCF oSubscriber = new SubscriberWCF();
            foreach (Proxy.Information oInfo in new[] {
                Info(InformationTyp.AddPort, strPort, null, null),
                Info(InformationTyp.AddDevice, strPort, null, new Proxy.InfoDevice { aucDeviceNumber = new byte[] { 65 }, aucFC = new byte[] { 0 } }),
                Info(InformationTyp.AddGroupSubDevice, strPort, "1", new Proxy.InfoGroupSubDevice { ucGroupSubDeviceID = 1, strGroupSubDeviceName = "Thyro-AX" }),
                Info(InformationTyp.AddSubDevice, strPort, "1_0", new Proxy.InfoSubDevice { ucInstance = 0, aucDeviceNumber = new byte[] { 66 }, aucFC = new byte[] { 5 }, strInstanceName = "L1", strConnectionName = "Port 1" }),
                Info(InformationTyp.AddGroupParamAssembly, strPort, "1_0_0", new Proxy.InfoGroupParamAssembly { ucGroupParamAssemblyID = 0, strGroupParamAssemblyName = "Type" }),
                Info(InformationTyp.AddParamAssembly, strPort, "1_0_0_0", new Proxy.InfoParamAssembly { ucInstance = 0, strInstanceName = "Identification" }),
                Info(InformationTyp.AddParam, strPort, "1_0_0_0_0", new Proxy.InfoParam { ucParamID = 0, strSymbol = "TYPE", ulProperty = 0x02 | (2 << 8), ulMax = 0xFFFFFFFF }),
                Info(InformationTyp.AddGroupParamAssembly, strPort, "1_0_1", new Proxy.InfoGroupParamAssembly { ucGroupParamAssemblyID = 1, strGroupParamAssemblyName = "Settings" }),
                Info(InformationTyp.AddParamAssembly, strPort, "1_0_1_0", new Proxy.InfoParamAssembly { ucInstance = 0, strInstanceName = "Control" }),
                Info(InformationTyp.AddParam, strPort, "1_0_1_0_1", new Proxy.InfoParam { ucParamID = 1, strSymbol = "MODE", ulProperty = W_U32, ulValue = 1, ulMax = 3 }),
                Info(InformationTyp.AddParam, strPort, "1_0_1_0_2", new Proxy.InfoParam { ucParamID = 2, strSymbol = "SERVICE", ulProperty = PW_U32, ulValue = 7, ulMax = 1000 }),
                Info(InformationTyp.AddParam, strPort, "1_0_1_0_3", new Proxy.InfoParam { ucParamID = 3, strSymbol = "LIMIT", ulProperty = W_U32, ulValue = ulLimit, ulMin = 10, ulMax = 200 }),
                Info(InformationTyp.AddGroupParamAssembly, strPort, "1_0_2", new Proxy.InfoGroupParamAssembly { ucGroupParamAssemblyID = 2, strGroupParamAssemblyName = "Actual values" }),
                Info(InformationTyp.AddParamAssembly, strPort, "1_0_2_0", new Proxy.InfoParamAssembly { ucInstance = 0, strInstanceName = "Measure" }),
                Info(InformationTyp.AddParam, strPort, "1_0_2_0_0", new Proxy.InfoParam { ucParamID = 0, strSymbol = "U", ulProperty = AV_U32 }),
                Info(InformationTyp.AddDatalogger, strPort, "1_0", new Proxy.InfoParamLinkList { aucValue = new[] { new Link("1_0_2_0_0").GetArray() } }),
                Info(InformationTyp.AddDataloggerEntry, strPort, "1_0", new Proxy.InfoParamValueList { aulValue = new ulong[] { 235 }, oDateTime = DateTime.UtcNow }),
                Info(InformationTyp.AddActualValues, strPort, "1_0", new Proxy.InfoParamLinkList { aucValue = new[] { new Link("1_0_2_0_0").GetArray() } }),
                Info(InformationTyp.AddActualValuesEntry, strPort, "1_0", new Proxy.InfoParamValueList { aulValue = new ulong[] { 230 }, oDateTime = DateTime.UtcNow }),
                Info(InformationTyp.DeviceRefresh, strPort, null, null) })
            {
                oSubscriber.NewInformation(oInfo);
            }
        }

        [Fact]
        public void DeviceFile_SavedAsLoadedChangedAndSaved()
        {
            ModelAccess oModelAccess = new ModelAccess();
            AddDevice("COM43", 100);
            // A GUID in N format gives each run its own file name.
            string strFile = Path.Combine(Path.GetTempPath(), "thyro-" + Guid.NewGuid().ToString("N") + ".xml");
            // the file's version is the library's build date, whatever assembly was asked before
            Assert.NotEqual(ThyroWCFLibrary.HelperClass.BuildDateTime.GetBuildDateTime(typeof(Assert).Assembly), ThyroWCFLibrary.HelperClass.BuildDateTime.GetBuildDateTime(typeof(ModelAccess).Assembly));
            // An empty Link addresses the whole device (its link type is Device), so SaveAs writes
            // everything under COM43.
            Assert.Equal(ReturnCode.OK, oModelAccess.SaveAs("COM43", new Link(), strFile));
            // Loading registers the file path itself as a location of type FILE, holding the saved
            // LIMIT of 100 and the single datalogger entry.
            Assert.Equal(ReturnCode.OK, oModelAccess.LoadFile(strFile));
            Assert.Equal(LocationType.FILE, oModelAccess.GetLocation(strFile).oLocationType);
            Assert.Equal(100ul, oModelAccess.GetParam(strFile, new Link("1_0_1_0_3")).ulValue);
            Assert.Single(oModelAccess.GetSubDevice(strFile, new Link("1_0")).oDataLogger.listParamSetEntry);
            // Closing and reloading between changes makes the asserts read from the file and not
            // from memory: LIMIT is 150 after the first save.
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParam(strFile, new Link("1_0_1_0_3"), (uint)150));
            Assert.Equal(ReturnCode.OK, oModelAccess.Save(strFile, new Link()));
            Assert.Equal(ReturnCode.OK, oModelAccess.CloseFile(strFile));
            Assert.Equal(ReturnCode.OK, oModelAccess.LoadFile(strFile));
            Assert.Equal(150ul, oModelAccess.GetParam(strFile, new Link("1_0_1_0_3")).ulValue);
            Assert.Single(oModelAccess.GetSubDevice(strFile, new Link("1_0")).oActualValues.listParamSetEntry);
            // The value, min and max are written together. Float arguments for this u32 param fail
            // with NotSame_ObjectType and leave 120 in place.
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParamMinMax(strFile, new Link("1_0_1_0_3"), (uint)120, (uint)20, (uint)180));
            Assert.Equal(ReturnCode.NotSame_ObjectType, oModelAccess.WriteParamMinMax(strFile, new Link("1_0_1_0_3"), 1.5f, 1f, 2f));
            Assert.Equal(120ul, oModelAccess.GetParam(strFile, new Link("1_0_1_0_3")).ulValue);
            Assert.Equal(ReturnCode.OK, oModelAccess.Save(strFile, new Link()));
            Assert.Equal(ReturnCode.OK, oModelAccess.CloseFile(strFile));
            Assert.Equal(ReturnCode.OK, oModelAccess.LoadFile(strFile));
            Param oLimit = oModelAccess.GetParam(strFile, new Link("1_0_1_0_3"));
            Assert.Equal(120ul, oLimit.ulValue);
            Assert.Equal(20ul, oLimit.ulMin);
            Assert.Equal(180ul, oLimit.ulMax);
            // A regulator command on a file returns NotPosibleWithFile. No server connection is
            // made in this test, so SwitchToVirtual and Reset return DisconnectFromServer, and the
            // location stays FILE.
            Assert.Equal(ReturnCode.NotPosibleWithFile, oModelAccess.RegulatorOn(strFile, new Link("1_0")));
            Assert.Equal(ReturnCode.DisconnectFromServer, oModelAccess.SwitchToVirtual(strFile));
            Assert.Equal(LocationType.FILE, oModelAccess.GetLocation(strFile).oLocationType);
            Assert.Equal(ReturnCode.DisconnectFromServer, oModelAccess.Reset("COM43", new Link("1_0")));
            // Limits can only be changed on a file; on the port COM43 the call returns
            // NotPosibleWithPort.
            Assert.Equal(ReturnCode.NotPosibleWithPort, oModelAccess.WriteParamMinMax("COM43", new Link("1_0_1_0_3"), (uint)120, (uint)20, (uint)180));
            // Loading an open path a second time returns FileIsOpen, and closing it a second time
            // returns FileIsNotOpen.
            Assert.Equal(ReturnCode.FileIsOpen, oModelAccess.LoadFile(strFile));
            Assert.Equal(ReturnCode.OK, oModelAccess.CloseFile(strFile));
            Assert.Equal(ReturnCode.FileIsNotOpen, oModelAccess.CloseFile(strFile));

            string strLang = strFile.Replace(".xml", "-en.xml");
            // Saves only sub device 1_0, in language en; the resulting XML root carries that
            // language in its lang attribute.
            Assert.Equal(ReturnCode.OK, oModelAccess.SaveAsLang("COM43", new Link("1_0"), strLang, "en", false));
            Assert.Equal("en", System.Xml.Linq.XDocument.Load(strLang).Root.Attribute("lang").Value);
        }

        [Fact]
        public void DeviceFile_MissingOrBroken_GivesItsCode()
        {
            // Neither a missing path nor a truncated XML document loads, and neither leaves a
            // location or a device behind.
            ModelAccess oModelAccess = new ModelAccess(false);
            string strFile = Path.Combine(Path.GetTempPath(), "thyro-" + Guid.NewGuid().ToString("N") + ".xml");
            Assert.NotEqual(ReturnCode.OK, oModelAccess.LoadFile(strFile));
            Assert.Null(oModelAccess.GetLocation(strFile));
            File.WriteAllText(strFile, "<Device><SubDevice");
            Assert.NotEqual(ReturnCode.OK, oModelAccess.LoadFile(strFile));
            Assert.Null(oModelAccess.GetDevice(strFile));
        }

        [Fact]
        public void SetPassword_Wrong_KeepsPasswordParamsHidden()
        {
            ModelAccess oModelAccess = new ModelAccess(false);
            AddDevice("COM44", 100);
            // A wrong password returns false and leaves password mode off, so SERVICE (built with
            // PW_U32) stays hidden while LIMIT (W_U32) is shown.
            Assert.False(oModelAccess.SetPassword("quavira0000"));
            Assert.False(oModelAccess.IsPasswordActive());
            Assert.False(oModelAccess.GetParam("COM44", new Link("1_0_1_0_2")).ShowParam());
            Assert.True(oModelAccess.GetParam("COM44", new Link("1_0_1_0_3")).ShowParam());
        }
    }
}
