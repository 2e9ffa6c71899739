/*
 * Reads a device's structure and values over a serial port with request/reply telegrams and turns
 * the replies into an object tree: Device, then GroupSubDevice and SubDevice, then
 * GroupParamAssembly, ParamAssembly and parameters. ReadDataDevice builds the device and its
 * subdevice placeholders, and ReadDataSubDevice fills one subdevice by calling ReadParamAssembly
 * and ReadParamAssemblyValue for each assembly. Every reply is length-checked against a count byte
 * before it is parsed, and any failed step returns null or false. Parameter values and data logger
 * entries are written under m_oLockData, and listeners are told through m_oInform.
 */
using System;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Management.Model;

namespace ThyroServiceLibrary.Management
{
	//Read data requests from serial port and builds subdevices
	internal class PortReadData : PortUpdate
	{
		public PortReadData()
		{
		}

		// Clearing of change flags
		internal void ClearChangeState(Link oLink, ChangeState oChangeState)
		{
			// A None flag set sends nothing. Otherwise the first payload byte carries the flags,
			// the second byte is zero, and the reply is not checked.
			if (oChangeState != ChangeState.None)
			{
				Telegram oTelegram = new Telegram(FC.DELETE_CHANGE_STATE, oLink, 1, new Byte[2] { (byte)oChangeState, 0 });
				oTelegram = SendTelegram(oTelegram);
			}
		}

		// Reads current device with all underlying subdevices
		internal Device ReadDataDevice()
		{
			byte[] aucData;
			int uc1NoOfValues, t1, tn1;
			InfoDevice oInfoDevice = new InfoDevice();
			Device oDevice;
			bool bBootMode = false;

			// DeviceNumber
			aucData = ReadDeviceNumber(new Link());
			// A missing device number is accepted only if the firmware reports boot mode; a
			// one-byte placeholder then stands in so the Device can still be built.
			if (aucData == null)
			{
				bBootMode = IsFirmwareInBootMode();
				if (!bBootMode)
				{
					return null;
				}
				aucData = new byte[1];
			}
			oInfoDevice.aucDeviceNumber = aucData;
			// FC-LIST
			oInfoDevice.aucFC = ReadFC(new Link());
			if (oInfoDevice.aucFC == null)
			{
				if (!bBootMode)
				{
					return null;
				}
				// In boot mode an unreadable function code list is replaced by this fixed list, so
				// the BOOTLOADER_READ_STATE check below still has a list to search.
				oInfoDevice.aucFC = new Byte[7] { 0x40, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 };
			}

			oDevice = new Device(oInfoDevice, base.m_strPortName);

			// Firmware is read only when the device lists the bootloader state code. If that read
			// fails, the whole device read fails.
			if (Array.IndexOf(oInfoDevice.aucFC, (byte)FC.BOOTLOADER_READ_STATE) >= 0)
			{
				Firmware oFirmware = ReadFirmware();
				if (oFirmware == null)
				{
					return null;
				}
				oDevice.AddFirmware(oFirmware);
			}

			// A device in boot mode is returned without change flags cleared and without its
			// structure, so it has no subdevices.
			if (bBootMode || (null != oDevice.oFirmware && 0 < (oDevice.oFirmware.oFirmwareState & FirmwareState.BootMode)))
			{
				return oDevice;
			}

			// Change flags are cleared before the structure is read, so changes made after this
			// point stay flagged.
			ClearChangeState(new Link(), ChangeState.Struct | ChangeState.Param | ChangeState.MinMax);

			//GroupSubDeviceList
			Link oLink = new Link();
			Telegram oTelegram = new Telegram(FC.READ_STRUCTURE, oLink);
			oTelegram = SendTelegram(oTelegram);
			if ((oTelegram == null) || oTelegram.GetStatus() != ReturnCode.OK)
			{
				return null;
			}
			aucData = oTelegram.GetDataIn();

			if (aucData == null)
			{
				return null;
			}

			if (aucData.Length < 1)
			{
				return null;
			}

			// The reply is a count byte followed by that many group records. Each record is 1 ID
			// byte, 15 name bytes, 1 subdevice-count byte n, then n subdevice instance bytes.
			t1 = 0;
			uc1NoOfValues = aucData[t1++];
			tn1 = t1;
			for (int i = 0; i < uc1NoOfValues; i++)
			{
				// Adding 16 lands tn1 on the record's count byte. Example: one group with 2
				// subdevices gives tn1 = 1 + 16 = 17, aucData[17] = 2, tn1 = 19, then 20, so the
				// reply must be exactly 20 bytes long.
				tn1 = tn1 + 16;
				if (aucData.Length <= tn1)
				{
					return null;
				}
				tn1 = tn1 + aucData[tn1];
				tn1++;
			}

			// Checking the exact length up front lets the parsing loop below index without bounds
			// checks. Extra bytes are rejected, not ignored.
			if (aucData.Length != tn1)
			{
				return null;
			}

			for (int i = 0; i < uc1NoOfValues; i++)
			{
				InfoGroupSubDevice oInfoGroupSubDevice = new InfoGroupSubDevice();
				oInfoGroupSubDevice.ucGroupSubDeviceID = aucData[t1++];
				// Only 15 bytes are copied, so the 16th byte of the name buffer stays zero.
				Byte[] auc = new Byte[16];
				for (int j = 0; j < 15; j++)
				{
					auc[j] = aucData[t1++];
				}

				oInfoGroupSubDevice.strGroupSubDeviceName = Helper.ByteArrayToString(auc);
				// tn1 is reused here as the number of subdevice instance bytes in this record.
				tn1 = aucData[t1++];
				GroupSubDevice oGroupSubDevice = new GroupSubDevice(oInfoGroupSubDevice, base.m_strPortName);
				oDevice.AddGroupSubDevice(oGroupSubDevice);

				//SubDeviceList
				for (int j = 0; j < tn1; j++)
				{
					// Each subdevice gets only its instance byte and a link to its group.
					// ReadDataSubDevice fills in its content later.
					SubDevice oSubDevice = new SubDevice(
						 aucData[t1++], new Link(oGroupSubDevice.ucGroupSubDeviceID),
						 base.m_strPortName);
					oGroupSubDevice.AddSubDevice(oSubDevice);
				}
			}

			return oDevice;
		}

