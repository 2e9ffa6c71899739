/*
 * Polls one device over its port once per cycle and keeps the in-memory device model in step with
 * it. NextCycle first asks the device and each sub device which parts changed, and ORs the
 * reported bits into oDeviceChangeState and oSubDeviceChangeState. The structure, sub device and
 * parameter readers then act on those flags, clear them and send add, remove and change notices
 * through m_oInform. Only when all three readers succeed does the cycle report refresh or
 * up-to-date status and, for a non-virtual device, poll the data logger and the actual values.
 * Group and sub device replacements are made under m_oLockData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThyroServiceLibrary.Management.Model;
using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.HelperClass;

namespace ThyroServiceLibrary.Management
{
    /// <summary>
    /// Uses the telegram sending, model lookup and notification members of PortReadData
    /// (SendTelegram, GetParam, m_oDevice, m_oInform) and adds the per-cycle polling sequence on
    /// top of them.
    /// </summary>
    class PortReadCyclic : PortReadData
    {
        /// <summary>
        /// Set when a structure or property re-read changed the model. NextCycle sends one
        /// InformDeviceRefresh for it and then clears it, so several changes within one cycle
        /// produce a single notice.
        /// </summary>
        private bool m_bDeviceRefresh;

        public PortReadCyclic()
            : base()
        {
        }

        /// <summary>
        /// Runs one polling pass, and the caller repeats it. Change states are read first so that
        /// the readers in CheckDeviceChangeState act on this cycle's flags. If any reader fails,
        /// nothing else happens this cycle. The flags it left set are retried next time, because
        /// each reader clears its flags only after it succeeds.
        /// </summary>
        internal void NextCycle()
        {
            ReadDeviceChangeState();
            ReadSubDeviceChangeState();
            // The refresh notice, the up-to-date notice and the live reads below all require that
            // all three readers succeeded.
            if (CheckDeviceChangeState())
            {
                if (m_bDeviceRefresh)
                {
                    m_oInform.InformDeviceRefresh(m_strPortName, null);
                    m_bDeviceRefresh = false;
                }

                // Sent after every successful cycle in which no change flag remains, not only
                // after a cycle in which something changed.
                if (IsDeviceUpToDate())
                {
                    m_oInform.InformDeviceUpToDate(m_strPortName, null);
                }

                // Virtual devices skip the logger and actual value reads, which send telegrams for
                // live data.
                if (!bVirtual)
                {
                    ReadDataLogger();
                    ReadActualValues();
                }
            }
        }

        /// <summary>
        /// Reads the device-level change bits. Array.Find returns the default FC when the service
        /// is missing, so the comparison tests whether READ_CHANGE_STATE is in the device's
        /// function code list. When the service is missing or the telegram gets no reply, a device
        /// with no group sub devices is marked Struct, so ReadNewDevice re-reads its whole
        /// description. A device that has group sub devices keeps its flags unchanged.
        /// </summary>
        private void ReadDeviceChangeState()
        {
            Telegram oTelegram;
            Link oLink = new Link();

            // onyl if we know the service READ_CHANGE_STATE also use it (revision 0.01)
            if (Array.Find(m_oDevice.aoFC, e => e == FC.READ_CHANGE_STATE) != FC.READ_CHANGE_STATE)
            {
                // for ThyroMaster device we set it to structure changed so 
                // we read all structure and param
                if (m_oDevice.listGroupSubDevice.Count <= 0)
                {
                    m_oDevice.oDeviceChangeState |= ChangeState.Struct;
                }
                return;
            }

            oTelegram = new Telegram(FC.READ_CHANGE_STATE, oLink);

            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                // for ThyroMaster device we set it to structure changed so 
                // we read all structure and param
                if (m_oDevice.listGroupSubDevice.Count <= 0)
                {
                    m_oDevice.oDeviceChangeState |= ChangeState.Struct;
                }
                return;
            }

            // A non-OK status leaves the flags as they are. Unlike a missing reply, it never
            // forces a structure read.
            if (oTelegram.GetStatus() != ReturnCode.OK)
            {
                //ignore this error for those devices which does not support 
                //all revisions of profile 0.88
                return;
            }

            // data[0] is a bit mask of ChangeState values. It is ORed in, so flags still pending
            // from an earlier failed cycle are kept. The same bits are then passed to
            // ClearChangeState with the device-level link.
            byte[] data = oTelegram.GetDataIn();
            // if something has changed we have to update our structure
            if (data[0] != 0)
            {
                m_oDevice.oDeviceChangeState |= (ChangeState)data[0];
                ClearChangeState(oLink, (ChangeState)data[0]);
            }

        }

        /// <summary>
        /// Does the same per sub device, using a link that carries the group id and the instance. A
        /// sub device whose function code list lacks READ_CHANGE_STATE is skipped, so its flags
        /// change only through other paths. A missing reply or a non-OK status stops the rest of
        /// that group, but the next group is still queried with a fresh link.
        /// </summary>
        private void ReadSubDeviceChangeState()
        {
            Telegram oTelegram;
            Link oLink = new Link();

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                oLink = new Link();
                oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;

                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oLink.uc2SubDeviceInstance = oSD.ucInstance;

                    //only if we know the service READ_CHANGE_STATE
                    if (Array.Find(oSD.aoFC, e => e == FC.READ_CHANGE_STATE) != FC.READ_CHANGE_STATE)
                    {
                        //nothing to do
                        continue;
                    }

                    oTelegram = new Telegram(FC.READ_CHANGE_STATE, oLink);

                    oTelegram = SendTelegram(oTelegram);
                    if (oTelegram == null)
                    {
                        break;
                    }

                    if (oTelegram.GetStatus() != ReturnCode.OK)
                    {
                        break;
                    }

                    byte[] data = oTelegram.GetDataIn();
                    // if something has changed we have to update our structure
                    if (data[0] != 0)
                    {
                        oSD.oSubDeviceChangeState |= (ChangeState)data[0];
                        ClearChangeState(oLink, (ChangeState)data[0]);
                    }
                }

            }
        }

        /// <summary>
        /// ReadAllNewSubDevice walks m_oDevice's group list, which ReadNewDevice may have just
        /// replaced or merged. ReadNewParam reads values into the sub devices that the first two
        /// calls rebuilt. The &amp;&amp; operator skips the later calls as soon as one returns
        /// false.
        /// </summary>
        private Boolean CheckDeviceChangeState()
        {
            // the order of operations is important!
            // only if all operations are successful we continue!
            return ReadNewDevice() && ReadAllNewSubDevice() && ReadNewParam();
        }

        /// <summary>
        /// True only when the device has no Struct bit and no sub device has a Param, Struct or
        /// MinMax bit. Other bits, such as DataLogger and ClearChanged, do not count. A device with
        /// an empty group list and no Struct bit counts as up to date.
        /// </summary>
        private bool IsDeviceUpToDate()
        {
            if ((m_oDevice.oDeviceChangeState & ChangeState.Struct) != 0)
            {
                return false;
            }
            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    if (((oSD.oSubDeviceChangeState & ChangeState.Param) != 0) ||
                        ((oSD.oSubDeviceChangeState & ChangeState.Struct) != 0) ||
                        ((oSD.oSubDeviceChangeState & ChangeState.MinMax) != 0))
                    {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Does work only when the device Struct bit is set, and returns true otherwise. It reads
        /// the full device description and, if the device number differs from the stored one,
        /// replaces m_oDevice with the new description and sends remove and add notices. It then
        /// merges groups and sub devices by id and by instance: entries missing from the new read
        /// are removed, and entries missing from the model are added. It returns false only when
        /// the device read itself fails.
        /// </summary>
        private bool ReadNewDevice()
        {
            if ((m_oDevice.oDeviceChangeState & ChangeState.Struct) != 0)
            {
                lock (m_oLockData)
                {
                    Device oNewDevice = ReadDataDevice();
                    if (oNewDevice == null)
                    {
                        return false;
                    }

                    //check device id
                    bool bCheck = false;
                    // Device numbers match only when both arrays have the same length and equal
                    // bytes. A null stored number, meaning nothing was read yet, counts as a
                    // mismatch. Example: stored {1,2,3} against new {1,2,4} fails at index 2.
                    if ((m_oDevice.aucDeviceNumber != null) &&
                        (m_oDevice.aucDeviceNumber.Count() == oNewDevice.aucDeviceNumber.Count()))
                    {
                        bCheck = true;
                        for (int counter = 0; counter < m_oDevice.aucDeviceNumber.Count(); counter++)
                        {
                            if (m_oDevice.aucDeviceNumber[counter] != oNewDevice.aucDeviceNumber[counter])
                            {
                                bCheck = false;
                                break;
                            }
                        }
                    }

                    if (!bCheck)
                    {
                        lock (m_oLockData)
                        {
                            //remove old device (only if exist)
                            if (m_oDevice.aucDeviceNumber != null)
                            {
                                m_oInform.InformRemoveDevice(m_strPortName, null);
                            }
                            // After this replacement, m_oDevice and oNewDevice are the same
                            // object. The merge loops below therefore find every entry and add or
                            // remove nothing.
                            m_oDevice = oNewDevice;
                            m_oInform.InformAddDevice(m_strPortName, m_oDevice, null);
                        }
                    }

                    //firmware
                    if (oNewDevice.oFirmware != null)
                    {
                        if ((m_oDevice.oFirmware == null) ||
                            (!m_oDevice.oFirmware.Equals(oNewDevice.oFirmware)))
                        {
                            lock (m_oLockData)
                            {
                                m_oDevice.AddFirmware(oNewDevice.oFirmware);
                                m_oInform.InformAddFirmware(m_strPortName, oNewDevice.oFirmware, null);
                            }
                        }
                    }

                    //remove groupSubDevice
                    foreach (GroupSubDevice oOldGSD in m_oDevice.listGroupSubDevice)
                    {
                        // Groups are matched by ucGroupSubDeviceID only. A group present in both
                        // the model and the new read is kept, and its sub devices are merged
                        // below.
                        GroupSubDevice oGSD = oNewDevice.listGroupSubDevice.Find(e => e.ucGroupSubDeviceID.Equals(oOldGSD.ucGroupSubDeviceID));
                        if (oGSD == null)
                        {
                            lock (m_oLockData)
                            {
                                m_oDevice.RemoveGroupSubDevice(oOldGSD.oLink);
                                Link oTempLink = new Link();
                                oTempLink.uc1GroupSubDeviceID = oOldGSD.ucGroupSubDeviceID;
                                // The removal notice uses a link that carries only the group id.
                                m_oInform.InformRemoveGroupSubDevice(m_strPortName, oTempLink, null);
                            }
                        }
                    }

                    //add new GroupSubDevice
                    foreach (GroupSubDevice oNewGSD in oNewDevice.listGroupSubDevice)
                    {
                        GroupSubDevice oGSD = m_oDevice.listGroupSubDevice.Find
                                                (e => e.ucGroupSubDeviceID.Equals(oNewGSD.ucGroupSubDeviceID));

                        if (oGSD == null)
                        {
                            lock (m_oLockData)
                            {
                                m_oDevice.AddGroupSubDevice(oNewGSD);
                                Link oTempLink = new Link();
                                oTempLink.uc1GroupSubDeviceID = oNewGSD.ucGroupSubDeviceID;
                                m_oInform.InformAddGroupSubDevice(m_strPortName, oNewGSD, null);
                            }
                            // A newly added group is used as it is, so the sub device add loop
                            // below finds all of its entries already present.
                            oGSD = oNewGSD;
                        }
                        else
                        {
                            //remove SubDevice
                            foreach (SubDevice oOldSD in oGSD.listSubDevice)
                            {
                                // Sub devices are matched by ucInstance within their group.
                                SubDevice oSD = oNewGSD.listSubDevice.Find
                                                (e => e.ucInstance.Equals(oOldSD.ucInstance));

                                if (oSD == null)
                                {
                                    lock (m_oLockData)
                                    {
                                        oGSD.RemoveSubDevice(oOldSD.oLink);
                                        Link oTempLink = new Link();
                                        oTempLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;
                                        oTempLink.uc2SubDeviceInstance = oOldSD.ucInstance;
                                        m_oInform.InformRemoveSubDevice(m_strPortName, oTempLink, null);
                                    }
                                }
                            }
                        }
                        //add subdevice
                        foreach (SubDevice oNewSD in oNewGSD.listSubDevice)
                        {
                            SubDevice oSD = oGSD.listSubDevice.Find
                                            (e => e.ucInstance.Equals(oNewSD.ucInstance));

                            if (oSD == null)
                            {
                                lock (m_oLockData)
                                {
                                    // A sub device that is new to a known group is inserted here
                                    // without an add notice.
                                    oGSD.AddSubDevice(oNewSD);
                                    //we have to refresh the sub device!
                                    m_oDevice.oDeviceChangeState = ChangeState.Struct;
                                }
                            }
                        }
                    }

                    // Sets the device flags to None, so the structure is not read again until a
                    // later READ_CHANGE_STATE reply, or a missing service, sets Struct again.
                    m_oDevice.oDeviceChangeState = ChangeState.None;
                    m_bDeviceRefresh = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs ReadNewSubDevice for each group in order and stops at the first failure. Later
        /// groups keep their flags and are handled in the next cycle.
        /// </summary>
        private bool ReadAllNewSubDevice()
        {
            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                if (!ReadNewSubDevice(oGSD))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For each sub device flagged Struct or MinMax, reads its full description and compares
        /// the assembly group, assembly and parameter links level by level. If the layout differs,
        /// the old sub device is replaced by the new one. If the layout matches, values, limits and
        /// properties are copied into the existing Param objects, so those objects keep their
        /// identity.
        /// </summary>
        private bool ReadNewSubDevice(GroupSubDevice oGSD)
        {
            SubDevice oNewSD;

            Link oLink = new Link();
            // bRestart drives a rescan. Replacing a sub device changes oGSD.listSubDevice, which
            // the foreach is enumerating, so the loop breaks and starts over. The while loop ends
            // once a full pass replaces nothing.
            bool bRestart = true;
            bool bParamOnly = false;
            // this has to be set
            oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;
            while (bRestart)
            {
                bRestart = false;

                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oLink.uc2SubDeviceInstance = oSD.ucInstance;

                    if (((oSD.oSubDeviceChangeState & ChangeState.Struct) != 0) ||
                        ((oSD.oSubDeviceChangeState & ChangeState.MinMax) != 0))
                    {
                        lock (m_oLockData)
                        {
                            Boolean bChanged = false;

                            // A failed read returns false at once. This sub device's flags stay
                            // set, so the next cycle tries again.
                            oNewSD = ReadDataSubDevice(oLink);
                            if (oNewSD == null)
                            {
                                return false;
                            }

                            //remove sub device if the structure has changed
                            if (oSD.listGroupParamAssembly.Count != oNewSD.listGroupParamAssembly.Count)
                            {
                                bChanged = true;
                            }
                            else
                            {
                                for (int counter1 = 0; counter1 < oSD.listGroupParamAssembly.Count; counter1++)
                                {
                                    GroupParamAssembly oGPA = oSD.listGroupParamAssembly[counter1];
                                    GroupParamAssembly oNewGPA = oNewSD.listGroupParamAssembly[counter1];
                                    if ((!oGPA.oLink.Equals(oNewGPA.oLink)) ||
                                        (oGPA.listParamAssembly.Count != oNewGPA.listParamAssembly.Count))
                                    {
                                        bChanged = true;
                                    }
                                    else
                                    {
                                        for (int counter2 = 0; counter2 < oGPA.listParamAssembly.Count; counter2++)
                                        {
                                            ParamAssembly oPA = oGPA.listParamAssembly[counter2];
                                            ParamAssembly oNewPA = oNewGPA.listParamAssembly[counter2];
                                            if ((!oPA.oLink.Equals(oNewPA.oLink)) ||
                                                (oPA.listParam.Count != oNewPA.listParam.Count))
                                            {
                                                bChanged = true;
                                            }
                                            else
                                            {
                                                for (int counter3 = 0; counter3 < oPA.listParam.Count; counter3++)
                                                {
                                                    Param oParam = oPA.listParam[counter3];
                                                    Param oNewParam = oNewPA.listParam[counter3];
                                                    // At this depth only the links are compared. Values,
                                                    // limits and properties are handled by the in-place
                                                    // update below.
                                                    if (!oParam.oLink.Equals(oNewParam.oLink))
                                                    {
                                                        bChanged = true;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                            if (bChanged)
                            {

                                //check if the rtc device 0 is in the list and is utc and the rtc value is wrong correct it
                                CheckRTC(oNewSD, oLink);

                                // The old entry is removed before the new one is added. The logger
                                // and actual value tables are built on the new sub device before
                                // InformAddSubDevice, so the announced sub device already carries
                                // them.
                                oGSD.RemoveSubDevice(oSD.oLink);

                                // we don' have to inform about removing a SD without any params (reserved SD)
                                if ((oSD.aoFC.Count() > 0) && (oSD.aucDeviceNumber.Count() > 0))
                                {
                                    m_oInform.InformRemoveSubDevice(m_strPortName, oSD.oLink, null);
                                }

                                oGSD.AddSubDevice(oNewSD);

                                GenerateDataLoggerLinkList(oNewSD);
                                GenerateActualValuesLinkList(oNewSD);

                                m_oInform.InformAddSubDevice(m_strPortName, oNewSD, null);
                                bRestart = true;
                            }
                            else
                            {
                                // we have the same structure only update all the params, name/default/min/max/unit...
                                for (int counter1 = 0; counter1 < oSD.listGroupParamAssembly.Count; counter1++)
                                {
                                    GroupParamAssembly oGPA = oSD.listGroupParamAssembly[counter1];
                                    GroupParamAssembly oNewGPA = oNewSD.listGroupParamAssembly[counter1];
                                    for (int counter2 = 0; counter2 < oGPA.listParamAssembly.Count; counter2++)
                                    {
                                        ParamAssembly oPA = oGPA.listParamAssembly[counter2];
                                        ParamAssembly oNewPA = oNewGPA.listParamAssembly[counter2];
                                        for (int counter3 = 0; counter3 < oPA.listParam.Count; counter3++)
                                        {
                                            Param oParam = oPA.listParam[counter3];
                                            Param oNewParam = oNewPA.listParam[counter3];
                                            if ((oParam.oProperty.ulProperty != oNewParam.oProperty.ulProperty)
                                                || (oParam.ulDefault != oNewParam.ulDefault)
                                                || (oParam.ulMin != oNewParam.ulMin)
                                                || (oParam.ulMax != oNewParam.ulMax)
                                                )
                                            {
                                                //we need a flag to check after this whole procedure for inform device refresh
                                                if (oParam.oProperty.ulProperty != oNewParam.oProperty.ulProperty)
                                                {
                                                    bParamOnly = true;
                                                }

                                                oParam.AllChanged(oNewParam.ulValue,
                                                                  oNewParam.ulMin,
                                                                  oNewParam.ulMax,
                                                                  oNewParam.ulDefault,
                                                                  oNewParam.oProperty.ulProperty);
                                                m_oInform.InformAddParam(m_strPortName, oParam, null);
                                            }
                                            else if (oParam.ulValue != oNewParam.ulValue)
                                            {
                                                oParam.ValueChanged(oNewParam.ulValue, true);
                                                m_oInform.InformParamChanged(m_strPortName, oParam);
                                            }
                                        }
                                    }
                                }

                                //generate new action value group (this can have changed too)
                                GenerateActualValuesLinkList(oNewSD);
                                // The table built for oNewSD is compared with the old one by link
                                // count only. Example: 4 links before and 5 now, so the old sub
                                // device takes the new table and it is announced. Equal counts
                                // keep the old table.
                                if (oNewSD.oActualValues.listLink.Count != oSD.oActualValues.listLink.Count)
                                {
                                    oSD.AddActualValues(oNewSD.oActualValues);
                                    m_oInform.InformAddActualValues(m_strPortName, oLink, oSD.oActualValues, null);
                                }


                                //all done so we can clear the param, struct, minmax change flag
                                oSD.oSubDeviceChangeState &= ~ChangeState.Struct;
                                oSD.oSubDeviceChangeState &= ~ChangeState.MinMax;
                                oSD.oSubDeviceChangeState &= ~ChangeState.Param;
                            }

                        }
                        // A replacement ends this foreach, and the while loop then rescans the
                        // group from the start.
                        if (bRestart)
                        {
                            m_bDeviceRefresh = true;
                            break;
                        }
                        // bParamOnly is reset for each sub device. It can only switch the refresh
                        // flag on, never off.
                        if (bParamOnly)
                        {
                            bParamOnly = false;
                            m_bDeviceRefresh = true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For each sub device with the Param bit, reads every assembly's values through
        /// ReadParamAssemblyValue. The whole pass stops at the first failure and leaves Param set.
        /// After success, Param is cleared and a sub device level notice is sent. Its link holds
        /// 255 in the assembly group and assembly instance fields.
        /// </summary>
        private bool ReadNewParam()
        {
            Link oLink;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                oLink = new Link();
                oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;

                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    // bClearChanged is true when the ClearChanged bit is absent. In that case
                    // values are read with true as the third argument and a refresh notice
                    // follows. When the bit is present, it is cleared and a clear-changed notice
                    // is sent instead.
                    Boolean bClearChanged = ((oSD.oSubDeviceChangeState & ChangeState.ClearChanged) == 0);

                    oLink.uc2SubDeviceInstance = oSD.ucInstance;

                    if ((oSD.oSubDeviceChangeState & ChangeState.Param) != 0)
                    {
                        foreach (GroupParamAssembly oGPA in oSD.listGroupParamAssembly)
                        {
                            foreach (ParamAssembly oPA in oGPA.listParamAssembly)
                            {
                                if (!ReadParamAssemblyValue(oPA, true, bClearChanged))
                                {
                                    return false;
                                }
                            }
                        }

                        //clear the param change flag
                        oLink.uc3GroupParamAssemblyID = 255;
                        oLink.uc4ParamAssemblyInstance = 255;

                        oSD.oSubDeviceChangeState &= ~ChangeState.Param;

                        if (bClearChanged)
                        {
                            m_oInform.InformSubDeviceRefresh(m_strPortName, oLink, null);
                        }
                        else
                        {
                            oSD.oSubDeviceChangeState &= ~ChangeState.ClearChanged;
                            m_oInform.InformSubDeviceClearChanged(m_strPortName, oLink, null);
                        }

                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Builds the data logger table once per sub device. Nothing happens if a logger already
        /// exists or if the assembly at group 0xC0, instance 0 is absent. Each param of that
        /// assembly gets its own link. Param 0 is the entry counter, and the first entry is chosen
        /// so that at most the last 64 entries are read. Example: counter 100 gives next 37 and max
        /// 100, so entries 37 to 100 are read. Counter 10 gives entries 0 to 10.
        /// </summary>
        private void GenerateDataLoggerLinkList(SubDevice oSD)
        {
            Link oLink = new Link {uc1GroupSubDeviceID = oSD.oLink.uc1GroupSubDeviceID,
                    uc2SubDeviceInstance = oSD.oLink.uc2SubDeviceInstance
                };
            oLink.uc3GroupParamAssemblyID = 0xC0;
            oLink.uc4ParamAssemblyInstance = 0;
            if (oSD.oDataLogger == null)
            {
                ParamAssembly oPA = GetParamAssembly(oLink);

                //only if the telegram data logger exists
                if (oPA != null)
                {
                    List<Link> listLink = new List<Link>();
                    foreach (Param oParam in oPA.listParam)
                    {
                        oLink.uc5ParamID = oParam.ucParamID;
                        // A new Link is built for each entry because oLink itself keeps changing
                        // inside this loop.
                        listLink.Add(new Link(oLink));
                    }

                    oLink.uc5ParamID = 0;
                    Param oLogCountParam = GetParam(oLink);

                    DataLogger oDataLogger;

                    if (oLogCountParam != null)
                    {
                        oDataLogger = new DataLogger(listLink);

                        if (oLogCountParam.ulValue < 63)
                        {
                            oDataLogger.ulNextEntryNo = 0;
                        }
                        else
                        {
                            oDataLogger.ulNextEntryNo = oLogCountParam.ulValue - 63;
                        }
                        oDataLogger.ulMaxEntryNo = oLogCountParam.ulValue;
                    }
                    else
                    {
                        // Without a counter param, the logger is created with no link list.
                        oDataLogger = new DataLogger(null);
                    }
                    oSD.AddDataLogger(oDataLogger);
                }
            }
        }

        /// <summary>
        /// For each sub device with an existing logger, refreshes the counter when the DataLogger
        /// bit is set or ulMaxEntryNo is still UInt64.MaxValue. It then reads entries from
        /// ulNextEntryNo up to ulMaxEntryNo.
        /// </summary>
        private void ReadDataLogger()
        {
            Link oLink;
            Link oLinkLogCount;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                oLink = new Link();
                oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;

                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oLink.uc2SubDeviceInstance = oSD.ucInstance;

                    oLinkLogCount = new Link(oLink);
                    oLinkLogCount.uc3GroupParamAssemblyID = 0xC0;
                    oLinkLogCount.uc4ParamAssemblyInstance = 0;

                    if ((oSD.oDataLogger != null) && (oSD.oDataLogger.bExist))
                    {
                        //read actual log counter
                        oLinkLogCount.uc5ParamID = 0;

                        if (((oSD.oSubDeviceChangeState & ChangeState.DataLogger) != 0)
                            || (oSD.oDataLogger.ulMaxEntryNo == UInt64.MaxValue))
                        {
                            if (!ReadDataLoggerCounter(oLinkLogCount))
                            {
                                // A failed counter read leaves the DataLogger bit set and skips
                                // the remaining sub devices of this group.
                                break;
                            }

                            oSD.oSubDeviceChangeState &= ~ChangeState.DataLogger;
                        }

                        oLinkLogCount.uc5ParamID = 0;
                        // Takes the cached counter param. When the counter was not read again in
                        // this cycle, this is the value stored by an earlier ReadDataLoggerCounter
                        // call.
                        ulong ulEntryCount = GetParam(oLinkLogCount).ulValue;


                        // The maximum only grows here, or is set for the first time when it still
                        // holds the UInt64.MaxValue marker.
                        if ((oSD.oDataLogger.ulMaxEntryNo < ulEntryCount) || (oSD.oDataLogger.ulMaxEntryNo == UInt64.MaxValue))
                        {
                            oSD.oDataLogger.ulMaxEntryNo = ulEntryCount;
                        }

                        // The loop ends when ulNextEntryNo passes ulMaxEntryNo or an entry read
                        // fails. The jump keeps the window at 64 entries. Example: next 37 and max
                        // 200 give a gap of 163, so next becomes 137 and entries 137 to 200 are
                        // read.
                        while (oSD.oDataLogger.ulNextEntryNo <= oSD.oDataLogger.ulMaxEntryNo)
                        {
                            if ((oSD.oDataLogger.ulMaxEntryNo - oSD.oDataLogger.ulNextEntryNo) >= 64)
                            {
                                oSD.oDataLogger.ulNextEntryNo = oSD.oDataLogger.ulMaxEntryNo - 63;
                            }

                            if (!ReadDataLoggerEntry(oSD))
                            {
                                break;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Reads param 0 of the logger assembly with READ_PAR_VALUE_ONE and accepts only a 4-byte
        /// reply. A missing reply, a non-OK status, null data or any other length returns false and
        /// leaves the cached counter unchanged.
        /// </summary>
        private bool ReadDataLoggerCounter(Link oLink)
        {
            Telegram oTelegram;
            byte[] data;

            oTelegram = new Telegram(FC.READ_PAR_VALUE_ONE, oLink);
            oTelegram = SendTelegram(oTelegram);

            if (oTelegram == null)
            {
                return false;
            }

            if (oTelegram.GetStatus() != ReturnCode.OK)
            {
                return false;
            }

            //check dynamic data length

            //test and set
            data = oTelegram.GetDataIn();
            if (data == null)
            {
                return false;
            }

            if (data.Length != 4)
            {
                return false;
            }

            oLink.uc5ParamID = 0;
            ulong ulValue = Helper.GetIntFromArray(data, 0);
            GetParam(oLink).ValueChanged(ulValue, false);

            return true;
        }


        /// <summary>
        /// Builds, once, a flat list of links for every param that is an actual value and not
        /// internal, plus one telegram descriptor per assembly that holds such params. nDataSetPos
        /// is where the assembly's values start in the flat list. listPos holds their positions
        /// inside the assembly. Example: assembly A with actual values at positions 1 and 3, then B
        /// with one at position 0. A gets nDataSetPos 0, B gets 2, and B's link names its single
        /// param.
        /// </summary>
        private void GenerateActualValuesLinkList(SubDevice oSD)
        {
            Link oLink;
            Link oLink2;

            //fill the link list (if empty)
            //we assume that the action value group oesn't change

            oLink2 = new Link();
            oLink2.uc1GroupSubDeviceID = oSD.oLink.uc1GroupSubDeviceID;
            oLink2.uc2SubDeviceInstance = oSD.oLink.uc2SubDeviceInstance;

            if (oSD.oActualValues == null)
            {
                oLink = new Link(oLink2);
                List<Link> listTempLink = new List<Link>();
                List<ActualValuesTelegram> listATelegram = new List<ActualValuesTelegram>();
                foreach (GroupParamAssembly oGPA in oSD.listGroupParamAssembly)
                {
                    oLink.uc3GroupParamAssemblyID = oGPA.ucGroupParamAssemblyID;
                    foreach (ParamAssembly oPA in oGPA.listParamAssembly)
                    {
                        oLink.uc4ParamAssemblyInstance = oPA.ucInstance;
                        //set param to 255
                        oLink.uc5ParamID = 0xFF;

                        ActualValuesTelegram oAVT = new ActualValuesTelegram();
                        oAVT.oLink = new Link(oLink);
                        oAVT.listPos = new List<int>();
                        oAVT.nDataSetPos = listTempLink.Count;

                        //only if it is an action value, otherwise the param id is not correct and the action function don't exist
                        for (int counter = 0; counter < oPA.listParam.Count; counter++)
                        {
                            //check if param is actual value and there is no function to read it
                            Param oParam = oPA.listParam[counter];
                            if (oParam.oProperty.bActualValue && (!oParam.oProperty.bInternal))
                            {
                                oAVT.listPos.Add(counter);

                                oLink.uc5ParamID = oParam.ucParamID;
                                listTempLink.Add(new Link(oLink));
                            }
                        }
                        // This count is checked later against the record count in the group reply.
                        oAVT.unAssemblyParamCount = oPA.listParam.Count;
                        //only if one of the telegrams have a action value function we have to use the actual value!
                        if (oAVT.listPos.Count > 0)
                        {
                            //if there is only one element update the link
                            if (oAVT.listPos.Count == 1)
                            {
                                oAVT.oLink.uc5ParamID = oLink.uc5ParamID;
                            }

                            listATelegram.Add(oAVT);
                        }
                    }
                }

                ActualValues oAV = new ActualValues(listTempLink, listATelegram);
                oSD.AddActualValues(oAV);
            }
        }

        /// <summary>
        /// For each sub device with a table, fills one value array indexed like the flat link list.
        /// It uses ReadAV for single-param descriptors and ReadAVGroup for the others. Any failed
        /// read abandons that sub device's sample. A full success stores the sample with the
        /// current local time and announces it under the lock. The method returns true in every
        /// case.
        /// </summary>
        private bool ReadActualValues()
        {
            Link oLink;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                oLink = new Link();
                oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oLink.uc2SubDeviceInstance = oSD.ucInstance;
                    if (oSD.oActualValues != null)
                    {
                        Boolean bAVR = false;
                        ulong[] aulValues = new ulong[oSD.oActualValues.listLink.Count];
                        foreach (ActualValuesTelegram oAVT in oSD.oActualValues.listTelegram)
                        {
                            //read log data every time so the log data are in right on the screen
                            ReadDataLogger();

                            //NOTE one single action values can be the same in many telegrams (eg trapezoid factn 1 is zero in every telegram)
                            //we have to check if a telegram has a non-zero value for this action value and write this into the cyclic data
                            if (oAVT.listPos.Count == 1)
                            {
                                bAVR = ReadAV(aulValues, oAVT);
                            }
                            else
                            {
                                bAVR = ReadAVGroup(aulValues, oAVT);
                            }
                            if (bAVR == false)
                            {
                                break;
                            }
                        }

                        // A sub device whose descriptor list is empty leaves bAVR false, so no
                        // entry is stored for it.
                        if (bAVR)
                        {
                            ParamSetEntry oParamSetEntry = new ParamSetEntry(DateTime.Now, aulValues);

                            lock (m_oLockData)
                            {
                                oSD.AddActualValuesEntry(oParamSetEntry);
                                m_oInform.InformAddActualValuesEntry(m_strPortName, oLink, oParamSetEntry, null);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads one param with READ_PAR_VALUE_ONE, accepts only a 4-byte reply and writes its
        /// value into the slot at nDataSetPos.
        /// </summary>
        internal Boolean ReadAV(ulong[] aulValues, ActualValuesTelegram oAVT)
        {
            byte[] data;
            Telegram oTelegram;

            oTelegram = new Telegram(FC.READ_PAR_VALUE_ONE, oAVT.oLink);
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                return false;
            }

            if (oTelegram.GetStatus() != ReturnCode.OK)
            {
                return false;
            }


            //check dynamic data length

            //test and set
            data = oTelegram.GetDataIn();
            if (data == null)
            {
                return false;
            }

            if (data.Length != 4)
            {
                return false;
            }


            //assign actual values too
            //an assembly can have one param only. this means there is no metaset with pos values.
            //so we take the value a assign it to the right segment!
            foreach (int nPos in oAVT.listPos)
            {
                ulong ulIntValue = Helper.GetIntFromArray(data, 0);

                aulValues[oAVT.nDataSetPos] = ulIntValue;
            }
            return true;
        }

        /// <summary>
        /// Reads the whole assembly with READ_PAR_VALUE_ALL. The reply starts with a count byte
        /// followed by that many 5-byte records, so its length must be 1 + 5 × count, and the count
        /// must equal the assembly's param count. For position nPos the value is read at offset 2 +
        /// 5 × nPos, skipping the first byte of the record. Example: count 3 needs 16 bytes, and
        /// position 2 is read at offset 12 and stored at nDataSetPos plus its index in listPos.
        /// </summary>
        internal Boolean ReadAVGroup(ulong[] aulValues, ActualValuesTelegram oAVT)
        {
            byte[] data;
            Telegram oTelegram;
            int pos, nsize = 0;
            ulong ulValue;

            oTelegram = new Telegram(FC.READ_PAR_VALUE_ALL, oAVT.oLink);
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                return false;
            }

            if (oTelegram.GetStatus() != ReturnCode.OK)
            {
                return false;
            }


            //check dynamic data length

            //test and set
            data = oTelegram.GetDataIn();
            if (data == null)
            {
                return false;
            }

            if (data.Length < 1)
            {
                return false;
            }



            //first is the size of the meta set
            pos = 0;
            nsize = (data[pos++]);

            if (data.Length != (1 + (nsize * 5)))
            {
                return false;
            }

            if (oAVT.unAssemblyParamCount != nsize)
            {
                return false;
            }

            //assign actual values too
            int count = 0;
            foreach (int nPos in oAVT.listPos)
            {
                ulValue = Helper.GetIntFromArray(data, pos + 1 + 5 * nPos);
                aulValues[oAVT.nDataSetPos + count] = ulValue;
                count++;
            }
            return true;
        }

        /// <summary>
        /// Looks up the param named by the link text, using the group and instance of the sub
        /// device just read. If the param exists and its unit is TIME_UTC, its value is compared
        /// with the current Unix time in seconds. When it is more than 5 seconds off, the current
        /// time is written to the device and the cached value is updated. Returns false only when
        /// that write gets no reply or a non-OK status.
        /// </summary>
        private Boolean CheckRTC(SubDevice oSubDevice, Link oLink)
        {
            Link oNewLink = new Link("0_0_1_0_5");

            oNewLink.uc1GroupSubDeviceID = oLink.uc1GroupSubDeviceID;
            oNewLink.uc2SubDeviceInstance = oLink.uc2SubDeviceInstance;

            Param oParam = oSubDevice.GetParam(oNewLink);

            if (oParam == null)
            {
                return true;
            }

            if (oParam.oProperty.oUnit != PropertyUnit.TIME_UTC)
            {
                return true;
            }

            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            uint unNow;

            unNow = (uint)(DateTime.UtcNow - time).TotalSeconds;

            //the time must be within 5 seconds
            if ((oParam.ulValue < (unNow - 5)) || (oParam.ulValue > (unNow + 5)))
            {
                byte[] data = Helper.GetArrayFromInt(unNow);
                Telegram oTelegram = new Telegram(FC.WRITE_PAR_VALUE_ONE,
                    oNewLink,
                    (UInt16)data.Length, data);

                oTelegram = SendTelegram(oTelegram);
                if (oTelegram == null)
                {
                    return false;
                }

                if (oTelegram.GetStatus() != ReturnCode.OK)
                {
                    return false;
                }

                oParam.ValueChanged(unNow, false);
            }

            return true;
        }

    }

}
