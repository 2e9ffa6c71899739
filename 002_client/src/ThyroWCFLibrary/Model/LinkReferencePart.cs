using System;
using System.Collections.Generic;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Entry with Text and Link.
    /// m_listStringAndID holds the sub entries.
    /// </summary>
    public class LinkReferencePart
    {
        public String m_strText;
        public Link m_oLink;
        /// <summary>
        /// Sub entries. The list given to the constructor is stored as it is, so it may be null.
        /// </summary>
        public List<LinkReferencePart> m_listStringAndID;

        public LinkReferencePart(String strText, Link oLink,
            List<LinkReferencePart> listStringAndID)
        {
            m_strText = strText;
            m_oLink = oLink;
            m_listStringAndID = listStringAndID;
        }
    } //class LinkReferencePart
} //namespace ThyroWCFLibrary.Model
