/*
 * Keeps a bounded, time-limited log of parameter changes, each stored as a ParamChangeEntry with
 * an increasing ID. AddEntry and ClearEntrys change the list under a lock on the list itself and
 * raise ChangeHistoryChanged with an info string and the affected entry ID. listParamChangeEntry
 * hands out a snapshot taken under the same lock. Handlers run while that lock is held, and any
 * exception they throw is logged and swallowed so the list update still completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
  public class ChangeHistory
  {
    /// <summary>
    /// Hard upper bound on stored entries; AddEntry trims the oldest entries until the count is
    /// back at or below this value.
    /// </summary>
    private const int MAX_ENTRY = 500;

    /// <summary>
    /// Event payload: info names the kind of change (added, removed or cleared) and entryID the
    /// affected entry, or -1 for a clear.
    /// </summary>
    public class ChangeHistoryEventArgs : EventArgs
    {
      public string info;
      public int entryID;
      public ChangeHistoryEventArgs(string myInfo, int myEntryID)
      {
        this.info = myInfo;
        this.entryID = myEntryID;
      }
    }

    /// <summary>
    /// Last ID handed out; it starts at 0, so the first added entry gets ID 1.
    /// </summary>
    private int m_intEntryCounter;
    private List<ParamChangeEntry> m_listParamChangeEntry;

    public event EventHandler ChangeHistoryChanged;

    public List<ParamChangeEntry> listParamChangeEntry
    {
      get
      {
        // Builds a new list so callers can enumerate without holding the lock; the entry objects
        // themselves are shared, not copied.
        List<ParamChangeEntry> listParamChangeEntry = new List<ParamChangeEntry>();
        lock (m_listParamChangeEntry)
        {
          foreach (ParamChangeEntry oEntry in m_listParamChangeEntry)
          {
            listParamChangeEntry.Add(oEntry);
          }
        }
        return listParamChangeEntry;
      }
    }

    public uint unMaxEntry
    {
      get
      {
        return MAX_ENTRY;
      }
    }

    public ChangeHistory()
    {
      m_listParamChangeEntry = new List<ParamChangeEntry>();
    }

    /// <summary>
    /// Clears all entries in the body of the list.
    /// </summary>
    internal void ClearEntrys()
    {
      lock (m_listParamChangeEntry)
      {
        m_listParamChangeEntry.Clear();
        try
        {
          if (ChangeHistoryChanged != null)
          {
            ChangeHistoryEventArgs e = new ChangeHistoryEventArgs("ChangeHistoryEntryCleared", -1);
            ChangeHistoryChanged(this, e);
          }
        }
        catch (Exception ex)
        {
          Helper.ConsoleWriteLine("Exception ChangeHistory.Clear: " + ex.Message);
        }
      }
    }

    /// <summary>
    /// Adds an entry to the body of the list.
    /// The oldest entry is removed when the maximum count is exceeded.
    /// Further oldest entrys are removed while the oldest entry is at least one day old and there are more than 32 entrys available.
    /// </summary>
    internal void AddEntry(DateTime oDateTime, Param oParamOld, Param oParamNew)
    {
      // Entries are recorded only for two non-null params, and neither may have
      // oProperty.bActualValue set.
      if (oParamOld == null || oParamNew == null)
      {
        return;
      }
      if (oParamOld.oProperty.bActualValue || oParamNew.oProperty.bActualValue)
      {
        return;
      }
      lock (m_listParamChangeEntry)
      {
        // Wraps the ID back to 0 once int.MaxValue has been reached, instead of overflowing.
        if (m_intEntryCounter >= int.MaxValue || m_intEntryCounter < 0)
        {
          m_intEntryCounter = 0;
        }
        else
        {
          m_intEntryCounter++;
        }
        m_listParamChangeEntry.Add(new ParamChangeEntry(oDateTime, oParamOld, oParamNew, m_intEntryCounter));
        try
        {
          if (ChangeHistoryChanged != null)
          {
            ChangeHistoryEventArgs e = new ChangeHistoryEventArgs("ChangeHistoryEntryAdded", m_intEntryCounter);
            ChangeHistoryChanged(this, e);
          }
        }
        catch (Exception ex)
        {
          Helper.ConsoleWriteLine("Exception ChangeHistory.AddEntry: " + ex.Message);
        }
        ParamChangeEntry oEntryOldest = m_listParamChangeEntry.First();
        // Trimming removes entries from the front while the count exceeds 500, or while more than
        // 32 remain and the oldest entry is at least one whole day older than the new entry's
        // timestamp; e.g. with 40 entries and the oldest 30 hours before oDateTime, entries are
        // dropped until 32 remain or the oldest is under a day old.
        while (m_listParamChangeEntry.Count > MAX_ENTRY || (m_listParamChangeEntry.Count > 32 && oDateTime.Subtract(oEntryOldest.oDateTime).Days >= 1))
        {
          try
          {
            if (ChangeHistoryChanged != null)
            {
              // The removal event is raised before RemoveAt, so it carries the ID of the entry
              // still at index 0.
              ChangeHistoryEventArgs e = new ChangeHistoryEventArgs("ChangeHistoryEntryRemoved", m_listParamChangeEntry[0].intEntryID);
              ChangeHistoryChanged(this, e);
            }
          }
          catch (Exception ex)
          {
            Helper.ConsoleWriteLine("Exception ChangeHistory.RemoveEntry: " + ex.Message);
          }
          m_listParamChangeEntry.RemoveAt(0);
          // The loop runs only while more than 32 entries remain, so the list is never empty here
          // and First cannot throw.
          oEntryOldest = m_listParamChangeEntry.First();
        }
      }
    }
  }
}
