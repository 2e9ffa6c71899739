/*
 * Runs a device firmware update over the port's telegram link as a state machine that advances one
 * step per call. Update loads an Intel-hex image from a FileUpdate and arms the machine. The
 * caller then calls UpdateLoop repeatedly, and the steps run in this order: read the device
 * firmware, start the bootloader, erase flash, write the program area in 128-byte blocks, write
 * the boot block, reset. A failed step raises its counter in m_anErrorCount and sends the machine
 * back to US_START, and any counter above 3 ends the update. Progress goes to the inform channel
 * and the FileUpdate through UpdateInform.
 */
#region NameSpace

using System;
using System.Collections.Generic;
using System.Threading;

using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.Management.Model;
using ThyroServiceLibrary.Service.WCF;
using ThyroServiceLibrary.FirmwareFile;
using ThyroServiceLibrary.HelperClass;
#endregion NameSpace

namespace ThyroServiceLibrary.Management
{	internal class PortUpdate : Port
	{	private Firmware m_oFirmware;
		/// <summary>
		/// True only after Update has loaded an image, and until the run ends through UpdateDone or
		/// a successful bootloader start or reset.
		/// </summary>
		private bool m_bUpdate;
		public bool bUpdate { get { return m_bUpdate; } }
		private IntelHex m_oIntelHex;
		private UpdateState m_oUpdateState;
		private FileUpdate m_oFileUpdate;
		/// <summary>
		/// One failure counter per step: 1 read, 2 bootloader start, 3 erase, 4 program write, 5
		/// boot block, 6 reset. Update replaces this array with the FileUpdate's own array.
		/// </summary>
		private int[] m_anErrorCount = new int[7];
		/// <summary>
		/// Last code and percent sent by UpdateInform, kept so that an identical report is not sent
		/// twice.
		/// </summary>
		private ReturnCode m_oInformRC;
		private byte m_ucInformPercent;

		#region Update state
		/// <summary>
		/// Reads the id, the flash structure, the state, the date/time and the bootloader version
		/// in that order. It returns null if any required step fails or throws. The result of
		/// ReadVersion does not decide success.
		/// </summary>
		internal Firmware ReadFirmware()
		{	ReturnCode oRC;
			Firmware oFirmware;

			try
			{	oFirmware = new Firmware();

				oRC = ReadFirmwareId(oFirmware);
				if (oRC != ReturnCode.OK) return null;

				if (!this.ReadFirmwareStruct(oFirmware)) return null;
				if (!this.ReadFirmwareState(oFirmware)) return null;

				// im Bootmodus gibt es noch Keine Zeit
				if ((oFirmware.oFirmwareState & (FirmwareState.BootMode | FirmwareState.Debug)) == 0)
				{	if (!this.ReadFirmwareDateTime(oFirmware)) return null;
				}

				ReadVersion(oFirmware);
			}
			catch (Exception)	// Firmwarestand ev. nicht lesbar
			{	return null;
			}

			return oFirmware;
		}

		/// <summary>
		/// A BOOTLOADER_IDNotSet status counts as OK, and the id on the Firmware is then left
		/// unset. A missing reply maps to ComPort_NotOpen.
		/// </summary>
		internal ReturnCode ReadFirmwareId(Firmware oFirmware)
		{	ReturnCode oRC;
			byte[] aucData;
			Telegram oTelegram;
			UInt32 unId = 0;

			oTelegram = new Telegram(FC.BOOTLOADER_READ_ID);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null) return ReturnCode.ComPort_NotOpen;

			oRC = oTelegram.GetStatus();
			if (oRC != ReturnCode.OK)
			{	if (oRC == ReturnCode.BOOTLOADER_IDNotSet)
				{	return ReturnCode.OK;
				}
				return oRC;
			}

			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareId no Data\n");
				return ReturnCode.DataLength;
			}
			if (aucData.Length != 4)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareId wrong Data length\n");
				return ReturnCode.DataLength;
			}

			// The id is read big-endian from the four bytes: 01 02 03 04 gives 0x01020304.
			for (int i = 0; i < 4; i++) unId = (unId << 8) + aucData[i];

			oFirmware.SetId(unId);

			return ReturnCode.OK;
		}

		internal bool ReadFirmwareStruct(Firmware oFirmware)
		{	ReturnCode oRC;
			byte[] aucData;
			Telegram oTelegram;

			oTelegram = new Telegram(FC.BOOTLOADER_READ_FLASH_STRUCT);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null) return false;

			oRC = oTelegram.GetStatus();
			if (oRC != ReturnCode.OK) return false;

			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareStruct no Data\n");
				return false;
			}
			// The flash structure reply must be exactly 36 bytes, otherwise nothing is stored.
			if (aucData.Length != 36)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareStruct wrong Data length\n");
				return false;
			}

			return oFirmware.SetFlashStruct(aucData);
		}

		internal bool ReadFirmwareState(Firmware oFirmware)
		{	ReturnCode oRC;
			byte[] aucData;
			Telegram oTelegram;

			oTelegram = new Telegram(FC.BOOTLOADER_READ_STATE);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null) return false;

			oRC = oTelegram.GetStatus();
			if (oRC != ReturnCode.OK) return false;

			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareState no Data\n");
				return false;
			}
			// The state reply must be exactly 4 bytes before it is handed to SetState.
			if (aucData.Length != 4)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareState wrong Data length\n");
				return false;
			}

			return oFirmware.SetState(aucData);
		}

		/// <summary>
		/// Reads 8 bytes of flash at the boot block address plus 12. The 10-byte request holds that
		/// address in bytes 0 to 7, the count 8 in byte 9, and zero in byte 8.
		/// </summary>
		internal bool ReadFirmwareDateTime(Firmware oFirmware)
		{	byte[] aucData = new byte[10];
			byte[] aucTemp;
			Telegram oTelegram;
			// It needs ulBootBlockAdr, so ReadFirmwareStruct has to run first, as ReadFirmware
			// does.
			UInt64 ulAddress = oFirmware.ulBootBlockAdr + 12;

			aucTemp = Helper.GetArrayFromLong(ulAddress);
			aucTemp.CopyTo(aucData, 0);
			aucData[9] = 8;

			oTelegram = new Telegram(FC.BOOTLOADER_READ_FLASH, 10, aucData);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null) return false;

			ReturnCode oRC = oTelegram.GetStatus();
			if (oRC != ReturnCode.OK) return false;

			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareDateTime no Data\n");
				return false;
			}
			if (aucData.Length != 8)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareDateTime wrong Data length\n");
				return false;
			}

			return oFirmware.SetFirmwareDateTime(aucData);
		}

		/// <summary>
		/// The status it returns comes from the reply that arrived before the port was closed. The
		/// port is then closed and reopened after one second. No reply gives FirmwareError.
		/// </summary>
		private ReturnCode StartBootloader()
		{	Telegram oTelegram = new Telegram(FC.START_BOOTLOADER);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null) return ReturnCode.FirmwareError;

			Close();
			System.Threading.Thread.Sleep(1000);
			Open();

			return oTelegram.GetStatus();
		}

		/// <summary>
		/// The 2-byte reply is a wait budget. The loop sleeps 100 ms per turn and adds 100 to i, so
		/// the budget counts in milliseconds. It polls CheckEraseDone on each turn and reports 0 to
		/// 5 percent. For example, 2000 gives up to 20 polls with percents 0 through 4. The method
		/// returns OK once the loop ends, whether CheckEraseDone or the expired budget ended it.
		/// </summary>
		private ReturnCode EraseFlash()
		{	ReturnCode oRC;
			UInt16 usTimer;
			byte[] aucData;
			Telegram oTelegram;

			oTelegram = new Telegram(FC.BOOTLOADER_ERASE_FLASH);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null) return ReturnCode.ComPort_NotOpen;

			oRC = oTelegram.GetStatus();
			if (oRC != ReturnCode.OK) return oRC;

			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{	TelegramLog.WriteError(this.m_strPortName, "EraseFlash no Data\n");
				return ReturnCode.DataLength;
			}
			if (aucData.Length != 2)
			{	TelegramLog.WriteError(this.m_strPortName, "EraseFlash wrong Data length\n");
				return ReturnCode.DataLength;
			}

			usTimer = Helper.GetShortFromArray(aucData, 0);

			for (int i = 0; i < usTimer; i += 100)
			{	UpdateInform(ReturnCode.FirmwareUpdateIsEraseFlash, (byte)(5.0 * i / usTimer));
				System.Threading.Thread.Sleep(100);
				if (this.CheckEraseDone())
				{	System.Threading.Thread.Sleep(10);
					break;
				}
			}

			return ReturnCode.OK;
		}

		/// <summary>
		/// Writes the image from lAddressFirmwareStart up to lAddressEnd. Each frame is an 8-byte
		/// absolute address, a 2-byte length and up to 128 data bytes. iLowAddress is the offset
		/// from lAddressStart.
		/// </summary>
		private ReturnCode WriteFirmware(IntelHex oIntelHex)
		{	ReturnCode oRC;
			byte[] aucData, aucTemp;
			UInt16 usLength;
			Telegram oTelegram;
			Int64 lAdressStart;
			Int64 lAdressEnd;
			Int64 lAdressFirmwareStart;

			lAdressStart = oIntelHex.lAddressStart;
			lAdressEnd = oIntelHex.lAddressEnd;
			lAdressFirmwareStart = oIntelHex.lAddressFirmwareStart;

			Int32 iAllLength, iRestLength, iLowAddress;
			// Example: start 0x0000, firmware start 0x1000, end 0x1150. That gives 336 bytes, sent
			// as blocks of 128, 128 and 80.
			iAllLength = iRestLength = (Int32)lAdressEnd - (Int32)lAdressFirmwareStart;
			iLowAddress = (Int32)lAdressFirmwareStart - (Int32)lAdressStart;

			aucTemp = new byte[8 + 2 + 128];

			while (iRestLength > 0)
			{	this.m_oFileUpdate.SetDateTime();

				if (iRestLength < 128)
				{	usLength = (UInt16)iRestLength;
				}
				else
				{	usLength = 128;
				}

				aucData = oIntelHex.GetFirmwarePart(iLowAddress, usLength);
				Array.Copy(Helper.GetArrayFromLong((UInt64)lAdressStart + (UInt64)iLowAddress), 0, aucTemp, 0, 8);
				Array.Copy(Helper.GetArrayFromShort(usLength), 0, aucTemp, 8, 2);
				Array.Copy(aucData, 0, aucTemp, 10, usLength);

				oTelegram = new Telegram(FC.BOOTLOADER_WRITE_FLASH, (UInt16)(usLength + 10), aucTemp);
				oTelegram = this.SendTelegram(oTelegram);
				if (oTelegram == null) return ReturnCode.ComPort_NotOpen;

				oRC = oTelegram.GetStatus();
				if (oRC != ReturnCode.OK) return oRC;

				// The percent is computed before the rest is reduced, so it runs from 5 up to
				// below 98. In the example above it reports 5, 40 and 75.
				UpdateInform(ReturnCode.FirmwareUpdateIsProgrammingFlash, (byte)(5 + 93.0 * (iAllLength - iRestLength) / iAllLength));

				iLowAddress += usLength;
				iRestLength -= usLength;
			}

			return ReturnCode.OK;
		}
		
		/// <summary>
		/// Writes the region from lAddressStart up to lAddressBootblockEnd, starting at offset 0,
		/// with the same frame layout as WriteFirmware. UpdateLoop runs it only after the program
		/// area has been written.
		/// </summary>
		private ReturnCode WriteBootblock(IntelHex oIntelHex)
		{	ReturnCode oRC;
			byte[] aucData, aucTemp;
			UInt16 usLength;
			Telegram oTelegram;
			Int64 lAddressStart;
			Int64 lAddressEnd;

			lAddressStart = oIntelHex.lAddressStart;
			lAddressEnd = oIntelHex.lAddressBootblockEnd;

			Int32 iAllLength, iRestLength, iLowAddress;
			iAllLength = iRestLength = (Int32)lAddressEnd - (Int32)lAddressStart;
			iLowAddress = 0;

			aucTemp = new byte[8 + 2 + 128];

			while (iRestLength > 0)
			{	this.m_oFileUpdate.SetDateTime();

				if (iRestLength < 128)
				{	usLength = (UInt16)iRestLength;
				}
				else
				{	usLength = 128;
				}

				aucData = oIntelHex.GetFirmwarePart(iLowAddress, usLength);
				Array.Copy(Helper.GetArrayFromLong((UInt64)lAddressStart + (UInt64)iLowAddress), 0, aucTemp, 0, 8);
				Array.Copy(Helper.GetArrayFromShort(usLength), 0, aucTemp, 8, 2);
				Array.Copy(aucData, 0, aucTemp, 10, usLength);

				oTelegram = new Telegram(FC.BOOTLOADER_WRITE_FLASH, (UInt16)(usLength + 10), aucTemp);
				oTelegram = this.SendTelegram(oTelegram);
				if (oTelegram == null) return ReturnCode.ComPort_NotOpen;

				oRC = oTelegram.GetStatus();
				if (oRC != ReturnCode.OK) return oRC;

				iLowAddress += usLength;
				iRestLength -= usLength;
			}
			// 99 is reported only after every boot block frame was accepted. 100 is left for
			// UpdateDone.
			UpdateInform(ReturnCode.FirmwareUpdateIsProgrammingFlash, 99);

			return ReturnCode.OK;
		}

		/// <summary>
		/// Unlike StartBootloader, this returns early on a bad status without reopening the port.
		/// </summary>
		private ReturnCode Reset()
		{	Telegram oTelegram = new Telegram(FC.BOOTLOADER_RESET);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null) return ReturnCode.ComPort_NotOpen;

			ReturnCode oRC = oTelegram.GetStatus();
			if (oRC != ReturnCode.OK) return oRC;

			Close();
			System.Threading.Thread.Sleep(1000);
			Open();

			return ReturnCode.OK;
		}

		/// <summary>
		/// Resets all update state first, so a failed load leaves nothing armed. A null FileUpdate
		/// returns FirmwareError. The error counter array is taken from the FileUpdate by
		/// reference, so increments made by UpdateLoop remain in the FileUpdate across later Update
		/// calls. The device is flagged for Struct and Param changes whatever the load result.
		/// </summary>
		internal ReturnCode Update(FileUpdate oFileUpdate)
		{	IntelHexMemory oIntelHex;
			ReturnCode oRC;
			this.m_oIntelHex = null;

			this.m_bUpdate = false;
			this.m_anErrorCount = new int[7];
			this.m_oUpdateState = UpdateState.US_START;
			this.m_oFileUpdate = null;

			if (oFileUpdate == null) return ReturnCode.FirmwareError;

			// in FileUpdate gemerkte ErrorCount übernehmen
			this.m_anErrorCount = oFileUpdate.m_anErrorCount;

			oIntelHex = new IntelHexMemory();
			oRC = oIntelHex.LoadFile(oFileUpdate);
			this.m_oInformRC = ReturnCode.OK;
			this.m_ucInformPercent = 0;

			if (oRC == ReturnCode.OK)
			{	this.m_oFileUpdate = oFileUpdate;
				this.m_oIntelHex = oIntelHex;
				this.m_bUpdate = true;
			}

			m_oDevice.oDeviceChangeState |= ChangeState.Struct | ChangeState.Param;

			return oRC;
		}

		/// <summary>
		/// Starts a new run only when no FileUpdate is held. Otherwise it reports that an update is
		/// running.
		/// </summary>
		internal ReturnCode UpdateRestart(FileUpdate oFileUpdate)
		{	if (this.m_oFileUpdate == null)
			{	return Update(oFileUpdate);
			}
			else
			{	return ReturnCode.FirmwareUpdateIsRunning;
			}
		}

		/// <summary>
		/// For each group sub-device, removes it and informs under the data lock using a Link that
		/// carries only the sub-device id. A single device refresh is sent, and only if something
		/// was removed.
		/// </summary>
		private void RemoveAllGroupSubDevice()
		{	bool bRemoved = false;
			foreach (GroupSubDevice oGroupSubDevice in this.m_oDevice.listGroupSubDevice)
			{	lock (this.m_oLockData)
				{	this.m_oDevice.RemoveGroupSubDevice(oGroupSubDevice.oLink);
					Link oLink = new Link();
					oLink.uc1GroupSubDeviceID = oGroupSubDevice.ucGroupSubDeviceID;
					m_oInform.InformRemoveGroupSubDevice(this.m_strPortName, oLink, null);
					bRemoved = true;
				}
			}
			if (bRemoved) m_oInform.InformDeviceRefresh(this.m_strPortName, null);
		}

		/// <summary>
		/// Performs one step per call. It returns FirmwareUpdateIsRunning while more steps remain,
		/// OK when the run has finished, and any other code when it stopped for good. Counters are
		/// checked at the start of each call, so a step that fails four times in a row ends the run
		/// on the next call.
		/// </summary>
		internal ReturnCode UpdateLoop()
		{	ReturnCode oRC;

			if (this.m_oIntelHex == null)
			{	UpdateDone(ReturnCode.FirmwareError);
				return ReturnCode.FirmwareError;
			}
			foreach (int iErrorCount in this.m_anErrorCount)
			{
				if (iErrorCount > 3)
				{	UpdateDone(ReturnCode.FirmwareError);
					return ReturnCode.FirmwareError;
				}
			}

			switch (this.m_oUpdateState)
			{
			case UpdateState.US_START:
				// US_START only moves on. Every retry passes through it, and on the next call the
				// counters are checked again.
				m_oUpdateState++;
				break;

			case UpdateState.US_READ_Firmware:
				this.m_oFirmware = this.ReadFirmware();
				if (this.m_oFirmware == null)
				{	this.m_anErrorCount[1]++;
					this.m_oUpdateState = UpdateState.US_START;
				}
				else
				{	oRC = this.m_oIntelHex.CheckFirmware(this.m_oFirmware);
					if (oRC != ReturnCode.OK)
					{	UpdateDone(oRC);
						return oRC;
					}

					this.m_anErrorCount[1] = 0;

					// If the image date/time matches the device and no block error is flagged,
					// nothing is written. A device in normal mode ends the run at once, and one in
					// boot mode goes straight to US_RESET to leave the bootloader.
					if (this.m_oIntelHex.IsDateTimeSame(this.m_oFirmware) &&
						(this.m_oFirmware.oFirmwareState &
							(	FirmwareState.ErrorIdBlock |
								FirmwareState.ErrorBootBlock |
								FirmwareState.ErrorProgramBlock)) == 0)
					{	if ((this.m_oFirmware.oFirmwareState & FirmwareState.BootMode) == 0)
						{	UpdateDone(ReturnCode.OK);
							return ReturnCode.OK;
						}
						else
						{	this.m_oUpdateState = UpdateState.US_RESET;
						}
					}
					else
					{	if (!m_oDevice.oFirmware.Equals(this.m_oFirmware))
						{	lock (this.m_oLockData)
							{	m_oDevice.AddFirmware(this.m_oFirmware);
								this.m_oInform.InformAddFirmware(this.m_strPortName, this.m_oDevice.oFirmware, null);
								this.m_oInform.InformDeviceRefresh(this.m_strPortName, null);
							}
						}

						this.m_oUpdateState++;
					}
				}
				break;

			case UpdateState.US_START_BOOTLOADER:
				// A device not in boot mode is sent into the bootloader. On success the run ends
				// with OK and the FileUpdate is dropped, so UpdateRestart will accept a new Update
				// call.
				if ((this.m_oFirmware.oFirmwareState & FirmwareState.BootMode) == 0)
				{	oRC = StartBootloader();
					Helper.TraceWriteLine("US_START_BOOTLOADER: " + oRC.ToString());
					if (oRC != ReturnCode.OK)
					{	this.m_anErrorCount[2]++;
					}
					else
					{	this.m_anErrorCount[2] = 0;
						this.m_oFileUpdate.SetDateTime();
						this.m_oFileUpdate = null;
						this.m_oIntelHex = null;
						this.m_bUpdate = false;

						RemoveAllGroupSubDevice();

						return ReturnCode.OK;
					}

					// After a failed start, the sub-devices are also removed before the retry.
					RemoveAllGroupSubDevice();

					this.m_oUpdateState = UpdateState.US_START;
				}
				else
				{	this.m_anErrorCount[2] = 0;
					this.m_oUpdateState++;
				}
				break;

			case UpdateState.US_ERASE_FLASH:
				oRC = EraseFlash();
				if (oRC != ReturnCode.OK)
				{	this.m_anErrorCount[3]++;
					this.m_oUpdateState = UpdateState.US_START;
				}
				else
				{	this.m_anErrorCount[3] = 0;
					this.m_oUpdateState++;
				}
				break;

			case UpdateState.US_WRITE_FIRMWARE:
				// Exceptions from WriteFirmware, for example from GetFirmwarePart, count as a
				// failure of this step instead of leaving UpdateLoop.
				try
				{	oRC = WriteFirmware(this.m_oIntelHex);
					if (oRC != ReturnCode.OK)
					{	this.m_anErrorCount[4]++;
						this.m_oUpdateState = UpdateState.US_START;
						break;
					}
					else
					{	this.m_anErrorCount[4] = 0;
					}
				}
				catch (Exception oEx)
				{	Helper.AddServerDebugLogEntry(oEx, null);
					this.m_anErrorCount[4]++;
					this.m_oUpdateState = UpdateState.US_START;
					break;
				}

				this.m_oUpdateState++;
				break;

			case UpdateState.US_WRITE_BOOTBLOCK:
				oRC = WriteBootblock(this.m_oIntelHex);
				if (oRC != ReturnCode.OK)
				{	this.m_anErrorCount[5]++;
					this.m_oUpdateState = UpdateState.US_START;
				}
				else
				{	this.m_anErrorCount[5] = 0;
					this.m_oUpdateState++;
				}
				break;

			case UpdateState.US_RESET:
				oRC = Reset();
				if (oRC != ReturnCode.OK)
				{	this.m_anErrorCount[6]++;
					this.m_oUpdateState = UpdateState.US_START;
				}
				else
				{	this.m_oFileUpdate.SetDateTime();
					this.m_oFileUpdate = null;
					this.m_oIntelHex = null;
					this.m_bUpdate = false;

					RemoveAllGroupSubDevice();

					return ReturnCode.OK;
				}
				break;

			// An unknown state ends the run with FirmwareError.
			default:
				UpdateDone(ReturnCode.FirmwareError);
				return ReturnCode.FirmwareError;
			}

			return ReturnCode.FirmwareUpdateIsRunning;
		}

		/// <summary>
		/// Sends a report only when the code or the percent changed since the last one, and mirrors
		/// it into the FileUpdate while one is held.
		/// </summary>
		private void UpdateInform(ReturnCode oInformRC, byte ucInformPercent)
		{
			if (this.m_oInformRC != oInformRC || this.m_ucInformPercent != ucInformPercent)
			{	this.m_oInformRC = oInformRC;
				this.m_ucInformPercent = ucInformPercent;
				this.m_oInform.InformUpdateFirmware(this.m_strPortName, oInformRC, ucInformPercent, null);
				if (m_oFileUpdate != null) m_oFileUpdate.SetUpdateState(oInformRC, ucInformPercent);
			}
		}

		/// <summary>
		/// OK becomes FirmwareUpdateIsDone at 100 percent. UpdateInform runs before m_oFileUpdate
		/// is cleared, so the FileUpdate still receives this final state.
		/// </summary>
		private void UpdateDone(ReturnCode oRC)
		{	this.m_bUpdate = false;
			if (oRC == ReturnCode.OK) oRC = ReturnCode.FirmwareUpdateIsDone;
			UpdateInform(oRC, 100);
			this.m_oFileUpdate = null;
			this.m_oIntelHex = null;
		}

		#endregion Update state
		
		#region Resetbootloaderflag (to OK)
		/// <summary>
		/// this should be removed ones
		/// </summary>
		/// <param name="strPortName"></param>
		/// <returns></returns>
		internal ReturnCode DoStartBootloader(string strPortName)
		{
			// Returns UNKNOWN if the firmware cannot be read or the bootloader does not start. A
			// device already in boot mode gives OK and nothing is sent.
			ReturnCode oRC = ReturnCode.OK;
			Firmware oFirmware;

			oFirmware = ReadFirmware();
			if (oFirmware == null) return ReturnCode.UNKNOWN;

			if ((oFirmware.oFirmwareState & FirmwareState.BootMode) == 0)
			{	oRC = StartBootloader();
				if (oRC != ReturnCode.OK) return ReturnCode.UNKNOWN;

				this.RemoveAllGroupSubDevice();
			}
			return oRC;
		}
		#endregion Resetbootloaderflag (to OK)

		#region ChangeFwIds
		/// <summary>
		/// Sends the given bytes unchanged as a BOOTLOADER_CHANGE_IDS telegram. This is allowed
		/// only while the device is in boot mode, and otherwise returns UNKNOWN.
		/// </summary>
		internal ReturnCode ChangeFwIds(string strPortName, byte[] aucData)
		{
			ReturnCode oRC = ReturnCode.OK;
			Telegram oTelegram;
			Firmware oFirmware;

			oFirmware = ReadFirmware();
			if (oFirmware == null) return ReturnCode.UNKNOWN;

			if ((oFirmware.oFirmwareState & FirmwareState.BootMode) == 0) return ReturnCode.UNKNOWN;

			oTelegram = new Telegram(FC.BOOTLOADER_CHANGE_IDS, (UInt16)aucData.Length, aucData);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null) return ReturnCode.ComPort_NotOpen;

			oRC = oTelegram.GetStatus();
			if (oRC != ReturnCode.OK) return oRC;

			return oRC;
		}
		#endregion ChangeFwIds

		/// <summary>
		/// Stores the 4-byte version reply through SetFirmwareDateTimeBL. A missing, failed or
		/// wrongly sized reply passes null instead and returns false.
		/// </summary>
		internal bool ReadVersion(Firmware oFirmware)
		{	ReturnCode oRC;
			byte[] aucData;
			Telegram oTelegram;

			oTelegram = new Telegram(FC.BOOTLOADER_READ_VERSION);

			oTelegram = this.SendTelegram(oTelegram);
			if (oTelegram == null || oTelegram.GetStatus() != ReturnCode.OK)
			{	oFirmware.SetFirmwareDateTimeBL(null);
				return false;
			}

			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareState no Data\n");
				oFirmware.SetFirmwareDateTimeBL(null);
				return false;
			}
			if (aucData.Length != 4)
			{	TelegramLog.WriteError(this.m_strPortName, "ReadFirmwareState wrong Data length\n");
				oFirmware.SetFirmwareDateTimeBL(null);
				return false;
			}
			return oFirmware.SetFirmwareDateTimeBL(aucData);
		}
	}
}