		// Builds subdevice for given link
		internal SubDevice ReadDataSubDevice(Link oLink)
		{
			byte[] aucData;
			string str;
			Byte[] auc;
			int t1, tn1, i;

			// SubDevice
			InfoSubDevice oInfoSubDevice = new InfoSubDevice();
			// The instance comes from the caller's link, which must already hold the group ID and
			// subdevice instance.
			oInfoSubDevice.ucInstance = oLink.uc2SubDeviceInstance;

			// DeviceNumber
			aucData = ReadDeviceNumber(oLink);
			if (aucData == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice no DeviceNumber\n");
				return null;
			}
			oInfoSubDevice.aucDeviceNumber = aucData;

			// FC-LIST
			oInfoSubDevice.aucFC = ReadFC(oLink);
			if (oInfoSubDevice.aucFC == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice no FC list\n");
				return null;
			}

			ClearChangeState(oLink, ChangeState.Struct | ChangeState.Param | ChangeState.MinMax);

			// InstantName
			str = ReadInstantName(oLink);
			if (str == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice no InstantName\n");
				return null;
			}
			oInfoSubDevice.strInstanceName = str;

			// ConnectionName
			str = ReadConnectionName(oLink, oInfoSubDevice.aucFC);
			if (str == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice no ConnectionName\n");
				return null;
			}
			oInfoSubDevice.strConnectionName = str;

			// SubDevice build
			SubDevice oSubDevice = new SubDevice(oInfoSubDevice, oLink, "");

			// GroupParamAssemblyList
			Telegram oTelegram = new Telegram(FC.READ_STRUCTURE, oLink);
			oTelegram = SendTelegram(oTelegram);
			if ((oTelegram == null) || oTelegram.GetStatus() != ReturnCode.OK)
			{
				return null;
			}

			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice read struct no Data\n");
				return null;
			}

