/*
 * Applies Information messages pushed by the service to the shared model in
 * AllData.m_oLocationList, and records local edits such as change history and diagram settings on
 * a SubDevice. NewInformation switches on the message type and resolves the target by port name
 * and link down the Location, Device, GroupSubDevice and SubDevice chain; it silently skips the
 * message when any level of that lookup returns null. Payload casts are guarded by
 * CheckObjectType, which throws on a type mismatch, so a wrong payload type leaves NewInformation
 * as an exception rather than being ignored. InfoOther payloads are passed on to NewOtherInfos.
 * The Add and Clear helpers share one guard pattern: they act only on locations whose bChangeLocal
 * flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Class that receives Information from the Service.
    /// </summary>
    internal class SubscriberWCF
    {
        public SubscriberWCF()
        {

        }

        /// <summary>
        /// Clears the Change History for link.
        /// </summary>
        /// <param name="strFilePath">FilePath, Location, Portname.</param>
        /// <param name="oLink">Link of the Param/SubDevice.</param>
        internal void ClearChangeHistory(string strFilePath, Model.Link oLink)
        {
            // A null path or link ends the call without any effect or error; the caller gets no
            // signal that nothing was cleared.
            if (strFilePath == null || oLink == null)
            {
                return;
            }

            // An unknown location and a location without bChangeLocal are both treated as "nothing
            // to do", so change history is only touched for locations marked as locally
            // changeable.
            Model.Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null || oLocation.bChangeLocal == false)
            {
                return;
            }

            // GetSubDevice walks Location, Device, GroupSubDevice and SubDevice in turn and
            // returns null if any level is missing. Because GetDevice returns null for
            // FILE2VIRTUAL locations, those are skipped here even when bChangeLocal is set.
            Model.SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, oLink);
            if (oSubDevice != null)
            {
                oSubDevice.ClearChangeHistory();
            }
        }

        /// <summary>
        /// Adds Entry to change History.
        /// </summary>
        /// <param name="strFilePath">FilePath.</param>
        /// <param name="oDateTime">Point of Time.</param>
        /// <param name="oParamOld">Old Value.</param>
        /// <param name="oParamNew">New Value.</param>
        internal void AddChangeHistoryEntry(string strFilePath, System.DateTime oDateTime,
            Param oParamOld, Param oParamNew)
        {
            // Both the old and the new Param are needed, because the entry stores the value before
            // and after the change.
            if (strFilePath == null || oParamOld == null || oParamNew == null)
                return;
            // Old and new Param must carry equal links; a pair describing two different parameters
            // is dropped without a history entry.
            if (oParamNew.oLink.Equals(oParamOld.oLink) == false)
                return;

            Model.Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null || oLocation.bChangeLocal == false)
                return;

            // The SubDevice is found through the old Param's link; the check above makes this the
            // same target as the new Param's link.
            Model.SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, oParamOld.oLink);
            if (oSubDevice != null)
            {
                oSubDevice.AddChangeHistoryEntry(oDateTime, oParamOld, oParamNew);
            }
        }

        /// <summary>
        /// Adds YAxis Param to the Diagram.
        /// </summary>
        internal void AddYAxisEntry(string strFilePath, int _NoChart, int _NoAxis, int _iCountSerie,
            IComparable _ActMin, IComparable _ActMax, IComparable _Min, IComparable _Max,
            List<Model.SavedSerie> _serieList, Link _link)
        {
            // Same guard order as ClearChangeHistory: null arguments, then location and
            // bChangeLocal, then SubDevice lookup, each failing silently.
            if (strFilePath == null || _link == null)
            {
                return;
            }

            Model.Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null || oLocation.bChangeLocal == false)
            {
                return;
            }

            Model.SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, _link);
            if (oSubDevice != null)
            {
                // All axis values, including the serie list, are handed to the SubDevice
                // unchanged; this method does no range or min/max validation.
                oSubDevice.AddYAxisEntry(_NoChart, _NoAxis, _iCountSerie, _ActMin, _ActMax, _Min, _Max, _serieList);
            }
        }

        /// <summary>
        /// Adds XAxis Param to the Diagram.
        /// </summary>
        internal void AddXAxisEntry(string strFilePath, int _NoChart, IComparable _ActMin, IComparable _ActMax,
            IComparable _Min, IComparable _Max, Link _link)
        {
            // Same silent guards as the Y-axis variant; the chart number alone identifies which
            // chart's X axis is stored.
            if (strFilePath == null || _link == null)
            {
                return;
            }

            Model.Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null || oLocation.bChangeLocal == false)
            {
                return;
            }

            Model.SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, _link);
            if (oSubDevice != null)
            {
                // Only the chart number and the four limits are passed; the link serves purely to
                // locate the SubDevice.
                oSubDevice.AddXAxisEntry(_NoChart, _ActMin, _ActMax, _Min, _Max);
            }
        }

        /// <summary>
        /// Adds Chart to the Diagram.
        /// </summary>
        internal void AddChartEntry(string strFilePath, int _NoChart, bool _visible, Link _link)
        {
            // Same guard pattern; a missing location, device or SubDevice leaves the chart's
            // visibility unrecorded.
            if (strFilePath == null || _link == null)
            {
                return;
            }

            Model.Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null || oLocation.bChangeLocal == false)
            {
                return;
            }

            Model.SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, _link);
            if (oSubDevice != null)
            {
                oSubDevice.AddChartEntry(_NoChart, _visible);
            }
        }

        /// <summary>
        /// Adds Graph filter to the Diagram.
        /// </summary>
        internal void AddDiagramEntry(string strFilePath, bool _streaming, bool _fullGraph, Link _link)
        {
            // Compact form of the same guards: null arguments, then unknown or not locally
            // changeable location, each returning silently.
            if (strFilePath == null || _link == null) return;
            Model.Location oLocation = AllData.m_oLocationList.GetLocation(strFilePath);
            if (oLocation == null || oLocation.bChangeLocal == false) return;

            Model.SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, _link);
            if (oSubDevice != null)
            {
                oSubDevice.AddDiagramEntry(_streaming, _fullGraph);
            }
        }

        /// <summary>
        /// Handles an Information received from the Service.
        /// </summary>
        /// <param name="oInformation">Received Information.</param>
        public void NewInformation(ThyroServiceReference.Information oInformation)
        {
            // A null message is discarded before the timestamp is updated, so it does not count as
            // received.
            if (oInformation == null) return;
            // The receive time is stored before the switch, so every non-null message, including
            // ignored or unknown types, refreshes oDateTimeLastInfo.
            AllData.oDateTimeLastInfo = DateTime.Now;
            // The numeric type is cast to InformationTyp; a value with no matching case falls
            // through the switch with no effect.
            switch ((InformationTyp)oInformation.m_unInfoTyp)
            {
                case InformationTyp.AddPort:
                    // AddLocation adds nothing if the location already exists, yet "Port added" is
                    // raised in both cases.
                    AllData.m_oLocationList.AddLocation(oInformation.m_strPortName);
                    AllData.MyModelChanged("Port added", oInformation.m_strPortName, null);
                    break;
                case InformationTyp.RemovePort:
                    bool bRemoved = false;
                    // Special port names: "*" removes every location flagged bChangeRemote, "COM*"
                    // does the same only for names starting with "COM", and a "Start " prefix
                    // carries the server build time rather than naming a port.
                    if (oInformation.m_strPortName.Equals("*"))
                    {
                        bRemoved = AllData.m_oLocationList.RemoveAllPorts();
                    }
                    else if (oInformation.m_strPortName.Equals("COM*"))
                    {
                        bRemoved = AllData.m_oLocationList.RemoveAllPorts("COM");
                    }
                    else if (oInformation.m_strPortName.StartsWith("Start "))
                    {
                        try
                        {
                            ThyroWCFLibrary.ModelFile.XMLFile oXML = new ThyroWCFLibrary.ModelFile.XMLFile();
                            // Strips the six characters of "Start " from the front, e.g. "Start X"
                            // yields "X", and parses the rest as the server build time.
                            string str = oInformation.m_strPortName.Substring(6, oInformation.m_strPortName.Length - 6);
                            // Any exception while parsing is swallowed, so an unreadable value
                            // leaves oDateTimeServerBuild at its previous value and bRemoved stays
                            // false.
                            AllData.oDateTimeServerBuild = HelperClass.Helper.StringToDateTime(str);
                        }
                        catch { }
                    }
                    else
                    {
                        // RemoveLocation closes the location's file before removing it from the
                        // list and returns false if the name is unknown.
                        bRemoved = AllData.m_oLocationList.RemoveLocation(oInformation.m_strPortName);
                    }
                    // "Port removed" is raised only when at least one location was actually
                    // removed; the "Start " branch never raises it.
                    if (bRemoved)
                        AllData.MyModelChanged("Port removed", oInformation.m_strPortName, null);
                    break;
                case InformationTyp.AddDevice:
                    Model.Location oLocationAD = AllData.m_oLocationList.GetLocation(oInformation.m_strPortName);
                    // The cast happens only after CheckObjectType; since that method either
                    // returns true or throws, the condition can only be false because the location
                    // is missing.
                    if ((oLocationAD != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoDevice)))) oLocationAD.AddDevice(
                        (ThyroServiceReference.InfoDevice)oInformation.m_oObject);
                    break;
                case InformationTyp.RemoveDevice:
                    Model.Location oLocationRD = AllData.m_oLocationList.GetLocation(oInformation.m_strPortName);
                    if (oLocationRD != null) oLocationRD.RemoveDevice();
                    break;
                case InformationTyp.AddGroupSubDevice:
                    // GetDevice returns null for unknown and FILE2VIRTUAL locations, so group
                    // additions for those are dropped.
                    Model.Device oDeviceAGSD = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                    if ((oDeviceAGSD != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoGroupSubDevice)))) oDeviceAGSD.AddGroupSubDevice(
                        (ThyroServiceReference.InfoGroupSubDevice)oInformation.m_oObject);
                    break;
                case InformationTyp.RemoveGroupSubDevice:
                    Model.Device oDeviceRGSD = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                    // The link for removal is rebuilt from the message's raw link bytes; the
                    // device decides which group it matches.
                    if (oDeviceRGSD != null) oDeviceRGSD.RemoveGroupSubDevice(
                        new Model.Link(oInformation.m_aucLink));
                    break;
                case InformationTyp.AddSubDevice:
                    // The same link is used both to find the group and, below, to remove the
                    // SubDevice inside it.
                    Model.GroupSubDevice oGroupSubDeviceAD = AllData.m_oLocationList.GetGroupSubDevice(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if ((oGroupSubDeviceAD != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoSubDevice))))
                        oGroupSubDeviceAD.AddSubDevice(
                        (ThyroServiceReference.InfoSubDevice)oInformation.m_oObject);
                    break;
                case InformationTyp.RemoveSubDevice:
                    Model.GroupSubDevice oGroupSubDeviceRD = AllData.m_oLocationList.GetGroupSubDevice(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if (oGroupSubDeviceRD != null)
                        oGroupSubDeviceRD.RemoveSubDevice(new Model.Link(oInformation.m_aucLink));
                    break;
                case InformationTyp.AddGroupParamAssembly:
                    Model.SubDevice oSubDeviceAGPA = AllData.m_oLocationList.GetSubDevice(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if ((oSubDeviceAGPA != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoGroupParamAssembly))))
                        oSubDeviceAGPA.AddGroupParamAssembly(
                        (ThyroServiceReference.InfoGroupParamAssembly)oInformation.m_oObject);
                    break;
                case InformationTyp.AddParamAssembly:
                    Model.GroupParamAssembly oGroupParamAssemblyAPA = AllData.
                        m_oLocationList.GetGroupParamAssembly(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if ((oGroupParamAssemblyAPA != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoParamAssembly))))
                        oGroupParamAssemblyAPA.AddParamAssembly(
                        (ThyroServiceReference.InfoParamAssembly)oInformation.m_oObject);
                    break;
                case InformationTyp.AddParam:
                    Model.SubDevice oSubDeviceAPA =
                        AllData.m_oLocationList.GetSubDevice(oInformation.m_strPortName,
                        new Model.Link(oInformation.m_aucLink));
                    // AddParam receives the link separately from the payload, so the parameter is
                    // placed by the message link.
                    if ((oSubDeviceAPA != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoParam))))
                        oSubDeviceAPA.AddParam(new Model.Link(oInformation.m_aucLink),
                        (ThyroServiceReference.InfoParam)oInformation.m_oObject);
                    break;
                case InformationTyp.ParamChanged:
                    // One Link object serves both for the SubDevice lookup and as the parameter
                    // address passed to ParamChanged.
                    Model.Link oLinkPC = new Model.Link(oInformation.m_aucLink);
                    Model.SubDevice oSubDevicePC = AllData.m_oLocationList.GetSubDevice(
                        oInformation.m_strPortName, oLinkPC);
                    if ((oSubDevicePC != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoParamValue))))
                        oSubDevicePC.ParamChanged(oLinkPC,
                        (ThyroServiceReference.InfoParamValue)oInformation.m_oObject);
                    break;
                case InformationTyp.AddActualValues:
                    Model.SubDevice oSubDeviceAAV = AllData.m_oLocationList.GetSubDevice(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if ((oSubDeviceAAV != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoParamLinkList))))
                        oSubDeviceAAV.AddActualValues(
                        (ThyroServiceReference.InfoParamLinkList)oInformation.m_oObject, oInformation.m_strPortName);
                    break;
                case InformationTyp.AddActualValuesEntry:
                    Model.SubDevice oSubDeviceAAVE = AllData.m_oLocationList.GetSubDevice(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if ((oSubDeviceAAVE != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoParamValueList))))
                        oSubDeviceAAVE.AddActualValuesEntry(
                        (ThyroServiceReference.InfoParamValueList)oInformation.m_oObject);
                    break;
                case InformationTyp.AddDatalogger:
                    Model.SubDevice oSubDeviceAD = AllData.m_oLocationList.GetSubDevice(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if ((oSubDeviceAD != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoParamLinkList))))
                        oSubDeviceAD.AddDataLogger(
                        (ThyroServiceReference.InfoParamLinkList)oInformation.m_oObject);
                    break;
                case InformationTyp.AddDataloggerEntry:
                    Model.SubDevice oSubDeviceADE = AllData.m_oLocationList.GetSubDevice(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if ((oSubDeviceADE != null) && (CheckObjectType(oInformation.m_oObject,
                        typeof(ThyroServiceReference.InfoParamValueList))))
                        oSubDeviceADE.AddDataLoggerEntry(
                        (ThyroServiceReference.InfoParamValueList)oInformation.m_oObject);
                    break;
                case InformationTyp.ClearDataloggerEntrys:
                    Model.SubDevice oSubDeviceCDE = AllData.m_oLocationList.GetSubDevice(
                        oInformation.m_strPortName, new Model.Link(oInformation.m_aucLink));
                    if (oSubDeviceCDE != null)
                        oSubDeviceCDE.ClearDataLoggerEntrys();
                    break;
                case InformationTyp.SubDeviceRefresh:
                    Model.Device oDeviceSDR = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                    if (oDeviceSDR != null)
                    {
                        // Link references are regenerated before UpdateAllFlags recomputes the
                        // flags, and only then is the model-changed event raised, so listeners see
                        // the finished state.
                        oDeviceSDR.GenerateLinkReference();
                        Model.Link oLinkSDR = new Model.Link(oInformation.m_aucLink);
                        oDeviceSDR.UpdateAllFlags();
                        AllData.MyModelChanged("SubDevice refreshed",
                            oInformation.m_strPortName, oLinkSDR);
                    }
                    break;
                case InformationTyp.SubDeviceClearChanged:
                    Model.Device oDeviceSDCC = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                    if (oDeviceSDCC != null)
                    {
                        Model.Link oLinkSDCC = new Model.Link(oInformation.m_aucLink);
                        foreach (Model.GroupSubDevice oGroupSubDevice in oDeviceSDCC.listGroupSubDevice)
                        {
                            // 255 acts as a wildcard for both the group ID and the SubDevice
                            // instance. Example: a link with group 255 and instance 2 clears
                            // instance 2 in every group, while group 3 with instance 255 clears
                            // all SubDevices of group 3.
                            if (oLinkSDCC.uc1GroupSubDeviceID == 255 ||
                                oLinkSDCC.uc1GroupSubDeviceID == oGroupSubDevice.oLink.uc1GroupSubDeviceID)
                            {
                                foreach (Model.SubDevice oSubDevice in oGroupSubDevice.listSubDevice)
                                {
                                    if (oLinkSDCC.uc2SubDeviceInstance == 255 ||
                                        oLinkSDCC.uc2SubDeviceInstance == oSubDevice.oLink.uc2SubDeviceInstance)
                                    {
                                        // The full link, including the parameter parts, is passed
                                        // on, so ClearChanged decides what to clear inside the
                                        // SubDevice.
                                        oSubDevice.ClearChanged(oLinkSDCC);
                                    }
                                }
                            }
                        }
                        // The notification is raised once after the loops, with a null link, even
                        // if no SubDevice matched.
                        AllData.MyModelChanged("SubDevice Clear Flags changed",
                        oInformation.m_strPortName, null);
                    }
                    break;
                case InformationTyp.DeviceRefresh:
                    Model.Device oDeviceDR = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                    if (oDeviceDR != null)
                    {
                        oDeviceDR.GenerateLinkReference();
                        Model.Link oLinkDR = new Model.Link(oInformation.m_aucLink);
                        oDeviceDR.UpdateAllFlags();
                        AllData.MyModelChanged("Device refreshed",
                            oInformation.m_strPortName, oLinkDR);
                    }
                    break;
                case InformationTyp.DeviceUpToDate:
                    Model.Device oDeviceDUTD = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                    if (oDeviceDUTD != null)
                    {
                        // Only the flag is set; unlike the refresh cases, no model-changed event
                        // is raised.
                        oDeviceDUTD.bDeviceUpToDate = true;
                    }
                    break;
                // SendFunction messages are accepted but deliberately produce no model change.
                case InformationTyp.SendFunction:
                    break;
                case InformationTyp.SendOtherInfos:
                    // NewOtherInfos casts without checking, so the type check must be done here
                    // before calling it.
                    if (CheckObjectType(oInformation.m_oObject, typeof(ThyroServiceReference.InfoOther)))
                        NewOtherInfos(oInformation);
                    break;
            }
        }

        /// <summary>
        /// Called when an Information carries an InfoOther object.
        /// m_strPortName == FilePath or PortName.
        /// </summary>
        /// <param name="oInformation">Received Information.</param>
        public void NewOtherInfos(ThyroServiceReference.Information oInformation)
        {
            // This cast relies on the caller having verified the payload type; a direct call with
            // another payload type throws InvalidCastException.
            ThyroServiceReference.InfoOther oInfOther =
                (ThyroServiceReference.InfoOther)oInformation.m_oObject;
            // The sub-type is cast to InfoOtherTyp; values other than the two handled cases are
            // ignored.
            switch ((Model.InfoOtherTyp)oInfOther.m_unInfoOtherTyp)
            {
                case InfoOtherTyp.AddFirmware:
                    Device oDeviceAF = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                    if (oDeviceAF != null)
                    {
                        // The whole InfoOther is handed to the device's firmware object, which
                        // takes its full state from it.
                        oDeviceAF.oFirmware.AllChanged(oInfOther);
                    }
                    break;
                case InfoOtherTyp.UpdateFirmware:
                    Device oDeviceUF = AllData.m_oLocationList.GetDevice(oInformation.m_strPortName);
                    if (oDeviceUF != null)
                    {
                        oDeviceUF.oFirmware.ProgressChanged(oInfOther);
                    }
                    else
                    {
                        // Unlike AddFirmware, a firmware progress message for a missing device
                        // raises a model-changed event carrying the port name.
                        AllData.MyModelChanged("UpdateFirmware no Device",
                            oInformation.m_strPortName, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Helper function to check that the object has the according Type.
        /// @throws Exception if Wrong Type
        /// </summary>
        /// <param name="oObject">Object to check.</param>
        /// <param name="oT">Expected Type.</param>
        private bool CheckObjectType(Object oObject, System.Type oT)
        {
            // Compares exact runtime types, so an instance of a derived type counts as a mismatch.
            if (oT != oObject.GetType())
            {
                string str = "CheckObjectType: Wrong Object Type! " + oT + " != " + oObject.GetType();
                // The mismatch is written to the console before throwing, so the types involved
                // stay visible even when the exception is caught higher up.
                HelperClass.Helper.ConsoleWriteLine(str);
                throw new Exception(str);
            }
            // The method returns true or throws, so callers' && conditions never fail on the type
            // check itself.
            return true;
        }
    } //class SubscriberWCF
} //namespace ThyroWCFLibrary.Model
