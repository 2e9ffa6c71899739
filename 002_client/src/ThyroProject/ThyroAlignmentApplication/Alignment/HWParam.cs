using System.Collections.Generic;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;


namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Hardwareparameter, der für ein Alignmentsignal gesetzt wird. Der ursprüngliche Wert wird je Strasse und Link gemerkt,
    /// damit RestoreParam ihn zurückschreiben kann.
    /// </summary>
    internal class HWParam
    {
        private static Dictionary<string, ulong> s_dictOriginal = new Dictionary<string, ulong>();     // Schlüssel: Strasse + Link
        private static object s_oLock = new object();

        private Link   m_oLink;                         // Parameter
        private object m_oValue;                        // zu setzender Wert (ulong, float ...)
        private ulong  m_ulMask;                        // nur diese Bits ändern (Maskenform)
        private ulong  m_ulValue;                       // Wert der Bits (Maskenform)
        private bool   m_bMask;

        internal HWParam(Link oLink, object oValue)
        {
            m_oLink = oLink;
            m_oValue = oValue;
        }

        internal HWParam(Link oLink, ulong ulMask, ulong ulValue)
        {
            m_oLink = oLink;
            m_ulMask = ulMask;
            m_ulValue = ulValue;
            m_bMask = true;
        }

        private static string Key(string strLocation, Link oLink)
        {
            return strLocation + "|" + oLink.GetString();
        }

        /// <summary>
        /// Gehört der gemerkte Wert zur Strasse und zum SubDevice (null: alle)?
        /// </summary>
        private static bool IsPart(string strKey, string strLocation, Link oLinkSD)
        {
            string[] astrKey = strKey.Split('|');
            Link oLink = new Link(astrKey[1]);
            return (strLocation == null || astrKey[0] == strLocation) &&
                (oLinkSD == null || (oLink.uc1GroupSubDeviceID == oLinkSD.uc1GroupSubDeviceID && oLink.uc2SubDeviceInstance == oLinkSD.uc2SubDeviceInstance));
        }

        /// <summary>
        /// Parameter setzen, vorher den ursprünglichen Wert merken
        /// </summary>
        internal ReturnCode SetHWParam(string strLocation)
        {
            Param oParam = Alignment.s_oModelAccess.GetParam(strLocation, m_oLink);
            if (oParam == null)
                return ReturnCode.Unknown_Param;
            lock (s_oLock)
            {
                if (!s_dictOriginal.ContainsKey(Key(strLocation, m_oLink)))
                    s_dictOriginal[Key(strLocation, m_oLink)] = oParam.ulValue;
            }
            if (m_bMask)
                return Alignment.s_oModelAccess.WriteParamLong(strLocation, m_oLink, (oParam.ulValue & ~m_ulMask) | (m_ulValue & m_ulMask));
            return Alignment.s_oModelAccess.WriteParam(strLocation, m_oLink, m_oValue);
        }

        /// <summary>
        /// Gemerkte Werte des SubDevices zurückschreiben
        /// </summary>
        internal static ReturnCode RestoreParam(string strLocation, Link oLinkSD)
        {
            List<KeyValuePair<string, ulong>> listOriginal;
            lock (s_oLock)
            {
                listOriginal = new List<KeyValuePair<string, ulong>>(s_dictOriginal);
            }
            foreach (KeyValuePair<string, ulong> oOriginal in listOriginal)
            {
                if (!IsPart(oOriginal.Key, strLocation, oLinkSD))
                    continue;
                ReturnCode rc = Alignment.s_oModelAccess.WriteParamLong(strLocation, new Link(oOriginal.Key.Split('|')[1]), oOriginal.Value);
                if (rc.IsError())
                    return rc;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Gemerkte Werte vergessen (null: alle)
        /// </summary>
        internal static void ClearParam(string strLocation, Link oLinkSD)
        {
            lock (s_oLock)
            {
                foreach (string strKey in new List<string>(s_dictOriginal.Keys))
                {
                    if (IsPart(strKey, strLocation, oLinkSD))
                        s_dictOriginal.Remove(strKey);
                }
            }
        }
    }
}
