/*
 * Implements Channel by running a per-device executable beside this library and talking to it over
 * standard input and output. Open starts the process and a background thread that copies every
 * byte from its standard output into a BlockingCollection. SendTelegramNow first logs and drops
 * any bytes left in that queue, then writes the frame and takes reply bytes from the queue with a
 * per-byte timeout. Close ends the process by closing its input, waiting, and killing it if it is
 * still running.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;

using ThyroServiceLibrary.HelperClass;
using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management
{
    /// <summary>
    /// Virtual device: the program Resources/Virtual_L{n}[v{v}].exe beside this library,
    /// telegrams over its standard input and output
    /// </summary>
    class ChannelVirtual : Channel
    {
        private Process m_oProcess;
        private BlockingCollection<byte> m_oInput;

        public ChannelVirtual(PortInformation oPortInformation)
        {
            m_oPortInformation = oPortInformation;
            // Sets the inherited virtual flag for this channel.
            m_bVirtual = true;
        }

        internal static string GetFileName(byte ucFirstSubDevice, byte ucVersion)
        {
            // Uses the directory of the executing assembly's CodeBase location, not the current
            // working directory.
            String strPathName = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            // Example: sub-device 3 with version 0 or 1 gives Virtual_L3.exe, and with version 2
            // gives Virtual_L3v2.exe, both inside the Resources folder.
            String strFile = (ucVersion <= 1) ? String.Format("Virtual_L{0}.exe", ucFirstSubDevice) : String.Format("Virtual_L{0}v{1}.exe", ucFirstSubDevice, ucVersion);
            return Path.Combine(strPathName, "Resources", strFile);
        }

        internal override bool SwitchBaudRate(bool bStart)
        {
            // There are no baud rates, so only a start request succeeds and a request for the next
            // rate always ends the search.
            return bStart;
        }

        internal override ReturnCode Open()
        {
            lock (m_oLock)
            {
                if (m_oProcess != null)
                {
                    return ReturnCode.ComPort_WasOpen;
                }
                if (bStop)
                {
                    return ReturnCode.ComPort_CantOpen;
                }
                try
                {
                    // The executable gets "--stdio" followed by the first sub-device and the
                    // version as its arguments.
                    ProcessStartInfo oStartInfo = new ProcessStartInfo(GetFileName(m_oPortInformation.m_ucFirstSubDevice, m_oPortInformation.m_ucVersion),
                        String.Format("--stdio {0} {1}", m_oPortInformation.m_ucFirstSubDevice, m_oPortInformation.m_ucVersion));
                    oStartInfo.UseShellExecute = false;
                    oStartInfo.RedirectStandardInput = true;
                    oStartInfo.RedirectStandardOutput = true;
                    oStartInfo.CreateNoWindow = true;
                    m_oProcess = Process.Start(oStartInfo);
                    // The reader thread captures these locals, so it keeps feeding the queue of
                    // the process it was started for even if a later Open replaces m_oInput.
                    BlockingCollection<byte> oInput = new BlockingCollection<byte>();
                    Stream oStream = m_oProcess.StandardOutput.BaseStream;
                    m_oInput = oInput;
                    new Thread(delegate()
                    {
                        int nByte;
                        try
                        {
                            // The loop ends when standard output reaches its end, such as after
                            // the process exits; exceptions end it silently.
                            while ((nByte = oStream.ReadByte()) >= 0)
                            {
                                oInput.Add((byte)nByte);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }) { Name = "VirtualRead " + m_strPortName, IsBackground = true }.Start();
                }
                catch (Exception oException)
                {
                    TelegramLog.WriteError(m_strPortName, "Can't open");
                    Helper.AddServerDebugLogEntry(oException, null);
                    // Removes a process that was started before a later step threw, so IsOpen
                    // stays false.
                    Close();
                    return ReturnCode.ComPort_CantOpen;
                }
            }
            return ReturnCode.ComPort_IsOpen;
        }

        internal override void Close()
        {
            lock (m_oLock)
            {
                if (m_oProcess != null)
                {
                    try
                    {
                        // Closing standard input signals end of input to the process; it gets 1000
                        // ms to exit before Kill.
                        m_oProcess.StandardInput.Close();
                        if (!m_oProcess.WaitForExit(1000))
                        {
                            m_oProcess.Kill();
                        }
                    }
                    catch (Exception oException)
                    {
                        Helper.AddServerDebugLogEntry(oException, null);
                    }
                    // Dispose and clearing the field run even if closing or killing threw.
                    m_oProcess.Dispose();
                    m_oProcess = null;
                }
            }
        }

        internal override bool IsOpen()
        {
            lock (m_oLock)
            {
                return (m_oProcess != null);
            }
        }

        protected override Telegram SendTelegramNow(Telegram oTelegram)
        {
            if (m_oProcess == null)
            {
                return null;
            }
            try
            {
                byte ucByte;
                // Late bytes from an earlier exchange are logged and discarded so they are not
                // parsed as this reply.
                while (m_oInput.TryTake(out ucByte))
                {
                    TelegramLog.AddInput(m_strPortName, ucByte);
                }
                TelegramLog.WriteBuffer(m_strPortName);
                oTelegram.SetCB(++m_ucCB);
                byte[] aucBytes = oTelegram.GetOutput();
                m_oProcess.StandardInput.BaseStream.Write(aucBytes, 0, aucBytes.Length);
                // Flush sends the frame to the process now rather than leaving it buffered.
                m_oProcess.StandardInput.BaseStream.Flush();
                TelegramLog.WriteOutput(m_strPortName, aucBytes);
                do
                {
                    // Each reply byte must arrive within 800 ms; a timeout leaves the telegram
                    // with the status its parser has reached so far.
                    if (!m_oInput.TryTake(out ucByte, 800))
                    {
                        TelegramLog.WriteError(m_strPortName, "Timeout read\n");
                        break;
                    }
                    TelegramLog.AddInput(m_strPortName, ucByte);
                }
                while (oTelegram.SetNewInput(ucByte));
                TelegramLog.WriteInput(m_strPortName);
            }
            catch (Exception oException)
            {
                TelegramLog.WriteError(m_strPortName, "Exception  " + oException.Message + "\n");
                // There is no error counting or restart here: any exception returns null.
                return null;
            }
            return oTelegram;
        }
    }
}
