/*
 * Holds the SubDevice instances of one group ID together with a location string. Its Link is built
 * from the group ID alone. Get, add and remove all key on the subdevice instance number, taken
 * from uc2SubDeviceInstance, under a lock on the list. Unlike GroupParamAssembly, AddSubDevice
 * does not compare the child's link with the group's.
 */
using System;
using System.Collections.Generic;

using ThyroServiceLibrary.Distribution;
using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management.Model
{
    public class GroupSubDevice
    {
        private String m_strGroupSubDeviceName;
        private List<SubDevice> m_listSubDevice;

        private Link m_oLink;

        private String m_strLocation;

        public Byte ucGroupSubDeviceID { get { return m_oLink.uc1GroupSubDeviceID; } }
        public String strGroupSubDeviceName { get { return m_strGroupSubDeviceName; } }
        public List<SubDevice> listSubDevice
        {
            get
            {
                // A snapshot taken under the lock, so callers can enumerate it without holding the
                // lock.
                List<SubDevice> listReturn = new List<SubDevice>();

                lock (m_listSubDevice)
                {
                    foreach (SubDevice oSD in m_listSubDevice)
                    {
                        listReturn.Add(oSD);
                    }
                }

                return listReturn;
            }
        }

        public Link oLink { get { return new Link(m_oLink); } }
        public String strLocation { get { return m_strLocation; } }

        public GroupSubDevice(InfoGroupSubDevice oInfo, String strMyLocation)
        {
            m_strGroupSubDeviceName = oInfo.strGroupSubDeviceName;
            m_listSubDevice = new List<SubDevice>();

            m_oLink = new Link(oInfo.ucGroupSubDeviceID);

            m_strLocation = strMyLocation;
        }

        /// <summary>
        /// Returns null when no subdevice has the instance number in the link.
        /// </summary>
        public SubDevice GetSubDevice(Link oLink)
        {
            SubDevice oSubDevice;

            lock (m_listSubDevice)
            {
                oSubDevice = m_listSubDevice.Find(e => (e.ucInstance == oLink.uc2SubDeviceInstance));
            }

            return oSubDevice;
        }

        internal void AddSubDevice(SubDevice oSD)
        {
            lock (m_listSubDevice)
            {
                // If an instance number is already present, the first entry is kept and the new
                // one is dropped.
                if (m_listSubDevice.Find(e => (e.ucInstance == oSD.ucInstance)) == null)
                {
                    m_listSubDevice.Add(oSD);
                }
            }
        }

        /// <summary>
        /// Does nothing when the instance number is not in the list.
        /// </summary>
        internal void RemoveSubDevice(Link oLink)
        {
            SubDevice oSubDevice;

            lock (m_listSubDevice)
            {
                oSubDevice = m_listSubDevice.Find(e => (e.ucInstance == oLink.uc2SubDeviceInstance));

                if (oSubDevice != null)
                {
                    m_listSubDevice.Remove(oSubDevice);
                }
            }
        }
    }
}
