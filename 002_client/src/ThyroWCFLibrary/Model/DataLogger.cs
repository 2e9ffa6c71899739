/*
 * Keeps a rolling log of parameter snapshots from the service, next to a list of links built once
 * in the constructor. AddEntry numbers each new snapshot, appends it, raises DataLoggerChanged,
 * then trims the oldest entries by count and by age, announcing each removal before it happens.
 * ClearEntrys empties the log and signals that. Changes and the listParamSetEntry copy lock the
 * entry list itself, so handlers run while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
    public class DataLogger
    {
        // Members
        //
        private const int MAX_ENTRY = 1000;
        /// <summary>
        /// Filled only in the constructor, one Link per value in the info's aucValue array.
        /// </summary>
        private List<Link> m_listLink;
        private List<ParamSetEntry> m_listParamSetEntry;
        /// <summary>
        /// Last ID handed out; it starts at 0, so the first entry gets ID 1.
        /// </summary>
        private int m_intEntryCounter;

        // Events
        //
        public event EventHandler DataLoggerChanged;
        public class DataLoggerEventArgs : EventArgs
        {
            public string info;
            public int entryID;

            public DataLoggerEventArgs(string myInfo, int myEntryID) { info = myInfo; entryID = myEntryID; }
        }

        /// <summary>
        /// Returns a new list holding the same Link objects, so callers can't add to or remove from
        /// the internal list.
        /// </summary>
        public List<Link> listLink
        {
            get
            {
                List<Link> listLinkReturn = new List<Link>();
                foreach (Link oLink in m_listLink)
                {
                    listLinkReturn.Add(oLink);
                }
                return listLinkReturn;
            }
        }

        /// <summary>
        /// Copied under the same lock AddEntry uses, so a caller never sees a half-trimmed list.
        /// </summary>
        public List<ParamSetEntry> listParamSetEntry
        {
            get
            {
                List<ParamSetEntry> listParamSetEntryReturn = new List<ParamSetEntry>();
                lock (m_listParamSetEntry)
                {
                    foreach (ParamSetEntry item in m_listParamSetEntry)
                    {
                        listParamSetEntryReturn.Add(item);
                    }
                }
                return listParamSetEntryReturn;
            }
        }

        public uint unMaxEntry
        {
            get
            {
                return MAX_ENTRY;
            }
        }

        public DataLogger(ThyroServiceReference.InfoParamLinkList oInfo)
        {
            m_listLink = new List<Link>();

            for (int i = 0; i < oInfo.aucValue.Length; i++)
            {
                m_listLink.Add(new Link(oInfo.aucValue[i]));
            }

            m_listParamSetEntry = new List<ParamSetEntry>();
        }

        internal void AddEntry(ThyroServiceReference.InfoParamValueList oInfo)
        {
            lock (m_listParamSetEntry)
            {
                // At Int32.MaxValue the counter restarts at 0 instead of overflowing into negative
                // IDs.
                if (m_intEntryCounter >= Int32.MaxValue || m_intEntryCounter < 0)
                    m_intEntryCounter = 0;
                else
                    m_intEntryCounter++;

                m_listParamSetEntry.Add(new ParamSetEntry(oInfo, m_intEntryCounter));
                try
                {
                    if (DataLoggerChanged != null)
                    {
                        DataLoggerEventArgs e = new DataLoggerEventArgs("DataLoggerEntryAdded", m_intEntryCounter);
                        DataLoggerChanged(this, e);
                    }
                }
                catch (Exception ex)
                {
                    Helper.ConsoleWriteLine("Exception DataLogger.AddEntry: " + ex.Message);
                }

                // Each call adds one entry, so removing one here keeps the count at most MAX_ENTRY
                // (1000).
                if (m_listParamSetEntry.Count > MAX_ENTRY)
                {
                    try
                    {
                        if (DataLoggerChanged != null)
                        {
                            // The event fires before RemoveAt, so handlers can still find the
                            // outgoing entry at index 0.
                            DataLoggerEventArgs e = new DataLoggerEventArgs("DataLoggerEntryRemoved", m_listParamSetEntry[0].intEntryID);
                            DataLoggerChanged(this, e);
                        }
                    }
                    catch (Exception ex)
                    {
                        Helper.ConsoleWriteLine("Exception DataLogger.RemoveEntry: " + ex.Message);
                    }
                    m_listParamSetEntry.RemoveAt(0);
                }

                // Cannot be empty here, since an entry was just added.
                ParamSetEntry oParamSetEntry = m_listParamSetEntry.First();
                // Drops the oldest entries while more than 32 remain and the oldest is at least
                // one whole day older than the new snapshot. TimeSpan.Days truncates, so a gap of
                // 23 hours 59 minutes counts as 0. For example, 40 entries with the first 10 over
                // a day old leave 32.
                while (m_listParamSetEntry.Count > 32 &&
                        (oInfo.oDateTime.Subtract(oParamSetEntry.oDateTime).Days >= 1))
                {
                    try
                    {
                        if (DataLoggerChanged != null)
                        {
                            DataLoggerEventArgs e = new DataLoggerEventArgs("DataLoggerEntryRemoved", m_listParamSetEntry[0].intEntryID);
                            DataLoggerChanged(this, e);
                        }
                    }
                    catch (Exception ex)
                    {
                        Helper.ConsoleWriteLine("Exception DataLogger.RemoveEntry: " + ex.Message);
                    }
                    m_listParamSetEntry.RemoveAt(0);
                    // Safe, because the loop ran only with more than 32 entries before one was
                    // removed.
                    oParamSetEntry = m_listParamSetEntry.First();
                }
            }
        }

        internal void ClearEntrys()
        {
            lock (m_listParamSetEntry)
            {
                m_listParamSetEntry.Clear();
                // ID -1 means the event is about no single entry. Unlike AddEntry, a handler
                // exception here is not caught and reaches the caller.
                DataLoggerEventArgs e = new DataLoggerEventArgs("DataLoggerEntryCleared", -1);
                if (DataLoggerChanged != null)
                    DataLoggerChanged(this, e);
            }
        }
    }
}
