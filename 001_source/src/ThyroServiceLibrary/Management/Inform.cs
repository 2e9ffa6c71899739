/*
 * Turns the management model of a port's device tree into typed information records and queues
 * each record through the shared Server.s_oPublisherList. The add methods cascade depth-first: a
 * device brings in its firmware and group sub-devices, which bring in sub-devices, then parameter
 * groups, assemblies and single parameters, plus data-logger and actual-value lists. Every level
 * first checks that its Link is filled exactly down to its own depth, with 255 marking unused
 * positions, and only then converts and queues. The first non-OK return code stops the cascade and
 * goes back to the caller, and records already queued stay queued because nothing here withdraws
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.Distribution;
using ThyroServiceLibrary.Management.Model;

namespace ThyroServiceLibrary.Management
{
	/// <summary>
	/// Conversions come from the InformConvert base class; this class only checks links, orders the
	/// records and hands them to the publisher list.
	/// </summary>
	internal class Inform : InformConvert
	{
		#region Port Informations

		/// <summary>
		/// The port name alone identifies the record, so no link or payload is passed.
		/// </summary>
		internal ReturnCode InformAddPort(string strPortName, Publisher oPublisher = null)
		{
			return Server.s_oPublisherList.AddInformation(InformationTyp.AddPort, strPortName, null, null, oPublisher);
		}

		internal ReturnCode InformRemovePort(string strPortName, Publisher oPublisher = null)
		{
			return Server.s_oPublisherList.AddInformation(InformationTyp.RemovePort, strPortName, null, null, oPublisher);
		}
        #endregion

        #region Device, Firmware
        /// <summary>
        /// Queues the device record first, then its firmware and each group sub-device with its
        /// whole subtree, and closes with a DeviceRefresh record, which is only sent if every
        /// earlier step returned OK.
        /// </summary>
        internal ReturnCode InformAddDevice(string strPortName, Device oData, Publisher oPublisher = null)
		{
            ReturnCode rc;
            InfoDevice info = ConvertDevice(oData);
            rc = Server.s_oPublisherList.AddInformation(InformationTyp.AddDevice, strPortName, null, info, oPublisher);
			if (rc != ReturnCode.OK)
			{
				return rc;
			}
			// A null firmware is accepted here because InformAddFirmware returns OK without
			// queuing anything.
			rc = InformAddFirmware(strPortName, oData.oFirmware, oPublisher);
			if (rc != ReturnCode.OK)
			{
				return rc;
			}
			// Group sub-devices are queued in list order, and a rejected link on any of them
			// aborts the remaining ones and the final refresh.
			foreach (GroupSubDevice oGroupSubDevice in oData.listGroupSubDevice)
			{
				rc = InformAddGroupSubDevice(strPortName, oGroupSubDevice, oPublisher);
				if (rc != ReturnCode.OK)
					return rc;
			}
			return InformDeviceRefresh(strPortName, oPublisher);
		}

		internal ReturnCode InformRemoveDevice(string strPortName, Publisher oPublisher = null)
		{
			return Server.s_oPublisherList.AddInformation(InformationTyp.RemoveDevice, strPortName, null, null, oPublisher);
		}

		/// <summary>
		/// Firmware has no dedicated information type, so it is sent as a SendOtherInfos record
		/// built by ConvertFirmware.
		/// </summary>
		internal ReturnCode InformAddFirmware(string strPortName, Firmware oData, Publisher oPublisher = null)
		{
            if (oData == null)
            {
                return ReturnCode.OK;
            }
            ReturnCode rc;
            InfoOther info = ConvertFirmware(oData);
            rc = Server.s_oPublisherList.AddInformation(InformationTyp.SendOtherInfos, strPortName, null, info, oPublisher);
            if (rc != ReturnCode.OK)
            {
                return rc;
            }
            return ReturnCode.OK;
		}
        #endregion

        #region GroupSubDevice, SubDevice
        /// <summary>
        /// The group record is queued before its sub-devices, so a receiver sees each parent before
        /// its children.
        /// </summary>
        internal ReturnCode InformAddGroupSubDevice(string strPortName, GroupSubDevice oData, Publisher oPublisher = null)
        {
			ReturnCode rc;
            Link oLink = oData.oLink;
			// A group-level link must set only the first position: {3,255,255,255,255} passes,
			// while {3,1,255,255,255} fails here because position two is in use.
			if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance != 255) || (oLink.uc3GroupParamAssemblyID != 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
			{
				return ReturnCode.InformationLinkInvalid;
			}

            InfoGroupSubDevice info = ConvertGroupSubDevice(oData);
            rc = Server.s_oPublisherList.AddInformation(InformationTyp.AddGroupSubDevice, strPortName, oLink, info, oPublisher);
            if (rc != ReturnCode.OK)
			{
				return rc;
			}
            foreach (SubDevice oSubDevice in oData.listSubDevice)
            {
                // Sub-devices with no function codes or no device numbers are skipped silently and
                // do not affect the return code.
                if ((oSubDevice.aoFC.Count() > 0) && (oSubDevice.aucDeviceNumber.Count() > 0))
                {
                    rc = InformAddSubDevice(strPortName, oSubDevice, oPublisher);
                    if (rc != ReturnCode.OK)
                        return rc;
                }
            }
			return ReturnCode.OK;
		}

        /// <summary>
        /// Removal uses the same group-level link rule as adding, but queues no payload and does
        /// not walk any children.
        /// </summary>
        internal ReturnCode InformRemoveGroupSubDevice(string strPortName, Link oLink, Publisher oPublisher = null)
        {
            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance != 255) || (oLink.uc3GroupParamAssemblyID != 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
			{
				return ReturnCode.InformationLinkInvalid;
			}
			return Server.s_oPublisherList.AddInformation(InformationTyp.RemoveGroupSubDevice, strPortName, oLink, null, oPublisher);
		}

        /// <summary>
        /// Queues the sub-device, then its parameter groups, data logger and actual values, each
        /// only when present, and ends with a SubDeviceRefresh for the same link.
        /// </summary>
        internal ReturnCode InformAddSubDevice(string strPortName, SubDevice oData, Publisher oPublisher = null)
        {
			ReturnCode rc;

            InfoSubDevice info = ConvertSubDevice(oData);
            Link oLink = oData.oLink;

             // A sub-device link needs the first two positions set and the last three left at 255,
             // for example {3,1,255,255,255}.
             if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID != 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
            {
          		return ReturnCode.InformationLinkInvalid;
			}

            info = ConvertSubDevice(oData);
            rc = Server.s_oPublisherList.AddInformation(InformationTyp.AddSubDevice, strPortName, oLink, info, oPublisher);
            if (rc != ReturnCode.OK)
			{
				return rc;
			}
            // A null parameter group list is treated like an empty one, unlike the group
            // sub-device and assembly lists, which are enumerated without a null check.
            if (oData.listGroupParamAssembly != null)
            {
                foreach (GroupParamAssembly oGroup in oData.listGroupParamAssembly)
                {
                    rc = InformAddGroupParamAssembly(strPortName, oGroup, oPublisher);
                    if (rc != ReturnCode.OK)
                        return rc;
                }
            }

            // The data logger and actual values reuse the sub-device's own link, because their
            // records are attached at sub-device level.
            if (oData.oDataLogger != null)
            {
                rc = InformAddDatalogger(strPortName, oLink, oData.oDataLogger, oPublisher);
                if (rc != ReturnCode.OK)
                    return rc;
            }

            if (oData.oActualValues != null)
            {
                rc = InformAddActualValues(strPortName, oLink, oData.oActualValues, oPublisher);
                if (rc != ReturnCode.OK)
                    return rc;
            }

            // Reaching the refresh means every child record above was queued successfully.
            return InformSubDeviceRefresh(strPortName, oLink, oPublisher);
		}

        internal ReturnCode InformRemoveSubDevice(string strPortName, Link oLink, Publisher oPublisher = null)
        {
            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID != 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
			{
				return ReturnCode.InformationLinkInvalid;
			}
			return Server.s_oPublisherList.AddInformation(InformationTyp.RemoveSubDevice, strPortName, oLink, null, oPublisher);
		}
        #endregion

        #region GroupParamAssembly, ParamAssembly, Param
        /// <summary>
        /// Queues the group record and then each of its assemblies, stopping at the first assembly
        /// that returns something other than OK.
        /// </summary>
        internal ReturnCode InformAddGroupParamAssembly(string strPortName, GroupParamAssembly oData, Publisher oPublisher = null)
        {
            ReturnCode rc;
            Link oLink = oData.oLink;

            
            // A parameter group link sets the first three positions, for example {3,1,2,255,255}.
            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID == 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
            {
				return ReturnCode.InformationLinkInvalid;
			}
			
            InfoGroupParamAssembly info = ConvertGroupParamAssembly(oData);
            rc = Server.s_oPublisherList.AddInformation(InformationTyp.AddGroupParamAssembly, strPortName, oLink, info, oPublisher);
            if (rc != ReturnCode.OK)
			{
				return rc;
			}
            foreach (ParamAssembly oParamAssembly in oData.listParamAssembly)
			{
                rc = InformAddParamAssembly(strPortName, oParamAssembly, oPublisher);
                if (rc != ReturnCode.OK)
                    return rc;
                
			}
			return ReturnCode.OK;
		}

        /// <summary>
        /// Same pattern one level deeper: the assembly record first, then every parameter it
        /// contains.
        /// </summary>
        internal ReturnCode InformAddParamAssembly(string strPortName, ParamAssembly oData, Publisher oPublisher = null)
        {
            ReturnCode rc;
            Link oLink = oData.oLink;

            // An assembly link leaves only the parameter position at 255, for example
            // {3,1,2,0,255}.
            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID == 255) || (oLink.uc4ParamAssemblyInstance == 255) || (oLink.uc5ParamID != 255))
            {
				return ReturnCode.InformationLinkInvalid;
			}
            InfoParamAssembly info = ConvertParamAssembly(oData);
            rc = Server.s_oPublisherList.AddInformation(InformationTyp.AddParamAssembly, strPortName, oLink, info, oPublisher);
            if (rc != ReturnCode.OK)
			{
				return rc;
			}
            foreach (Param oParam in oData.listParam)
            {
                rc = InformAddParam(strPortName, oParam, oPublisher);
                if (rc != ReturnCode.OK)
                    return rc;
			}
			return ReturnCode.OK;
		}

        /// <summary>
        /// Parameters are the leaf level, so no further records follow.
        /// </summary>
        internal ReturnCode InformAddParam(string strPortName, Param oParam, Publisher oPublisher = null)
        {
            InfoParam info = ConvertParam(oParam);
            Link oLink = oParam.oLink;
			// A parameter link must have all five positions set, and any 255 makes it invalid.
			if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID == 255) || (oLink.uc4ParamAssemblyInstance == 255) || (oLink.uc5ParamID == 255))
			{
				return ReturnCode.InformationLinkInvalid;
			}
            info = ConvertParam(oParam);
			return Server.s_oPublisherList.AddInformation(InformationTyp.AddParam, strPortName, oLink, info, oPublisher);
		}

        /// <summary>
        /// Sends only the value and its changed flag, not the full parameter description, and
        /// always passes a null publisher.
        /// </summary>
        internal ReturnCode InformParamChanged(string strPortName, Management.Model.Param oParam)
        {
            InfoParamValue info = new InfoParamValue();
            Link oLink = oParam.oLink;

            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID == 255) || (oLink.uc4ParamAssemblyInstance == 255) || (oLink.uc5ParamID == 255))
            {
                return ReturnCode.InformationLinkInvalid;
            }
            info.ulValue = oParam.ulValue;
            info.bChanged = oParam.bChanged;
            // The timestamp is the local time of this call, not of when the value changed on the
            // device.
            info.oDateTime = DateTime.Now;

            return Server.s_oPublisherList.AddInformation(InformationTyp.ParamChanged, strPortName, oLink, info, null);
        }

        /// <summary>
        /// Function codes are addressed to a sub-device, so the link is checked at sub-device
        /// depth.
        /// </summary>
        internal ReturnCode InformSendFunction(string strPortName, Link oLink, FC ucFC)
        {
            InfoSendFunction info = new InfoSendFunction();
            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID != 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
            {
                return ReturnCode.InformationLinkInvalid;
            }
            // The enum is narrowed to one byte for the record.
            info.ucFC = (byte)ucFC;
            info.oDateTime = DateTime.Now;
            return Server.s_oPublisherList.AddInformation(InformationTyp.SendFunction, strPortName, oLink, info, null);
        }
        #endregion

        #region DataLogger, ActualValues

        /// <summary>
        /// The link list is queued before any entries so that entries can be matched against it. A
        /// null entry list ends the method with OK once the list is queued.
        /// </summary>
        internal ReturnCode InformAddDatalogger(string strPortName, Link oLink, Management.Model.DataLogger oDataLogger, Publisher oPublisher = null)
        {
            ReturnCode rc;
            rc = InformAddLinkList(InformationTyp.AddDatalogger, strPortName, oLink, oDataLogger.listLink, oPublisher);
            if (rc != ReturnCode.OK)
            {
                return rc;
            }
            if (oDataLogger.listParamSetEntry == null)
            {
                return ReturnCode.OK;
            }
            foreach (Management.Model.ParamSetEntry oEntry in oDataLogger.listParamSetEntry)
            {
                rc = InformAddDataloggerEntry(strPortName, oLink, oEntry, oPublisher);
                if (rc != ReturnCode.OK)
                    return rc;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Mirrors InformAddDatalogger with the actual-value information types.
        /// </summary>
        internal ReturnCode InformAddActualValues(string strPortName, Link oLink, Management.Model.ActualValues oActualValues, Publisher oPublisher = null)
        {
            ReturnCode rc;
            rc = InformAddLinkList(InformationTyp.AddActualValues, strPortName, oLink, oActualValues.listLink, oPublisher);
            if (rc != ReturnCode.OK)
            {
                return rc;
            }
            if (oActualValues.listParamSetEntry == null)
            {
                return ReturnCode.OK;
            }
            foreach (Management.Model.ParamSetEntry oEntry in oActualValues.listParamSetEntry)
            {
                rc = InformAddActualValuesEntry(strPortName, oLink, oEntry, oPublisher);
                if (rc != ReturnCode.OK)
                    return rc;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Packs each referenced parameter link into its byte array form and sends them all as one
        /// record under the owning sub-device link.
        /// </summary>
        private ReturnCode InformAddLinkList(InformationTyp oTyp, string strPortName, Link oLink, List<Link> listLink, Publisher oPublisher)
        {
            InfoParamLinkList info = new InfoParamLinkList();

            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID != 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
            {
                return ReturnCode.InformationLinkInvalid;
            }
            // One inner array per link in list order, so an empty list yields a zero-length outer
            // array and the record is still queued.
            info.aucValue = new byte[listLink.Count][];
            int i = 0;
            foreach(Link oL in listLink)
            {
                info.aucValue[i++] = oL.GetArray();
            }
            return Server.s_oPublisherList.AddInformation(oTyp, strPortName, oLink, info, oPublisher);
        }



        /// <summary>
        /// Data-logger entries and actual-value entries share one payload layout and differ only in
        /// the information type passed on.
        /// </summary>
        internal ReturnCode InformAddDataloggerEntry(string strPortName, Link oLink, Management.Model.ParamSetEntry oEntry, Publisher oPublisher = null)
        {
            return InformAddValueList(InformationTyp.AddDataloggerEntry, strPortName, oLink, oEntry, oPublisher);
        }

        /// <summary>
        /// Carries only the link and a bare object as payload, skips the link check and always uses
        /// a null publisher.
        /// </summary>
        internal ReturnCode InformClearDataloggerEntrys(string strPortName, Link oLink)
        {
            return Server.s_oPublisherList.AddInformation(InformationTyp.ClearDataloggerEntrys, strPortName, oLink, new object(), null);
        }

        internal ReturnCode InformAddActualValuesEntry(string strPortName, Link oLink, Management.Model.ParamSetEntry oEntry, Publisher oPublisher = null)
        {
            return InformAddValueList(InformationTyp.AddActualValuesEntry, strPortName, oLink, oEntry, oPublisher);
        }

        /// <summary>
        /// Copies the entry's timestamp and value array into the record, and the entry itself must
        /// be non-null because it is read unchecked.
        /// </summary>
        private ReturnCode InformAddValueList(InformationTyp oTyp, string strPortName, Link oLink, Management.Model.ParamSetEntry oEntry, Publisher oPublisher)
        {
            InfoParamValueList info = new InfoParamValueList();

            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID != 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
            {
                return ReturnCode.InformationLinkInvalid;
            }

            info.oDateTime = oEntry.oDateTime;
            info.aulValue = oEntry.aulValue;
            return Server.s_oPublisherList.AddInformation(oTyp, strPortName, oLink, info, oPublisher);
        }

        #endregion

        #region SubDeviceRefresh, SubDeviceClearChanged, DeviceRefresh, DeviceUpToDate, Alive
        /// <summary>
        /// Refresh records close a sub-device's subtree and are also accepted on their own for an
        /// existing link.
        /// </summary>
        internal ReturnCode InformSubDeviceRefresh(string strPortName, Link oLink, Publisher oPublisher = null)
        {
            if ((oLink.uc1GroupSubDeviceID == 255) || (oLink.uc2SubDeviceInstance == 255) || (oLink.uc3GroupParamAssemblyID != 255) || (oLink.uc4ParamAssemblyInstance != 255) || (oLink.uc5ParamID != 255))
			{
				return ReturnCode.InformationLinkInvalid;
			}
			return Server.s_oPublisherList.AddInformation(InformationTyp.SubDeviceRefresh, strPortName, oLink, null, oPublisher);
		}

		/// <summary>
		/// Unlike the other sub-device methods, this one queues without validating the link.
		/// </summary>
		internal ReturnCode InformSubDeviceClearChanged(string strPortName, Link oLink, Publisher oPublisher = null)
		{
			return Server.s_oPublisherList.AddInformation(InformationTyp.SubDeviceClearChanged, strPortName, oLink, null, oPublisher);
		}

		/// <summary>
		/// Port-wide records carry neither link nor payload.
		/// </summary>
		internal ReturnCode InformDeviceRefresh(string strPortName, Publisher oPublisher = null)
		{
			return Server.s_oPublisherList.AddInformation(InformationTyp.DeviceRefresh, strPortName, null, null, oPublisher);
		}

		internal ReturnCode InformDeviceUpToDate(string strPortName, Publisher oPublisher = null)
		{
			return Server.s_oPublisherList.AddInformation(InformationTyp.DeviceUpToDate, strPortName, null, null, oPublisher);
		}

		/// <summary>
		/// Alive notices bypass the shared publisher list and go straight to the given publisher,
		/// and nothing is sent when it is null.
		/// </summary>
		internal void InformAlive(Publisher oPublisher)
		{
			if (oPublisher != null)
			{
				oPublisher.AddInformationAlive();
			}
		}

		#endregion

		#region Update

		/// <summary>
		/// Reports update progress as a SendOtherInfos record whose single data byte holds the
		/// percentage passed in.
		/// </summary>
		internal ReturnCode InformUpdateFirmware(string strPortName, ReturnCode oRC_Update, byte ucPercent, Publisher oPublisher = null)
		{
			ReturnCode rc;
			InfoOther info = new InfoOther();

			// A null or empty port name returns OK without queuing, so callers get no error when
			// no port is known.
			if ((strPortName == null) || (strPortName.Equals("")))
			{
				return ReturnCode.OK;
			}
			info.m_unInfoOtherTyp = (uint)InfoOtherTyp.UpdateFirmware;
			// The update's own result code travels inside the payload, separate from the code this
			// method returns for queuing.
			info.m_unReturnCode = (uint)oRC_Update;
			info.astrData = null;
			info.aucData = new byte[1];
			info.aucData[0] = ucPercent;
			rc = Server.s_oPublisherList.AddInformation(InformationTyp.SendOtherInfos, strPortName, null, info, oPublisher);
			if (rc != ReturnCode.OK)
			{
				return rc;
			}
			return ReturnCode.OK;
		}
        #endregion
    }
}
