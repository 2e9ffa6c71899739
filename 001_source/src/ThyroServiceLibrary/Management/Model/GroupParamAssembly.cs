/*
 * Groups the ParamAssembly instances that share one group ID within one subdevice instance. Its
 * Link fills the group-subdevice ID and subdevice instance from the parent and the group ID from
 * the info record. AddParamAssembly accepts only children whose link matches these fields. The
 * child list is locked on itself, and readers get a snapshot list.
 */
using System;
using System.Collections.Generic;

using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management.Model
{
    public class GroupParamAssembly
    {
        private String m_strGroupParamAssemblyName;
        private List<ParamAssembly> m_listParamAssembly;

        private Link m_oLink;

        public Byte ucGroupParamAssemblyID { get { return m_oLink.uc3GroupParamAssemblyID; } }
        public String strGroupParamAssemblyName { get { return m_strGroupParamAssemblyName; } }
        /// <summary>
        /// Copies the entries into a new list under the lock, so callers can enumerate it while
        /// other threads add entries.
        /// </summary>
        public List<ParamAssembly> listParamAssembly
        {
            get
            {
                List<ParamAssembly> listReturn = new List<ParamAssembly>();

                lock (m_listParamAssembly)
                {
                    foreach (ParamAssembly oPA in m_listParamAssembly)
                    {
                        listReturn.Add(oPA);
                    }
                }

                return listReturn;
            }
        }
        /// <summary>
        /// Each call returns a new Link built from m_oLink, not the field itself.
        /// </summary>
        public Link oLink { get { return new Link(m_oLink); } }

        public GroupParamAssembly(InfoGroupParamAssembly oInfo, Link oLinkParent)
        {
            m_strGroupParamAssemblyName = oInfo.strGroupParamAssemblyName;
            m_listParamAssembly = new List<ParamAssembly>();

            m_oLink = new Link();

            m_oLink.uc1GroupSubDeviceID = oLinkParent.uc1GroupSubDeviceID;
            m_oLink.uc2SubDeviceInstance = oLinkParent.uc2SubDeviceInstance;
            m_oLink.uc3GroupParamAssemblyID = oInfo.ucGroupParamAssemblyID;
        }

        /// <summary>
        /// Matches only uc4ParamAssemblyInstance against ucInstance and returns null when there is
        /// no match.
        /// </summary>
        public ParamAssembly GetParamAssembly(Link oLink)
        {
            ParamAssembly oParamAssembly;

            lock (m_listParamAssembly)
            {
                oParamAssembly = m_listParamAssembly.Find(e => (e.ucInstance == oLink.uc4ParamAssemblyInstance));
            }

            return oParamAssembly;
        }

        internal void AddParamAssembly(ParamAssembly oPA)
        {
            Link oLinkGroupOnly = oPA.oLink;
            // Puts 0xFF in the instance slot of the child's link before comparing it with this
            // group's link. A child that belongs to another group is silently ignored.
            oLinkGroupOnly.uc4ParamAssemblyInstance = 0xFF;

            if (!oLinkGroupOnly.Equals(m_oLink))
            {
                return;
            }

            lock (m_listParamAssembly)
            {
                // If an instance number is already present, the first entry is kept and the new
                // one is dropped.
                if (m_listParamAssembly.Find(e => (e.ucInstance == oPA.ucInstance)) == null)
                {
                    m_listParamAssembly.Add(oPA);
                }
            }
        }

        internal void ClearChanged(Link oLink)
        {
            lock (m_listParamAssembly)
            {
                foreach (ParamAssembly oPA in m_listParamAssembly)
                {
                    // An instance value of 0xFF acts as a wildcard and clears every assembly. For
                    // example, a value of 2 clears only the assembly whose instance is 2.
                    if ((oLink.uc4ParamAssemblyInstance == 0xFF) || (oLink.uc4ParamAssemblyInstance == oPA.oLink.uc4ParamAssemblyInstance))
                    {
                        oPA.ClearChanged(oLink);
                    }
                }
            }
        }
    }
}
