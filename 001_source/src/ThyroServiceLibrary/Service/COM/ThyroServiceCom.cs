using System;
using System.ServiceModel;

namespace ThyroServiceLibrary.Service.COM
{
    /// <summary>
    /// Beruehrungspunkt zum Client, instanziiert die Dienstklasse
    /// und implementiert unter anderem auch Dispose, damit der Dienst
    /// beim Verwerfen der Referenz beendet wird.
    /// </summary>
    public class ThyroServiceCom : IDisposable
    {
        public ThyroServiceCom()
        {
            // Every instance starts the server here, and Dispose holds the matching Server.Down,
            // so each instance must be disposed.
            Server.Up();
        }

        /// <summary>
        /// Die von uns genutzten Ressourcen freigeben
        /// </summary>
        public void Dispose()
        {
            Server.Down();
        }

        /// <summary>
        /// Aendert die Adresse des spezifizierten Geraets
        /// </summary>
        /// <param name="strPortName">Portnamen eintragen</param>
        /// <param name="aucLink">max. 4 Byte Geraeteadresse</param>
        /// <param name="ucNewAddress">Neue Geraeteadresse</param>
        /// <returns>Fehlercode</returns>
        public Data.ReturnCode ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress)
        {
            // Each call wraps the raw address bytes in a new Data.Link before handing them to the
            // port list.
            return Server.s_oPortList.ChangeAddress(strPortName, new Data.Link(aucLink), ucNewAddress);
        }

        /// <summary>
        /// Parameterblock auslesen
        /// </summary>
        /// <param name="strPortName">Portname</param>
        /// <param name="aucLink">Link</param>
        public Data.ReturnReadParam ReadParam(string strPortName, byte[] aucLink)
        {
            return Server.s_oPortList.ReadParam(strPortName, new Data.Link(aucLink));
        }

        public Data.ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink)
        {
            return Server.s_oPortList.ReadParamAssembly(strPortName, new Data.Link(aucLink));
        }

        /// <summary>
        /// Schreibt einen Telegrammwert (LSB zuerst)
        /// </summary>
        /// <param name="strPortName">Portname</param>
        /// <param name="aucLink">max. 4 Byte Geraeteadresse</param>
        /// <param name="ulValue">Telegrammwert (64 Bit)</param>
        /// <returns>Fehlercode</returns>
        public Data.ReturnCode WriteParam(string strPortName, byte[] aucLink, ulong ulValue)
        {
            return Server.s_oPortList.WriteParam(strPortName, new Data.Link(aucLink), ulValue);
        }

        /// <summary>
        /// Funktionscode ausfuehren.
        /// </summary>
        /// <param name="strPortName">Portname</param>
        /// <param name="aucLink">max. 4 Byte Geraeteadresse</param>
        /// <param name="ucFC">auszufuehrender FC</param>
        /// <returns>Fehlercode</returns>
        public Data.ReturnCode SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC)
        {
            // Casting a byte to Data.FC does not check that the value is a defined member, so any
            // byte is passed on unchanged.
            return Server.s_oPortList.SendFunctionCode(strPortName, new Data.Link(aucLink), (Data.FC)ucFC);
        }

        /// <summary>
        /// Puffert den folgenden Befehl.
        /// </summary>
        /// <param name="strPortName">Portname</param>
        /// <param name="aucLink">max. 4 Byte Geraeteadresse</param>
        /// <param name="ucOC">auszufuehrender OC</param>
        /// <returns>Fehlercode</returns>
        public Data.ReturnCode DoOrder(string strPortName, byte[] aucLink, byte ucOC)
        {
            // An order code of zero is not buffered, so an earlier buffered order stays in place;
            // OK is returned in both cases.
            if (ucOC != 0)
            {
                Server.s_ucNextTelegramm = ucOC;
            }
            return Data.ReturnCode.OK;
        }

        public DateTime GetServerDateTime()
        {
            // This is the local time of the server machine, not UTC.
            return DateTime.Now;
        }
        
    }
}
