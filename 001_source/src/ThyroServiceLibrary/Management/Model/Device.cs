/*
 * Represents one device: a device number and FC array copied at construction, a location, firmware
 * that can be attached later, and a lock-guarded list of sub-device groups keyed by group ID.
 * Callers receive copies of the arrays and a snapshot of the list, and look up or remove groups by
 * a Link's first level.
 */
using System.Collections.Generic;


using ThyroServiceLibrary.Data;
using ThyroServiceLibrary.HelperClass;

namespace ThyroServiceLibrary.Management.Model
{
    public class Device
    {
        #region fields
        private byte[] m_aucDeviceNumber;
        private FC[] m_aoFC;
        private List<GroupSubDevice> m_listGroupSubDevice;
        public ChangeState oDeviceChangeState = ChangeState.Struct;

        private string m_strLocation;
        private Firmware m_oFirmware;
        #endregion

            
        #region properties
        /// <summary>
        /// Returns a shallow copy, so callers cannot replace bytes in the stored number.
        /// </summary>
        public byte[] aucDeviceNumber
        {
            get
            {
                return (byte[])m_aucDeviceNumber.Clone();
            }
        }

        public FC[] aoFC
        {
            get
            {
                return (FC[])m_aoFC.Clone();
            }
        }

        /// <summary>
        /// A new list is filled under the lock so callers can iterate while other threads add or
        /// remove groups; the group objects themselves are shared, not copied.
        /// </summary>
        public List<GroupSubDevice> listGroupSubDevice
        {
            get
            {
                List<GroupSubDevice> listGSD = new List<GroupSubDevice>();
                lock (m_listGroupSubDevice)
                {
                    foreach (GroupSubDevice oGSD in m_listGroupSubDevice)
                    {
                        listGSD.Add(oGSD);
                    }
                }
                return listGSD;
            }
        }

        public string strLocation
        {
            get { return m_strLocation; }
        }

        public Firmware oFirmware
        {
            get { return m_oFirmware; }
        }
        #endregion
        #region constructors

        public Device(InfoDevice oInfo, string strMyLocation)
        {
            // A null device number or FC array becomes an empty array, so the array properties
            // always have something to clone.
            if (oInfo.aucDeviceNumber == null)
            {
                m_aucDeviceNumber = new byte[0];
            }
            else
            {
            m_aucDeviceNumber = (byte[])oInfo.aucDeviceNumber.Clone();
            }
            if (oInfo.aucFC == null)
            {
                m_aoFC = new FC[0];
            }
            else
            {
                m_aoFC = (FC[])oInfo.aucFC.Clone();
            }

            m_listGroupSubDevice = new List<GroupSubDevice>();

            m_strLocation = strMyLocation;
        }

        #endregion

        #region private methods
        /// <summary>
        /// Firmware stays null until this is called.
        /// </summary>
        internal void AddFirmware(Firmware oFirmware)
        {
            m_oFirmware = oFirmware;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Matches only the Link's first level and returns null when no group has that ID.
        /// </summary>
        public GroupSubDevice GetGroupSubDevice(Link oLink)
        {
            GroupSubDevice oGSD;
            lock (m_listGroupSubDevice)
            {
                oGSD = m_listGroupSubDevice.Find(e => e.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
            }

            return oGSD;
        }

        /// <summary>
        /// A group whose ID is already present is ignored, so the first group added for an ID is
        /// kept.
        /// </summary>
        internal void AddGroupSubDevice(GroupSubDevice oGSD)
        {
            lock (m_listGroupSubDevice)
            {
                if (m_listGroupSubDevice.Find(e => e.ucGroupSubDeviceID == oGSD.ucGroupSubDeviceID) == null)
                {
                    m_listGroupSubDevice.Add(oGSD);
                }
            }
        }

        /// <summary>
        /// Removing an absent ID does nothing.
        /// </summary>
        internal void RemoveGroupSubDevice(Link oLink)
        {
            GroupSubDevice oGSD;
            lock (m_listGroupSubDevice)
            {
                oGSD = m_listGroupSubDevice.Find(e => e.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
                if (oGSD!= null)
                {
                    m_listGroupSubDevice.Remove(oGSD);
                }
            }
        }
        #endregion

    }
}