			if (aucData.Length < 1)
			{
				TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice read struct no Data\n");
				return null;
			}

			// The layout matches the group list in ReadDataDevice: ID, 15 name bytes, then a count
			// byte and that many param assembly instance bytes.
			t1 = 0;
			int uc1NoOfValues = aucData[t1++];
			tn1 = t1;
			for (i = 0; i < uc1NoOfValues; i++)
			{
				tn1 = tn1 + 16;
				if (aucData.Length <= tn1)
				{
					TelegramLog.WriteError(m_strPortName,
							"ReadDataSubDevice read struct wrong Data length\n");
					return null;
				}
				tn1 = tn1 + aucData[tn1];
				tn1++;
			}

			if (aucData.Length != tn1)
			{
				TelegramLog.WriteError(m_strPortName,
							"ReadDataSubDevice read struct wrong Data length\n");
				return null;
			}

			// One copied link is reused and changed for every group and assembly, so each
			// constructor receives the same Link object at a different stage.
			Link oLinkNew = new Link(oLink);
			for (i = 0; i < uc1NoOfValues; i++)
			{
				InfoGroupParamAssembly oInfoGroupParamAssembly = new InfoGroupParamAssembly();
				oInfoGroupParamAssembly.ucGroupParamAssemblyID = aucData[t1++];
				oLinkNew.uc3GroupParamAssemblyID = oInfoGroupParamAssembly.ucGroupParamAssemblyID;
				auc = new Byte[16];
				for (int j = 0; j < 15; j++)
				{
					auc[j] = aucData[t1++];
				}

				oInfoGroupParamAssembly.strGroupParamAssemblyName = Helper.ByteArrayToString(auc);
				GroupParamAssembly oGroupParamAssembly = new GroupParamAssembly(oInfoGroupParamAssembly, oLinkNew);
				int uc2NoOfValues = aucData[t1++];

				//ParamAssemblyList
				for (int j = 0; j < uc2NoOfValues; j++)
				{
					// Each assembly's structure is read first, then its values. A failure in
					// either step aborts the whole subdevice.
					oLinkNew.uc4ParamAssemblyInstance = aucData[t1++];
					ParamAssembly oParamAssembly = ReadParamAssembly(oLinkNew);
					if (oParamAssembly == null)
					{
						TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice ReadParamAssembly\n");
						return null;
					}
					if (!ReadParamAssemblyValue(oParamAssembly))
					{
						TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice ReadParamAssemblyValue\n");
						return null;
					}

					oGroupParamAssembly.AddParamAssembly(oParamAssembly);
				}
				oSubDevice.AddGroupParamAssembly(oGroupParamAssembly);
			}

			// The subdevice is marked unchanged only after every assembly has loaded.
			oSubDevice.oSubDeviceChangeState = ChangeState.None;
			return oSubDevice;
		}

		// Reads one instance of the param assembly
		private ParamAssembly ReadParamAssembly(Link oLink)
		{
			Byte[] auc = new Byte[16];
			byte[] aucData;
			string str;
			int t2, i;
			uint tn;
			InfoParamAssembly oInfoParamAssembly = new InfoParamAssembly();

			Telegram oTelegram = new Telegram(FC.READ_PAR_STRUCTURE, oLink);
			oTelegram = SendTelegram(oTelegram);
			if ((oTelegram == null) || oTelegram.GetStatus() != ReturnCode.OK)
			{
				return null;
			}
			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadParamAssembly read struct no Data\n");
				return null;
			}
			// At least 16 bytes are needed before the 15 name bytes and the count byte at index 15
			// can be read.
			if (aucData.Length < 16)
			{
				TelegramLog.WriteError(m_strPortName, "ReadParamAssembly read struct wrong Data length\n");
				return null;
			}

