/*
 * Collects per-port telegram bytes, errors and text as timestamped lines and writes them to one
 * text file per port under C:\Tool. Callers only enqueue. Each port's TelegramLogFile holds a
 * buffer of incoming bytes and a queue of finished lines, each guarded by a lock on itself. A
 * background thread started by the static constructor drains every queue to disk whenever one
 * queue holds more than 20 lines. Flush and ClearAllPorts drain on demand.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

using ThyroServiceLibrary.Data;


namespace ThyroServiceLibrary.HelperClass
{
  internal static class TelegramLog
  {
    #region fields
    /// <summary>
    /// This is an AutoResetEvent: one Set wakes the writer thread once, and the event resets itself
    /// when the thread passes WaitOne.
    /// </summary>
    private static EventWaitHandle s_waitHandle = new AutoResetEvent (false);
    private static bool s_bContinue = true;

    static TelegramLog ()
    {
      // As a background thread it does not keep the process alive at exit. Lines still queued at
      // that point are written only if Flush ran first.
      new Thread (ThreadLoop) { Name = "ServerTelegramLogThread", IsBackground = true }.Start ();
    }
    class TelegramLogFile
    {
      public String m_strPort;
      public String m_strLogFile;
      public List<byte> m_listIn = new List<byte> ();
      public Queue m_oInfoQueue = new Queue ();
      public String m_strDurationTime = "";

      public TelegramLogFile (String strPort)
      {
        m_strPort = strPort;
        // Port names containing a backslash cannot be used directly in a file name, so the file is
        // named after the string's hash code instead.
        if (strPort.Contains (@"\"))
        {
          m_strLogFile = Path.Combine (@"C:\Tool", String.Format ("TelegramLog Virtual {0}.txt", strPort.GetHashCode ()));
        }
        else
        {
          m_strLogFile = Path.Combine (@"C:\Tool", String.Format ("TelegramLog {0}.txt", strPort));
        }
      }
    }

    private static List<TelegramLogFile> s_listLogFile = new List<TelegramLogFile> ();

    /// <summary>
    /// Returns a snapshot so callers can loop and write files without holding the lock on
    /// s_listLogFile. Entries added afterwards are not in it.
    /// </summary>
    private static List<TelegramLogFile> listTelegramLogFile
    {
      get
      {
        List<TelegramLogFile> s_listLogFileCopy = new List<TelegramLogFile> ();
        lock (s_listLogFile)
        {
          foreach (TelegramLogFile oTelegramLog in s_listLogFile)
          {
            s_listLogFileCopy.Add (oTelegramLog);
          }
        }
        return s_listLogFileCopy;
      }
    }
    #endregion

    #region private
    /// <summary>
    /// Registers a new entry on first use of a port name. The find and the add run under one lock,
    /// so two threads cannot add the same port twice.
    /// </summary>
    private static TelegramLogFile GetLogFile(string strPort)
    {
      TelegramLogFile oTelegramLogFile;
      lock (s_listLogFile)
      {
        oTelegramLogFile = s_listLogFile.Find ((TelegramLogFile e) => { return e.m_strPort.Equals (strPort); });
        if (oTelegramLogFile == null)
        {
          oTelegramLogFile = new TelegramLogFile (strPort);
          s_listLogFile.Add (oTelegramLogFile);
        }
      }
      return oTelegramLogFile;
    }

    /// <summary>
    /// Unlike GetLogFile, this only checks and never registers the port.
    /// </summary>
    private static bool ExistLogFile (string strPort)
    {
      TelegramLogFile oTelegramLogFile;
      lock (s_listLogFile)
      {
        oTelegramLogFile = s_listLogFile.Find ((TelegramLogFile e) => { return e.m_strPort.Equals (strPort); });
      }
      return oTelegramLogFile != null;
    }
    #endregion

    #region public
    /// <summary>
    /// Flushes before clearing so queued lines reach disk. The next call for a port creates a fresh
    /// entry that appends to the same file.
    /// </summary>
    public static void ClearAllPorts ()
    {
      Flush ();
      lock (s_listLogFile)
      {
        s_listLogFile.Clear ();
      }
    }

    public static void Flush ()
    {
      foreach (TelegramLogFile oTelegramLogFile in listTelegramLogFile)
      {
        WriteInfo (oTelegramLogFile);
      }
    }

    private static String DateTimeToLog ()
    {
      return Helper.DateTimeToString (DateTime.Now);
    }

    public static void WriteOutput (string strPort, byte[] aucTelegram)
    {
      Enqueue (strPort, DateTimeToLog () + " Out: " + BitConverter.ToString (aucTelegram).Replace ("-", " "));
    }

    public static void AddInput (string strPort, byte ucIn)
    {
      TelegramLogFile oTelegramLogFile = GetLogFile (strPort);
      lock (oTelegramLogFile.m_listIn)
      {
        oTelegramLogFile.m_listIn.Add (ucIn);
      }
    }

    public static void WriteInput (string strPort)
    {
      WriteInputLine (strPort, " In:  ", false);
    }

    public static void WriteBuffer (string strPort)
    {
      WriteInputLine (strPort, " Buf: ");
    }

    /// <summary>
    /// Copies and clears the byte buffer under the same lock, so each concurrently added byte lands
    /// in this line or the next. With bOutNothing true an empty buffer writes nothing. WriteInput
    /// passes false, so an empty "In:" line is still logged. Bytes {0x02, 0xFF} become "02 FF".
    /// </summary>
    public static void WriteInputLine (string strPort, String strStart, bool bOutNothing = true)
    {
      TelegramLogFile oTelegramLogFile = GetLogFile (strPort);
      byte[] aucIn;
      lock (oTelegramLogFile.m_listIn)
      {
        aucIn = oTelegramLogFile.m_listIn.ToArray ();
        oTelegramLogFile.m_listIn.Clear ();
      }
      if (aucIn.Length > 0 || !bOutNothing)
      {
        Enqueue (strPort, DateTimeToLog () + strStart + BitConverter.ToString (aucIn).Replace ("-", " "));
      }
    }

    public static void WriteError (string strPort, string strText)
    {
      // Trailing newlines are trimmed because WriteInfo adds its own line end.
      Enqueue (strPort, DateTimeToLog () + " Error: " + strText.TrimEnd ('\n'));
    }

    public static void WriteString (string strPort, string strText, bool bCreateFile = true)
    {
      // With bCreateFile false, text is logged only for a port that is already registered.
      if (bCreateFile || ExistLogFile (strPort))
      {
        Enqueue (strPort, DateTimeToLog () + " " + strText);
      }
    }

    private static void Enqueue (string strPort, string strText)
    {
      TelegramLogFile oTelegramLogFile = GetLogFile (strPort);
      // When C:\Tool does not exist the text is dropped, although GetLogFile has already
      // registered the port.
      if (oTelegramLogFile != null && Directory.Exists (Path.GetDirectoryName (oTelegramLogFile.m_strLogFile)))
      {
        lock (oTelegramLogFile.m_oInfoQueue)
        {
          oTelegramLogFile.m_oInfoQueue.Enqueue (strText);
          // Past 20 queued lines the writer thread is woken. Smaller queues wait for a later
          // wake-up or a Flush.
          if (oTelegramLogFile.m_oInfoQueue.Count > 20)
          {
            s_waitHandle.Set ();
          }
        }
      }
    }

    private static String GetNextInformation ()
    {
      String strText = null;
      List<TelegramLogFile> s_listLogFileCopy = listTelegramLogFile;
      foreach (TelegramLogFile oTelegramLogFile in s_listLogFileCopy)
      {
        WriteInfo (oTelegramLogFile);
      }
      return strText;
    }

    private static void ThreadLoop ()
    {
      // Each pass first drains all queues, then sleeps until Enqueue signals.
      while (s_bContinue)
      {
        String strText = GetNextInformation ();
        try
        {
          if (s_bContinue)
          {
            s_waitHandle.WaitOne ();
          }
        }
        catch (ThreadInterruptedException)
        {
          // Mit der Methode Interrupt sollte eigentlich das Ende vom Thread erreicht werden.
          // Damit würde man einen Absturz vermeiden, aber daraus wird anscheinend nichts
          // und man muss ThreadInterruptedException abfangen.
        }
      }
    }

    /// <summary>
    /// Creates or appends to the file, drains the whole queue into one string under the queue lock,
    /// and writes it in one call. The file is opened even when the queue is empty. Open failures
    /// are traced, while errors during draining or writing are swallowed.
    /// </summary>
    static void WriteInfo (TelegramLogFile oTelegramLogFile)
    {
      String strText = "";
      try
      {
        if (oTelegramLogFile.m_strLogFile == null)
        {
          return;
        }
        StreamWriter streamWriter;
        if (!File.Exists (oTelegramLogFile.m_strLogFile))
        {
          streamWriter = new StreamWriter (oTelegramLogFile.m_strLogFile);
        }
        else
        {
          streamWriter = File.AppendText (oTelegramLogFile.m_strLogFile);
        }
        try
        {
          lock (oTelegramLogFile.m_oInfoQueue)
          {
            while (oTelegramLogFile.m_oInfoQueue.Count > 0)
            {
              strText += oTelegramLogFile.m_oInfoQueue.Dequeue () + "\r\n";
            }
          }
          streamWriter.Write (strText);
        }
        catch { }
        streamWriter.Close ();
      }
      catch (Exception ex)
      {
        Helper.TraceWriteLine ("ServerLogFile " + ex.Message);
      }
    }
    #endregion
  }
}
