/*
 * Holds process-wide state shared by the service: the global run flag, the port and publisher
 * instances, the telegram gate, a client connection counter and a suspend flag. Its static
 * constructor hooks system power events and unhandled exceptions before any member is first used.
 * Up and Down change the counter under a lock. The suspend flag is written only by the power event
 * handler and is read by Channel.SendTelegram, which closes its port and waits while the flag is
 * set.
 */
using System;
using System.Threading;
using System.ServiceModel;
using Microsoft.Win32;
using System.Diagnostics;
using ThyroServiceLibrary.HelperClass;
using Microsoft.Win32.SafeHandles;
using System.IO.Ports;
using System.Net.NetworkInformation;

namespace ThyroServiceLibrary
{
    internal static class Server
    {
        #region private Felder
        public static bool s_bContinue = true;
        public static Management.ThreadCheckPorts s_oThreadCheckPorts = new Management.ThreadCheckPorts();
        public static Distribution.PublisherList s_oPublisherList = new Distribution.PublisherList();
        public static Management.PortListService s_oPortList;
        /// <summary>
        /// Gate read by Channel.SendTelegram: at 0, senders poll every 50 ms; a sender that sees 1
        /// resets it to 0 and goes on; 2 or more leaves sending open.
        /// </summary>
        public static byte s_ucNextTelegramm = 0;

        private static System.Object s_oLockCounter = new System.Object();
        /// <summary>
        /// Number of Up calls minus Down calls. Channel.SendTelegram stops waiting for a resume
        /// once this is 0 or less.
        /// </summary>
        private static int s_nCounter = 0;
        /// @brief Flag für unbehandelte Exception.
        public static bool s_bUnhandledException = false;

        /// @brief Flag für Suspend/Resume, keine Sperre erforderlich
        private static bool s_bSuspend = false;

        #endregion private Felder

        static Server()
        {
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChangedEvent);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Unbehandelte Exceptions
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // The flag is set before logging, so it is raised even if a log call fails.
            s_bUnhandledException = true;
            Exception e = (Exception)args.ExceptionObject;
            Helper.AddApplicationEventLogEntry("UnhandledException\r\nSender:" + sender + "\r\nEvent:" + e, EventLogEntryType.Error);           
            Helper.AddServerDebugLogEntry(e, "UnhandledException");
        }

        /// @brief Get-Property für den Verbindungszählers.
        public static int nCounter
        {
            get
            {
                return s_nCounter;
            }
        }

        /// @brief Liefert das Flag für das Suspendieren.
        /// @return Flag suspendiert.
        public static bool bSuspend
        {
            get
            {
                return s_bSuspend;
            }
        }

        private static void SystemEvents_PowerModeChangedEvent(object sender, PowerModeChangedEventArgs e)
        {
            Helper.AddServerDebugLogEntry(null, "SystemEvents_PowerModeChangedEvent: " + e.Mode);
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // The 1 s delay comes before the flag is cleared, so waiting senders keep
                    // seeing the suspend for one more second before they restore their port.
                    Thread.Sleep(1000);
                    Server.s_bSuspend = false;
                    break;

                case PowerModes.StatusChange:
                    break;

                case PowerModes.Suspend:
                    // The flag is set first, and the handler then holds the event for 3 s. Senders
                    // polling every 100 ms can see the flag during that time and close their
                    // ports.
                    Server.s_bSuspend = true;
                    Thread.Sleep(3000);
                    break;

                default:
                    break;

            }
        }

        /// @brief "Hochzählen" der Clientanzahl bzw. Verbindungsanzahl, falls erstes Mal ein StartServer() durchgeführt wurde.
        public static void Up()
        {
            lock (s_oLockCounter)
            {
                s_nCounter++;
                Helper.TraceWriteLine("Server.Up: Counter = " + s_nCounter);
                // A failing log file is ignored; the count has already been raised.
                try
                {
                    Helper.WriteStringToLogFile("Up Counter = " + s_nCounter);
                }
                catch
                {
                }
            }
        }

        /// @brief "Runterzählen" der Clientanzahl bzw. Verbindungsanzahl, beim Beenden der letzten Verbindung wird Server gestoppt.
        public static void Down()
        {
            lock (s_oLockCounter)
            {
                s_nCounter--;
                Helper.TraceWriteLine("Server.Down: Counter = " + s_nCounter);
                // A negative count means more Down calls than Up calls. It is reported to the
                // event log and the debug log but not corrected, and errors from that logging are
                // swallowed.
                if (s_nCounter < 0)
                {
                    try
                    {
                        Helper.AddApplicationEventLogEntry("Connection counter is to low.\r\n Counter = " + s_nCounter, System.Diagnostics.EventLogEntryType.Error);
                        Helper.AddServerDebugLogEntry(new Exception("Counter down to low"), "Down Counter = " + s_nCounter);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        Helper.WriteStringToLogFile("Down Counter = " + s_nCounter);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
