using System;
using System.Net;

namespace ThyroServiceLibrary.Management
{
    /// @brief Informationen eines Ports/Kanals.
    internal class PortInformation
    {
        /// IP-Adresse (nur Ethernet)
        public IPAddress m_oIPAddress;
        /// Portname (COMn, IP-Adresse oder Dateiname bei virtuellen Ports)
        public string m_strPortName;
        /// Hersteller des USB-Geräts
        public string m_strManufacturer;
        /// ID des USB-Geräts
        public string m_strDeviceID;
        /// Name des Geräts
        public string m_strName;
        /// Unterstützte Baudraten (0 = nicht belegt)
        public int[] m_anBaudRate = new int[0];
        /// Version des virtuellen Geräts
        public byte m_ucVersion;
        /// Erstes SubDevice des virtuellen Geräts, 255 = kein virtueller Port
        public byte m_ucFirstSubDevice = 255;
    }
}