			t2 = 0;
			for (int j = 0; j < 15; j++)
			{
				auc[j] = aucData[t2++];
			}

			oInfoParamAssembly.ucInstance = oLink.uc4ParamAssemblyInstance;
			oInfoParamAssembly.strInstanceName = Helper.ByteArrayToString(auc);
			ParamAssembly oParamAssembly = new ParamAssembly(oInfoParamAssembly, oLink);

			int uc1NoOfValues = aucData[t2++];
			// Each parameter record is 25 bytes: 1 ID, four 4-byte values (property, default, min,
			// max), and an 8-byte symbol. Example: 2 parameters need 16 + 50 = 66 bytes.
			if (aucData.Length != (16 + (uc1NoOfValues * 25)))
			{
				TelegramLog.WriteError(m_strPortName, "ReadParamAssembly read struct wrong Data length\n");
				return null;
			}
			for (i = 0; i < uc1NoOfValues; i++)
			{
				InfoParam oInfoParam = new InfoParam();

				oInfoParam.ucParamID = aucData[t2++];
				tn = Helper.GetIntFromArray(aucData, t2);
				oInfoParam.ulProperty = tn;
				t2 = t2 + 4;
				tn = Helper.GetIntFromArray(aucData, t2);
				oInfoParam.ulDefault = tn;
				t2 = t2 + 4;
				tn = Helper.GetIntFromArray(aucData, t2);
				oInfoParam.ulMin = tn;
				t2 = t2 + 4;
				tn = Helper.GetIntFromArray(aucData, t2);
				oInfoParam.ulMax = tn;
				t2 = t2 + 4;
				// The symbol buffer is one byte longer than the 8 bytes copied, so its last byte
				// stays zero.
				auc = new Byte[9];
				for (int j = 0; j < 8; j++)
				{
					auc[j] = aucData[t2++];
				}

				str = Helper.ByteArrayToString(auc);
				oInfoParam.strSymbol = str;
				oParamAssembly.AddParam(oInfoParam);
			}

