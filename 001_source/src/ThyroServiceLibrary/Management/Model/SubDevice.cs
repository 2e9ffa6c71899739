/*
 * Models one sub-device: its device number, function codes, names and location, a list of
 * parameter-assembly groups, and an optional data logger and actual-values holder. It starts as a
 * placeholder built from an instance number and can be filled from an InfoSubDevice. Groups,
 * logger and actual values are attached later through the internal Add methods. Parameter lookup
 * descends from group to assembly to parameter using the bytes of one link. Arrays and the group
 * list are handed out as copies, and the group list is touched only under its own lock.
 */
using System;
using System.Collections.Generic;

using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management.Model
{
    public class SubDevice
    {
        #region fields
        private byte[] m_aucDeviceNumber;
        private FC[] m_aoFC;
        private String m_strInstanceName;
        private String m_strConnectionName;
        private List<GroupParamAssembly> m_listGroupParamAssembly;
        private DataLogger m_oDataLogger;
        private ActualValues m_oActualValues;

        private Link m_oLink;

        private String m_strLocation;

        public ChangeState oSubDeviceChangeState = ChangeState.Struct;
        #endregion

        #region properties
        public Byte ucInstance { get { return m_oLink.uc2SubDeviceInstance; } }
        public byte[] aucDeviceNumber { get { return (byte[])m_aucDeviceNumber.Clone(); } }
        public FC[] aoFC { get { return (FC[])m_aoFC.Clone(); } }
        public String strInstanceName { get { return m_strInstanceName; } }
        public String strConnectionName { get { return m_strConnectionName; } }
        public List<GroupParamAssembly> listGroupParamAssembly
        {
            get
            {
                List<GroupParamAssembly> listReturn = new List<GroupParamAssembly>();

                lock (m_listGroupParamAssembly)
                {
                    foreach (GroupParamAssembly oGPA in m_listGroupParamAssembly)
                    {
                        listReturn.Add(oGPA);
                    }
                }

                return listReturn;
            }
        }
        public DataLogger oDataLogger { get { return m_oDataLogger; } }
        public ActualValues oActualValues { get { return m_oActualValues; } }
        public Link oLink { get { return new Link(m_oLink); } }
        public String strLocation { get { return m_strLocation; } }
        #endregion

        #region constructors
        /// <summary>
        /// Platzhalter aus der Gerätestruktur, noch nicht gelesen
        /// </summary>
        public SubDevice(Byte ucInstance, Link oLinkParent, String strMyLocation)
        {
            // Empty arrays and strings instead of null let the cloning getters work on a
            // placeholder that has not been read yet.
            m_aucDeviceNumber = new byte[0];
            m_aoFC = new FC[0];
            m_strInstanceName = "";
            m_strConnectionName = "";
            m_listGroupParamAssembly = new List<GroupParamAssembly>();

            // Only the parent's GroupSubDeviceID is taken over; the instance passed in becomes the
            // sub-device instance.
            m_oLink = new Link(oLinkParent.uc1GroupSubDeviceID, ucInstance);

            m_strLocation = strMyLocation;
        }

        public SubDevice(InfoSubDevice oInfo, Link oLinkParent, String strMyLocation)
            : this(oInfo.ucInstance, oLinkParent, strMyLocation)
        {
            // Null arrays in the info keep the empty placeholders; otherwise the device number is
            // cloned, so later changes to the info do not reach this object.
            if (oInfo.aucDeviceNumber != null)
            {
                m_aucDeviceNumber = (byte[])oInfo.aucDeviceNumber.Clone();
            }
            if (oInfo.aucFC != null)
            {
                // Each function-code byte is cast to FC one at a time. For example, bytes {3, 7}
                // become the FC values 3 and 7, whether or not the enum names them.
                m_aoFC = Array.ConvertAll(oInfo.aucFC, uc => (FC)uc);
            }
            m_strInstanceName = oInfo.strInstanceName;
            m_strConnectionName = oInfo.strConnectionName;
        }
        #endregion

        #region methods
        /// <summary>
        /// Returns null as soon as the group ID or, inside that group, the assembly is not found.
        /// The lock covers only the group search; the lower lookups run after it is released.
        /// </summary>
        public Param GetParam(Link oLink)
        {
            GroupParamAssembly oGPA;
            lock (m_listGroupParamAssembly)
            {
                oGPA = m_listGroupParamAssembly.Find(e => (e.ucGroupParamAssemblyID == oLink.uc3GroupParamAssemblyID));
            }
            if (oGPA == null)
            {
                return null;
            }
            ParamAssembly oPA = oGPA.GetParamAssembly(oLink);
            if (oPA == null)
            {
                return null;
            }
            return oPA.GetParam(oLink);
        }

        internal void AddGroupParamAssembly(GroupParamAssembly oGPA)
        {
            lock (m_listGroupParamAssembly)
            {
                // A group whose ID is already listed is dropped, so the first group added for an
                // ID stays.
                if (m_listGroupParamAssembly.Find(e => (e.ucGroupParamAssemblyID == oGPA.ucGroupParamAssemblyID)) == null)
                {
                    m_listGroupParamAssembly.Add(oGPA);
                }
            }
        }

        internal void AddDataLogger(DataLogger oDataLogger)
        {
            m_oDataLogger = oDataLogger;
        }

        internal void AddActualValues(ActualValues oActualValues)
        {
            m_oActualValues = oActualValues;
        }

        internal void AddDataLoggerEntry(ParamSetEntry oEntry)
        {
            // Entries that arrive before a data logger is attached are discarded without notice;
            // AddActualValuesEntry behaves the same way.
            if (m_oDataLogger != null)
            {
                m_oDataLogger.AddEntry(oEntry);
            }
        }

        internal void AddActualValuesEntry(ParamSetEntry oEntry)
        {
            if (m_oActualValues != null)
            {
                m_oActualValues.AddEntry(oEntry);
            }
        }
        #endregion
    }
}
