using System;
using System.Threading;
using System.IO.Ports;
using System.Net;
using ThyroServiceLibrary.Data;

/// @file 
/// @brief Enthält die Klasse Channel.

namespace ThyroServiceLibrary.Management
{
    /// @brief Basisklasse für Channel in Klassen Port und PortCyclic.
    internal class Channel : IDisposable
    {
        /// Objekt zur Inormationen eines Ports/Kanals.
        protected PortInformation m_oPortInformation = new PortInformation();
        /// Objekt für Sperren des Kanals.
        protected object m_oLock = new object();
        /// Objekt für Sperren der Property bStop.
        private object m_oLockStop = new object();
        /// Zähler für wiederholtes zurücksetzen des Zeitnehmers.
        protected int m_nRestoreCounter = -1;

        /// Letztes Kontrollzeichen
        protected byte m_ucCB = 0x00;

        /// Fehlerzähler
        protected int m_nErrorCounter = 0;

        /// Flag für virtuellen Port
        protected bool m_bVirtual;

        /// @brief Property für ms_strPortName. Liefert den Portname.
        /// @return Portname
        public string m_strPortName
        {
            get
            {
                return m_oPortInformation.m_strPortName;
            }
        }

        /// @brief Property für m_anBaudRate. Liefert die unterstützten Baudraten.
        /// @return Unterstützte Baudraten
        public Int32[] m_anBaudRate
        {
            get
            {
                return m_oPortInformation.m_anBaudRate;
            }
        }

        /// @brief Property für m_strDeviceID. Liefert die ID des Monitorgeräts, das aktuell an den Port angeschlossen ist.
        /// @return ID des Monitorgeräts
        public string m_strDeviceID
        {
            get
            {
                return m_oPortInformation.m_strDeviceID;
            }
        }

        /// @brief Property für ms_oIPAdress. Liefert die IP-Adresse des Monitorgeräts.
        /// @return IPaddress
        public IPAddress m_oIPAddress
        {
            get
            {
                return m_oPortInformation.m_oIPAddress;
            }
        }

        /// @brief Property für m_bVirtual. Ist der Port virtuell.
        /// @return Bool-Wert
        public bool bVirtual
        {
            get
            {
                return this.m_bVirtual;
            }
        }

        /// Flag für Abbruch von SendTelegram
        private bool m_bStop = false;

        /// @brief Get Property für @ref m_bStop.
        public bool bStop
        {
            // The flag is read under its own lock because Stop sets it from another thread.
            get
            {
                bool bStop;
                Monitor.Enter(m_oLockStop);
                bStop = this.m_bStop;
                Monitor.Exit(m_oLockStop);
                return bStop;
            }
        }

        /// @brief Verwerfen
        public void Dispose()
        {
            // Dispose only closes; subclasses release their port or process in Close.
            this.Close();
        }
        #region Virtual Methods

        internal virtual bool IsOpen()
        {
            return false;
        }

        /// <summary>
        /// Returns false when no baud rate is left to try.
        /// </summary>
        internal virtual bool SwitchBaudRate(bool bStart)
        {
            return false;
        }

        internal virtual ReturnCode Open()
        {
            return ReturnCode.UNKNOWN;
        }

        internal virtual void Close()
        {
        }
        #endregion

        /// @brief Interrupt Funktion um SendTelegram zu beenden.
        internal void Stop()
        {
            Monitor.Enter(m_oLockStop);
            m_bStop = true;
            Monitor.Exit(m_oLockStop);
        }

        /// @brief Telegramm senden.
        /// @param oTelegram Telegramm oder null
        /// @return Antworttelegramm oder null
        internal Telegram SendTelegram(Telegram oTelegram)
        {
            if (oTelegram == null)
            {
                return null;
            }
            if (bStop)
            {
                return null;
            }
            // Polls every 50 ms without a timeout until the server allows a telegram.
            while (Server.s_ucNextTelegramm == 0)
            {
                Thread.Sleep(50);
            }
            // A value of 1 is consumed and reset to 0, so only this telegram passes. A value of 2
            // or more stays and lets further telegrams through.
            if (Server.s_ucNextTelegramm < 2)
            {
                Server.s_ucNextTelegramm = 0;
            }
            Telegram oReceive = null;
            // m_oLock serialises sending with Open and Close in the subclasses.
            lock (m_oLock)
            {
                // While suspended, the channel is closed. The loop waits in 100 ms steps until
                // resume, server end, nCounter reaching 0, or Stop.
                if (Server.bSuspend)
                {
                    //Serial port only, implement in sub-class
                    Close();
                    //Wait for resume of suspend
                    while (Server.bSuspend && Server.s_bContinue && Server.nCounter > 0 && !bStop)
                    {
                        Thread.Sleep(100);
                    }
                    // The telegram is only sent after a real resume; otherwise null is returned.
                    if (!Server.bSuspend && !bStop)
                    {
                        m_nRestoreCounter = -1;
                        Restore();
                        //Serial port only, implement in sub-class
                        oReceive = SendTelegramNow(oTelegram);
                    }
                }
                else
                {
                    oReceive = SendTelegramNow(oTelegram);
                }
            }
            return oReceive;
        }

        #region Virtual Methods
        /// <summary>
        /// Telegramm senden.
        /// </summary>
        /// <param name="oTelegram">Telegramm oder null</param>
        /// <returns>Antworttelegramm oder null</returns>
        protected virtual Telegram SendTelegramNow(Telegram oTelegram)
        {
            return null;
        }

        /// <summary>
        /// The base version only closes; subclasses override it to reopen.
        /// </summary>
        protected virtual void Restore()
        {
            this.Close();
        }

        internal virtual bool CheckEraseDone()
        {
            return false;
        }
        #endregion
    }
}
