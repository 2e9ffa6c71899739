using System;
using System.Collections.Generic;

using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management.Model
{
	/// <summary>
	/// DataLogger
	/// </summary>
    public class DataLogger
    {
        /// <summary>
        /// Next Entry number
        /// </summary>
        public UInt64 ulNextEntryNo = 0;
        /// <summary>
        /// Max Entry number
        /// </summary>
        public UInt64 ulMaxEntryNo;

        /// <summary>List of links the datalogger</summary>
        private List<Link> m_listLink;
		/// <summary>list of all entrys in the logger</summary>
		private List<ParamSetEntry> m_listParamSetEntry;

        /// <summary>
        /// get List of links the datalogger
        /// </summary>
        public List<Link> listLink
        {
            get
            {
                List<Link> listResult = new List<Link>();
                foreach(Link link in m_listLink)
                {
                    listResult.Add(link);
                }

                return listResult;
            }
        }
        
		/// <summary>
        /// get list of all entrys in the logger
		/// </summary>
		public List<ParamSetEntry> listParamSetEntry
		{
			get
			{
				List<ParamSetEntry> listResult = new List<ParamSetEntry>();
				lock (m_listParamSetEntry)
				{
					foreach (ParamSetEntry paramSetEntry in m_listParamSetEntry)
					{
						listResult.Add(paramSetEntry);
					}
				}
				return listResult;
			}
		}

        /// <summary>
        /// return true if a datalogger is linked
        /// </summary>
        public bool bExist
        {
            get
            {
                return m_listLink.Count > 0;
            }
        }


		/// <summary>
		/// DataLogger constructor
		/// </summary>
		/// <param name="listLinkNew">List of links the datalogger</param>
		public DataLogger(List<Link> listLinkNew) 
		{
            m_listLink = new List<Link>();
            if (listLinkNew != null)
            {
                foreach (Link link in listLinkNew)
                {
                    m_listLink.Add(new Link(link));
                }
            }
            m_listParamSetEntry = new List<ParamSetEntry>();
		}
        /// <summary>
        /// add an entry for the datalogger to list
        /// </summary>
        /// <param name="oNewEntry">the new entry (read logger data)</param>
		internal void AddEntry(ParamSetEntry oNewEntry)
		{
			lock (m_listParamSetEntry)
			{
				m_listParamSetEntry.Add(oNewEntry);
				if (m_listParamSetEntry.Count > 64)
				{
					m_listParamSetEntry.RemoveAt(0);
				}
			}
		}

        /// <summary>
        /// clear all entrys
        /// </summary>
        internal void ClearEntrys()
		{
			lock (m_listParamSetEntry)
			{
				m_listParamSetEntry.Clear();
                ulNextEntryNo = 0;
                ulMaxEntryNo = UInt64.MaxValue;
			}
		}
    }
}
