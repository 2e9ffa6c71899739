/*
 * Copies a node of the device parameter tree into a static clipboard and later checks or writes it
 * onto a matching node of the same type. The tree levels are Device, GroupSubDevice, SubDevice,
 * GroupParamAssembly, ParamAssembly and Param. Copy stores a clone. PasteItemTo, CheckPasteItemTo,
 * CheckTransmitTo and TransmitTo each reset the shared static flags and error list, then descend
 * through the private CheckTransmitTo* methods, which either only validate (s_bCheck true) or
 * write differing values through ModelAccess (s_bCheck false). Because those helpers read the
 * flags instead of taking parameters, every public entry point must set all flags first, and all
 * of them run under one lock.
 */
using System;
using System.Collections.Generic;
using ThyroWCFLibrary.ExternalController;
using ThyroWCFLibrary.Model;

namespace ThyroWCFLibrary.HelperClass
{
    static class CopyAndPasteModel
    {
        /// <summary>
        /// Guards the clipboard, the mode flags and the error list. C# locks are reentrant, so
        /// nested calls such as Copy into GetCopy or CheckPasteItemTo into GetLink and
        /// CheckTransmitTo do not deadlock.
        /// </summary>
        private static object s_oLock = new object();

        /// <summary>
        /// Clipboard holding the clone made by the last Copy, or null after a failed Copy.
        /// </summary>
        private static object s_oObject = null;
        /// <summary>
        /// True means the recursive walk only validates. False means CheckTransmitToP writes
        /// differing values.
        /// </summary>
        private static bool s_bCheck = true;
        /// <summary>
        /// When true, the destination is treated as a file. CheckSameHardware then stops after the
        /// first parameter comparison, and CheckTransmitToP writes only parameters that are neither
        /// NotFromDevice nor ActualValue.
        /// </summary>
        private static bool s_bTypeFile = false;
        /// <summary>
        /// When true, CheckTransmitToP compares against and writes the source's ulDefault instead
        /// of its ulValue.
        /// </summary>
        private static bool s_bDefaultValues = false;
        /// <summary>
        /// Calibration mode for writes to hardware. A parameter is written only when its
        /// bNotFromDevice flag equals this value.
        /// </summary>
        private static bool s_bCal = false;
        /// <summary>
        /// Replaced with a new list by each public entry point, so callers read it right after a
        /// call to see that call's problems.
        /// </summary>
        public static List<TransmitToError> s_listTransmitToError = new List<TransmitToError>();

        /// <summary>
        /// Returns OK when something was copied, otherwise UNKNOWN with the clipboard left empty.
        /// </summary>
        public static ReturnCode Copy(string strLocation, Link oLink)
        {
            ReturnCode oReturnCode = ReturnCode.OK;

            lock (s_oLock)
            {
                // Clearing first means a failed lookup leaves no stale object that a later paste
                // could write.
                s_oObject = null;

                s_oObject = GetCopy(strLocation, oLink);
                if (s_oObject == null)
                {
                    oReturnCode = ReturnCode.UNKNOWN;
                }
            }

            return oReturnCode;
        }

        /// <summary>
        /// Picks the deepest level whose link component is not 255, so 255 marks an unset level.
        /// For example, uc5ParamID = 255 and uc4ParamAssemblyInstance = 2 yield a ParamAssembly
        /// clone. If all five components are 255, the whole Device at the location is cloned.
        /// Returns null when the lookup finds nothing.
        /// </summary>
        public static object GetCopy(string strLocation, Link oLink)
        {
            lock (s_oLock)
            {
                object oObject = null;

                if (oLink.uc5ParamID != 255)
                {
                    Param oParam = AllData.m_oLocationList.GetParam(strLocation, oLink);
                    if (oParam != null)
                        oObject = ObjectClone.Clone<Param>(oParam);
                    return oObject;
                }

                if (oLink.uc4ParamAssemblyInstance != 255)
                {
                    ParamAssembly oParamAssembly = AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
                    if (oParamAssembly != null)
                        oObject = ObjectClone.Clone<ParamAssembly>(oParamAssembly);
                    return oObject;
                }

                if (oLink.uc3GroupParamAssemblyID != 255)
                {
                    GroupParamAssembly oGroupParamAssembly = AllData.m_oLocationList.GetGroupParamAssembly(strLocation, oLink);
                    if (oGroupParamAssembly != null)
                        oObject = ObjectClone.Clone<GroupParamAssembly>(oGroupParamAssembly);
                    return oObject;
                }

                if (oLink.uc2SubDeviceInstance != 255)
                {
                    SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
                    if (oSubDevice != null)
                        oObject = ObjectClone.Clone<SubDevice>(oSubDevice);
                    return oObject;
                }

                if (oLink.uc1GroupSubDeviceID != 255)
                {
                    GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
                    if (oGroupSubDevice != null)
                        oObject = ObjectClone.Clone<GroupSubDevice>(oGroupSubDevice);
                    return oObject;
                }

                Device oDevice = AllData.m_oLocationList.GetDevice(strLocation);
                if (oDevice != null)
                    oObject = ObjectClone.Clone<Device>(oDevice);

                return oObject;
            }
        }

