/*
 * Loads a device project from an XML file and replays its contents to a WCF subscriber as a stream
 * of notifications. ReadDeviceFromXML opens or reuses the file stream, parses it through the
 * inherited ReadXML, and then, for each SubDevice element, stores that element in m_oXElementSD
 * before calling ReadSubDeviceFromXML. ReadSubDeviceFromXML announces the port, device, group
 * sub-device and sub-device, then runs the param, datalogger, actual-value, change-history and
 * diagram readers in that order, all reading the shared element. Values are turned into raw UInt64
 * words by StringToValue according to each param's Property, and any failure ends in a RemovePort
 * notification for the path.
 */
namespace ThyroWCFLibrary.ModelFile
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using ThyroWCFLibrary.HelperClass;
    using ThyroWCFLibrary.Model;
    using ThyroWCFLibrary.ThyroServiceReference;

    /// <summary>
    /// Reader half of XMLFile: it uses the inherited parsed document (m_oXDocument, m_oXElement),
    /// the subscriber m_oSubscriberWCF and the file culture m_oCultureInfoFile, and holds no state
    /// of its own beyond the current sub-device element.
    /// </summary>
    internal class XMLFileRead : XMLFile
    {
        private XElement m_oXElementSD;

        #region Contructor

        /// <summary>
        /// Adds nothing to the base construction; all shared state comes from XMLFile.
        /// </summary>
        public XMLFileRead()
            : base()
        {
        }

        #endregion  //Contructor

        #region Internal Methods

        /// <summary>
        /// Reads a whole device file and announces its contents. With no strTempLocation, the file
        /// at strLocation is opened and, on success, its stream is stored in the Location for that
        /// path and a DeviceRefresh is sent. With strTempLocation, the stream already held by the
        /// Location of strLocation is rewound and reused, and every notification and lookup uses
        /// the temp path instead. Returns Unknown_Location, UNKNOWN, Exception or OK.
        /// </summary>
        internal ReturnCode ReadDeviceFromXML(String strLocation, String strTempLocation = null)
        {
            XAttribute oAttributeVersion;
            ReturnCode oReturnCodeSubDevice;
            Information oInformation;
            // Stays null until an open or a reuse succeeds; a failed open clears it again in the
            // catch block.
            System.IO.FileStream oFileStream = null;

            // strTarget is the path used for all notifications and lookups; it is switched to the
            // temp path in the reuse branch.
            String strTarget = strLocation;
            try
            {
                if (strTempLocation == null)
                {
                    // FileStream(path, FileMode.Open) asks for read/write access and fails if the
                    // file does not exist.
                    oFileStream = new System.IO.FileStream(strTarget, System.IO.FileMode.Open);
                }
                else
                {
                    strTarget = strTempLocation;

                    Location oLocation;
                    // The stored stream is looked up under the original path, not the temp path,
                    // so the device must have been loaded earlier through the first branch.
                    oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                    if (oLocation == null)
                    {
                        return ReturnCode.Unknown_Location;
                    }
                    oFileStream = oLocation.m_oFileStream;
                    // Rewinds because the stream was left at its end by the earlier read.
                    oFileStream.Seek(0, System.IO.SeekOrigin.Begin);
                }
            }
            catch (System.Exception e)
            {
                oFileStream = null;
                // The HRESULT of the exception picks the branch: one code gives up at once,
                // another retries the open read-only at strTarget (the temp path when one was
                // given), and any other code gives up.
                Int32 nExeptionCode = System.Runtime.InteropServices.Marshal.GetHRForException(e);
                if (nExeptionCode == -2147024864)
                {
                    Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + e.Message);
                    return ReturnCode.Exception;
                }
                if (nExeptionCode == -2147024891)
                {
                    try
                    {
                        // Only the access mode differs from the first attempt; if this open also
                        // fails, Exception is returned.
                        oFileStream = new System.IO.FileStream(strTarget, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    }
                    catch (System.Exception ex)
                    {
                        Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + ex.Message);
                        return ReturnCode.Exception;
                    }
                    // read only: the device is read from this stream
                    Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + e.Message);
                }
                else
                {
                    Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + e.Message);
                    return ReturnCode.Exception;
                }
            }
            // The stream is handed to the inherited parser; a null m_oXElement afterwards is
            // treated as an unreadable file.
            ReadXML(oFileStream, "");

            if (m_oXElement == null)
            {
                return ReturnCode.UNKNOWN;
            }
            try
            {
                // A missing Version attribute leaves this null, so reading Value throws and the
                // catch below removes the port.
                oAttributeVersion = m_oXElement.Attribute("Version");
                String strVersion = oAttributeVersion.Value;

                IEnumerable<XElement> oXElementList = null;

                // The root must be named Device; otherwise Element returns null, the call on it
                // throws, and the catch reports RemovePort. A Device with no SubDevice children
                // leaves the loop empty and goes straight to the location check.
                oXElementList = m_oXDocument.Element("Device").Elements("SubDevice");

                foreach (XElement oXEl in oXElementList)
                {
                    // Must be set before the call, because ReadSubDeviceFromXML and all its
                    // helpers read the sub-device only through this field.
                    m_oXElementSD = oXEl;
                    oReturnCodeSubDevice = ReadSubDeviceFromXML(strTarget);
                    if (oReturnCodeSubDevice != ReturnCode.OK)
                    {
                        // Turns any non-OK sub-device result into an exception so the shared catch
                        // sends RemovePort and closes the stream; later SubDevice elements are not
                        // read.
                        throw new System.Exception("ReadDeviceFromXML error!");
                    }
                }

                Location oLocation;
                // Looked up under strTarget, so after a temp read the temp path must also be known
                // to the location list.
                oLocation = AllData.m_oLocationList.GetLocation(strTarget);
                if (oLocation == null)
                {
                    throw new System.Exception("Location not exist!");
                }

                // only when device new in project (no temp-write)
                if (strTempLocation == null)
                {
                    oLocation.m_oFileStream = oFileStream;
                    oInformation = new Information();
                    oInformation.m_strPortName = strTarget;
                    oInformation.m_unInfoTyp = (uint)InformationTyp.DeviceRefresh;
                    oInformation.m_oObject = null;
                    m_oSubscriberWCF.NewInformation(oInformation);                    
                }
            }
            catch (System.Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.ReadDeviceFromXML: " + e.Message);
                // Failure tells the subscriber to drop the port under strTarget, the same name
                // used while announcing.
                oInformation = new Information();
                oInformation.m_unInfoTyp = (uint)InformationTyp.RemovePort;
                oInformation.m_strPortName = strTarget;
                oInformation.m_oObject = null;
                m_oSubscriberWCF.NewInformation(oInformation);
                oFileStream.Close();
                return ReturnCode.Exception;
            }

            // Clears the parsed document and current element only on success; the failure returns
            // above leave them set.
            m_oXElement = null;
            m_oXDocument = null;
            m_oXElementSD = null;

            return ReturnCode.OK;
        }

        /// <summary>
        /// Announces one sub-device held in m_oXElementSD under the port name strLocation, then
        /// fills it in. The DeviceID, GSDN and SDIN attributes must all exist, and the first
        /// Assembly under Params must carry an id, or an exception ends in RemovePort and
        /// Exception. The five content readers run in a fixed order and the first non-OK code is
        /// returned as is, without RemovePort here; the caller turns it into RemovePort.
        /// </summary>
        internal ReturnCode ReadSubDeviceFromXML(String strLocation)
        {
            XAttribute oX;
            ReturnCode oReturnCode;
            Information oInformation;

            try
            {
                // DeviceID
                oX = m_oXElementSD.Attribute("DeviceID");
                String strDeviceID = oX.Value;

                // GSDN
                oX = m_oXElementSD.Attribute("GSDN");
                String strGroupSubDeviceName = oX.Value;

                // SDIN
                oX = m_oXElementSD.Attribute("SDIN");
                String strSubDeviceInstanceName = oX.Value;

                // GroupSubDevice-Link
                Link oLinkSubDevice;

                // get GroupSubDevice
                IEnumerable<XElement> oXEl = null;
                oXEl = m_oXElementSD.Elements("Params").Elements("Assembly");
                // First() throws when Params has no Assembly child, so a sub-device without any
                // param assembly fails as a whole.
                String strLink = oXEl.First().Attribute("id").Value;
                oLinkSubDevice = new Link(strLink);
                // Rebuilds the link from only the group sub-device ID and instance, so the base
                // link carries nothing from the assembly or param parts of the id.
                oLinkSubDevice = new Link(oLinkSubDevice.uc1GroupSubDeviceID, oLinkSubDevice.uc2SubDeviceInstance);

                // One Information object is reused for the four announcements below; only the
                // fields set before each call change, so m_strPortName from here, and m_aucLink
                // once set at AddGroupSubDevice, carry over to the later calls.
                oInformation = new Information();
                oInformation.m_unInfoTyp = (uint)InformationTyp.AddPort;
                oInformation.m_strPortName = strLocation;
                m_oSubscriberWCF.NewInformation(oInformation);

                // DeviceNumber
                InfoDevice oDeviceNumber = new InfoDevice();
                oInformation.m_unInfoTyp = (uint)InformationTyp.AddDevice;
                // The device is announced with no device number.
                oDeviceNumber.aucDeviceNumber = null;
                oInformation.m_oObject = oDeviceNumber;
                m_oSubscriberWCF.NewInformation(oInformation);
                // GroupSubDevice
                InfoGroupSubDevice oInfoGroupSubDevice = new InfoGroupSubDevice();
                oInformation.m_unInfoTyp = (uint)InformationTyp.AddGroupSubDevice;
                oInfoGroupSubDevice.strGroupSubDeviceName = strGroupSubDeviceName;
                oInfoGroupSubDevice.ucGroupSubDeviceID = oLinkSubDevice.uc1GroupSubDeviceID;
                // AddDevice above went out before any link was set; from here on, the sub-device
                // base link is attached.
                oInformation.m_aucLink = oLinkSubDevice.GetArray();
                oInformation.m_oObject = oInfoGroupSubDevice;
                m_oSubscriberWCF.NewInformation(oInformation);
                // SubDevice
                InfoSubDevice oInfoSubDevice = new InfoSubDevice();
                oInformation.m_unInfoTyp = (uint)InformationTyp.AddSubDevice;
                oInfoSubDevice.strInstanceName = strSubDeviceInstanceName;
                oInfoSubDevice.ucInstance = oLinkSubDevice.uc2SubDeviceInstance;
                oInformation.m_oObject = oInfoSubDevice;
                m_oSubscriberWCF.NewInformation(oInformation);

                oReturnCode = ReturnCode.OK;

                // add Params
                oReturnCode = AddParamToSubDevice(strLocation, oLinkSubDevice);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }

                // add Datalogger
                oReturnCode = AddDataloggerToSubDevice(strLocation, oLinkSubDevice);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }

                // add ActualValues
                oReturnCode = AddActualvaluesToSubDevice(strLocation, oLinkSubDevice);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }

                // add ChangeHistory
                oReturnCode = AddChangeHistoryToSubDevice(strLocation, oLinkSubDevice);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }

                // add Diagram
                oReturnCode = AddDiagramToSubDevice(strLocation, oLinkSubDevice);
                if (oReturnCode != ReturnCode.OK)
                {
                    return oReturnCode;
                }
            }
            catch (System.Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.ReadSubDeviceFromXML: " + e.Message);
                // A fresh Information is used so no link or object from the announcements above
                // goes out with RemovePort.
                oInformation = new Information();
                oInformation.m_unInfoTyp = (uint)InformationTyp.RemovePort;
                oInformation.m_strPortName = strLocation;
                oInformation.m_oObject = null;
                m_oSubscriberWCF.NewInformation(oInformation);
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
        }

        #endregion  //Internal Methods

        #region Private Methods

        /// <summary>
        /// Announces every param assembly under Params and the params inside it. Each child of
        /// Params, whatever its element name, must have an id whose group sub-device ID and
        /// instance match oLinkBase; each Param id, with its param ID set to 0xFF, must equal its
        /// assembly's id. Any mismatch or bad attribute logs and returns Exception at once, leaving
        /// the items already announced in place.
        /// </summary>
        private ReturnCode AddParamToSubDevice(String strFilePath, Link oLinkBase)
        {
            // Reused for all announcements in this method; m_strPortName is set once, and type,
            // link and object are overwritten before every call.
            Information oInformation = new Information();
            oInformation.m_strPortName = strFilePath;

            Link oLinkAssemblyLast, oLink, oLinkParam, oLinkParamZero;
            oLinkAssemblyLast = new Link();
            oLink = new Link();

            IEnumerable<XElement> oXElList = null;
            IEnumerable<XElement> oXParamList = null;

            try
            {
                oXElList = m_oXElementSD.Elements("Params").Elements();

                if (oXElList != null)
                {
                    foreach (XElement oXEl in oXElList)
                    {
                        // Param-Assembly
                        String strLink = oXEl.Attribute("id").Value;
                        oLink = new Link(strLink);

                        #region Check Link

                        if ((oLink.uc1GroupSubDeviceID != oLinkBase.uc1GroupSubDeviceID)
                            || (oLink.uc2SubDeviceInstance != oLinkBase.uc2SubDeviceInstance))
                        {
                            throw new System.Exception("Assembly-Link not same!");
                        }

                        #endregion  //Check Link

                        #region Write GroupParamAssembly if new

                        // Copying the assembly link and blanking its instance to 0xFF gives the
                        // key of its group param assembly.
                        oLinkParamZero = new Link(oLink);
                        // clear Param-Instance
                        oLinkParamZero.uc4ParamAssemblyInstance = 0xFF;

                        // The group is announced only when this key differs from the previous
                        // assembly's. Example: assemblies with group 3 instance 0, group 3
                        // instance 1, then group 4 instance 0 announce group 3 once and group 4
                        // once; if group 3 came back after group 4, it would be announced again.
                        if (!oLinkAssemblyLast.Equals(oLinkParamZero))
                        {
                            oLinkAssemblyLast = new Link(oLinkParamZero);
                            InfoGroupParamAssembly oInfoGroupParamAssembly = null;
                            oInformation.m_unInfoTyp = (uint)InformationTyp.AddGroupParamAssembly;
                            oInformation.m_aucLink = oLinkAssemblyLast.GetArray();
                            oInfoGroupParamAssembly = new InfoGroupParamAssembly();
                            // The group gets an empty name, since no group name is read from the
                            // file.
                            oInfoGroupParamAssembly.strGroupParamAssemblyName = "";

                            oInfoGroupParamAssembly.ucGroupParamAssemblyID = oLink.uc3GroupParamAssemblyID;
                            oInformation.m_oObject = oInfoGroupParamAssembly;
                            m_oSubscriberWCF.NewInformation(oInformation);
                        }

                        #endregion  //Write GroupParamAssembly if new

                        InfoParamAssembly oInfoParamAssembly = null;
                        oInformation.m_unInfoTyp = (uint)InformationTyp.AddParamAssembly;
                        oInformation.m_aucLink = oLink.GetArray();
                        oInfoParamAssembly = new InfoParamAssembly();
                        // The assembly's Name attribute is required; without it, reading Value
                        // throws and the method returns Exception.
                        oInfoParamAssembly.strInstanceName = oXEl.Attribute("Name").Value;

                        oInfoParamAssembly.ucInstance = oLink.uc4ParamAssemblyInstance;
                        oInformation.m_oObject = oInfoParamAssembly;
                        m_oSubscriberWCF.NewInformation(oInformation);

                        // Params
                        #region Param

                        oXParamList = oXEl.Elements("Param");
                        if (oXElList != null)
                        {
                            foreach (XElement oParam in oXParamList)
                            {

                                try
                                {
                                    strLink = oParam.Attribute("id").Value;
                                    Link oLinkWithParamId = new Link(strLink);
                                    oLinkParam = new Link(oLinkWithParamId);
                                    // Blanking the param ID must give back exactly the assembly
                                    // link, so a param cannot sit under a different assembly than
                                    // its parent element.
                                    oLinkParam.uc5ParamID = 0xFF;

                                    if (!oLinkParam.Equals(oLink))
                                    {
                                        throw new System.Exception("Param-Link not same!");
                                    }

                                    #region Param

                                    InfoParam oInfoParam = new InfoParam();

                                    oInformation.m_unInfoTyp = (uint)InformationTyp.AddParam;
                                    oInformation.m_aucLink = oLinkWithParamId.GetArray();
                                    oInfoParam.ucParamID = oLinkWithParamId.uc5ParamID;
                                    oInfoParam.strSymbol = oParam.Attribute("Symbol").Value;
                                    // Property is parsed first, because its type and unit decide
                                    // how Value, Default, Min and Max are converted.
                                    oInfoParam.ulProperty = Convert.ToUInt64(oParam.Attribute("Property").Value);
                                    Property oProperty = new Property(oInfoParam.ulProperty);

                                    oInfoParam.ulValue = StringToValue(oParam.Attribute("Value").Value, oProperty);
                                    oInfoParam.ulDefault = StringToValue(oParam.Attribute("Default").Value, oProperty);
                                    // Min and Max pass bMinMax so a COMBO unit reads them as plain
                                    // unsigned integers, whatever the param type.
                                    oInfoParam.ulMin = StringToValue(oParam.Attribute("Min").Value, oProperty, true);
                                    oInfoParam.ulMax = StringToValue(oParam.Attribute("Max").Value, oProperty, true);
                                    // Params loaded from file start out unchanged.
                                    oInfoParam.bChanged = false;
                                    oInformation.m_oObject = oInfoParam;

                                    m_oSubscriberWCF.NewInformation(oInformation);
                                    #endregion  //Param
                                }
                                catch (System.Exception e)
                                {
                                    Helper.ConsoleWriteLine("Exception XMLFileRead.AddParamToSubDevice: " + e.Message);
                                    return ReturnCode.Exception;
                                }
                            }
                        }
                        #endregion  //Param
                    }
                }
            }
            catch (System.Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddParamToSubDevice: " + e.Message);
                return ReturnCode.Exception;
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Reads the optional single Datalogger element. No element gives OK and more than one
        /// throws. It announces the logged link list, then resolves those links to params of the
        /// sub-device, and sends one AddDataloggerEntry per Entry, with the Data values parsed by
        /// the matching param's Property. A sub-device that cannot be found returns Unknown_Device,
        /// and a failed param lookup returns UNKNOWN.
        /// </summary>
        private ReturnCode AddDataloggerToSubDevice(String strFilePath, Link oLinkBase)
        {
            Information oInformation = new Information();
            // The base link and path stay fixed for every notification from this method.
            oInformation.m_aucLink = oLinkBase.GetArray();
            oInformation.m_strPortName = strFilePath;

            IEnumerable<XElement> oXElList = null;
            IEnumerable<XElement> oXElEntryList = null;

            try
            {
                oXElList = m_oXElementSD.Elements("Datalogger");

                if (oXElList != null)
                {
                    if (oXElList.Count() > 1)
                    {
                        throw new System.Exception("Datalogger exist twice!");
                    }
                    if (oXElList.Count() == 0)
                    {
                        return ReturnCode.OK;
                    }

                    XElement oXElDatalogger = oXElList.First();
                    // Link
                    List<Link> listLink;
                    // The Links attribute lists which params each Entry's Data values belong to,
                    // in order.
                    listLink = StringToLinkList(oXElDatalogger.Attribute("Links").Value);
                    // ParamLinkList
                    oInformation.m_unInfoTyp = (uint)InformationTyp.AddDatalogger;
                    // The link list is announced before the lookups below, so it is sent even when
                    // they later fail.
                    oInformation.m_oObject = LinksToParamLinkList(listLink);
                    m_oSubscriberWCF.NewInformation(oInformation);
                    // SubDevice holen
                    SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, oLinkBase);
                    if (oSubDevice == null)
                    {
                        return ReturnCode.Unknown_Device;
                    }
                    // Params der ParamLinkList holen
                    List<Param> listLoggerParam = GetParamList(oSubDevice, listLink);
                    if (listLoggerParam == null)
                    {
                        return ReturnCode.UNKNOWN;
                    }

                    oXElEntryList = oXElDatalogger.Elements("Entry");

                    if (oXElEntryList != null)
                    {
                        oInformation.m_unInfoTyp = (uint)InformationTyp.AddDataloggerEntry;

                        foreach (XElement oXEl in oXElEntryList)
                        {
                            // einzelne Entrys holen
                            // Time
                            String strTime = oXEl.Attribute("Time").Value;
                            // Values
                            String strValues = oXEl.Attribute("Data").Value;

                            // The same Information object is resent with a new value list each
                            // time, so each notification carries only the current entry.
                            oInformation.m_oObject = EntryToParamValueList(strTime, listLoggerParam, strValues);

                            m_oSubscriberWCF.NewInformation(oInformation);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddDataloggerToSubDevice: " + e.Message);
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Same steps as AddDataloggerToSubDevice, applied to the optional single Actualvalues
        /// element and sent as AddActualValues and AddActualValuesEntry. No element gives OK, more
        /// than one throws, an unknown sub-device returns Unknown_Device, and a failed param lookup
        /// returns UNKNOWN.
        /// </summary>
        private ReturnCode AddActualvaluesToSubDevice(String strFilePath, Link oLinkBase)
        {
            Information oInformation = new Information();
            oInformation.m_aucLink = oLinkBase.GetArray();
            oInformation.m_strPortName = strFilePath;

            IEnumerable<XElement> oXElList = null;
            IEnumerable<XElement> oXElEntryList = null;

            try
            {
                oXElList = m_oXElementSD.Elements("Actualvalues");

                if (oXElList != null)
                {
                    if (oXElList.Count() > 1)
                    {
                        throw new System.Exception("Actualvalues exist twice!");
                    }
                    if (oXElList.Count() == 0)
                    {
                        return ReturnCode.OK;
                    }

                    XElement oXElDatalogger = oXElList.First();
                    // Link
                    List<Link> listLink;
                    // The Links attribute fixes which param each value in an Entry's Data belongs
                    // to, by position.
                    listLink = StringToLinkList(oXElDatalogger.Attribute("Links").Value);
                    // ParamLinkList
                    oInformation.m_unInfoTyp = (uint)InformationTyp.AddActualValues;
                    oInformation.m_oObject = LinksToParamLinkList(listLink);
                    m_oSubscriberWCF.NewInformation(oInformation);
                    // SubDevice holen
                    SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strFilePath, oLinkBase);
                    if (oSubDevice == null)
                    {
                        return ReturnCode.Unknown_Device;
                    }
                    // Params der ParamLinkList holen
                    List<Param> listLoggerParam = GetParamList(oSubDevice, listLink);
                    if (listLoggerParam == null)
                    {
                        return ReturnCode.UNKNOWN;
                    }

                    oXElEntryList = oXElDatalogger.Elements("Entry");

                    if (oXElEntryList != null)
                    {
                        oInformation.m_unInfoTyp = (uint)InformationTyp.AddActualValuesEntry;

                        foreach (XElement oXEl in oXElEntryList)
                        {
                            // einzelne Entrys holen
                            // Time
                            String strTime = oXEl.Attribute("Time").Value;
                            // Values
                            String strValues = oXEl.Attribute("Data").Value;

                            // Each Entry's values are parsed with the Property of the param at the
                            // same index.
                            oInformation.m_oObject = EntryToParamValueList(strTime, listLoggerParam, strValues);

                            m_oSubscriberWCF.NewInformation(oInformation);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddActualvaluesToSubDevice: " + e.Message);
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Reads the optional single ChangeHistory element and, for each Entry, builds the param as
        /// it was and as it became, then hands both with the entry time to AddChangeHistoryEntry.
        /// An Entry whose link, with its last three parts blanked to 0xFF, differs from oLinkBase
        /// throws, and so does a missing or unparsable old-value attribute; either way the method
        /// returns Exception.
        /// </summary>
        private ReturnCode AddChangeHistoryToSubDevice(String strFilePath, Link oLinkBase)
        {
            IEnumerable<XElement> oXElList = null;
            IEnumerable<XElement> oXElEntryList = null;

            try
            {
                oXElList = m_oXElementSD.Elements("ChangeHistory");

                if (oXElList != null)
                {
                    if (oXElList.Count() > 1)
                    {
                        throw new System.Exception("ChangeHistory exist twice!");
                    }
                    if (oXElList.Count() > 0)
                    {
                        XElement oXElDatalogger = oXElList.First();
                        oXElEntryList = oXElDatalogger.Elements("Entry");

                        if (oXElEntryList != null)
                        {
                            foreach (XElement oXEl in oXElEntryList)
                            {
                                // einzelne Entrys holen
                                // Time
                                String strTime = oXEl.Attribute("Time").Value;
                                // LIN
                                String strLin = oXEl.Attribute("id").Value;


                                // The id here is a full param link: group sub-device, instance,
                                // group param assembly, assembly instance and param ID.
                                Link oLinkParam = new Link(strLin);

                                // Check Link
                                Link oLinkCheck = new Link(oLinkParam);
                                // Blanking the three param-side parts must give exactly oLinkBase,
                                // so an entry cannot refer to another sub-device.
                                oLinkCheck.uc3GroupParamAssemblyID = 0xFF;
                                oLinkCheck.uc4ParamAssemblyInstance = 0xFF;
                                oLinkCheck.uc5ParamID = 0xFF;
                                if (!oLinkCheck.Equals(oLinkBase))
                                {
                                    throw new System.Exception("ChangeHistory-Link not same!");
                                }

                                // Old Param-Data
                                InfoParam oInfoParam = new InfoParam();
                                oInfoParam.ucParamID = oLinkParam.uc5ParamID;
                                oInfoParam.strSymbol = oXEl.Attribute("Symbol").Value;
                                oInfoParam.ulProperty = Convert.ToUInt64(oXEl.Attribute("Property").Value);
                                Property oProperty = new Property(oInfoParam.ulProperty);

                                oInfoParam.ulValue = StringToValue(oXEl.Attribute("Value").Value, oProperty);
                                oInfoParam.ulDefault = StringToValue(oXEl.Attribute("Default").Value, oProperty);
                                oInfoParam.ulMin = StringToValue(oXEl.Attribute("Min").Value, oProperty, true);
                                oInfoParam.ulMax = StringToValue(oXEl.Attribute("Max").Value, oProperty, true);
                                oInfoParam.bChanged = false;

                                // The old state is built first from the unprefixed attributes; the
                                // New* attributes below are applied to the same InfoParam
                                // afterwards.
                                Param oParamOld = new Param(oInfoParam, oLinkParam);

                                // New Param-Data
                                IEnumerable<XAttribute> oXAttributes = null;

                                try
                                {
                                    // Property
                                    oXAttributes = oXEl.Attributes("NewProperty");
                                    if (oXAttributes.Count() == 1)
                                    {
                                        oInfoParam.ulProperty = Convert.ToUInt64(oXAttributes.First().Value);
                                        // A new Property replaces oProperty before the new Value,
                                        // Default, Min and Max are parsed, so those are read with
                                        // the new type.
                                        oProperty = new Property(oInfoParam.ulProperty);
                                    }
                                    // Value
                                    oXAttributes = oXEl.Attributes("NewValue");
                                    if (oXAttributes.Count() == 1)
                                    {
                                        oInfoParam.ulValue = StringToValue(oXAttributes.First().Value, oProperty);
                                    }
                                    // Default
                                    oXAttributes = oXEl.Attributes("NewDefault");
                                    if (oXAttributes.Count() == 1)
                                    {
                                        oInfoParam.ulDefault = StringToValue(oXAttributes.First().Value, oProperty);
                                    }
                                    // Min
                                    oXAttributes = oXEl.Attributes("NewMin");
                                    if (oXAttributes.Count() == 1)
                                    {
                                        oInfoParam.ulMin = StringToValue(oXAttributes.First().Value, oProperty, true);
                                    }
                                    // Max
                                    oXAttributes = oXEl.Attributes("NewMax");
                                    if (oXAttributes.Count() == 1)
                                    {
                                        oInfoParam.ulMax = StringToValue(oXAttributes.First().Value, oProperty, true);
                                    }
                                }
                                catch (System.Exception eNew)
                                {
                                    // Rethrown with a prefix so the log shows that a New*
                                    // attribute failed, not an old-value one.
                                    throw new System.Exception("ChangeHistory-New value: " + eNew.Message);
                                }
                                Param oParamNew = new Param(oInfoParam, oLinkParam);
                                // Entry time is parsed with the inherited StringToDateTime; a bad
                                // time string throws and fails the whole history.
                                DateTime dt = StringToDateTime(strTime);
                                m_oSubscriberWCF.AddChangeHistoryEntry(strFilePath, dt, oParamOld, oParamNew);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddChangeHistoryToSubDevice: " + e.Message);
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Reads the optional single Diagram element and sends one AddYAxisEntry per YAxis, one
        /// AddXAxisEntry and one AddChartEntry per Chart, and finally one AddDiagramEntry. All the
        /// attribute variables are declared outside the loops, so an absent attribute keeps the
        /// last value read anywhere earlier, starting from 0, 1 for CountSerie, false and null.
        /// Each Chart must have an XAxis, or First() throws and the method returns Exception.
        /// </summary>
        private ReturnCode AddDiagramToSubDevice(String strFilePath, Link oLinkBase)
        {
            
            List<Link> listLink;
            Link oLink = null;
            Int32 nPositionLegend = 0;
            IEnumerable<XElement> oXElList = null;
            IEnumerable<XElement> oSubXElList = null;
            IEnumerable<XElement> oSubSubXElList = null;
            IEnumerable<XElement> oSubSubSubXElList = null;
            IEnumerable<XAttribute> oXAttributes = null;

            Int32 nChartNumber = 0;
            Int32 nAxisNumber = 0;
            Int32 nCountSeries = 1;
            // Axis limits are kept as the raw attribute strings behind IComparable; only the unset
            // defaults are the integer 0.
            IComparable ctActualMin = 0, ctActualMax = 0, ctMin = 0, ctMax = 0;
            Boolean bVisible = false;
            Boolean bStreaming = false;
            Boolean bFullGraph = false;
            // Collects the series of one Y axis; it is cleared after each AddYAxisEntry, so series
            // never carry over to the next axis.
            List<SavedSerie> listSavedSerie = new List<SavedSerie>();

            try
            {
                oXElList = m_oXElementSD.Elements("Diagram");

                if (oXElList != null)
                {
                    if (oXElList.Count() > 1)
                    {
                        throw new System.Exception("Diagram exist twice!");
                    }
                    if (oXElList.Count() > 0)
                    {
                        // Diagram
                        XElement oDiagram = oXElList.First();
                        // Charts
                        oSubXElList = oDiagram.Elements("Chart");

                        if (oSubXElList != null)
                        {
                            foreach (XElement oChart in oSubXElList)
                            {
                                // einzelne Charts holen
                                // Nummer
                                oXAttributes = oChart.Attributes("No");
                                if (oXAttributes.Count() == 1)
                                {
                                    nChartNumber = Convert.ToInt32(oXAttributes.First().Value);
                                }
                                // Achsen holen
                                oSubSubXElList = oChart.Elements("YAxis");

                                if (oSubSubXElList != null)
                                {
                                    foreach (XElement oAxis in oSubSubXElList)
                                    {
                                        // einzelne Achsen holen
                                        // Nummer
                                        oXAttributes = oAxis.Attributes("No");
                                        if (oXAttributes.Count() == 1)
                                        {
                                            nAxisNumber = Convert.ToInt32(oXAttributes.First().Value);
                                        }
                                        // Anzahl der Serien
                                        oXAttributes = oAxis.Attributes("CountSerie");
                                        if (oXAttributes.Count() == 1)
                                        {
                                            nCountSeries = Convert.ToInt32(oXAttributes.First().Value);
                                        }
                                        // Serien holen
                                        oSubSubSubXElList = oAxis.Elements("Serie");

                                        if (oSubSubSubXElList != null)
                                        {
                                            foreach (XElement oSerie in oSubSubSubXElList)
                                            {
                                                // einzelne Serien holen
                                                // PositionLegend
                                                oXAttributes = oSerie.Attributes("PositionLegend");
                                                if (oXAttributes.Count() == 1)
                                                {
                                                    nPositionLegend = Convert.ToInt32(oXAttributes.First().Value);
                                                }
                                                // Link
                                                oXAttributes = oSerie.Attributes("Link");
                                                if (oXAttributes.Count() == 1)
                                                {
                                                    listLink = StringToLinkList(oXAttributes.First().Value);
                                                    // Only the first link of the Link attribute is kept.
                                                    // An empty list makes the index throw, which fails
                                                    // the diagram.
                                                    oLink = listLink[0];
                                                }
                                                // A serie without a Link attribute is saved with the
                                                // link of the previous serie, or null if none has
                                                // been read yet.
                                                listSavedSerie.Add(new SavedSerie(nPositionLegend, oLink));
                                            }
                                        }
                                        // ActMin
                                        oXAttributes = oAxis.Attributes("ActMin");
                                        if (oXAttributes.Count() == 1)
                                        {
                                            ctActualMin = oXAttributes.First().Value;
                                        }
                                        // ActMax
                                        oXAttributes = oAxis.Attributes("ActMax");
                                        if (oXAttributes.Count() == 1)
                                        {
                                            ctActualMax = oXAttributes.First().Value;
                                        }
                                        // Min
                                        oXAttributes = oAxis.Attributes("Min");
                                        if (oXAttributes.Count() == 1)
                                        {
                                            ctMin = oXAttributes.First().Value;
                                        }
                                        // Max
                                        oXAttributes = oAxis.Attributes("Max");
                                        if (oXAttributes.Count() == 1)
                                        {
                                            ctMax = oXAttributes.First().Value;
                                        }
                                        // The last serie link read is also passed as the axis
                                        // link, so an axis with no series sends the link of the
                                        // previous axis's last serie.
                                        m_oSubscriberWCF.AddYAxisEntry(strFilePath, nChartNumber, nAxisNumber,
                                            nCountSeries, ctActualMin, ctActualMax, ctMin, ctMax, listSavedSerie, oLink);

                                        // Strings der Serien löschen 
                                        listSavedSerie.Clear();
                                    }
                                }
                                // Xaches
                                oSubSubXElList = oChart.Elements("XAxis");
                                // First() throws on a Chart without XAxis; with several, only the
                                // first is read.
                                XElement oXAxis = oSubSubXElList.First();
                                // ActMin
                                oXAttributes = oXAxis.Attributes("ActMin");
                                if (oXAttributes.Count() == 1)
                                {
                                    ctActualMin = oXAttributes.First().Value;
                                }
                                // ActMax
                                oXAttributes = oXAxis.Attributes("ActMax");
                                if (oXAttributes.Count() == 1)
                                {
                                    ctActualMax = oXAttributes.First().Value;
                                }
                                // Min
                                oXAttributes = oXAxis.Attributes("Min");
                                if (oXAttributes.Count() == 1)
                                {
                                    ctMin = oXAttributes.First().Value;
                                }
                                // Max
                                oXAttributes = oXAxis.Attributes("Max");
                                if (oXAttributes.Count() == 1)
                                {
                                    ctMax = oXAttributes.First().Value;
                                }
                                if (oSubSubXElList != null)
                                {
                                    m_oSubscriberWCF.AddXAxisEntry(strFilePath, nChartNumber, ctActualMin, ctActualMax, ctMin, ctMax, oLink);
                                }
                                // Attribute Visibility
                                oXAttributes = oChart.Attributes("Visible");
                                if (oXAttributes.Count() == 1)
                                {
                                    // Any nonzero number means visible; a value that is not an
                                    // integer throws and fails the diagram.
                                    if (Convert.ToInt32(oXAttributes.First().Value) == 0)
                                    {
                                        bVisible = false;
                                    }
                                    else
                                    {
                                        bVisible = true;
                                    }
                                }
                                m_oSubscriberWCF.AddChartEntry(strFilePath, nChartNumber, bVisible, oLink);
                            }
                        }
                        // Attribute Streaming
                        oXAttributes = oDiagram.Attributes("Streaming");
                        if (oXAttributes.Count() == 1)
                        {
                            if (Convert.ToInt32(oXAttributes.First().Value) == 0)
                            {
                                bStreaming = false;
                            }
                            else
                            {
                                bStreaming = true;
                            }
                        }
                        // Attribute FullGraph
                        oXAttributes = oDiagram.Attributes("FullGraph");
                        if (oXAttributes.Count() == 1)
                        {
                            if (Convert.ToInt32(oXAttributes.First().Value) == 0)
                            {
                                bFullGraph = false;
                            }
                            else
                            {
                                bFullGraph = true;
                            }
                        }
                        // Streaming and FullGraph, like Visible, count as true for any nonzero
                        // integer and keep false when absent.
                        m_oSubscriberWCF.AddDiagramEntry(strFilePath, bStreaming, bFullGraph, oLink);

                    }
                }
            }
            catch (System.Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.AddDiagramToSubDevice: " + e.Message);
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Converts each link to its byte-array form for the subscriber. Example: three links give
        /// a jagged array of three byte arrays in the same order; an empty list gives an empty
        /// array.
        /// </summary>
        private InfoParamLinkList LinksToParamLinkList(List<Link> listLink)
        {
            InfoParamLinkList oInfoParamLinkList = new InfoParamLinkList();
            Byte[][] aucLinks = new Byte[listLink.Count()][];

            Int32 nPos = 0;
            foreach (Link oLink in listLink)
            {
                aucLinks[nPos++] = new Link(oLink).GetArray();
            }

            oInfoParamLinkList.aucValue = aucLinks;
            return oInfoParamLinkList;
        }

        /// <summary>
        /// Builds one timestamped value row from an Entry. Data is split on ';' and value i is
        /// parsed with the Property of listParam[i]. Example: "12;-3" with a U8 param and an S16
        /// param gives 12 and the sign-extended word of -3. A row with more values than params
        /// makes listParam[i] throw; one with fewer fills only its own count, as the array length
        /// equals the number of values.
        /// </summary>
        private InfoParamValueList EntryToParamValueList(
            String strDateTime,
            List<Param> listParam,
            String strValues)
        {
            InfoParamValueList oInfoParamValueList = new InfoParamValueList();
            oInfoParamValueList.oDateTime = StringToDateTime(strDateTime);
            String[] strValue = strValues.Split(';');
            UInt64[] ulValue = new UInt64[strValue.Count()];

            Int32 i = 0;
            foreach (String strVal in strValue)
            {
                try
                {
                    ulValue[i] = StringToValue(strVal, listParam[i].oProperty);
                }
                catch (System.Exception e)
                {
                    // Wrapping names the failing value text in the message while the original
                    // error text is kept.
                    throw new System.Exception("Entry value " + strVal + ": " + e.Message);
                }
                i++;
            }
            oInfoParamValueList.aulValue = ulValue;
            return oInfoParamValueList;
        }

        /// <summary>
        /// Walks the Params tree the same way AddParamToSubDevice does, with the same link checks,
        /// but only sends ParamChanged with each param's Value, marked unchanged, for params
        /// already announced; no group, assembly or param is added. A mismatch or bad attribute
        /// logs and returns Exception, but unlike AddParamToSubDevice the whole walk shares one
        /// catch.
        /// </summary>
        private ReturnCode ParamValuesToSubDevice(String strFilePath, Link oLinkBase)
        {

            Information oInformation = new Information();
            oInformation.m_strPortName = strFilePath;
            Link oLinkParamValue, oLink;
            String strLink;
            oLink = new Link();

            IEnumerable<XElement> oXElList = null;
            IEnumerable<XElement> oSubXElList = null;
            Property oProperty;

            try
            {
                oXElList = m_oXElementSD.Elements("Params").Elements();

                if (oXElList != null)
                {
                    foreach (XElement oXEl in oXElList)
                    {
                        // Param-Assembly
                        strLink = oXEl.Attribute("id").Value;
                        oLink = new Link(strLink);

                        #region Check Link

                        if ((oLink.uc1GroupSubDeviceID != oLinkBase.uc1GroupSubDeviceID)
                            || (oLink.uc2SubDeviceInstance != oLinkBase.uc2SubDeviceInstance))
                        {
                            throw new System.Exception("Assembly-Link not same!");
                        }

                        #endregion  //Check Link

                        // Params
                        oSubXElList = oXEl.Elements("Param");

                        if (oXElList != null)
                        {
                            foreach (XElement oParam in oSubXElList)
                            {
                                #region Param

                                strLink = oParam.Attribute("id").Value;
                                Link oLinkParam = new Link(strLink);
                                oLinkParamValue = new Link(oLinkParam);
                                oLinkParamValue.uc5ParamID = 0xFF;

                                if (!oLinkParamValue.Equals(oLink))
                                {
                                    throw new System.Exception("Param-Link not same!");
                                }

                                oInformation.m_unInfoTyp = (uint)InformationTyp.ParamChanged;
                                oInformation.m_aucLink = oLinkParam.GetArray();
                                // Only Property and Value are read here; Default, Min and Max are
                                // not touched.
                                oProperty = new Property(Convert.ToUInt64(oParam.Attribute("Property").Value));
                                // ParamValues
                                InfoParamValue oInfoParamValue = new InfoParamValue();
                                oInfoParamValue.ulValue = StringToValue(oParam.Attribute("Value").Value, oProperty);
                                oInfoParamValue.bChanged = false;
                                oInformation.m_oObject = oInfoParamValue;

                                m_oSubscriberWCF.NewInformation(oInformation);
                                #endregion  //Param
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Helper.ConsoleWriteLine("Exception XMLFileRead.ParamValuesToSubDevice: " + e.Message);
                return ReturnCode.Exception;
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Turns an attribute string into the raw 64-bit word for a param of the given Property.
        /// Integer types are parsed at their own width and signed ones sign-extended, so an S8
        /// value "-1" becomes UInt64.MaxValue. Floats are stored via DataType.GetU64, and any type
        /// outside the listed ones is parsed directly as UInt64. Parse failures and out-of-range
        /// numbers throw to the caller.
        /// </summary>
        private UInt64 StringToValue(String strValue, Property oProperty, bool bMinMax = false)
        {
            
            UInt64 nRet = 0;

            // For a COMBO unit, Min and Max are read as UInt32 whatever the type, so a float-typed
            // combo still takes integer limits.
            if (bMinMax && oProperty.oUnit == PropertyUnit.COMBO)
            {
                return Convert.ToUInt32(strValue);
            }

            switch (oProperty.oTyp)
            {
                case PropertyTyp.U8:
                    return Convert.ToByte(strValue);
                case PropertyTyp.S8:
                    return (UInt64)Convert.ToSByte(strValue);
                case PropertyTyp.U16:
                    return Convert.ToUInt16(strValue);
                case PropertyTyp.S16:
                    return (UInt64)Convert.ToInt16(strValue);
                case PropertyTyp.U32:
                    return Convert.ToUInt32(strValue);
                case PropertyTyp.S32:
                    return (UInt64)Convert.ToInt32(strValue);
                case PropertyTyp.F32:
                    // Special words are matched case-insensitively before parsing: "n. def." and
                    // "nan" give UInt32.MaxValue, "∞" or a leading "inf" give positive infinity,
                    // and "-∞" or a leading "-inf" give negative infinity.
                    String strCheck32 = strValue.ToLower();
                    if (strCheck32.Equals("n. def.") || strCheck32.Equals("nan"))
                    {
                        return UInt32.MaxValue;
                    }
                    if (strCheck32.Equals("-∞") || strCheck32.StartsWith("-inf"))
                    {
                        return DataType.GetU64(Single.NegativeInfinity);
                    }
                    if (strCheck32.Equals("∞") || strCheck32.StartsWith("inf"))
                    {
                        return DataType.GetU64(Single.PositiveInfinity);
                    }

                    try
                    {
                        // XmlConvert reads the culture-independent form with '.' as the decimal
                        // point, such as "1.5" or "1E3".
                        nRet = DataType.GetU64(System.Xml.XmlConvert.ToSingle(strValue));                        
                    }
                    catch 
                    {
                        // Exactly one comma is taken as a decimal comma: "1,5" becomes "1.5" and
                        // parses. "1.234,5" also has one comma but becomes "1.234.5", fails, and
                        // falls back to the file culture, as does any string with zero or several
                        // commas.
                        if (strValue.Split(',').Length == 2)
                        {
                            try
                            {
                                nRet = DataType.GetU64(System.Xml.XmlConvert.ToSingle(strValue.Replace(',', '.')));
                            }
                            catch
                            {
                                nRet = DataType.GetU64(Convert.ToSingle(strValue, m_oCultureInfoFile));
                            }
                        }
                        else
                        {
                            nRet = DataType.GetU64(Convert.ToSingle(strValue, m_oCultureInfoFile));
                        }
                    }
                    return nRet;
                case PropertyTyp.F64:
                    String strCheck64 = strValue.ToLower();
                    // F64 has the same special words but gives UInt64.MaxValue for an undefined
                    // value, and there is no comma or culture fallback: anything XmlConvert cannot
                    // read throws.
                    if (strCheck64.Equals("n. def.") || strCheck64.Equals("nan"))
                    {
                        return UInt64.MaxValue;
                    }
                    if (strCheck64.Equals("-∞") || strCheck64.StartsWith("-inf"))
                    {
                        return DataType.GetU64(Double.NegativeInfinity);
                    }
                    if (strCheck64.Equals("∞") || strCheck64.StartsWith("inf"))
                    {
                        return DataType.GetU64(Double.PositiveInfinity);
                    }
                    nRet = DataType.GetU64(System.Xml.XmlConvert.ToDouble(strValue));
                    return nRet;
                default:
                    return Convert.ToUInt64(strValue);
            }
        }

        /// <summary>
        /// Puts the character at nPos into byte nPos of a 64-bit word. Example: "AB" with nPos 1
        /// gives 0x42 &lt;&lt; 8 = 0x4200. A position past the end gives 0, and a character code of
        /// 255 or more is stored as '_'.
        /// </summary>
        private UInt64 GetChar(String strValue, Int32 nPos)
        {
            Char[] cArray = strValue.ToCharArray();

            if (strValue.Length < (nPos + 1))
            {
                return 0;
            }
            Char cValue = cArray[nPos];
            if (cValue >= 255)
            {
                cValue = '_';
            }
            return (UInt64)(cValue) << (8 * nPos);
        }

        #endregion  //Private Methods
    }
}