			return oParamAssembly;
		}

		// Read value of a param assembly, informs if data changed
		internal bool ReadParamAssemblyValue(ParamAssembly oPA, bool bInform = false, bool bChanged = false)
		{
			byte[] aucData;
			int t1, uc1NoOfValues;
			ulong tn;
			Link oLink = new Link(oPA.oLink);

			Telegram oTelegram = new Telegram(FC.READ_PAR_VALUE_ALL, oLink);
			oTelegram = SendTelegram(oTelegram);
			if ((oTelegram == null) || (oTelegram.GetStatus() != ReturnCode.OK))
			{
				return false;
			}
			aucData = oTelegram.GetDataIn();
			if (aucData == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue no Data\n");
				return false;
			}
			if (aucData.Length < 1)
			{
				TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue no Data\n");
				return false;
			}

			t1 = 0;
			uc1NoOfValues = aucData[t1++];
			// The reply must carry exactly one value for each parameter already read by
			// ReadParamAssembly. Each value is 5 bytes: the ID and a 4-byte value.
			if (oPA.listParam.Count != uc1NoOfValues)
			{
				TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue wrong Param count\n");
				return false;
			}
			if (aucData.Length != 1 + (uc1NoOfValues * 5))
			{
				TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue wrong Data length\n");
				return false;
			}

			lock (m_oLockData)
			{
				for (int i = 0; i < uc1NoOfValues; i++)
				{
					oLink.uc5ParamID = aucData[t1++];
					// Values must come back in the same order as listParam. On a mismatch the
					// method returns false, but parameters before it keep their new values.
					if (oPA.listParam[i].ucParamID != oLink.uc5ParamID)
					{
						TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue wrong ParamID\n");
						return false;
					}
					tn = Helper.GetIntFromArray(aucData, t1);

					// Listeners are told only when bInform is set and the value differs, and then
					// only for parameters that are internal or not marked as actual values.
					// ValueChanged runs in every case.
					if (bInform && oPA.listParam[i].ulValue != tn)
					{
						oPA.listParam[i].ValueChanged(tn, bChanged);
						if (!oPA.listParam[i].oProperty.bActualValue || oPA.listParam[i].oProperty.bInternal)
						{
							m_oInform.InformParamChanged(m_strPortName, oPA.listParam[i]);
						}
					}
					else
					{
						oPA.listParam[i].ValueChanged(tn, bChanged);
					}
					t1 += 4;
				}
			}

			return true;
		}

		// Reads the next data logger entry, informs about the added entry
		internal bool ReadDataLoggerEntry(SubDevice oSD)
		{
			byte[] aucData;
			int t1, uc1NoOfValues;
			ulong tn;
			ParamSetEntry oParamSetEntry;
			Link oLink = new Link();
			ulong[] aulValues;
			ReturnCode oRC;
			int nLoop = 0;

			do
			{
				// The request carries only the expected entry number, not a link.
				aucData = Helper.GetArrayFromInt((uint)oSD.oDataLogger.ulNextEntryNo);
				Telegram oTelegram = new Telegram(FC.READ_DL_VALUE, (ushort)aucData.Length, aucData);
				oTelegram = SendTelegram(oTelegram);
				if (oTelegram == null)
				{
					return false;
				}
				oRC = oTelegram.GetStatus();
				if (oRC != ReturnCode.OK)
				{
					// A Datalogger return code skips this entry number and still reports success,
					// so the caller moves on to the next entry.
					if (oRC == ReturnCode.Datalogger)
					{
						oSD.oDataLogger.ulNextEntryNo++;
						return true;
					}
					else
					{
						return false;
					}
				}

				aucData = oTelegram.GetDataIn();

				// no data
				// there is a device to deliver data, but yet not ready (e.g. during measurement)
				// but not after > 10 loops
				nLoop++;
				// An empty reply is retried up to 10 times in all. After that the empty data falls
				// through to the checks below and returns false.
				if ((aucData != null) && (aucData.Length >= 1))
					break;

			} while (nLoop < 10);

			if (aucData == null)
			{
				return false;
			}
			if (aucData.Length < 1)
			{
				return false;
			}

			t1 = 0;
			uc1NoOfValues = aucData[t1++];
			if (aucData.Length != (1 + (uc1NoOfValues * 5)))
			{
				return false;
			}
			// Values must match listLink in count and order of parameter IDs.
			if (oSD.oDataLogger.listLink.Count != uc1NoOfValues)
			{
				return false;
			}

			aulValues = new ulong[uc1NoOfValues];
			int nCount = 0;
			foreach (Link l in oSD.oDataLogger.listLink)
			{
				if (l.uc5ParamID != aucData[t1++])
				{
					return false;
				}

				tn = Helper.GetIntFromArray(aucData, t1);
				aulValues[nCount] = tn;
				t1 += 4;
				nCount++;
				oLink.uc1GroupSubDeviceID = l.uc1GroupSubDeviceID;
				// After the loop oLink holds the group and instance of the last link in the list.
				// It is the link passed to the listener.
				oLink.uc2SubDeviceInstance = l.uc2SubDeviceInstance;
			}
			// The first value must echo the requested entry number. Otherwise the reply belongs to
			// a different entry and the counter is not advanced.
			if (aulValues[0] != oSD.oDataLogger.ulNextEntryNo)
			{
				TelegramLog.WriteError(m_strPortName, ReturnCode.Datalogger.ToString() + " ID\n");
				return false;
			}
			oSD.oDataLogger.ulNextEntryNo++;

			// The timestamp is the local time at which the reply arrived.
			oParamSetEntry = new ParamSetEntry(DateTime.Now, aulValues);

			lock (m_oLockData)
			{
				// Adding the entry and informing listeners happen under the same lock, so readers
				// of the subdevice see both together.
				oSD.AddDataLoggerEntry(oParamSetEntry);
				m_oInform.InformAddDataloggerEntry(m_strPortName, oLink, oParamSetEntry, null);
			}

			return true;
		}
	}
}
