/*
 * Holds the parameters of one parameter assembly under a link that copies the parent's link, adds
 * the assembly instance and leaves the parameter ID at 0xFF. Parameters are added once per ID and
 * looked up by the ParamID byte of a link. Their changed marks are cleared for one ID or for all.
 * Every access to the list takes a lock on the list itself.
 */
using System;
using System.Collections.Generic;

using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management.Model
{
    public class ParamAssembly
    {
        private String m_strInstanceName;
        private List<Param> m_listParam;

        private Link m_oLink;

        public Byte ucInstance { get { return m_oLink.uc4ParamAssemblyInstance; } }
        public String strInstanceName { get { return m_strInstanceName; } }
        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it while parameters are
        /// added; the Param objects themselves are shared, not copied.
        /// </summary>
        public List<Param> listParam
        {
            get
            {
                List<Param> listReturn = new List<Param>();

                lock (m_listParam)
                {
                    foreach (Param oParam in m_listParam)
                    {
                        listReturn.Add(oParam);
                    }
                }

                return listReturn;
            }
        }
        public Link oLink { get { return new Link(m_oLink); } }

        public ParamAssembly(InfoParamAssembly oInfo, Link oLinkParent)
        {
            m_strInstanceName = oInfo.strInstanceName;
            m_listParam = new List<Param>();

            m_oLink = new Link(oLinkParent);
            m_oLink.uc4ParamAssemblyInstance = oInfo.ucInstance;
            m_oLink.uc5ParamID = 0xFF;
        }

        public Param GetParam(Link oLink)
        {
            Param oParam;

            lock (m_listParam)
            {
                oParam = m_listParam.Find(e => (e.ucParamID == oLink.uc5ParamID));
            }

            return oParam;
        }

        internal void AddParam(InfoParam oInfo)
        {
            lock (m_listParam)
            {
                // A second InfoParam with an ID already present is ignored, so the first parameter
                // for that ID stays.
                if (m_listParam.Find(e => (e.ucParamID == oInfo.ucParamID)) == null)
                {
                    m_listParam.Add(new Param(oInfo, m_oLink));
                }
            }
        }

        internal void ClearChanged(Link oLink)
        {
            lock (m_listParam)
            {
                foreach (Param oParam in m_listParam)
                {
                    // A link ParamID of 0xFF clears every parameter; any other value clears only
                    // the parameter with that ID.
                    if ((oLink.uc5ParamID == 0xFF) || (oLink.uc5ParamID == oParam.ucParamID))
                    {
                        oParam.ClearChanged();
                    }
                }
            }
        }
    }
}
