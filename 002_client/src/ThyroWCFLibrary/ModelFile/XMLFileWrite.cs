/*
 * Serializes a location's device tree into an XML document and saves it either back into the
 * location's open file stream or to a file path. Each public entry point calls DeviceToXML, which
 * loads the default template and stamps its Version attribute. Depending on wildcard values of 255
 * in the link, it then calls AddSubDeviceToXML for one sub-device, for one group's sub-devices or
 * for all of them. AddSubDeviceToXML creates a SubDevice element in the shared field
 * m_oXElementSD, which the builders for parameters, datalogger, actual values, change history and
 * diagram fill before it is appended to m_oXElement. Errors come back as ReturnCode values, and
 * the most recently caught exception is kept in m_oException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;

using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.ModelFile
{
    //*******************************************************************
    internal class XMLFileWrite : XMLFile
    {
        //----------------------------------------------------
        private XElement m_oXElementSD;
        /// <summary>
        /// Holds the exception caught by the most recent failing step. Later failures overwrite it
        /// and a successful run does not clear it, so it only means something right after a call
        /// returned IOException or Exception.
        /// </summary>
        public Exception m_oException;

        //----------------------------------------------------
        public XMLFileWrite()
        {
        }

        //------------------------------------------------------------------
        internal ReturnCode WriteSubDeviceToXML(String strLocation)
        {
            // Rebuilds the XML for the location and rewrites the location's already open file
            // stream in place. It uses an empty language string and bAll true, so datalogger,
            // actual values and change history are written in full.
            ReturnCode oReturnCode;

            Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
            // A missing location and a location without an open stream are told apart by return
            // code: Unknown_Location versus UNKNOWN.
            if (oLocation == null)
            {
                return ReturnCode.Unknown_Location;
            }
            if (oLocation.m_oFileStream == null)
            {
                return ReturnCode.UNKNOWN;
            }

            // The link is a freshly constructed Link, so which of DeviceToXML's three branches
            // runs depends on the default field values of Link.
            oReturnCode = DeviceToXML(strLocation, new Link(), "", true);
            if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }

            // Writing starts at offset zero so the new document replaces the old content instead
            // of being appended after it.
            oLocation.m_oFileStream.Seek(0, System.IO.SeekOrigin.Begin);
            try
            {
                m_oXDocument.Save(oLocation.m_oFileStream);
                // Truncating at the current position removes leftover bytes when the new document
                // is shorter than the old content. For example, a 900-byte save over a 1000-byte
                // file would otherwise leave 100 stale bytes after the closing tag.
                oLocation.m_oFileStream.SetLength(oLocation.m_oFileStream.Position);
                oLocation.m_oFileStream.Flush();
            }
            catch (System.IO.IOException oEx)
            {
                // IOException is caught before the general handler so disk errors get their own
                // return code. In both cases the document fields stay set, because the clearing
                // below is skipped.
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.WriteSubDeviceToXML: " + oEx.Message);
                return ReturnCode.IOException;
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.WriteSubDeviceToXML: " + oEx.Message);
                return ReturnCode.Exception;
            }
            // The built document is released only after a successful save; DeviceToXML reloads the
            // template on every call anyway.
            m_oXElement = null;
            m_oXDocument = null;

            return ReturnCode.OK;
        }

        //------------------------------------------------------------------
        internal ReturnCode WriteSubDeviceToXML(String strLocation, Link oLink, String strFilePath, String strLang, Boolean bAll)
        {
            // Writes to a file path, with a caller-chosen link, language and amount of history. A
            // link with 255 wildcards selects several sub-devices.
            ReturnCode oReturnCode = DeviceToXML(strLocation, oLink, strLang, bAll);
            if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }

            // Save is not inside a try block here, so an exception from it propagates to the
            // caller and the document fields stay set.
            m_oXDocument.Save(strFilePath);
            m_oXElement = null;
            m_oXDocument = null;

            return ReturnCode.OK;
        }

        //------------------------------------------------------------------
        private ReturnCode DeviceToXML(String strLocation, Link oLink, String strLang, Boolean bAll)
        {
            // Loads the default template into the inherited document fields, then appends one
            // SubDevice element per selected sub-device to m_oXElement. The value 255 in a link
            // field acts as a wildcard for that level.
            Device oDevice;
            List<SubDevice> listSubDevice;
            List<GroupSubDevice> listGroupSubDevice;

            ReturnCode oReturnCode = ReturnCode.OK;
            // The template is an embedded resource, read with the requested language. If
            // m_oXElement is still null afterwards, nothing can be added and UNKNOWN is returned.
            ReadXMLDefault("ThyroWCFLibrary.Resources.Files.Default.xml", strLang);
            if (m_oXElement == null)
            {
                return ReturnCode.UNKNOWN;
            }

            XAttribute oVersion = m_oXElement.Attribute("Version");
            if (oVersion != null)
            {
                // Version receives the build date of this assembly as a short date string. That
                // string is formatted by the current culture, so the same build can write
                // different text on differently configured machines.
                oVersion.Value = BuildDateTime.GetBuildDateTime(Assembly.GetExecutingAssembly()).ToShortDateString();
            }


            // Group id 255 selects every sub-device of every group of the location's device, in
            // list order. For example, a device with groups of 2 and 3 sub-devices yields 5
            // SubDevice elements.
            if (oLink.uc1GroupSubDeviceID == 255)
            {
                oDevice = AllData.m_oLocationList.GetDevice(strLocation);
                if (oDevice == null)
                {
                    return ReturnCode.Unknown_Device;
                }
                listGroupSubDevice = oDevice.listGroupSubDevice;
                foreach (GroupSubDevice oGroupSubDevice in listGroupSubDevice)
                {
                    listSubDevice = oGroupSubDevice.listSubDevice;
                    foreach (SubDevice oSubDevice in listSubDevice)
                    {
                        // Each call gets a new Link built from the stored one, because
                        // AddParamToXML overwrites the parameter fields of the link it receives.
                        // The first non-OK result, including Exception, stops the loop, so later
                        // sub-devices are left out.
                        oReturnCode = AddSubDeviceToXML(strLocation, new Link(oSubDevice.oLink), bAll);
                        if (oReturnCode != ReturnCode.OK)
                        {
                            return oReturnCode;
                        }
                    }
                }
            }
            else if (oLink.uc2SubDeviceInstance == 255)
            {
                // Instance 255 with a concrete group id selects all sub-devices of that one group.
                GroupSubDevice oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
                if (oGroupSubDevice == null)
                {
                    return ReturnCode.Unknown_GroupSubDevice;
                }
                listSubDevice = oGroupSubDevice.listSubDevice;
                foreach (SubDevice oSubDevice in listSubDevice)
                {
                    oReturnCode = AddSubDeviceToXML(strLocation, new Link(oSubDevice.oLink), bAll);
                    if (oReturnCode != ReturnCode.OK)
                    {
                        return oReturnCode;
                    }
                }
            }
            else
            {
                // Without wildcards exactly one sub-device is written, and its result is returned
                // unchanged.
                oReturnCode = AddSubDeviceToXML(strLocation, new Link(oLink), bAll);
            }

            return oReturnCode;
        }


        //------------------------------------------------------------------
        private ReturnCode AddSubDeviceToXML(String strLocation, Link oLink, Boolean bAll)
        {
            // Builds one SubDevice element from three lookups and five section builders, then
            // appends it to m_oXElement.
            GroupSubDevice oGroupSubDevice;
            SubDevice oSubDevice;
            Param oParam;
            Link oLink2;
            ReturnCode oReturnCode;
            Boolean bErrorParam = false;

            //--------------------
            oSubDevice = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
            if (oSubDevice == null)
            {
                return ReturnCode.Unknown_Device;
            }

            //--------------------
            oLink2 = new Link(oLink.uc1GroupSubDeviceID);
            // The group is looked up with a link that carries only the group id.
            oGroupSubDevice = AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink2);
            if (oGroupSubDevice == null)
            {
                return ReturnCode.UNKNOWN;
            }

            //--------------------
            oLink2 = new Link(oLink);
            // Zeroing the three parameter fields addresses parameter 0/0/0 of the sub-device,
            // whose value is written as the DeviceID attribute. If that parameter is missing,
            // UNKNOWN is returned.
            oLink2.uc3GroupParamAssemblyID = 0;
            oLink2.uc4ParamAssemblyInstance = 0;
            oLink2.uc5ParamID = 0;
            oParam = AllData.m_oLocationList.GetParam(strLocation, oLink2);
            if (oParam == null)
            {
                return ReturnCode.UNKNOWN;
            }

            // m_oXElementSD must be created before the section builders run, since each of them
            // adds its element to this shared field. SetAttributeValue with a null value would
            // remove the attribute, hence the ?? "" on the id.
            m_oXElementSD = XElement.Parse(@"<SubDevice>  </SubDevice>");
            m_oXElementSD.SetAttributeValue("id", oLink.GetString() ?? "");
            m_oXElementSD.SetAttributeValue("DeviceID", oParam.ulValue + "");
            m_oXElementSD.SetAttributeValue("GSDN", oGroupSubDevice.strGroupSubDeviceName);
            m_oXElementSD.SetAttributeValue("SDIN", oSubDevice.strInstanceName);

            //--------------------
            oReturnCode = AddParamToXML(oSubDevice, oLink);
            // An Exception from a section only marks the sub-device as faulty, and the remaining
            // sections still run. Any other non-OK code aborts before the element is attached to
            // m_oXElement.
            if (oReturnCode == ReturnCode.Exception)
            {
                bErrorParam = true;
            }
            else if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }

            //--------------------
            oReturnCode = AddDataloggerToXML(oSubDevice, bAll);
            // The same rule applies to every section that follows; datalogger, actual values and
            // change history use bAll to limit how many entries they write.
            if (oReturnCode == ReturnCode.Exception)
            {
                bErrorParam = true;
            }
            else if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }

            //--------------------
            oReturnCode = AddActualvaluesToXML(oSubDevice, bAll);
            if (oReturnCode == ReturnCode.Exception)
            {
                bErrorParam = true;
            }
            else if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }

            //--------------------
            oReturnCode = AddChangeHistoryToXML(oSubDevice, bAll);
            if (oReturnCode == ReturnCode.Exception)
            {
                bErrorParam = true;
            }
            else if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }

            //--------------------
            oReturnCode = AddDiagramToXML(oSubDevice, bAll);
            // The diagram builder receives bAll but its output does not depend on it.
            if (oReturnCode == ReturnCode.Exception)
            {
                bErrorParam = true;
            }
            else if (oReturnCode != ReturnCode.OK)
            {
                return oReturnCode;
            }

            try
            {
                // Attaching happens even when a section failed, so a partly filled SubDevice
                // element stays in the document while the method still reports Exception below.
                m_oXElement.Add(m_oXElementSD);
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.SubDeviceToXML: " + oEx.Message);
                return ReturnCode.Exception;
            }

            // Returning Exception here makes DeviceToXML stop its loop, so sub-devices after this
            // one are not written.
            if (bErrorParam == true)
            {
                return ReturnCode.Exception;
            }
            return ReturnCode.OK;
        }

        //------------------------------------------------------------------
        private ReturnCode AddParamToXML(SubDevice oSubDevice, Link oLink)
        {
            // Writes a Params element with one Assembly per parameter assembly and one Param per
            // parameter. The caller's link is used as a cursor and is left pointing at the last
            // parameter visited.
            String strXml;

            try
            {
                strXml = "<Params>  </Params>";
                XElement oXElement = XElement.Parse(strXml);
                
                foreach (GroupParamAssembly oGroupParamAssembly in oSubDevice.listGroupParamAssembly)
                {
                    // The link's group, instance and param fields are overwritten in turn so that
                    // GetString yields the id of the current assembly or parameter.
                    oLink.uc3GroupParamAssemblyID = oGroupParamAssembly.ucGroupParamAssemblyID;
                    foreach (ParamAssembly oParamAssembly in oGroupParamAssembly.listParamAssembly)
                    {
                        oLink.uc4ParamAssemblyInstance = oParamAssembly.ucInstance;
                        // Assembly ids are written with param field 255, matching the wildcard
                        // convention used in DeviceToXML.
                        oLink.uc5ParamID = 255;

                        strXml = "<Assembly ";
                        strXml += "id=\"" + oLink.GetString() + "\" ";
                        strXml += "Name=\"" + oParamAssembly.strInstanceName + "\" ";
                        strXml += "> </Assembly>";

                        XElement oXParamAssembly = XElement.Parse(strXml);
                        foreach (Param oParam in oParamAssembly.listParam)
                        {
                            oLink.uc5ParamID = oParam.ucParamID;

                            strXml = "<Param id=\"" + oLink.GetString() + "\" ";
                            strXml += " Symbol=\"" + oParam.strSymbol + "\" ";
                            // Value and Default use the plain type conversion, while Min and Max
                            // pass true so that combo-unit limits are written as 32-bit integers.
                            strXml += " Value=\"" + ValueToString(oParam.ulValue, oParam.oProperty, false) + "\" ";
                            strXml += " Property=\"" + oParam.oProperty.ulProperty + "\" ";
                            strXml += " Default=\"" + ValueToString(oParam.ulDefault, oParam.oProperty, false) + "\" ";
                            strXml += " Min=\"" + ValueToString(oParam.ulMin, oParam.oProperty, true) + "\" ";
                            strXml += " Max=\"" + ValueToString(oParam.ulMax, oParam.oProperty, true) + "\"> ";
                            strXml += " </Param>";

                            oXParamAssembly.Add(XElement.Parse(strXml));
                        }
                        oXElement.Add(oXParamAssembly);
                        oXParamAssembly = null;
                    }
                }
                // The Params element is attached only after every parameter was built, so an
                // exception leaves no partial Params section in the sub-device.
                m_oXElementSD.Add(oXElement);
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.AddParamToXML: " + oEx.Message);
                return ReturnCode.Exception;
            }

            return ReturnCode.OK;
        }

        //------------------------------------------------------------------
        private ReturnCode AddDataloggerToXML(SubDevice oSubDevice, Boolean bAll)
        {
            // A sub-device without a datalogger writes no element and counts as success.
            if (oSubDevice.oDataLogger == null)
            {
                return ReturnCode.OK;
            }

            String strXml;
            // GetParamList resolves the logged links to parameters, which AddEntrys needs for each
            // value column's type. A null result returns UNKNOWN and aborts the whole sub-device.
            List<Param> listParam = GetParamList(oSubDevice, oSubDevice.oDataLogger.listLink);
            if (listParam == null)
            {
                return ReturnCode.UNKNOWN;
            }

            try
            {
                strXml = "<Datalogger ";
                // The Links attribute records the column order, so the j-th value in each Data
                // attribute belongs to the j-th link.
                strXml += "Links=\"" + LinksToString(oSubDevice.oDataLogger.listLink) + "\" ";
                strXml += "> </Datalogger>";
                XElement oXDataLogger = XElement.Parse(strXml);

                if (bAll)
                {
                    oXDataLogger = AddEntrys(oXDataLogger, listParam, oSubDevice.oDataLogger.listParamSetEntry);
                }
                else
                {
                    // Without bAll only the newest 64 entries are written, taken from the end of
                    // the list.
                    oXDataLogger = AddEntrys(oXDataLogger, listParam, oSubDevice.oDataLogger.listParamSetEntry, 64);
                }
                
                m_oXElementSD.Add(oXDataLogger);
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.AddDataloggerToXML: " + oEx.Message);
                return ReturnCode.Exception;
            }

            return ReturnCode.OK;
        }

        //------------------------------------------------------------------
        private ReturnCode AddActualvaluesToXML(SubDevice oSubDevice, Boolean bAll)
        {
            // Same structure as the datalogger section, except that without bAll only the last
            // entry is written.
            if (oSubDevice.oActualValues == null)
            {
                return ReturnCode.OK;
            }

            String strXml;
            List<Param> listParam = GetParamList(oSubDevice, oSubDevice.oActualValues.listLink);
            if (listParam == null)
            {
                return ReturnCode.UNKNOWN;
            }

            try
            {
                strXml = "<Actualvalues ";
                strXml += "Links=\"" + LinksToString(oSubDevice.oActualValues.listLink) + "\" ";
                strXml += "> </Actualvalues>";
                XElement oXActualvalues = XElement.Parse(strXml);

                if (bAll)
                {
                    oXActualvalues = AddEntrys(oXActualvalues, listParam, oSubDevice.oActualValues.listParamSetEntry);
                }
                else
                {
                    oXActualvalues = AddEntrys(oXActualvalues, listParam, oSubDevice.oActualValues.listParamSetEntry, 1);
                }
                m_oXElementSD.Add(oXActualvalues);
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.AddActualvaluesToXML: " + oEx.Message);
                return ReturnCode.Exception;
            }

            return ReturnCode.OK;
        }

        //------------------------------------------------------------------
        private String LinksToString(List<Link> listLink)
        {
            // Joins link strings with semicolons and no trailing separator: two links give "a;b"
            // and an empty list gives an empty string.
            Boolean bFirst;
            String strLinks = "";
            bFirst = true;
            foreach (Link oLink in listLink)
            {
                if (bFirst)
                {
                    bFirst = false;
                }
                else
                {
                    strLinks += ";";
                }
                strLinks += oLink.GetString();
            }
            return strLinks;
        }

        //------------------------------------------------------------------
        private Link GetLinkToSubdevice(Location oLocation)
        {
            // Returns a link to the first sub-device of the location's first group. It returns
            // null when a list is empty or a reference on the way is null, because First and
            // member access then throw and the catch turns any failure into null.
            Link oLink = new Link();
            try
            {
                GroupSubDevice oGroupSubDevice = oLocation.oDevice.listGroupSubDevice.First();
                oLink.uc1GroupSubDeviceID = oGroupSubDevice.ucGroupSubDeviceID;
                oLink.uc2SubDeviceInstance = oGroupSubDevice.listSubDevice.First().ucInstance;
            }
            catch
            {
                return null;
            }
            return oLink;
        }

        //------------------------------------------------------------------
        private XElement AddEntrys(XElement oXElement, List<Param> listParam, List<ParamSetEntry> listParamSetEntry, int nAnzahl = -1)
        {
            String strXml;
            Boolean bFirst;
            int nStart;
            int nCount;

            // nAnzahl limits output to the newest entries; -1, 0 or any value not below the count
            // writes all of them.
            nCount = listParamSetEntry.Count();

            // Example: 100 entries with nAnzahl 64 give nStart 36, so entries 36 to 99 are
            // written. With 10 entries nStart stays 0 and all 10 are written.
            if ((nAnzahl >= 1) && (nCount > nAnzahl))
            {
                nStart = nCount - nAnzahl;
            }
            else
            {
                nStart = 0;
            }

            for (int i = nStart; i < nCount; i++)
            {
                ParamSetEntry oParamSetEntry = listParamSetEntry[i];

                strXml = "<Entry ";
                strXml += "Time=\"" + DateTimeToString(oParamSetEntry.oDateTime) + "\" ";
                strXml += "Data=\"";

                bFirst = true;
                // Values are matched to listParam by position, so listParam needs at least as many
                // items as the entry has values. Otherwise the index throws, which the caller
                // catches and reports as Exception.
                for (int j = 0; j < oParamSetEntry.aulValue.Length; j++)
                {
                    if (bFirst)
                    {
                        bFirst = false;
                    }
                    else
                    {
                        strXml += ";";
                    }
                    strXml += ValueToString(oParamSetEntry.aulValue[j], listParam[j].oProperty);
                }

                strXml += "\"> </Entry>";

                // The element is modified in place, and the return value is the same instance.
                oXElement.Add(XElement.Parse((strXml)));
            }
            return oXElement;
        }

        //------------------------------------------------------------------
        private ReturnCode AddChangeHistoryToXML(SubDevice oSubDevice, Boolean bAll)
        {
            // A missing change history writes nothing. A history object without a list returns
            // UNKNOWN, which aborts the sub-device.
            if (oSubDevice.oChangeHistory == null)
            {
                return ReturnCode.OK;
            }

            String strXml;
            List<ParamChangeEntry> listParamChangeEntry = oSubDevice.oChangeHistory.listParamChangeEntry;
            if (listParamChangeEntry == null)
            {
                return ReturnCode.UNKNOWN;
            }

            try
            {
                strXml = "<ChangeHistory";
                strXml += "> </ChangeHistory>";
                XElement oXChangeHistory = XElement.Parse(strXml);

                if (bAll)
                {
                    oXChangeHistory = AddChangeHistoryEntrys(oXChangeHistory, listParamChangeEntry);
                }
                else
                {
                    // Without bAll only the most recent change is written.
                    oXChangeHistory = AddChangeHistoryEntrys(oXChangeHistory, listParamChangeEntry, 1);
                }
                
                m_oXElementSD.Add(oXChangeHistory);
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.AddChangeHistoryToXML: " + oEx.Message);
                return ReturnCode.Exception;
            }

            return ReturnCode.OK;
        }

        //------------------------------------------------------------------
        private ReturnCode AddDiagramToXML(SubDevice oSubDevice, Boolean bAll)
        {
            // Both flags are written as "1" or "0". bAll is not used, so the diagram is always
            // written in full.
            if (oSubDevice.oDiagram == null)
            {
                return ReturnCode.OK;
            }

            String strXml;

            try
            {
                strXml = "<Diagram ";
                strXml += "Streaming=\"";
                if (oSubDevice.oDiagram.oStreaming)
                {
                    strXml += "1\" FullGraph=\"";
                }
                else
                {
                    strXml += "0\" FullGraph=\"";
                }
                if (oSubDevice.oDiagram.oFullGraph)
                {
                    strXml += "1\"";
                }
                else
                {
                    strXml += "0\"";
                }
                strXml += "> </Diagram>";
                XElement oXDiagram = XElement.Parse(strXml);

                // AddChartEntrys handles its own exceptions. Failures inside charts, axes or
                // series are recorded in m_oException, but this method still returns OK.
                oXDiagram = AddChartEntrys(oXDiagram, oSubDevice.oDiagram);
                
                m_oXElementSD.Add(oXDiagram);
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.AddActualvaluesToXML: " + oEx.Message);
                return ReturnCode.Exception;
            }

            return ReturnCode.OK;
        }

        //------------------------------------------------------------------
        private XElement AddChartEntrys(XElement oXElement, SavedDiagram oDiagram)
        {
            // Always attempts three charts, and each iteration has its own try. A chart that
            // throws is left out while the following charts are still written; for example, an
            // oCharts array with two items yields two Chart elements.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    String strXml;

                    strXml = "<Chart ";
                    strXml += "No=\"" + oDiagram.oCharts[i].oNo + "\" ";
                    if (oDiagram.oCharts[i].oVisible == true)
                    {
                        strXml += "Visible=\"1\" ";
                    }
                    else
                    {
                        strXml += "Visible=\"0\" ";
                    }
                    strXml += "> </Chart>";

                    XElement oXChart = XElement.Parse((strXml));

                    // AddAxisEntrys catches its own errors, so the chart is added even if some of
                    // its axes are missing.
                    oXChart = AddAxisEntrys(oXChart, oDiagram.oCharts[i]);

                    oXElement.Add(oXChart);
                }
                catch (System.Exception oEx)
                {
                    m_oException = oEx;
                    Helper.ConsoleWriteLine("Exception XMLFileWrite.AddActualvaluesToXML: " + oEx.Message);
                }
            }
            return oXElement;
        }

        //------------------------------------------------------------------
        private XElement AddAxisEntrys(XElement oXElement, SavedChart oChart)
        {
            // Two Y axes are written first, then one X axis, all under a single try. The first
            // failure stops the rest while axes already added remain; for example, a failure on
            // the second Y axis leaves one YAxis and no XAxis.
            int nYAxis = 2;
            try
            {
                for (int i = 0; i < nYAxis; i++)
                {
                    String strXml;
                    strXml = "<YAxis ";
                    strXml += "No=\"" + oChart.oYAxis[i].oNo + "\" ";
                    strXml += "CountSerie=\"" + oChart.oYAxis[i].oCountSerie + "\" ";
                    strXml += "ActMin=\"" + oChart.oYAxis[i].oActMin + "\" ";
                    strXml += "ActMax=\"" + oChart.oYAxis[i].oActMax + "\" ";
                    strXml += "Min=\"" + oChart.oYAxis[i].oMin + "\" ";
                    strXml += "Max=\"" + oChart.oYAxis[i].oMax + "\" ";
                    strXml += "> </YAxis>";
                    
                    XElement oXYAxis = XElement.Parse((strXml));

                    // The series are added to oXYAxis in place, so the returned element is not
                    // needed.
                    AddSerieEntrys(oXYAxis, oChart.oYAxis[i]);

                    oXElement.Add(oXYAxis);
                }
                {
                    String strXml;
                    strXml = "<XAxis ";
                    strXml += "No=\"" + oChart.oXAxis.oNo + "\" ";
                    strXml += "CountSerie=\"" + oChart.oXAxis.oCountSerie + "\" ";
                    strXml += "ActMin=\"" + oChart.oXAxis.oActMin + "\" ";
                    strXml += "ActMax=\"" + oChart.oXAxis.oActMax + "\" ";
                    strXml += "Min=\"" + oChart.oXAxis.oMin + "\" ";
                    strXml += "Max=\"" + oChart.oXAxis.oMax + "\" ";
                    strXml += "> </XAxis>";

                    // The X axis is written without Serie children.
                    XElement oXXAxis = XElement.Parse((strXml));

                    oXElement.Add(oXXAxis);
                }
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.AddDiagramToXML: " + oEx.Message);
            }
            return oXElement;
        }

        //------------------------------------------------------------------
        private XElement AddSerieEntrys(XElement oXElement, SavedAxis oAxis)
        {
            try
            {
                // The count comes from oCountSerie, not from the array length. If oSeries has
                // fewer items, the index throws after the earlier series were added, and the
                // exception is only recorded.
                for (int i = 0; i < oAxis.oCountSerie; i++)
                {
                    String strXml;

                    strXml = "<Serie ";
                    strXml += "PositionLegend=\"" + oAxis.oSeries[i].oPositionLegend + "\" ";
                    strXml += "Link=\"" + oAxis.oSeries[i].oLink.GetString() + "\" ";
                    strXml += "> </Serie>";
                    oXElement.Add(XElement.Parse(strXml));
                }
            }
            catch (System.Exception oEx)
            {
                m_oException = oEx;
                Helper.ConsoleWriteLine("Exception XMLFileWrite.AddDiagramToXML: " + oEx.Message);
            }
            return oXElement;
        }

        //------------------------------------------------------------------
        private XElement AddChangeHistoryEntrys(XElement oXElement, List<ParamChangeEntry> listParamChangeEntry, int nAnzahl = -1)
        {
            String strXml;
            int nStart;
            int nCount;

            nCount = listParamChangeEntry.Count();

            if ((nAnzahl >= 1) && (nCount > nAnzahl))
            {
                nStart = nCount - nAnzahl;
            }
            else
            {
                nStart = 0;
            }

            for (int i = nStart; i < nCount; i++)
            {
                ParamChangeEntry oParamChangeEntry = listParamChangeEntry[i];

                //<Entry Time="2014-11-12 12:49:28" id="000400" Symbol="DEBUGFIRESTARTER" Value="1" Default="0" Min="0" Max="65535" NewValue="2" />
                strXml = "<Entry ";
                // Every entry repeats all attributes of the old parameter state.
                strXml += "Time=\"" + DateTimeToString(oParamChangeEntry.oDateTime) + "\" ";
                strXml += " id=\"" + oParamChangeEntry.oParamOld.oLink.GetString() + "\" ";
                strXml += " Symbol=\"" + oParamChangeEntry.oParamOld.strSymbol + "\" ";
                strXml += " Value=\"" + ValueToString(oParamChangeEntry.oParamOld.ulValue, oParamChangeEntry.oParamOld.oProperty) + "\" ";
                strXml += " Property=\"" + oParamChangeEntry.oParamOld.oProperty.ulProperty + "\" ";
                strXml += " Default=\"" + ValueToString(oParamChangeEntry.oParamOld.ulDefault, oParamChangeEntry.oParamOld.oProperty) + "\" ";
                strXml += " Min=\"" + ValueToString(oParamChangeEntry.oParamOld.ulMin, oParamChangeEntry.oParamOld.oProperty, true) + "\" ";
                strXml += " Max=\"" + ValueToString(oParamChangeEntry.oParamOld.ulMax, oParamChangeEntry.oParamOld.oProperty, true) + "\" ";
                // Each New attribute is added only when that field differs between the old and new
                // state. An entry where only the value changed therefore carries NewValue and no
                // other New attributes.
                if (oParamChangeEntry.oParamOld.ulValue != oParamChangeEntry.oParamNew.ulValue)
                {
                    // New values are formatted with the new property, so a changed type also
                    // changes how NewValue is rendered.
                    strXml += " NewValue=\"" + ValueToString(oParamChangeEntry.oParamNew.ulValue, oParamChangeEntry.oParamNew.oProperty) + "\" ";
                }
                if (oParamChangeEntry.oParamOld.oProperty.ulProperty != oParamChangeEntry.oParamNew.oProperty.ulProperty)
                {
                    strXml += " NewProperty=\"" + oParamChangeEntry.oParamNew.oProperty.ulProperty + "\" ";
                }
                if (oParamChangeEntry.oParamOld.ulDefault != oParamChangeEntry.oParamNew.ulDefault)
                {
                    strXml += " NewDefault=\"" + ValueToString(oParamChangeEntry.oParamNew.ulDefault, oParamChangeEntry.oParamNew.oProperty) + "\" ";
                }
                if (oParamChangeEntry.oParamOld.ulMin != oParamChangeEntry.oParamNew.ulMin)
                {
                    strXml += " NewMin=\"" + ValueToString(oParamChangeEntry.oParamNew.ulMin, oParamChangeEntry.oParamNew.oProperty, true) + "\" ";
                }
                if (oParamChangeEntry.oParamOld.ulMax != oParamChangeEntry.oParamNew.ulMax)
                {
                    strXml += " NewMax=\"" + ValueToString(oParamChangeEntry.oParamNew.ulMax, oParamChangeEntry.oParamNew.oProperty, true) + "\" ";
                }

                strXml += "> </Entry>";

                oXElement.Add(XElement.Parse((strXml)));
            }
            return oXElement;
        }

        //---------------------------------------------------
        private String ValueToString(UInt64 ulValue, Property oProperty, Boolean bMinMax = false)
        {
            // For Min and Max of a combo-unit property the type is ignored, and the low 32 bits
            // are written as an unsigned number.
            if ((bMinMax == true) && (oProperty.oUnit == PropertyUnit.COMBO))
            {
                 return "" + (UInt32)ulValue;
            }

            // Integer types keep only the low bits of the 64-bit raw value and read them with the
            // type's sign. For example, 0xFFFF as S16 gives "-1" and 0x1FF as U8 gives "255".
            switch (oProperty.oTyp)
            {
                case PropertyTyp.U8:
                    return "" + (Byte)ulValue;

                case PropertyTyp.S8:
                    return "" + (SByte)ulValue;

                case PropertyTyp.U16:
                    return "" + (UInt16)ulValue;

                case PropertyTyp.S16:
                    return "" + (Int16)ulValue;

                case PropertyTyp.U32:
                    return "" + (UInt32)ulValue;

                case PropertyTyp.S32:
                    return "" + (Int32)ulValue;

                case PropertyTyp.F32:
                    // Float types are decoded by DataType and formatted with XmlConvert, which
                    // uses invariant formatting independent of the current culture.
                    return (XmlConvert.ToString((Single)DataType.GetF32(ulValue)) ?? "");

                case PropertyTyp.F64:
                    return (XmlConvert.ToString(DataType.GetF64(ulValue)) ?? "");

                // Any other type writes the raw 64-bit value as an unsigned decimal.
                default:
                    return "" + ulValue;
            }
        }

        //---------------------------------------------------
        private String GetChar(UInt64 ulValue, Int32 nPos)
        {
            // Returns byte nPos of the value, counting from the least significant byte, as a
            // one-character string; 0 maps to an empty string and 0xFF to "_". For example, 0x1234
            // with nPos 1 gives byte 0x12, and an nPos of 8 or more shifts everything out and
            // returns "".
            UInt64 ulTmp = ulValue;

            for (int i = 0; i < nPos; i++)
            {
                ulTmp = ulTmp >> 8;
            }
            ulTmp = ulTmp & 0xFF;

            if (ulTmp == 0)
            { 
                return "";
            }
            if (ulTmp == 0xFF)
            {
                return "_";
            }

            return "" + (Char)ulTmp;
        }
    }
}
