/*
 * Holds the shared state and helpers for loading an XML device description and converting its
 * values. ReadXMLDefault or ReadXML loads a document and keeps its Device root in protected
 * fields. Loading also sets the culture that StringToDateTime and DateTimeToString use, so those
 * conversions follow the file's lang attribute only after a load. StringToLinkList turns a
 * semicolon-separated reference string into Link objects, and GetParamList resolves those links to
 * Param objects of a SubDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace ThyroWCFLibrary.ModelFile
{
    class XMLFile
    {
        /// <summary>
        /// Lädt eine Datei aus einer Resource.
        /// </summary>
        /// <param name="strFilePath">Pfad zur Datei.</param>
        /// <param name="strLang">Sprache der Datei.</param>
        protected void ReadXMLDefault(String strFilePath, String strLang)
        {
            // The name is a manifest resource name inside the executing assembly, not a file
            // system path.
            Stream oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strFilePath);
            ReadXML(oStream, strLang);
            oStream.Close();
        }

        /// <summary>
        /// Lädt eine Datei aus einem Stream.
        /// </summary>
        /// <param name="oStream">Stream der Datei.</param>
        /// <param name="strLang">Sprache der Datei.</param>
        protected void ReadXML(Stream oStream, String strLang)
        {
            try
            {
                m_oXDocument = XDocument.Load(oStream);
                m_oXElement = m_oXDocument.Element("Device");
                // Without a Device root the document is dropped and m_oXElement stays null, which
                // is the same state a parse error leaves.
                if (m_oXElement == null)
                {
                    m_oXDocument = null;
                }
            }
            catch (System.Xml.XmlException ex)
            {
                Helper.ConsoleWriteLine("Exception XMLFile.ReadXML: " + ex.Message);
                m_oXDocument = null;
                m_oXElement = null;
            }
            catch (System.Exception ex)
            {
                Helper.ConsoleWriteLine("Exception XMLFile.ReadXML: " + ex.Message);
                m_oXDocument = null;
                m_oXElement = null;
            }
            // A non-empty strLang overwrites the lang attribute in memory only. If the element or
            // attribute is missing, the error is swallowed and no attribute is created.
            if (strLang != null && !strLang.Equals(""))
                try
                {
                    XAttribute oXAttributeLang = m_oXElement.Attribute("lang");
                    oXAttributeLang.Value = strLang;
                }
                catch { }
            // The culture is read back from the attribute, so it reflects either the override or
            // the file's own value. Any failure here (no element, no attribute, unknown culture
            // name) falls back to de-DE.
            try
            {
                XAttribute oXAttributeLang = m_oXElement.Attribute("lang");
                String strLang2 = oXAttributeLang.Value;
                m_oCultureInfoFile = CultureInfo.CreateSpecificCulture(strLang2);
            }
            catch
            {
                m_oCultureInfoFile = CultureInfo.CreateSpecificCulture("de-DE");
            }
        }
        /// <summary>
        /// Konvertiert eine Refernz mit ";" getrennten Radressen aus einer XML Datei in eine Liste von Links.
        /// </summary>
        protected List<Link> StringToLinkList(String strLinks)
        {
            List<Link> listLinkTriggerConditions = new List<Link>();
            String[] strLink = strLinks.Split(";".ToCharArray());

            int count = strLink.Count();

            foreach (String item in strLink)
            {
                // Empty items are skipped, so "a;;b;" yields two links.
                if (item.Length > 0)
                {
                    listLinkTriggerConditions.Add(new Link(item));
                }
            }
            return listLinkTriggerConditions;
        }
        protected List<Param> GetParamList(SubDevice oSubDevice, List<Link> listLink)
        {
            Param oParam;
            List<Param> listReturn = new List<Param>();
            // The result is all or nothing: if any link has no Param in oSubDevice, the whole
            // result is null. An empty link list gives an empty list.
            foreach (Link oLink in listLink)
            {
                oParam = oSubDevice.GetParam(oLink);
                if (oParam == null)
                    return null;
                listReturn.Add(oParam);
            }
            return listReturn;
        }

        protected XDocument m_oXDocument;
        protected XElement m_oXElement;

        protected SubscriberWCF m_oSubscriberWCF = new SubscriberWCF();

        /// <summary>
        /// This is the default culture until ReadXML replaces it.
        /// </summary>
        protected CultureInfo m_oCultureInfoFile = CultureInfo.CreateSpecificCulture("de-DE");

        public XMLFile() { }

        public DateTime StringToDateTime(String strDateTime)
        {
            int[] intArray = new int[7];
            Boolean bSuccess = true;

            // The fast path reads fixed positions: year 0-3, month 5-6, day 8-9, hour 11-12,
            // minute 14-15, second 17-18 and milliseconds 20-22. The separator characters are not
            // checked.
            try
            {
                intArray[0] = StringToDateTimePart(strDateTime, 0, 4);
                intArray[1] = StringToDateTimePart(strDateTime, 5, 2);
                intArray[2] = StringToDateTimePart(strDateTime, 8, 2);
                intArray[3] = StringToDateTimePart(strDateTime, 11, 2);
                intArray[4] = StringToDateTimePart(strDateTime, 14, 2);
                intArray[5] = StringToDateTimePart(strDateTime, 17, 2);
                intArray[6] = StringToDateTimePart(strDateTime, 20, 3);
                
                // Any part returning -1 skips the fast path. An out-of-range value such as month
                // 13 makes the constructor throw, which is caught. Both cases fall through to
                // ParseExact.
                foreach (int i in intArray) { if (i < 0) bSuccess = false; }

                if (bSuccess)
                    return new DateTime(intArray[0], intArray[1], intArray[2], intArray[3], intArray[4], intArray[5], intArray[6]);
            }
            catch { }

            // ParseExact treats '/' and ':' as the culture's separators, and its FormatException
            // is not caught here.
            return DateTime.ParseExact(strDateTime, "yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfoFile);
        }

        /// <summary>
        /// Returns the field as a number, or -1 when the field is too short, holds a non-digit, or
        /// is directly followed by a digit.
        /// </summary>
        private int StringToDateTimePart(String strDateTime, int nStart, int nLength)
        {
            try
            {
                String strWork;
                // The next character is checked only when the string is longer than
                // nStart+nLength+1. For a 24-character string from DateTimeToString, the
                // millisecond field (20,3) skips this check, reads the first three fraction digits
                // and drops the fourth.
                if (strDateTime.Length > nStart + nLength + 1)
                {
                    strWork = strDateTime.Substring(nStart + nLength, 1);
                    if (strWork.All(Char.IsDigit))
                        return -1;
                }
                else if (strDateTime.Length < nStart + nLength)
                    return -1;
                strWork = strDateTime.Substring(nStart, nLength);
                if (strWork.All(Char.IsDigit))
                    return Int32.Parse(strWork);
                else
                    return -1;
            }
            catch { }
            return -1;
        }

        public String DateTimeToString(DateTime oDateTime)
        {
            // The '/' and ':' are replaced by m_oCultureInfoFile's separators, so de-DE writes
            // dots in the date. StringToDateTime's fast path still reads it because it ignores
            // separators.
            return oDateTime.ToString("yyyy/MM/dd HH:mm:ss ffff", m_oCultureInfoFile);
        }

    }
}
