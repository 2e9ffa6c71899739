using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using ThyroServiceLibrary.Data;

/// @file 
/// @brief Enthält die Model-Klasse ActualValues.

namespace ThyroServiceLibrary.Management.Model
{
    /// @brief Klasse zur Aufbewahrung von Aktualwerten.
    /// @ingroup ThyroServiceLibrary
    public class ActualValues
    {
        /// @brief Liste der Links auf Parameter, Parameterblöcke oder Aufruffunktionen, die Informationen liefern.
        /// Zugriff auf diese Liste erfolgt durch Get-Property @ref listLink.\n
        private List<Link> m_listLink;

        /// @brief Liste der Aktualwerte der Monitorparameter bzw. Parameterblöcke als ParamSetEntry.
        /// Zugriff auf diese Liste erfolgt durch Get-Property @ref listParamSetEntry.\n
        private List<ParamSetEntry> m_listParamSetEntry;

        /// @brief Liste der benötigten Telegramme als struct ActualValuesTelegram.
        /// Zugriff auf diese Liste erfolgt durch Get-Property @ref listTelegram.\n
        private List<ActualValuesTelegram> m_listTelegram;

        /// @brief Get-Property für @ref m_listLink. Liefert die Liste der Links.
        /// Aus Sicherheitsgründen wird eine Kopie der Liste zurückgegeben.
        /// @return Kopie der Liste der Links.
        public List<Link> listLink
        {
            get
            {
                // Returns a new list, so callers can add or remove entries without changing
                // m_listLink. There is no lock because this class fills m_listLink only in the
                // constructor.
                List<Link> listLink = new List<Link>();
                foreach (Link oLink in m_listLink)
                {
                    listLink.Add(oLink);
                }
                return listLink;
            }
        }

        /// @brief Get-Property für @ref m_listParamSetEntry. Liefert die Liste der Aktualwerte der Monitorparameter bzw. Parameterblöcke.
        /// Aus Sicherheitsgründen wird eine Kopie der Liste zurückgegeben.
        /// @return Kopie der Liste der Aktualwerte der Monitorparameter bzw. Parameterblöcke.
        public List<ParamSetEntry> listParamSetEntry
        {
            get
            {
                List<ParamSetEntry> listParamSetEntry = new List<ParamSetEntry>();
                // Takes the same lock as AddEntry, so the copy never sees the history while an
                // entry is being added or trimmed.
                lock (m_listParamSetEntry)
                {
                    foreach (ParamSetEntry oParamSetEntry in m_listParamSetEntry)
                    {
                        listParamSetEntry.Add(oParamSetEntry);
                    }
                }
                return listParamSetEntry;
            }
        }

        /// @brief Get Property für @ref m_listTelegram. Liefert die Liste der benötigten Telegramme.
        /// Aus Sicherheitsgründen wird eine Kopie der Liste zurückgegeben.
        /// @return Kopie der Liste der benötigten Telegramme.
        public List<ActualValuesTelegram> listTelegram
        {
            get
            {
                List<ActualValuesTelegram> listTelegram = new List<ActualValuesTelegram>();
                // Uses the lock of m_listParamSetEntry, the same one AddEntry takes;
                // m_listTelegram has no lock of its own.
                lock (m_listParamSetEntry)
                {
                    foreach (ActualValuesTelegram oTelegram in m_listTelegram)
                    {
                        listTelegram.Add(oTelegram);
                    }
                }
                return listTelegram;
            }
        }

        /// @brief Konstruktor.
        /// @param listLinkNew Liste der Links.
        /// @param listTelegramNew Liste der benötigten Telegramme.
        public ActualValues(List<Link> listLinkNew, List<ActualValuesTelegram> listTelegramNew)
        {
            // Null arguments give empty lists. Each link is passed through the Link(Link)
            // constructor. Telegrams are structs and are added by value, but their listPos lists
            // stay shared with the caller.
            m_listLink = new List<Link>();
            if (listLinkNew != null)
            {
                foreach (Link oLink in listLinkNew)
                {
                    m_listLink.Add(new Link(oLink));
                }
            }
            m_listTelegram = new List<ActualValuesTelegram>();
            if (listTelegramNew != null)
            {
                foreach (ActualValuesTelegram oTelegram in listTelegramNew)
                {
                    m_listTelegram.Add(oTelegram);
                }
            }
            // The history starts empty and is filled only by AddEntry.
            m_listParamSetEntry = new List<ParamSetEntry>();
        }

        /// @brief Fügt einen Aktualwert zur Historie dazu.
        /// @param oNewEntry Der neue Aktualwert.
        internal void AddEntry(ParamSetEntry oNewEntry)
        {
            lock (m_listParamSetEntry)
            {
                m_listParamSetEntry.Add(oNewEntry);
                // Hard cap of 1000 entries: adding the 1001st drops the oldest.
                if (m_listParamSetEntry.Count > 1000)
                {
                    m_listParamSetEntry.RemoveAt(0);
                }
                // The list holds at least the entry just added, so First() cannot fail here.
                ParamSetEntry oOldest = m_listParamSetEntry.First();
                // Drops entries 15 minutes old or older from the front, but never below 32
                // entries. Only the front is checked, so trimming stops at the first younger
                // entry. For example, 40 entries that are all older than 15 minutes shrink to 32.
                while (m_listParamSetEntry.Count > 32 && DateTime.Now.Subtract(oOldest.oDateTime).TotalMinutes >= 15)
                {
                    m_listParamSetEntry.RemoveAt(0);
                    oOldest = m_listParamSetEntry.First();
                }
            }
        }
    }

    /// @brief Klasse für Aktualwertewerte im Historicspeicher.
    /// @ingroup ThyroServiceLibrary
    public class ParamSetEntry
    {
        public DateTime m_oDateTime;
        private UInt64[] m_aulValue;

        /// @brief Get Property für @ref m_oDateTime.
        public DateTime oDateTime
        {
            get
            {
                return m_oDateTime;
            }
        }

        /// @brief Get Property für @ref m_aulValue.
        public UInt64[] aulValue
        {
            get
            {
                // Returns a clone, so callers cannot change the stored values.
                return (UInt64[])m_aulValue.Clone();
            }
        }

        public ParamSetEntry(DateTime oDateTime, UInt64[] aulValue)
        {
            this.m_oDateTime = oDateTime;
            // A null array gives an empty array. Otherwise the values are copied, so later changes
            // to the caller's array do not reach this entry.
            if (aulValue == null)
            {
                m_aulValue = new UInt64[0];
            }
            else
            {
                m_aulValue = new UInt64[aulValue.Count()];
                for (int nIndex = 0; nIndex < aulValue.Count(); nIndex++)
                {
                    m_aulValue[nIndex] = aulValue[nIndex];
                }
            }
        }
    }
}
