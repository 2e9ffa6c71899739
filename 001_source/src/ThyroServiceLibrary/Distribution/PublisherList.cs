/*
 * Keeps the registered publishers in a list guarded by a lock on that list and hands each new
 * publisher the known ports and devices through Server.s_oPortList.InformAll. AddInformation
 * builds one Information record from its arguments. It delivers that record either to one given
 * publisher or, when none is given, to every registered publisher.
 */
using System;
using System.Collections.Generic;

using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Distribution
{
    /// @brief Liste aller Publisher, verteilt die Informationen an die Clients.
    internal class PublisherList
    {
        private List<Publisher> m_listPublisher = new List<Publisher>();

        internal void Add(Publisher oPublisher)
        {
            lock (m_listPublisher)
            {
                // The Contains check keeps each publisher in the list at most once, so a repeated
                // Add never makes a broadcast deliver twice; InformAll still runs on every Add.
                if (!m_listPublisher.Contains(oPublisher))
                {
                    m_listPublisher.Add(oPublisher);
                }
            }
            // neuer Client: bisher bekannte Ports und Geräte melden
            Server.s_oPortList.InformAll(oPublisher);
        }

        internal void Remove(Publisher oPublisher)
        {
            lock (m_listPublisher)
            {
                m_listPublisher.Remove(oPublisher);
            }
        }

        internal ReturnCode AddInformation(InformationTyp oTyp, string strPortName, Link oLink, object oObject, Publisher oPublisher)
        {
            Information oInformation = new Information();
            oInformation.m_unInfoTyp = (UInt32)oTyp;
            oInformation.m_strPortName = strPortName;
            // Without a link the record carries null link bytes rather than an empty array.
            oInformation.m_aucLink = (oLink == null) ? null : oLink.GetArray();
            oInformation.m_oObject = oObject;

            // A given publisher receives the record alone and the list is not touched; null means
            // broadcast to all.
            if (oPublisher != null)
            {
                oPublisher.AddInformation(oInformation);
                return ReturnCode.OK;
            }
            lock (m_listPublisher)
            {
                // Every publisher receives the same Information instance, not a copy per
                // publisher.
                foreach (Publisher oPublisherIter in m_listPublisher)
                {
                    oPublisherIter.AddInformation(oInformation);
                }
            }
            // The method reports OK in every path, including when no publisher is registered.
            return ReturnCode.OK;
        }
    }
}