        /// <summary>
        /// Writes the clipboard onto the node at strLocation and oLink. Each early failure is both
        /// recorded in s_listTransmitToError and returned. bCal is passed through s_bCal to choose
        /// between calibration and device parameters.
        /// </summary>
        public static ReturnCode PasteItemTo(string strLocation, Link oLink, bool bCal = false)
        {
            lock (s_oLock)
            {
                // Sets write mode for the whole recursion. s_bTypeFile false means the target is
                // hardware, so the same-hardware checks apply.
                s_bCheck = false;
                s_bTypeFile = false;
                s_bDefaultValues = false;
                s_bCal = bCal;
                s_listTransmitToError = new List<TransmitToError>();

                if (s_oObject == null)
                {
                    return ReturnCode.UNKNOWN;
                }
                if (strLocation == null || strLocation == "")
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_Location, new Link(), "", ""));
                    return ReturnCode.Unknown_Location;
                }
                if (oLink == null)
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.Link, new Link(), "", ""));
                    return ReturnCode.Link;
                }
                // The link must address the same tree level as the clipboard object, for example a
                // Param link for a copied Param.
                if (s_oObject.GetType() != oLink.GetLinkType())
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.NotSame_Type, new Link(), "", ""));
                    return ReturnCode.NotSame_Type;
                }

                // Looks up the live target at the same location and link, then hands the clipboard
                // object and the target to the matching level's walker.
                switch (s_oObject.GetType().Name)
                {
                    case "Device":
                        Device oDevice = AllData.m_oLocationList.GetDevice(strLocation);
                        if (oDevice == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_Device, new Link(), "", ""));
                            return ReturnCode.Unknown_Device;
                        }
                        // For a Device, the target is fetched by location alone. The link only had
                        // to pass the type check above.
                        return CheckTransmitToD((Device)s_oObject, oDevice);
                    case "GroupSubDevice":
                        GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
                        if (oGroupSubDevice == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_GroupSubDevice, new Link(), "", ""));
                            return ReturnCode.Unknown_GroupSubDevice;
                        }
                        return CheckTransmitToGSD((GroupSubDevice)s_oObject, oGroupSubDevice);
                    case "SubDevice":
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
                        if (oSubDevice == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_SubDevice, new Link(), "", ""));
                            return ReturnCode.Unknown_SubDevice;
                        }
                        return CheckTransmitToSD((SubDevice)s_oObject, oSubDevice);
                    case "GroupParamAssembly":
                        GroupParamAssembly oGroupParamAssembly = AllData.m_oLocationList.GetGroupParamAssembly(strLocation, oLink);
                        if (oGroupParamAssembly == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_GroupParamAssembly, new Link(), "", ""));
                            return ReturnCode.Unknown_GroupParamAssembly;
                        }
                        return CheckTransmitToGPA((GroupParamAssembly)s_oObject, oGroupParamAssembly);
                    case "ParamAssembly":
                        ParamAssembly oParamAssembly = AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
                        if (oParamAssembly == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_ParamAssembly, new Link(), "", ""));
                            return ReturnCode.Unknown_ParamAssembly;
                        }
                        return CheckTransmitToPA((ParamAssembly)s_oObject, oParamAssembly);
                    case "Param":
                        Param oParam = AllData.m_oLocationList.GetParam(strLocation, oLink);
                        if (oParam == null)
                        {
                            s_listTransmitToError.Add(new TransmitToError(ReturnCode.Unknown_Param, new Link(), "", ""));
                            return ReturnCode.Unknown_Param;
                        }
                        return CheckTransmitToP((Param)s_oObject, oParam);
                }//switch (s_oObject.GetType().Name)
            }

            s_listTransmitToError.Add(new TransmitToError(ReturnCode.ParamPW_Different, new Link(), "", ""));
            return ReturnCode.ParamPW_Different;
        }

        /// <summary>
        /// Builds a copy of the clipboard object's own link, so callers can compare the copied path
        /// with a target path. Returns null when nothing is copied.
        /// </summary>
        public static Link GetLink()
        {
            Link oLink = new Link();

            if (s_oObject == null)
            {
                return null;
            }

            lock (s_oLock)
            {
                switch (s_oObject.GetType().Name)
                {
                    case "GroupSubDevice":
                        GroupSubDevice oGSD = (GroupSubDevice)s_oObject;
                        oLink = new Link(oGSD.oLink);
                        break;
                    case "SubDevice":
                        SubDevice oSD = (SubDevice)s_oObject;
                        oLink = new Link(oSD.oLink);
                        break;
                    case "GroupParamAssembly":
                        GroupParamAssembly oGPA = (GroupParamAssembly)s_oObject;
                        oLink = new Link(oGPA.oLink);
                        break;
                    case "ParamAssembly":
                        ParamAssembly oPA = (ParamAssembly)s_oObject;
                        oLink = new Link(oPA.oLink);
                        break;
                    case "Param":
                        Param oP = (Param)s_oObject;
                        oLink = new Link(oP.oLink);
                        break;
                }
            }
            return oLink;
        }

        /// <summary>
        /// Dry run of PasteItemTo. It returns a code without writing anything. Unlike PasteItemTo,
        /// its early failures are returned but not recorded in the error list.
        /// </summary>
        public static ReturnCode CheckPasteItemTo(string strLocation, Link oLink)
        {
            lock (s_oLock)
            {
                s_bCheck = true;
                s_bTypeFile = false;
                s_bDefaultValues = false;
                s_bCal = false;
                s_listTransmitToError = new List<TransmitToError>();

                if (s_oObject == null)
                {
                    return ReturnCode.UNKNOWN;
                }
                if (strLocation == null || strLocation == "")
                {
                    return ReturnCode.Unknown_Location;
                }
                if (oLink == null)
                {
                    return ReturnCode.Link;
                }
                if (s_oObject.GetType() != oLink.GetLinkType())
                {
                    return ReturnCode.NotSame_Type;
                }
                // The copied object's link is used to require matching group IDs below. A
                // component of 255 acts as a wildcard. For example, a copied item with
                // uc1GroupSubDeviceID 3 can be pasted only to links with uc1GroupSubDeviceID 3,
                // while 255 would accept any value.
                Link oLinkCheck = GetLink();
                if (oLinkCheck == null)
                {
                    return ReturnCode.UNKNOWN;
                }
                if (oLinkCheck.uc1GroupSubDeviceID != 255 && oLinkCheck.uc1GroupSubDeviceID != oLink.uc1GroupSubDeviceID)
                {
                    return ReturnCode.Link;
                }
                if (oLinkCheck.uc3GroupParamAssemblyID != 255 && oLinkCheck.uc3GroupParamAssemblyID != oLink.uc3GroupParamAssemblyID)
                {
                    return ReturnCode.Link;
                }

                // Each case passes the live target to CheckTransmitTo, which resets the flags and
                // error list again and repeats the null and type checks before walking.
                switch (s_oObject.GetType().Name)
                {
                    case "Device":
                        Device oDevice = AllData.m_oLocationList.GetDevice(strLocation);
                        if (oDevice == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oDevice, false);
                    case "GroupSubDevice":
                        GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
                        if (oGroupSubDevice == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oGroupSubDevice, false);
                    case "SubDevice":
                        SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
                        if (oSubDevice == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oSubDevice, false);
                    case "GroupParamAssembly":
                        GroupParamAssembly oGroupParamAssembly = AllData.m_oLocationList.GetGroupParamAssembly(strLocation, oLink);
                        if (oGroupParamAssembly == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oGroupParamAssembly, false);
                    case "ParamAssembly":
                        ParamAssembly oParamAssembly = AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
                        if (oParamAssembly == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oParamAssembly, false);
                    case "Param":
                        Param oParam = AllData.m_oLocationList.GetParam(strLocation, oLink);
                        if (oParam == null)
                        {
                            return ReturnCode.UNKNOWN;
                        }
                        return CheckTransmitTo(s_oObject, oParam, false);
                }//switch (s_oObject.GetType().Name)
            }

            // Reached only when the clipboard type name matches none of the six tree levels.
            return ReturnCode.ObjectType_NotPermittet;
        }

        /// <summary>
        /// Public validation of any source against a destination of the same runtime type, for
        /// example a file model against a device model. bTypeFile relaxes the hardware comparison
        /// to its first step.
        /// </summary>
        public static ReturnCode CheckTransmitTo(object oSource, object oDestination, bool bTypeFile = false)
        {
            lock (s_oLock)
            {
                s_bCheck = true;
                s_bTypeFile = bTypeFile;
                s_bDefaultValues = false;
                s_bCal = false;
                s_listTransmitToError = new List<TransmitToError>();

                // Both sides must be present and of the same runtime type before the casts in the
                // switch below.
                if (oSource == null || oDestination == null)
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.UNKNOWN, new Link(), "", ""));
                    return ReturnCode.UNKNOWN;
                }
                if (oSource.GetType() != oDestination.GetType())
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.NotSame_Type, new Link(), "", ""));
                    return ReturnCode.NotSame_Type;
                }

                // Dispatch is by the runtime type's simple name, so only the six tree node types
                // are accepted. Any other type falls through to ObjectType_NotPermittet.
                switch (oSource.GetType().Name)
                {
                    case "Device":
                        return CheckTransmitToD((Device)oSource, (Device)oDestination);
                    case "GroupSubDevice":
                        return CheckTransmitToGSD((GroupSubDevice)oSource, (GroupSubDevice)oDestination);
                    case "SubDevice":
                        return CheckTransmitToSD((SubDevice)oSource, (SubDevice)oDestination);
                    case "GroupParamAssembly":
                        return CheckTransmitToGPA((GroupParamAssembly)oSource, (GroupParamAssembly)oDestination);
                    case "ParamAssembly":
                        return CheckTransmitToPA((ParamAssembly)oSource, (ParamAssembly)oDestination);
                    case "Param":
                        return CheckTransmitToP((Param)oSource, (Param)oDestination);
                }//switch (oSource.GetType().Name)
            }

            return ReturnCode.ObjectType_NotPermittet;
        }

        /// <summary>
        /// Same validation as CheckTransmitTo, but with s_bCheck false, so the walk writes each
        /// differing parameter. bDefaultValues makes it write the source defaults instead of its
        /// current values.
        /// </summary>
        public static ReturnCode TransmitTo(object oSource, object oDestination, bool bTypeFile = false, bool bDefaultValues = false)
        {
            lock (s_oLock)
            {
                s_bCheck = false;
                s_bTypeFile = bTypeFile;
                s_bDefaultValues = bDefaultValues;
                s_bCal = false;
                s_listTransmitToError = new List<TransmitToError>();

                if (oSource == null || oDestination == null)
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.UNKNOWN, new Link(), "", ""));
                    return ReturnCode.UNKNOWN;
                }
                if (oSource.GetType() != oDestination.GetType())
                {
                    s_listTransmitToError.Add(new TransmitToError(ReturnCode.NotSame_Type, new Link(), "", ""));
                    return ReturnCode.NotSame_Type;
                }

                // Switches on the destination's type name. The source has already been required to
                // have the same type, so the casts on oSource are valid.
                switch (oDestination.GetType().Name)
                {
                    case "Device":
                        return CheckTransmitToD((Device)oSource, (Device)oDestination);
                    case "GroupSubDevice":
                        return CheckTransmitToGSD((GroupSubDevice)oSource, (GroupSubDevice)oDestination);
                    case "SubDevice":
                        return CheckTransmitToSD((SubDevice)oSource, (SubDevice)oDestination);
                    case "GroupParamAssembly":
                        return CheckTransmitToGPA((GroupParamAssembly)oSource, (GroupParamAssembly)oDestination);
                    case "ParamAssembly":
                        return CheckTransmitToPA((ParamAssembly)oSource, (ParamAssembly)oDestination);
                    case "Param":
                        return CheckTransmitToP((Param)oSource, (Param)oDestination);
                }//switch (oDestination.GetType().Name)
            }

            return ReturnCode.ObjectType_NotPermittet;
        }

        /// <summary>
        /// Walks the device's group subdevices in source order. The first group is handled with
        /// same-hardware checks and must exist in the destination. How later groups are handled
        /// depends on the mode; see the branches below.
        /// </summary>
        private static ReturnCode CheckTransmitToD(Device oSource, Device oDestination)
        {
            // bCheckSameHardware stays true in write mode, so every group gets the full hardware
            // comparison. In check mode it turns false after the first group, and later groups go
            // through the lenient branch. bSameHardware is true only during the first iteration.
            bool bCheckSameHardware = true;
            bool bSameHardware = true;
            foreach (GroupSubDevice oGSDSource in oSource.listGroupSubDevice)//to copy from source to destination
            {

                // The destination group is found by the source group's link, so groups are matched
                // by identity, not by position.
                GroupSubDevice oGSDDestination = oDestination.GetGroupSubDevice(oGSDSource.oLink);
                if (bCheckSameHardware) //copy to same hardware
                {
                    if (oGSDDestination == null)
                    {
                        return ReturnCode.Unknown_GroupSubDevice;
                    }
                    // Any non-OK result here stops the whole device transfer, including a hardware
                    // mismatch collected inside CheckTransmitToGSD.
                    ReturnCode oReturnCode = CheckTransmitToGSD(oGSDSource, oGSDDestination);
                    if (oReturnCode != ReturnCode.OK)
                    {
                        return oReturnCode;
                    }

                    //copy to same hardware
                    if (s_bCheck)
                    {
                        bCheckSameHardware = false;
                    }
                    else if (bSameHardware)//get parameterslist again ever to get the current values after copy
                    {
                        // In write mode, only after the first group, waits five seconds and
                        // reloads the device from the location list. Later groups are then
                        // compared and written against values read after that first write. If the
                        // device can no longer be found, the transfer stops with Unknown_Device.
                        System.Threading.Thread.Sleep(5000);
                        oDestination = AllData.m_oLocationList.GetDevice(oDestination.strLocation);
                        if (oDestination == null)
                        {
                            return ReturnCode.Unknown_Device;
                        }
                    }
                    // Short pause between groups on the same-hardware path. It runs in both check
                    // and write mode.
                    System.Threading.Thread.Sleep(100);
                }
                else//copy from template to hardware
                {
                    // On the lenient path, groups missing from the destination are skipped instead
                    // of failing.
                    if (oGSDDestination != null)//only if exist in parameterlist to take
                    {
                        ReturnCode oReturnCode = CheckTransmitToGSD(oGSDSource, oGSDDestination, false);
                        if (oReturnCode != ReturnCode.OK)
                        {
                            return oReturnCode;
                        }
                    }
                }

                // From here on the current iteration is no longer the first, so no further reload
                // of the device happens.
                bSameHardware = false;
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// The group ID must match. Subdevices missing in the destination are skipped. With
        /// bCheckSameHardware, a subdevice whose hardware check fails is recorded and skipped, and
        /// the loop goes on. A failure inside a subdevice transfer discards earlier entries, keeps
        /// only that error and returns it at once.
        /// </summary>
        private static ReturnCode CheckTransmitToGSD(GroupSubDevice oSource, GroupSubDevice oDestination, bool bCheckSameHardware = true)
        {
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID)
            {
                return ReturnCode.NotSame_Type;
            }

            foreach (SubDevice oSDSource in oSource.listSubDevice)
            {
                SubDevice oSDDestination = oDestination.GetSubDevice(oSDSource.oLink);
                if (oSDDestination != null)//only if exist in parameterlist to take
                {
                    if (bCheckSameHardware) //copy to same hardware or to file
                    {
                        // Passing s_bTypeFile lets a file destination pass after only the first
                        // parameter comparison.
                        ReturnCode oReturnCode = CheckSameHardware(oSDSource, oSDDestination, s_bTypeFile);
                        if (oReturnCode != ReturnCode.OK)
                        {
                            s_listTransmitToError.Add(new TransmitToError(oReturnCode, new Link(oSDSource.oLink), oSDSource.oLink.GetResourceString(), oSDSource.strInstanceName));
                            continue;
                        }
                        // Uses the default bCheckSameHardware true, so CheckSameHardware runs
                        // again inside CheckTransmitToSD. It has already passed at this point.
                        oReturnCode = CheckTransmitToSD(oSDSource, oSDDestination);
                        if (oReturnCode != ReturnCode.OK)
                        {
                            // Resets the list so that the returned error is the only entry the
                            // caller sees.
                            s_listTransmitToError = new List<TransmitToError>();
                            s_listTransmitToError.Add(new TransmitToError(oReturnCode, new Link(oSDSource.oLink), oSDSource.oLink.GetResourceString(), oSDSource.strInstanceName));
                            return oReturnCode;
                        }
                    }
                    else
                    {
                        ReturnCode oReturnCode = CheckTransmitToSD(oSDSource, oSDDestination, bCheckSameHardware);
                        if (oReturnCode != ReturnCode.OK)
                        {
                            s_listTransmitToError = new List<TransmitToError>();
                            s_listTransmitToError.Add(new TransmitToError(oReturnCode, new Link(oSDSource.oLink), oSDSource.oLink.GetResourceString(), oSDSource.strInstanceName));
                            return oReturnCode;
                        }
                    }

                }
            }

            // Hardware mismatches were only collected, so the group still fails with the first
            // recorded code. For example, if two subdevices mismatched, the first mismatch's code
            // is returned after all other subdevices were processed.
            if (s_listTransmitToError.Count > 0)
            {
                return s_listTransmitToError[0].oRC;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Optionally repeats the hardware comparison, then walks each group param assembly that
        /// exists in both trees. It returns the first non-OK result from the deeper levels.
        /// </summary>
        private static ReturnCode CheckTransmitToSD(SubDevice oSource, SubDevice oDestination, bool bCheckSameHardware = true)
        {
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID)
            {
                return ReturnCode.NotSame_Type;
            }

            if (bCheckSameHardware)
            {
                ReturnCode oReturnCode = CheckSameHardware(oSource, oDestination, s_bTypeFile);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }
            }
            if (s_bCheck)
            {
                // In check mode, when the user's access rights have bPassword set, the
                // per-parameter password check is skipped and the subdevice counts as OK.
                if (AllData.m_oAccessRights.bPassword)
                {
                    return ReturnCode.OK;
                }
            }

            foreach (GroupParamAssembly oGPASource in oSource.listGroupParamAssembly)
            {
                GroupParamAssembly oGPADestination = oDestination.GetGroupParamAssembly(oGPASource.oLink);
                if (oGPADestination != null)//only if exist in parameterlist to take
                {
                    ReturnCode oReturnCode = CheckTransmitToGPA(oGPASource, oGPADestination);
                    if (oReturnCode != ReturnCode.OK)
                    {
                        return oReturnCode;
                    }
                }
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Matches on both the group subdevice ID and the group param assembly ID, then descends
        /// into each param assembly that the destination also has.
        /// </summary>
        private static ReturnCode CheckTransmitToGPA(GroupParamAssembly oSource, GroupParamAssembly oDestination)
        {
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID
                || oSource.oLink.uc3GroupParamAssemblyID != oDestination.oLink.uc3GroupParamAssemblyID)
            {
                return ReturnCode.NotSame_Type;
            }

            // The loop variable names say GPA, but the items are ParamAssembly objects taken from
            // listParamAssembly.
            foreach (ParamAssembly oGPASource in oSource.listParamAssembly)
            {
                ParamAssembly oGPADestination = oDestination.GetParamAssembly(oGPASource.oLink);
                if (oGPADestination != null)//only if exist in parameterlist to take
                {
                    ReturnCode oReturnCode = CheckTransmitToPA(oGPASource, oGPADestination);
                    if (oReturnCode != ReturnCode.OK)
                    {
                        return oReturnCode;
                    }
                }
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Same ID checks as the level above. Each source parameter is matched by its link, and
        /// parameters absent from the destination are ignored.
        /// </summary>
        private static ReturnCode CheckTransmitToPA(ParamAssembly oSource, ParamAssembly oDestination)
        {
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID
                || oSource.oLink.uc3GroupParamAssemblyID != oDestination.oLink.uc3GroupParamAssemblyID)
            {
                return ReturnCode.NotSame_Type;
            }

            foreach (Param oPSource in oSource.listParam)
            {
                Param oPDestination = oDestination.GetParam(oPSource.oLink);
                if (oPDestination != null)//only if exist in parameterlist to take
                {
                    ReturnCode oReturnCode;
                    oReturnCode = CheckTransmitToP(oPSource, oPDestination);
                    if (oReturnCode != ReturnCode.OK)
                    {
                        return oReturnCode;
                    }
                }
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Leaf of the walk. In check mode it only rejects password-protected differences. In write
        /// mode it writes the value when it differs, subject to the hardware or file rules below. A
        /// new ModelAccess is created for each parameter.
        /// </summary>
        private static ReturnCode CheckTransmitToP(Param oSource, Param oDestination)
        {
            ModelAccess oModelAccess = new ModelAccess(false);

            // The group subdevice ID, group param assembly ID and parameter ID must all agree. The
            // instance components are not compared here.
            if (oSource.oLink.uc1GroupSubDeviceID != oDestination.oLink.uc1GroupSubDeviceID
                || oSource.oLink.uc3GroupParamAssemblyID != oDestination.oLink.uc3GroupParamAssemblyID
                || oSource.oLink.uc5ParamID != oDestination.oLink.uc5ParamID)
            {
                return ReturnCode.NotSame_Type;
            }

            if (s_bCheck)
            {
                //write to hardware not allowed when password = true
                if (!oDestination.ShowParamCopy() && !oDestination.oProperty.bInternal && oDestination.oProperty.bPassword)
                {
                    if (oDestination.oProperty.bCanWrite && oDestination.ulValue != oSource.ulValue)
                    {
                        return ReturnCode.ParamPW_Different;
                    }
                }
            }
            else
            {
                string strLocation;
                try
                {
                    // Any missing parent in the chain throws NullReferenceException, which is
                    // turned into Unknown_Location.
                    strLocation = oDestination.oParentPA.oParentGPA.oParentSD.oParentGSD.oParentD.strLocation;
                }
                catch (Exception)
                {
                    return ReturnCode.Unknown_Location;
                }

                // Nothing is written when the destination already holds the chosen value. For
                // example, with s_bDefaultValues true, ulDefault 10 and destination ulValue 10,
                // this parameter is skipped.
                if (oDestination.ulValue != (s_bDefaultValues ? oSource.ulDefault : oSource.ulValue))
                {
                    //write from dto to hardware
                    if (!s_bTypeFile)
                    {
                        if (oDestination.ShowParamCopy())
                        {
                            // Needs both global write-all rights or a writable parameter, and a
                            // bNotFromDevice flag that equals s_bCal. So a calibration paste
                            // writes only parameters not read from the device, and a normal paste
                            // writes only device parameters.
                            if ((AllData.m_oAccessRights.bWriteAll || oDestination.oProperty.bCanWrite) && oDestination.oProperty.bNotFromDevice == s_bCal)
                            {
                                ReturnCode oReturnCode = oModelAccess.WriteParamLong(strLocation, oDestination.oLink, s_bDefaultValues ? oSource.ulDefault : oSource.ulValue);
                                switch (oReturnCode)
                                {
                                    case ReturnCode.OK:
                                    // ParameterNotChanged counts as success. In both cases the
                                    // connection is checked afterwards, and a lost connection
                                    // stops the walk with DisconnectFromServer.
                                    case ReturnCode.ParameterNotChanged:
                                        if (!oModelAccess.IsConnected())
                                        {
                                            return ReturnCode.DisconnectFromServer;
                                        }
                                        break;
                                    default:
                                        // Any other write error stops the whole walk and reaches
                                        // the public caller unchanged.
                                        return oReturnCode;
                                }
                            }
                        }
                    }
                    //write from dto to file
                    else if (!oDestination.oProperty.bNotFromDevice && !oDestination.oProperty.bActualValue)
                    {
                        if (oSource != null)
                        {
                            ReturnCode oReturnCode = oModelAccess.WriteParamLong(strLocation, oDestination.oLink, s_bDefaultValues ? oSource.ulDefault : oSource.ulValue);
                            switch (oReturnCode)
                            {
                                case ReturnCode.OK:
                                case ReturnCode.ParameterNotChanged:
                                    if (!oModelAccess.IsConnected())
                                    {
                                        return ReturnCode.DisconnectFromServer;
                                    }
                                    break;
                                default:
                                    return oReturnCode;
                            }
                        }
                    }
                    else
                    {
                        // Parameters excluded from file writes are only logged to the console.
                        System.Console.WriteLine("++l++ NotFromDevice: " + oDestination.oLink.GetString());
                    }
                }
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Decides whether two subdevices describe the same hardware. It first compares the
        /// parameter at the pattern "x_x_0_0_0" under each subdevice's link. For a file target it
        /// stops there. For hardware it then compares every read-only parameter of the assembly at
        /// "x_x_1_0".
        /// </summary>
        public static ReturnCode CheckSameHardware(SubDevice oSDSource, SubDevice oSDDestination, bool bTypeFile = false)
        {
            lock (s_oLock)
            {
                //check parameter hard coded
                Link oLink, oLink2;

                oLink = new Link(oSDSource.oLink, "x_x_0_0_0");
                oLink2 = new Link(oSDDestination.oLink, "x_x_0_0_0");
                // The group subdevice IDs must match before the parameter lookups below.
                if (oLink.uc1GroupSubDeviceID != oLink2.uc1GroupSubDeviceID)
                {
                    return ReturnCode.NotSame_GroupSubDeviceID;
                }

                Param oParamSource = oSDSource.GetParam(oLink);
                Param oParamDestination = oSDDestination.GetParam(oLink2);
                // That parameter must exist on both sides. Otherwise the hardware identity cannot
                // be compared, and NotExist_ParamDevice is returned.
                if (oParamSource == null || oParamDestination == null)
                {
                    return ReturnCode.NotExist_ParamDevice;
                }
                if (oParamSource.ulValue != oParamDestination.ulValue)
                {
                    return ReturnCode.NotSame_ParamDevice;
                }

                if (bTypeFile == true)
                {
                    return ReturnCode.OK;
                }

                oLink = new Link(oSDSource.oLink, "x_x_1_0");
                oLink2 = new Link(oSDDestination.oLink, "x_x_1_0");
                ParamAssembly oPASource = oSDSource.GetParamAssembly(oLink);
                ParamAssembly oPADestination = oSDDestination.GetParamAssembly(oLink);
                // When the source lacks this assembly, the result is OK only if the destination
                // lacks it too. A destination that has it gives NotExist_Hardware.
                if (oPASource == null)
                {
                    if (oPADestination == null)
                    {
                        return ReturnCode.OK;
                    }
                    else
                    {
                        return ReturnCode.NotExist_Hardware;
                    }
                }
                foreach (Param oP in oPASource.listParam)
                {
                    // Only read-only parameters take part, and those with the TIME_UTC unit are
                    // excluded. Writable values may differ between the two sides.
                    if (oP.oProperty.bCanWrite == false && oP.oProperty.oUnit != PropertyUnit.TIME_UTC)
                    {
                        // Reuses oLink2 and changes only the parameter ID, so the destination
                        // parameter is looked up under the destination subdevice's own link.
                        // Parameters missing in the destination are skipped.
                        oLink2.uc5ParamID = oP.ucParamID;
                        oParamDestination = oSDDestination.GetParam(oLink2);
                        if (oParamDestination != null && oP.ulValue != oParamDestination.ulValue)
                        {
                            if (oP.oLink.Equals(new Link("3_0_1_0_3")))
                            {
                                //StatusWord masked Bit13
                                if ((oP.ulValue & 0x1FFF) != (oParamDestination.ulValue & 0x1FFF))
                                {
                                    return ReturnCode.NotSame_Hardware;
                                }
                            }
                            else
                            {
                                //hardcoded parameter must be the same
                                return ReturnCode.NotSame_Hardware;
                            }
                        }
                    }
                }//foreach (Param oP in oPASource.listParam)
            }

            return ReturnCode.OK;
        }
    }
}
