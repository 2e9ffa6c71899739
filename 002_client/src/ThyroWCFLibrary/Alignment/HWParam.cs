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
        /// <summary>
        /// Ursprünglicher Wert eines Parameters an einer Strasse
        /// </summary>
        private class Original
        {
            /// <summary>
            /// Original value of one parameter at one location, kept until ClearParam removes it.
            /// </summary>
            internal string strLocation;
            internal Link   oLink;
            internal ulong  ulValue;

            /// <summary>
            /// Gehört der Wert zur Strasse und zum SubDevice (null: alle)?
            /// </summary>
            internal bool IsPart(string strLocationSD, Link oLinkSD)
            {
                // A null location or null link acts as a wildcard. Links match on group subdevice
                // ID and instance only, so every parameter of that subdevice matches.
                return (strLocationSD == null || strLocation == strLocationSD) &&
                    (oLinkSD == null || (oLink.uc1GroupSubDeviceID == oLinkSD.uc1GroupSubDeviceID && oLink.uc2SubDeviceInstance == oLinkSD.uc2SubDeviceInstance));
            }
        }

        /// <summary>
        /// Shared by all HWParam instances and all locations; every access goes through s_oLock.
        /// </summary>
        private static List<Original> s_listOriginal = new List<Original>();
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

        /// <summary>
        /// Parameter setzen, vorher den ursprünglichen Wert merken
        /// </summary>
        internal ReturnCode SetHWParam(string strLocation)
        {
            // The original value is taken from the model's cached Param, not read fresh from the
            // device.
            Param oParam = Alignment.s_oModelAccess.GetParam(strLocation, m_oLink);
            if (oParam == null)
                return ReturnCode.Unknown_Param;
            lock (s_oLock)
            {
                // Only the first value per location and link is kept. Setting the same parameter
                // again does not overwrite it, so RestoreParam returns to the state before the
                // first set.
                if (!s_listOriginal.Exists(e => e.strLocation == strLocation && e.oLink.Equals(m_oLink)))
                    s_listOriginal.Add(new Original { strLocation = strLocation, oLink = new Link(m_oLink), ulValue = oParam.ulValue });
            }
            // Mask form: keep bits outside the mask and take masked bits from m_ulValue. Example:
            // old 0xF0, mask 0x0C, value 0x04 gives 0xF4.
            if (m_bMask)
                return Alignment.s_oModelAccess.WriteParamLong(strLocation, m_oLink, (oParam.ulValue & ~m_ulMask) | (m_ulValue & m_ulMask));
            // The value form goes through WriteParam, which converts oValue by its type; the mask
            // form writes the raw 64-bit value.
            return Alignment.s_oModelAccess.WriteParam(strLocation, m_oLink, m_oValue);
        }

        /// <summary>
        /// Gemerkte Werte des SubDevices zurückschreiben
        /// </summary>
        internal static ReturnCode RestoreParam(string strLocation, Link oLinkSD)
        {
            List<Original> listOriginal;
            // Only the search runs under the lock; the writes below run without it.
            lock (s_oLock)
            {
                listOriginal = s_listOriginal.FindAll(e => e.IsPart(strLocation, oLinkSD));
            }
            // Stops at the first failed write, and the remaining entries stay unrestored. Entries
            // are never removed here; ClearParam removes them.
            foreach (Original oOriginal in listOriginal)
            {
                ReturnCode rc = Alignment.s_oModelAccess.WriteParamLong(oOriginal.strLocation, oOriginal.oLink, oOriginal.ulValue);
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
                s_listOriginal.RemoveAll(e => e.IsPart(strLocation, oLinkSD));
            }
        }
    }
}
