/*
 * End-to-end xUnit tests that drive ModelAccess against a live service host and device process,
 * both started by ServerFixture and shared through the "Server" collection, so these tests run one
 * after another against the same processes. The connected tests follow the same start-up order:
 * connect, turn on continuous telegrams, probe the loopback device, then wait until the model
 * holds parameter 1_0_1_0_8 before querying the tree. The helpers WaitUntil, Ok and AssertLimit
 * put the caller's line into their failure message. The file and firmware tests write the limit
 * parameter and firmware IDs back to their starting values before they end.
 */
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
        /// <summary>
        /// Location name under which the model lists the device reached over loopback; every
        /// parameter call in this class addresses it.
        /// </summary>
        private const string PORT = "127.0.0.1";
        private readonly ServerFixture m_oFixture;

        public ClientServerTests(ServerFixture oFixture)
        {
            m_oFixture = oFixture;
        }

        /// <summary>
        /// Duplex callback handed to ModelAccess; it queues every pushed Information so the test
        /// thread can block on it with a timeout.
        /// </summary>
        private class Callback : Proxy.IThyroServiceCallback
        {
            public readonly BlockingCollection<Proxy.Information> listInfo = new BlockingCollection<Proxy.Information>();
            public void NewInfo(Proxy.Information oInfo) { listInfo.Add(oInfo); }
        }

        /// <summary>
        /// Polls the condition every 100 ms, up to nSeconds * 10 times (300 polls for the default
        /// 30 s), and stops early once it holds.
        /// </summary>
        internal static void WaitUntil(Func<bool> oCondition, int nSeconds = 30, [System.Runtime.CompilerServices.CallerLineNumber] int nLine = 0)
        {
            for (int i = 0; i < nSeconds * 10 && !oCondition(); i++)
            {
                Thread.Sleep(100);
            }
            // The condition is checked once more after the loop, so a condition that turns true
            // during the last sleep still passes; a failure names the calling line.
            Assert.True(oCondition(), "line " + nLine);
        }

        [Fact]
        public void ModelAccess_ConnectsReadsWritesAndRunsFunctions()
        {
            ModelAccess oModelAccess = new ModelAccess();
            int nChanged = 0;
            // Incremented with Interlocked so that a raise on another thread is still counted
            // correctly.
            oModelAccess.ModelChanged += (s, e) => Interlocked.Increment(ref nChanged);
            // Without a server connection, DoOrder answers with DisconnectFromServer instead of
            // throwing.
            Assert.Equal(ReturnCode.DisconnectFromServer, oModelAccess.DoOrder("", new Link(), OrderCode.CheckAlive));
            Assert.Equal(ReturnCode.OK, Connect(oModelAccess));
            Assert.True(oModelAccess.IsConnected());
            Callback oCallback = new Callback();
            oModelAccess.SetCallback(oCallback);
            Assert.Equal(ReturnCode.OK, oModelAccess.DoOrder("", new Link(), OrderCode.ContinuousTelegramm));
            Assert.Equal(ReturnCode.OK, oModelAccess.DoOrder(PORT, new Link(), OrderCode.CheckIPAddress));
            // The tree queries below need the device to be read into the model, so the test waits
            // until this parameter exists there.
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_1_0_8")) != null);
            Assert.True(nChanged > 0);
            // At least one Information must have been pushed through the callback within 5000 ms.
            Assert.True(oCallback.listInfo.TryTake(out Proxy.Information oRaw, 5000));

            // Each underscore-separated number in a Link goes one level deeper: "1" group
            // sub-device, "1_0" sub-device, "1_0_1" group assembly, "1_0_1_0" assembly.
            Assert.Contains(oModelAccess.GetLocationList().listLocation, e => e.strLocation == PORT);
            Assert.Equal("THYRO-AX-STANDIN", System.Text.Encoding.ASCII.GetString(oModelAccess.GetDevice(PORT).aucDeviceNumber));
            Assert.Equal("Thyro-AX", oModelAccess.GetGroupSubDevice(PORT, new Link("1")).strGroupSubDeviceName);
            Assert.Equal("Thyro-AX_L1", oModelAccess.GetSubDevice(PORT, new Link("1_0")).strInstanceName);
            Assert.Equal("Settings", oModelAccess.GetGroupParamAssembly(PORT, new Link("1_0_1")).strGroupParamAssemblyName);
            Assert.Equal("Control", oModelAccess.GetParamAssembly(PORT, new Link("1_0_1_0")).strInstanceName);

            Link oLimit = new Link("1_0_1_0_3");
            Proxy.ReturnReadParam oRead = oModelAccess.ReadParam(PORT, oLimit);
            Assert.Equal(0u, oRead.m_unRC);
            // The ulong read value is cast to uint so that the unsigned overload is used; the
            // read-back on the next line must show exactly one more.
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParam(PORT, oLimit, (uint)oRead.m_ulValue + 1));
            Assert.Equal(oRead.m_ulValue + 1, oModelAccess.ReadParam(PORT, oLimit).m_ulValue);
            // An index that is not in the assembly gives a non-zero m_unRC rather than an
            // exception.
            Assert.NotEqual(0u, oModelAccess.ReadParam(PORT, new Link("1_0_1_0_99")).m_unRC);
            // A float written to the unsigned limit parameter is refused with NotSame_Type.
            Assert.Equal(ReturnCode.NotSame_Type, oModelAccess.WriteParam(PORT, oLimit, 1.5f));
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParam(PORT, new Link("1_0_1_0_0"), 60.0f));
            // A float parameter comes back as its raw bit pattern in m_ulValue, so it is narrowed
            // to uint, turned into bytes and read back as a single.
            Assert.Equal(60.0f, BitConverter.ToSingle(BitConverter.GetBytes((uint)oModelAccess.ReadParam(PORT, new Link("1_0_1_0_0")).m_ulValue), 0));
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParam(PORT, new Link("1_0_1_0_6"), "Thyro-AX L2".ToCharArray()));
            // The string parameter comes back as a NUL-padded char array, so trailing NULs are
            // trimmed; polling is needed because the model shows the write only later.
            WaitUntil(() => new string((char[])oModelAccess.GetParam(PORT, new Link("1_0_1_0_6")).GetValue()).TrimEnd('\0') == "Thyro-AX L2");
            Assert.Equal(ReturnCode.OK, oModelAccess.WriteParamLong(PORT, new Link("1_0_1_0_1"), 2));
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_1_0_1")).ulValue == 2);

            Link oSD = new Link("1_0");
            Assert.Equal(ReturnCode.OK, oModelAccess.RegulatorOff(PORT, oSD));
            // After RegulatorOff the test waits until parameter 1_0_2_0_3 reads 0 before switching
            // the regulator back on.
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_2_0_3")).ulValue == 0);
            Assert.Equal(ReturnCode.OK, oModelAccess.RegulatorOn(PORT, oSD));
            // Each device function has the same (location, link) signature, so one loop runs them
            // all against the sub-device and expects OK from every one.
            foreach (Func<string, Link, ReturnCode> oFunction in new Func<string, Link, ReturnCode>[] {
                oModelAccess.SaveFactory, oModelAccess.LoadFactory, oModelAccess.ClearOperatingHour, oModelAccess.StartHwTest,
                oModelAccess.ClearEnergyCounter, oModelAccess.ClearDatalogger, oModelAccess.Quit, oModelAccess.Reset, oModelAccess.Save, oModelAccess.LoadCustomer })
            {
                Assert.Equal(ReturnCode.OK, oFunction(PORT, oSD));
            }
            Assert.Equal(ReturnCode.OK, oModelAccess.SendCommandSequence(PORT, new byte[] { 0x80, 0x83 }));
            // The fixture starts the host with a time zone that is not UTC, so mixing local and
            // UTC time would put the server clock an hour or more off.
            Assert.True(Math.Abs((oModelAccess.GetServerDateTime() - DateTime.Now).TotalMinutes) < 1);

            // the check-alive thread reconnects to the restarted host
            m_oFixture.Stop(m_oFixture.oHost);
            m_oFixture.StartHost();
            // Drains everything queued before the restart so that the wait below only sees
            // information sent after it.
            while (oCallback.listInfo.TryTake(out oRaw))
            {
            }
            // Up to 90 s are allowed for the reconnect, which ModelAccess makes on its own, and
            // then sends information whose port name starts with "Start ".
            WaitUntil(() => oCallback.listInfo.Any(e => e.m_strPortName != null && e.m_strPortName.StartsWith("Start ")), 90);
            Assert.True(oModelAccess.IsConnected());

            // After DisconnectServer the model drops its locations and DoOrder falls back to
            // DisconnectFromServer again.
            Assert.Equal(ReturnCode.OK, oModelAccess.DisconnectServer());
            Assert.False(oModelAccess.IsConnected());
            Assert.Null(oModelAccess.GetLocation(PORT));
            Assert.Equal(ReturnCode.DisconnectFromServer, oModelAccess.DoOrder("", new Link(), OrderCode.CheckAlive));
        }

        [Fact]
        public void ModelAccess_ConnectServerWithTheEmbeddedConfig_ReturnsACodeUnderMono()
        {
            ModelAccess oModelAccess = new ModelAccess();
            // With the built-in configuration rather than the config file, ConnectServer returns
            // DisconnectFromServer and the model stays disconnected.
            oModelAccess.SetUseConfigFromFile(false);
            Assert.Equal(ReturnCode.DisconnectFromServer, oModelAccess.ConnectServer("localhost", 8550));
            Assert.False(oModelAccess.IsConnected());
        }

        /// <summary>Connects with the endpoint of the test's App.config, after the wait that Mono's listener needs (ServerFixture.SETTLE_MS).</summary>
        internal static ReturnCode Connect(ModelAccess oModelAccess)
        {
            // The file-based configuration must be selected before ConnectServer, which reads it.
            oModelAccess.SetUseConfigFromFile(true);
            Thread.Sleep(ServerFixture.SETTLE_MS);
            return oModelAccess.ConnectServer("localhost", 8550);
        }

        /// <summary>
        /// Unlike Assert.Equal, the message carries both the returned code and the caller's line.
        /// </summary>
        internal static void Ok(ReturnCode rc, [System.Runtime.CompilerServices.CallerLineNumber] int nLine = 0)
        {
            Assert.True(rc == ReturnCode.OK, rc + " in line " + nLine);
        }

        /// <summary>
        /// Reads the limit parameter fresh from the location through ReadParam rather than from the
        /// model cache, and compares it with the expected value.
        /// </summary>
        private static void AssertLimit(uint unExpected, ModelAccess oModelAccess, string strLocation, [System.Runtime.CompilerServices.CallerLineNumber] int nLine = 0)
        {
            Assert.True(unExpected == oModelAccess.ReadParam(strLocation, new Link("1_0_1_0_3")).m_ulValue, "line " + nLine);
        }

        [Fact]
        public void DeviceFile_CopiedToTheDevice_AndSwitchedToVirtual()
        {
            ModelAccess oModelAccess = new ModelAccess();
            Ok(Connect(oModelAccess));
            oModelAccess.DoOrder("", new Link(), OrderCode.ContinuousTelegramm);
            oModelAccess.DoOrder(PORT, new Link(), OrderCode.CheckIPAddress);
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_1_0_8")) != null);
            Link oSD = new Link("1_0"), oLimit = new Link("1_0_1_0_3");
            // A GUID in the name keeps the temporary file unique for each run.
            string strFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "thyro-" + Guid.NewGuid().ToString("N") + ".xml");
            Ok(oModelAccess.SaveAs(PORT, new Link(), strFile));
            Ok(oModelAccess.LoadFile(strFile));
            // Value of the limit as saved from the device; later steps write unFile plus an offset
            // so each transfer can be told apart.
            uint unFile = (uint)oModelAccess.GetParam(strFile, oLimit).ulValue;

            // LoadCustomer on a file reads it again
            Ok(oModelAccess.WriteParam(strFile, oLimit, unFile + 7));
            // LoadCustomer on a file location reloads it from disk, so the unsaved edit of unFile
            // + 7 is lost.
            Ok(oModelAccess.LoadCustomer(strFile, oSD));
            Assert.Equal(unFile, oModelAccess.GetParam(strFile, oLimit).ulValue);
            // Working with the file must not have added any IP location besides the device.
            Assert.DoesNotContain(oModelAccess.GetLocationList().listLocation, e => e.strLocation != PORT && e.oLocationType == LocationType.IP);

            // copy and paste, transmit from the file to the device
            Ok(oModelAccess.WriteParam(strFile, oLimit, unFile + 3));
            // Copy from the file, check the paste, then paste into the device; the device limit
            // must then show unFile + 3.
            Ok(oModelAccess.CopyItem(strFile, oSD));
            Ok(oModelAccess.CheckPasteItemTo(PORT, oSD));
            Ok(oModelAccess.PasteItemTo(PORT, oSD));
            AssertLimit(unFile + 3, oModelAccess, PORT);
            // The try-all variant returns an empty collection here.
            Assert.Empty(oModelAccess.PasteItemTo_TryAllSD(PORT, oSD));
            Ok(oModelAccess.WriteParam(strFile, oLimit, unFile + 4));
            Ok(oModelAccess.CheckTransmitTo(strFile, oSD, PORT, oSD));
            Ok(oModelAccess.TransmitTo(strFile, oSD, PORT, oSD));
            AssertLimit(unFile + 4, oModelAccess, PORT);
            // Same check for TransmitTo_TryAllSD after a plain transmit has already put unFile + 4
            // on the device.
            Assert.Empty(oModelAccess.TransmitTo_TryAllSD(strFile, oSD, PORT, oSD));
            // unFile + 4 is saved to disk and the file closed, then the device is reset to unFile,
            // so TransmitTypeFileTo can only get unFile + 4 by reading the closed file from disk.
            Ok(oModelAccess.Save(strFile, new Link()));
            Ok(oModelAccess.CloseFile(strFile));
            Ok(oModelAccess.WriteParam(PORT, oLimit, unFile));
            WaitUntil(() => oModelAccess.GetParam(PORT, oLimit).ulValue == unFile);
            Ok(oModelAccess.TransmitTypeFileTo(strFile, oSD, PORT, oSD));
            AssertLimit(unFile + 4, oModelAccess, PORT);
            Ok(oModelAccess.LoadFile(strFile));
            // Changing parameter 1_0_0_0_0 in the file to 5 makes both the check and the transmit
            // answer NotSame_ParamDevice; writing 1 back lets the file match the device again.
            Ok(oModelAccess.WriteParam(strFile, new Link("1_0_0_0_0"), (uint)5));
            Assert.Equal(ReturnCode.NotSame_ParamDevice, oModelAccess.CheckTransmitTo(strFile, oSD, PORT, oSD));
            Assert.Equal(ReturnCode.NotSame_ParamDevice, oModelAccess.TransmitTo(strFile, oSD, PORT, oSD));
            Ok(oModelAccess.WriteParam(strFile, new Link("1_0_0_0_0"), (uint)1));

            // the file becomes a virtual device served by the stand-in, its values copied in
            Assert.Equal(ReturnCode.FileCanSwitchToVirtual, oModelAccess.CanSwitchToVirtual(strFile));
            // After the switch the location type is VIRTUAL and it keeps the file's limit of
            // unFile + 4; LoadDefault then sets it to 100.
            Ok(oModelAccess.SwitchToVirtual(strFile));
            Assert.Equal(LocationType.VIRTUAL, oModelAccess.GetLocation(strFile).oLocationType);
            AssertLimit(unFile + 4, oModelAccess, strFile);
            Ok(oModelAccess.LoadDefault(strFile, oSD));
            AssertLimit(100u, oModelAccess, strFile);
            Ok(oModelAccess.CloseFile(strFile));
            Assert.Null(oModelAccess.GetLocation(strFile));
            // Puts the device limit back to its starting value for later tests in the collection.
            Ok(oModelAccess.WriteParam(PORT, oLimit, unFile));
            oModelAccess.DisconnectServer();
        }

        [Fact]
        public void Firmware_ReadFromHexFile_UpdatedAndIdsChanged()
        {
            string strHex = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "thyro-" + Guid.NewGuid().ToString("N") + ".hex");
            // Program bytes are i * 3 truncated to a byte, so the pattern repeats every 256 bytes.
            byte[] aucProgram = Enumerable.Range(0, 600).Select(i => (byte)(i * 3)).ToArray();
            // The image is built with day 9 in its timestamp, which GetFirmwareInfoFromHexFile
            // must return in oDateTime.
            System.IO.File.WriteAllBytes(strHex, FirmwareImage.HexFile(FirmwareImage.Image(0x00010001, aucProgram, 9)));
            ModelAccess oModelAccess = new ModelAccess();
            Firmware oHexInfo = oModelAccess.GetFirmwareInfoFromHexFile(strHex);
            Assert.Equal(0x00010001u, oHexInfo.unFirmwareID);
            Assert.Equal(new DateTime(2026, 12, 9, 8, 30, 0), oHexInfo.oDateTime);
            Assert.Equal((ulong)FirmwareImage.BOOT, oHexInfo.ulBootBlockAdr);
            Assert.Equal((ulong)FirmwareImage.PROGRAM, oHexInfo.ulProgramBlockAdr);
            string strBroken = strHex + ".broken.hex";
            // Every 32-byte data record starts with ":20"; making it ":21" breaks the byte count
            // against the data and checksum, so parsing returns null.
            System.IO.File.WriteAllText(strBroken, System.IO.File.ReadAllText(strHex).Replace(":20", ":21"));
            Assert.Null(oModelAccess.GetFirmwareInfoFromHexFile(strBroken));
            string strBom = strHex + ".bom.hex";
            // The same text written with a UTF-8 byte order mark must still parse.
            System.IO.File.WriteAllText(strBom, System.IO.File.ReadAllText(strHex), new System.Text.UTF8Encoding(true));
            Assert.Equal(0x00010001u, oModelAccess.GetFirmwareInfoFromHexFile(strBom).unFirmwareID);

            Ok(Connect(oModelAccess));
            oModelAccess.DoOrder("", new Link(), OrderCode.ContinuousTelegramm);
            oModelAccess.DoOrder(PORT, new Link(), OrderCode.CheckIPAddress);
            // The update needs the device's firmware info, so the wait also covers GetFirmware.
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_1_0_8")) != null && oModelAccess.GetFirmware(PORT) != null);
            ConcurrentBag<byte> listProgress = new ConcurrentBag<byte>();

            string strBig = strHex + ".big.hex";
            // A file of 3000001 bytes is refused with ERROR; the file is then cut to one byte.
            System.IO.File.WriteAllBytes(strBig, new byte[3000001]);
            Assert.Equal(ReturnCode.ERROR, oModelAccess.UpdateFirmware(PORT, strBig));
            System.IO.File.WriteAllBytes(strBig, new byte[1]);
            Ok(oModelAccess.UpdateFirmware(PORT, strBom));
            ReturnCode rc = ReturnCode.UNKNOWN;
            // Polls every 100 ms for up to 60 s, collecting every progress value the model reports
            // along the way.
            for (int i = 0; i < 600 && rc != ReturnCode.FirmwareUpdateIsDone; i++)
            {
                Thread.Sleep(100);
                rc = oModelAccess.CheckUpdateFirmwareDone(PORT);
                Firmware oFirmware = oModelAccess.GetFirmware(PORT);
                if (oFirmware != null)
                    listProgress.Add(oFirmware.ucProgress);
            }
            Assert.Equal(ReturnCode.FirmwareUpdateIsDone, rc);
            // At least one progress value strictly between 5 and 100 proves that progress was
            // reported during the update and not only at its end.
            Assert.Contains(listProgress, e => e > 5 && e < 100);
            // Flash is read straight from the device process, without the service, and must hold
            // the first 128 program bytes.
            Assert.Equal(aucProgram.Take(128).ToArray(), FirmwareUpdateTests.Ask(ThyroServiceLibrary.Data.FC.BOOTLOADER_READ_FLASH, new byte[] { 0, 0, 0, 0, 0, 0, 0x20, 0, 0, 128 }));

            // The IDs read back straight from the device process are the ones written; they are
            // then set back to 0,1,0,1 and the bootloader reset.
            Ok(oModelAccess.ChangeFirmwareIDs(PORT, new byte[] { 0, 2, 0, 2 }));
            Assert.Equal(new byte[] { 0, 2, 0, 2 }, FirmwareUpdateTests.Ask(ThyroServiceLibrary.Data.FC.BOOTLOADER_READ_ID));
            Ok(oModelAccess.ChangeFirmwareIDs(PORT, new byte[] { 0, 1, 0, 1 }));
            FirmwareUpdateTests.Ask(ThyroServiceLibrary.Data.FC.BOOTLOADER_RESET);

            string strFile = strHex + ".xml";
            WaitUntil(() => oModelAccess.GetParam(PORT, new Link("1_0_1_0_8")) != null);
            Ok(oModelAccess.SaveAs(PORT, new Link(), strFile));
            Ok(oModelAccess.LoadFile(strFile));
            // A file location refuses both the update and the ID change with NotPosibleWithFile.
            Assert.Equal(ReturnCode.NotPosibleWithFile, oModelAccess.UpdateFirmware(strFile, strHex));
            Assert.Equal(ReturnCode.NotPosibleWithFile, oModelAccess.ChangeFirmwareIDs(strFile, new byte[] { 0, 2, 0, 2 }));
            Ok(oModelAccess.CloseFile(strFile));
            oModelAccess.DisconnectServer();
        }
    }
}
