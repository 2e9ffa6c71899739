/*
 * Builds an Intel HEX firmware image in memory and tests the service's firmware update and virtual
 * device orders through a raw WCF client, checking results by asking the device process directly
 * over a telegram channel. FirmwareImage lays out a boot block with a firmware table in front of
 * the program and writes both CRCs last, then turns the image into 32-byte data records. The
 * update test has to follow the service's order sequence: clear with the total length, send the
 * file in parts, start with the file CRC, then poll until done. Firmware IDs can only be changed
 * once the bootloader has been started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ThyroServiceLibrary;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.FirmwareFile;
using ThyroServiceLibrary.Management;
using Xunit;

namespace ThyroTests
{
    /// <summary>An Intel-HEX firmware file for the stand-in's flash: boot block at 0x1000, program at 0x2000.</summary>
    public static class FirmwareImage
    {
        /// <summary>
        /// The boot block is 64 header bytes plus 32 table entries of 64 bytes each (64 + 32 * 64 =
        /// 2112).
        /// </summary>
        public const int BOOT = 0x1000, PROGRAM = 0x2000, BOOTBLOCK_LENGTH = 64 + 2048;

        private static uint Crc(byte[] auc, int nPos, int nLength)
        {
            CRC32_Firmware oCrc = new CRC32_Firmware();
            oCrc.CalcCRC(auc, nPos, nLength);
            return oCrc.GetCRC();
        }

        /// <summary>
        /// Writes the low nBytes of ulValue big-endian: Put(a, 0, 0x1234, 2) sets a[0] = 0x12 and
        /// a[1] = 0x34.
        /// </summary>
        private static void Put(byte[] auc, int nPos, ulong ulValue, int nBytes)
        {
            for (int i = nBytes - 1; i >= 0; i--, ulValue >>= 8) auc[nPos + i] = (byte)ulValue;
        }

        /// <summary>The flash image from BOOT to the end of the program: boot block, one firmware block.</summary>
        public static byte[] Image(uint unFirmwareID, byte[] aucProgram, byte ucDay = 1)
        {
            // The buffer starts at BOOT and is 0x1000 + program length bytes, filled with 0xFF so
            // the gap between boot block and program looks like erased flash.
            byte[] aucImage = Enumerable.Repeat((byte)0xFF, PROGRAM - BOOT + aucProgram.Length).ToArray();
            Array.Clear(aucImage, 0, BOOTBLOCK_LENGTH);
            aucProgram.CopyTo(aucImage, PROGRAM - BOOT);
            // The first header field holds the boot block length less 8, which is the span the
            // boot block CRC covers (bytes 8 to 2111).
            Put(aucImage, 0, BOOTBLOCK_LENGTH - 8, 4);
            new byte[] { 0x07, 0xEA, 12, ucDay, 8, 30, 0, 0 }.CopyTo(aucImage, 12); // 2026-12-ucDay 08:30
            // Only the first table entry carries a real firmware ID; the other 31 are
            // uint.MaxValue.
            for (int i = 0; i < 32; i++)
            {
                Put(aucImage, 64 + i * 64, i == 0 ? unFirmwareID : uint.MaxValue, 4);
            }
            // The first entry holds the program length at 68, the program address twice as 8-byte
            // values at 72 and 80, and the program CRC at 88.
            Put(aucImage, 68, (ulong)aucProgram.Length, 4);
            Put(aucImage, 72, PROGRAM, 8);
            Put(aucImage, 80, PROGRAM, 8);
            Put(aucImage, 88, Crc(aucImage, PROGRAM - BOOT, aucProgram.Length), 4);
            // The boot block CRC is written last because it covers every field written before it.
            Put(aucImage, 4, Crc(aucImage, 8, BOOTBLOCK_LENGTH - 8), 4);
            return aucImage;
        }

        /// <summary>
        /// Builds one record: count, 16-bit address, type, data and a checksum of (0x100 - sum of
        /// bytes) &amp; 0xFF, since &amp; binds looser than minus; a byte sum of 0xE2 gives 0x1E.
        /// </summary>
        private static string Line(int nAddress, byte ucTyp, byte[] aucData)
        {
            byte[] aucLine = new byte[] { (byte)aucData.Length, (byte)(nAddress >> 8), (byte)nAddress, ucTyp }.Concat(aucData).ToArray();
            byte ucSum = (byte)(0x100 - aucLine.Sum(e => e) & 0xFF);
            return ":" + BitConverter.ToString(aucLine.Concat(new[] { ucSum }).ToArray()).Replace("-", "") + "\r\n";
        }

        public static byte[] HexFile(byte[] aucImage)
        {
            // A type 4 record with upper address 0 comes first, so the 16-bit record addresses are
            // absolute; type 1 ends the file.
            StringBuilder oFile = new StringBuilder(Line(0, 4, new byte[] { 0, 0 }));
            // Data records of 32 bytes from BOOT; for a 600-byte program the image is 4696 bytes,
            // giving 146 full records and one of 24.
            for (int nPos = 0; nPos < aucImage.Length; nPos += 32)
            {
                oFile.Append(Line(BOOT + nPos, 0, aucImage.Skip(nPos).Take(32).ToArray()));
            }
            oFile.Append(Line(0, 1, new byte[0]));
            return Encoding.ASCII.GetBytes(oFile.ToString());
        }

        /// <summary>
        /// CRC over the whole hex file text, which UpdateStart must be given.
        /// </summary>
        public static uint FileCrc(byte[] aucFile)
        {
            return Crc(aucFile, 0, aucFile.Length);
        }
    }

    [Collection("Server")]
    public class FirmwareUpdateTests
    {
        private const string PORT = "127.0.0.1";

        public FirmwareUpdateTests(ServerFixture oFixture)
        {
        }

        /// <summary>A telegram straight to the stand-in, to look at what it holds.</summary>
        internal static byte[] Ask(FC oFC, byte[] aucData = null)
        {
            Server.s_ucNextTelegramm = 2;
            ChannelEthernet oChannel = new ChannelEthernet(new PortInformation { m_oIPAddress = IPAddress.Loopback, m_strPortName = PORT });
            oChannel.Open();
            Telegram oTelegram = oChannel.SendTelegram(new Telegram(oFC, (ushort)(aucData ?? new byte[0]).Length, aucData));
            oChannel.Close();
            return oTelegram.GetDataIn();
        }

        /// <summary>
        /// Sends an order through the service and returns its raw uint result code.
        /// </summary>
        private static uint Order(ServiceClient oClient, OrderCode oOrder, byte[] aucData = null)
        {
            return oClient.oService.DoOrder(PORT, aucData, (byte)oOrder);
        }

        [Fact]
        public void FirmwareUpdate_Bootloader_AndChangeFwIds()
        {
            using (ServiceClient oClient = new ServiceClient())
            {
                oClient.ConnectDevice();
                oClient.WaitFor(InformationTyp.DeviceUpToDate);
                // A file part sent before UpdateClear is refused with OrderState.
                Assert.Equal((uint)ReturnCode.OrderState, Order(oClient, OrderCode.UpdateFilePart, new byte[] { 1 }));

                byte[] aucProgram = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
                byte[] aucFile = FirmwareImage.HexFile(FirmwareImage.Image(0x00010001, aucProgram));
                // UpdateClear takes the file length as 4 bytes reversed from BitConverter's order,
                // i.e. big-endian on a little-endian host.
                Assert.Equal(0u, Order(oClient, OrderCode.UpdateClear, BitConverter.GetBytes(aucFile.Length).Reverse().ToArray()));
                for (int nPos = 0; nPos < aucFile.Length; nPos += 1024)
                {
                    Assert.Equal(0u, Order(oClient, OrderCode.UpdateFilePart, aucFile.Skip(nPos).Take(1024).ToArray()));
                }
                byte[] aucCrc = BitConverter.GetBytes(FirmwareImage.FileCrc(aucFile)).Reverse().ToArray();
                // A bitwise-inverted CRC is refused with FirmwareCRCFileTransfer; only the correct
                // CRC starts programming.
                Assert.Equal((uint)ReturnCode.FirmwareCRCFileTransfer, Order(oClient, OrderCode.UpdateStart, aucCrc.Select(e => (byte)~e).ToArray()));
                Assert.Equal(0u, Order(oClient, OrderCode.UpdateStart, aucCrc));

                // Waits for the other-info of type 2 that says flash is being programmed; its
                // first data byte is the progress, which must be 5 to 99.
                InfoOther oProgress = (InfoOther)oClient.WaitFor(e => e.m_unInfoTyp == (uint)InformationTyp.SendOtherInfos
                    && ((InfoOther)e.m_oObject).m_unInfoOtherTyp == 2 && ((InfoOther)e.m_oObject).m_unReturnCode == (uint)ReturnCode.FirmwareUpdateIsProgrammingFlash).m_oObject;
                Assert.InRange(oProgress.aucData[0], 5, 99);
                uint unState = 0;
                for (int i = 0; i < 600 && unState != (uint)ReturnCode.FirmwareUpdateIsDone; i++)
                {
                    Thread.Sleep(100);
                    unState = Order(oClient, OrderCode.UpdateCheckDone);
                }
                Assert.Equal((uint)ReturnCode.FirmwareUpdateIsDone, unState);
                byte[] aucRead = Ask(FC.BOOTLOADER_READ_FLASH, new byte[] { 0, 0, 0, 0, 0, 0, 0x20, 0, 0, 128 });
                Assert.Equal(aucProgram.Take(128).ToArray(), aucRead);
                // The eight timestamp bytes at boot block offset 12 must match the image, built
                // with the default day 1.
                Assert.Equal(new byte[] { 0x07, 0xEA, 12, 1, 8, 30, 0, 0 }, Ask(FC.BOOTLOADER_READ_FLASH, new byte[] { 0, 0, 0, 0, 0, 0, 0x10, 12, 0, 8 }));

                // Before StartBootloader the ID change answers UNKNOWN; afterwards the state reads
                // 0,0,0,1.
                Assert.Equal((uint)ReturnCode.UNKNOWN, Order(oClient, OrderCode.ChangeFwIds, new byte[] { 0, 2, 0, 2 }));
                Assert.Equal(0u, Order(oClient, OrderCode.StartBootloader));
                Assert.Equal(new byte[] { 0, 0, 0, 1 }, Ask(FC.BOOTLOADER_READ_STATE));
                // Fewer than four bytes give DataLength; with eight bytes only the first four end
                // up as the ID.
                Assert.Equal((uint)ReturnCode.DataLength, Order(oClient, OrderCode.ChangeFwIds, new byte[] { 0, 2, 0 }));
                Assert.Equal(0u, Order(oClient, OrderCode.ChangeFwIds, new byte[] { 0, 2, 0, 2, 0, 2, 0, 3 }));
                Assert.Equal(new byte[] { 0, 2, 0, 2 }, Ask(FC.BOOTLOADER_READ_ID));
                Assert.Equal(0u, Order(oClient, OrderCode.ChangeFwIds, new byte[] { 0, 1, 0, 1 }));
                // After the reset the bootloader state reads all zeros again.
                Ask(FC.BOOTLOADER_RESET);
                Assert.Equal(new byte[] { 0, 0, 0, 0 }, Ask(FC.BOOTLOADER_READ_STATE));
            }
        }

        [Fact]
        public void VirtualDevice_OpensFromAFileNameAndCloses()
        {
            // A fixed file name containing a space; the device is created from the name and no
            // file is written first.
            string strFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Thyro device.xml");
            using (ServiceClient oClient = new ServiceClient())
            {
                oClient.ConnectDevice();
                // With first link byte 1 the virtual device can be opened, with 7 the answer is
                // Unknown_Device; the opened one reports the first byte, 2, as its group ID.
                Assert.Equal((uint)ReturnCode.FileCanSwitchToVirtual, oClient.oService.DoOrder(strFile, new byte[] { 1, 0, 0, 0, 1 }, (byte)OrderCode.VirtualCanOpen));
                Assert.Equal((uint)ReturnCode.Unknown_Device, oClient.oService.DoOrder(strFile, new byte[] { 7, 0, 0, 0, 1 }, (byte)OrderCode.VirtualCanOpen));
                Assert.Equal(0u, oClient.oService.DoOrder(strFile, new byte[] { 2, 0, 0, 0, 1 }, (byte)OrderCode.VirtualOpen));
                Assert.Equal(strFile, oClient.WaitFor(e => e.m_unInfoTyp == (uint)InformationTyp.AddPort && e.m_strPortName == strFile).m_strPortName);
                InfoGroupSubDevice oGroup = (InfoGroupSubDevice)oClient.WaitFor(e => e.m_unInfoTyp == (uint)InformationTyp.AddGroupSubDevice && e.m_strPortName == strFile).m_oObject;
                Assert.Equal(2, oGroup.ucGroupSubDeviceID);
                oClient.WaitFor(e => e.m_unInfoTyp == (uint)InformationTyp.AddParam && e.m_strPortName == strFile);
                // The virtual device keeps written values: 150 written is 150 read.
                Assert.Equal(0u, oClient.oService.WriteParam(strFile, new byte[] { 2, 0, 1, 0, 3 }, 150));
                Assert.Equal(150ul, oClient.oService.ReadParam(strFile, new byte[] { 2, 0, 1, 0, 3 }).m_ulValue);
                Assert.Equal(0u, oClient.oService.DoOrder(strFile, null, (byte)OrderCode.VirtualClose));
                oClient.WaitFor(e => e.m_unInfoTyp == (uint)InformationTyp.RemovePort && e.m_strPortName == strFile);
                // A second close of the same name gives Unknown_Port because the port is already
                // removed.
                Assert.Equal((uint)ReturnCode.Unknown_Port, oClient.oService.DoOrder(strFile, null, (byte)OrderCode.VirtualClose));
            }
        }
    }
}
