/*
 * Models one sub-device instance of a device group. It keeps its device numbers, interface kinds,
 * names, and a list of parameter-and-assembly groups sorted by group ID. Link-based lookups go
 * from group to assembly to parameter: GetParam calls GetParamAssembly, which calls
 * GetGroupParamAssembly. Incoming logger, actual-value and single-value messages are written into
 * those parameters, and ParamChanged and AddParam add before/after snapshots to the change
 * history. A single changed flag, shared through ParamChanged, ClearChanged and SetChanged, raises
 * SubDeviceParamValueChanged only when it flips. AddDataLogger and AddActualValues must run before
 * their matching Add...Entry calls, or those entries are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ThyroWCFLibrary.ThyroServiceReference;
using System.Xml.Serialization;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
    [Serializable()]
    public class SubDevice
    {
        private byte[]                      m_aucDeviceNumber;          // z.B. LIN-Nummer oder DO-Nummernbasis
        private FC[]                        m_aoFC;                     // Interfacearten
        private string                      m_strInstanceName;          // Instanzname im SubDevice
        private string                      m_strConnectionName;        // Name der Kommunikationsverbindung
        /// <summary>
        /// The fields marked NonSerialized are left at their defaults (false or null) after binary
        /// deserialization, which is one reason several methods below check for null first.
        /// </summary>
        [NonSerialized]
        private bool                        m_bParamChanged;            // hat sich ein Parameterwert geaendert
        [NonSerialized]
        private GroupSubDevice              m_oParentGSD;               // zugehoeriges GSD 
        private List<GroupParamAssembly>    m_listGroupParamAssembly;   // Liste der P&A-Gruppen im SubDevice
        private Link                        m_oLink;
        [NonSerialized]
        private DataLogger                  m_oDataLogger;              // Objekt fuer den DataLogger
        [NonSerialized]
        private ActualValues                m_oActualValues;            // Objekt fuer ActualValues-Werte im SubDevice
        [NonSerialized]
        private ChangeHistory               m_oChangeHistory;           // Objekt fuer die Change-History im SubDevice
        [NonSerialized]
        private SavedDiagram                m_oDiagram;                 // Objekt fuer das Diagramm im SubDevice


        /// <summary>
        /// The field: target puts NonSerialized on the event's hidden delegate field, so
        /// subscribers are not serialized along with the sub-device.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler           SubDeviceParamValueChanged; // Event für Veränderung eines Parameterwertes im SubDevice

        /// <summary>
        /// The instance number is not stored on its own; it is read from the second level of the
        /// stored link, set in the constructor.
        /// </summary>
        public byte ucInstance
        {
            get
            {
                return m_oLink.uc2SubDeviceInstance;
            }
        }

        public byte[] aucDeviceNumber
        {
            get
            {
                // Returns a copy of the array, so callers cannot change the stored device numbers;
                // the constructor makes sure the array is never null.
                return ((byte[])m_aucDeviceNumber.Clone());
            }
        }

        public FC[] aoFC
        {
            get
            {
                // Returns a copy of the interface-kind array, so callers cannot change the stored
                // array.
                return ((FC[])m_aoFC.Clone());
            }
        }

        public string strInstanceName
        {
            get
            {
                return m_strInstanceName;
            }
        }

        public string strConnectionName
        {
            get
            {
                return m_strConnectionName;
            }
        }

        public List<GroupParamAssembly> listGroupParamAssembly
        {
            get
            {
                List<GroupParamAssembly> list = new List<GroupParamAssembly>();
                // The list is copied under the same lock used by the add and lookup methods, so
                // callers can enumerate the copy while groups are being added; the group objects
                // themselves are shared, not copied.
                lock (m_listGroupParamAssembly)
                {
                    foreach (GroupParamAssembly oGrParam in m_listGroupParamAssembly) // Copy, für Parameterstabilität
                    { 
                        list.Add(oGrParam);
                    }
                }
                return (list);
            }
        }

        /// <summary>
        /// Stays null until AddDataLogger has run; AddDataLoggerEntry and ClearDataLoggerEntrys do
        /// nothing while it is null.
        /// </summary>
        public DataLogger oDataLogger
        {
            get 
            { 
                return (m_oDataLogger); 
            }
        }

        /// <summary>
        /// Stays null until AddActualValues has run.
        /// </summary>
        public ActualValues oActualValues
        {
            get 
            { 
                return (m_oActualValues); 
            }
        }

        public ChangeHistory oChangeHistory 
        {
            get 
            { 
                return (m_oChangeHistory); 
            }
        }

        public SavedDiagram oDiagram 
        {
            get 
            { 
                return (m_oDiagram); 
            }
        }

        public Link oLink
        {
            get 
            { 
                // Hands out a new Link built from the stored one, so callers do not get the stored
                // instance.
                return (new Link(m_oLink));
            }
        }

        public string strLocation
        {
            get
            {
                // The location is taken from the owning device via the parent group, so it throws
                // if the parent chain is not set.
                return (oParentGSD.oParentD.strLocation);
            }
        }

        public bool bParamChanged
        {
            get
            {
                return (m_bParamChanged);
            }
        }

        public GroupSubDevice oParentGSD
        {
            get
            {
                return (m_oParentGSD);
            }
        }

        public string strResourceName
        {
            get
            {
                // Builds the resource key from the link's resource string, the fixed
                // "_InstanceName_" part and the instance name passed through
                // Helper.StringToResource.
                return oLink.GetResourceString() + "_InstanceName_" + Helper.StringToResource(m_strInstanceName);
            }
        }

        public string strResourceToolTip
        {
            get
            {
                return oLink.GetResourceString() + "_InstanceToolTip_" + Helper.StringToResource(m_strInstanceName);
            }
        }
       
       
        // ----------------------- Constructor -------------------------------
        /// <summary>
        /// Erzeugen eines SubDevices
        /// </summary>
        /// <param name="oInfo">Objekt der WCF-Klasse</param>
        /// <param name="oParentGSD">ParentGroupSubDevice</param>
        public SubDevice(InfoSubDevice oInfo, GroupSubDevice oParentGSD)
        {
            // The parent must not be null, because its link is read further down to build this
            // sub-device's link.
            m_oParentGSD = oParentGSD;
            // Missing arrays become empty arrays, so the cloning getters work even when the
            // service sends no device numbers or interface kinds.
            if (oInfo.aucDeviceNumber == null)
            {
                m_aucDeviceNumber = new byte[0];
            }
            else
            {
                m_aucDeviceNumber = (byte[])oInfo.aucDeviceNumber.Clone();
            }
            if (oInfo.aucFC == null)
            {
                m_aoFC = new FC[0];
            }
            else
            {
                m_aoFC = (FC[])oInfo.aucFC.Clone();
            }
            m_strInstanceName                   = oInfo.strInstanceName;
            m_strConnectionName                 = oInfo.strConnectionName;

            m_listGroupParamAssembly            = new List<GroupParamAssembly>();

            // The link holds only the group-sub-device ID taken from the parent and this instance
            // number; lookups below use the third level from the caller's link.
            m_oLink                             = new Link();
            m_oLink.uc1GroupSubDeviceID         = oParentGSD.oLink.uc1GroupSubDeviceID;
            m_oLink.uc2SubDeviceInstance        = oInfo.ucInstance;

            m_bParamChanged = false;

            // The data logger and actual values are not created here, only the change history and
            // the diagram.
            m_oChangeHistory                    = new ChangeHistory();
            m_oDiagram                          = new SavedDiagram();
        }

        /// <summary>
        /// Gibt es für die als Link angegebene Kennung eine P&A-Gruppe?
        /// </summary>
        /// <param name="oLink"></param>
        /// <returns>Falls sie nicht vorhanden ist null</returns>
        public GroupParamAssembly GetGroupParamAssembly(Link oLink)
        {
            lock (m_listGroupParamAssembly)
            {
                // Only the group ID of the given link is compared; returns null when no group with
                // that ID has been added yet.
                return (m_listGroupParamAssembly.Find(delegate(GroupParamAssembly e) { return (e.ucGroupParamAssemblyID == oLink.uc3GroupParamAssemblyID); }));
            }
        }

        /// <summary>
        /// Gibt es für die als Link angegebene Kennung einen P&A ?
        /// </summary>
        /// <param name="oLink"></param>
        /// <returns>Falls sie nicht vorhanden ist null</returns>
        public ParamAssembly GetParamAssembly(Link oLink)
        {
            // A null at any level ends the lookup with null, so callers only need to check the
            // final result.
            GroupParamAssembly oGrParam = GetGroupParamAssembly(oLink);
            if (oGrParam == null)
            { 
                return (null);
            }
            return (oGrParam.GetParamAssembly(oLink));
        }

        /// <summary>
        /// Gibt es für die als Link angegebene Kennung einen Parameter ?
        /// </summary>
        /// <param name="oLink"></param>
        /// <returns>Falls sie nicht vorhanden ist null</returns>
        public Param GetParam(Link oLink)
        {
            ParamAssembly oP = GetParamAssembly(oLink);
            if (oP == null)
            {
                return null;
            }
            return oP.GetParam(oLink);
        }

        internal void AddGroupParamAssembly(InfoGroupParamAssembly oInfo)
        {
            lock (m_listGroupParamAssembly)
            {
                // A group whose ID is already present is ignored and never replaced.
                if (m_listGroupParamAssembly.Find(delegate(GroupParamAssembly e) { return (e.ucGroupParamAssemblyID == oInfo.ucGroupParamAssemblyID); }) == null)
                {
                    m_listGroupParamAssembly.Add(new GroupParamAssembly(oInfo, this));
                    // Sorting after each insert keeps the list in ascending ID order. For example,
                    // adding group 3 to groups 1 and 5 gives the order 1, 3, 5.
                    m_listGroupParamAssembly.Sort(delegate(GroupParamAssembly x, GroupParamAssembly y) { return (x.ucGroupParamAssemblyID.CompareTo(y.ucGroupParamAssemblyID)); });
                }
            }
        }

        internal void AddDataLogger(InfoParamLinkList oInfo)
        {
            // Replaces any earlier logger; the link list it gets fixes the order of the values in
            // later entries.
            m_oDataLogger = new DataLogger(oInfo);
        }

        internal void AddDataLoggerEntry(InfoParamValueList oInfo)
        {
            if (m_oDataLogger != null)
            {
                // Values are matched to links by position, so a count that differs from the link
                // list would put values on the wrong parameters; such entries are dropped
                // entirely.
                if (oInfo.aulValue.Length == m_oDataLogger.listLink.Count)      // keine Änderung an den Datenloggerparametern
                {
                    Param oParam;
                    int iElem = 0;
                    foreach (Link oLink in m_oDataLogger.listLink)
                    {
                        oParam = GetParam(oLink);
                        if (oParam != null)
                        {
                            oParam.ValueChanged(oInfo.aulValue[iElem], false);
                        }
                        // The index moves on even for links with no parameter, so value i always
                        // belongs to link i. For example, if link 1 of 3 is unknown, values 0 and
                        // 2 still reach links 0 and 2.
                        iElem++;
                    }
                    // The entry is stored only after the values have been copied into the
                    // parameters.
                    m_oDataLogger.AddEntry(oInfo);
                }
            }
        }

        internal void ClearDataLoggerEntrys()
        {
            if (m_oDataLogger != null)
            {
                m_oDataLogger.ClearEntrys();
            }
        }

        internal void AddActualValues(InfoParamLinkList oInfo, string strPortName)
        {
            // Like the data logger, the link list fixes the order of the values expected by
            // AddActualValuesEntry.
            m_oActualValues = new ActualValues(oInfo, strPortName);
        }

        internal void AddActualValuesEntry(InfoParamValueList oInfo)
        {
            if (m_oActualValues != null)
            {
                // Uses the same positional matching and count check as AddDataLoggerEntry, against
                // the actual-value link list.
                if (oInfo.aulValue.Length == m_oActualValues.listLink.Count)      // keine Änderung an den Datenloggerparametern
                {
                    Param oParam;
                    int iElem = 0;
                    foreach (Link oLink in m_oActualValues.listLink)
                    {
                        oParam = GetParam(oLink);

                        if (oParam != null)
                        {
                            oParam.ValueChanged(oInfo.aulValue[iElem], false);
                        }
                        iElem++;
                    }
                    m_oActualValues.AddEntry(oInfo);
                }
            }
        }

        internal void ClearChangeHistory()
        {
            if (m_oChangeHistory != null)
            {
                m_oChangeHistory.ClearEntrys();
            }
        }

        internal void AddChangeHistoryEntry(DateTime oDateTime, Param oParamOld, Param oParamNew)
        {
            if (m_oChangeHistory != null)
            {
                // Both parameters are copied first, so the history keeps their state at this
                // moment even if the originals change later.
                m_oChangeHistory.AddEntry(oDateTime, new Param(oParamOld), new Param(oParamNew));
            }
        }

        internal void AddYAxisEntry(int _noChart, int _noAxis, int _iCountSerie, IComparable _ActMin, IComparable _ActMax, IComparable _Min, IComparable _Max, List<SavedSerie> _serieList)
        {
            // The chart and axis numbers index the saved diagram's arrays directly, so they must
            // be within the array sizes.
            if (m_oDiagram.oCharts[_noChart].oYAxis[_noAxis] != null)
            {
                m_oDiagram.oCharts[_noChart].oYAxis[_noAxis].Change(_noAxis, _iCountSerie, _ActMin, _ActMax, _Min, _Max, _serieList);
            }
        }

        internal void AddXAxisEntry(int _noChart, IComparable _ActMin, IComparable _ActMax, IComparable _Min, IComparable _Max)
        {
            if (m_oDiagram.oCharts[_noChart].oXAxis != null)
            {
                // The X axis is always updated with axis number 0, series count 0 and no series
                // list.
                m_oDiagram.oCharts[_noChart].oXAxis.Change(0, 0, _ActMin, _ActMax, _Min, _Max, null);
            }
        }

        internal void AddChartEntry(int _noChart, bool _visible)
        {
            if (m_oDiagram.oCharts[_noChart] != null)
            {
                m_oDiagram.oCharts[_noChart].Change(_noChart, _visible);
            }
        }

        internal void AddDiagramEntry(bool _streaming, bool _fullGraph)
        {
            // Only the diagram-level check is made here; the chart and axis methods above index
            // into m_oDiagram without checking it.
            if (m_oDiagram != null)
            {
                m_oDiagram.Change(_streaming, _fullGraph);
            }
        }

        internal void AddParam(Link oLink, InfoParam oInfo)
        {
            GroupParamAssembly oP = GetGroupParamAssembly(oLink);
            if (oP != null)
            {
                // The old state is copied before the group replaces or updates the parameter, so
                // the history gets a real before/after pair.
                Param oOldParam = GetParam(oLink);
                if (oOldParam != null)
                {
                    oOldParam = new Param(oOldParam);
                }

                oP.AddParam(oLink, oInfo);

                Param oNewParam = GetParam(oLink);
                // A history entry is written only when the parameter existed both before and
                // after; adding it for the first time is not recorded.
                if (oNewParam != null && oOldParam != null)
                {
                    oNewParam = new Param(oNewParam);
                    m_oChangeHistory.AddEntry(DateTime.Now, oOldParam, oNewParam);
                }
            }
        }

        internal void ParamChanged(Link oLink, InfoParamValue oInfo)       // neue/geänderte P&A bzw. besser InfoParam des PA
        {
            // The lookup uses a new Link built from the given one, not the caller's instance.
            Param oParam = GetParam(new Link(oLink));
            if (oParam != null)
            {
                // Messages that carry the value already held are ignored completely: no history
                // entry, no flag change.
                if (oInfo.ulValue != oParam.ulValue)
                {
                    Param oOldParam = new Param(oParam);

                    oParam.ValueChanged(oInfo);

                    Param oNewParam = new Param(oParam);

                    // Every real value change is recorded, including changes to actual-value
                    // parameters that do not set the changed flag.
                    m_oChangeHistory.AddEntry(DateTime.Now, oOldParam, oNewParam);

                    // Only parameters that report themselves as changed and are not actual values
                    // mark the sub-device as changed.
                    if (oParam.bChanged && !oParam.oProperty.bActualValue)
                    {
                        Helper.ConsoleWriteLine("ParamChanged " + oLink.GetString() + "  " + oOldParam.ulValue + "  " + oNewParam.ulValue);
                        if (!m_bParamChanged) 
                        {
                            // SetChanged is only called for the false-to-true step; SetChanged
                            // itself also fires the event only on a real change.
                            SetChanged(true);
                        }
                    }
                }
            }
        }

        internal void ClearChanged(Link oLink)
        {
            foreach (GroupParamAssembly oGrP in listGroupParamAssembly)
            {
                // A group ID of 255 in the link acts as a wildcard and clears the flags in every
                // group; otherwise only the group with that ID is cleared.
                if (oLink.uc3GroupParamAssemblyID == 255 || oLink.uc3GroupParamAssemblyID == oGrP.oLink.uc3GroupParamAssemblyID)
                { 
                    oGrP.ClearChanged(oLink);
                }
            }
            // After clearing, all parameters are scanned, because flags outside the cleared group
            // may still be set; the sub-device flag is only reset when none remain.
            foreach (GroupParamAssembly oGrP in listGroupParamAssembly)
            {
                foreach (ParamAssembly oPA in oGrP.listParamAssembly)
                {
                    foreach (Param oPar in oPA.listParam)
                    {
                        if (oPar.bChanged)
                            return;                         // Es gibt mindestens ein Flag im SubDevice, dann gibt es auch bei den GrSD- und GD noch Flags
                    }
                }
            }
            SetChanged(false);
        }

        internal void SetChanged(bool bChanged)
        {
            // Setting the same value twice does nothing and raises no event, so subscribers see
            // only transitions. For example, true, true, false gives two events.
            if (m_bParamChanged != bChanged)
            {
                m_bParamChanged = bChanged;

                if (SubDeviceParamValueChanged != null)
                {
                    // fire events
                    SubDeviceEventArgs ee = new SubDeviceEventArgs("SubDeviceParamValueChanged");
                    SubDeviceParamValueChanged(this, ee);
                }
            }
        }

        internal void UpdateAllFlags()
        {
            lock (m_listGroupParamAssembly)
            {
                // The property takes the same lock again, which C# lock allows on the same thread,
                // and the loop runs over the copy it returns.
                foreach (GroupParamAssembly oGrParam in listGroupParamAssembly)
                {
                    oGrParam.UpdateAllFlags();
                }
            }
        }

        public class SubDeviceEventArgs : EventArgs
        {
            /// <summary>
            /// SetChanged fills this with the event name "SubDeviceParamValueChanged".
            /// </summary>
            public string  info;
            public SubDeviceEventArgs(string myInfo)
            {
                info = myInfo;
            }
        }
    }
}
