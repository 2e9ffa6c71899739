using System;
using System.Collections.Generic;
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Serializable, but the parent device is NonSerialized, so a deserialized instance has a null
    /// parent and strLocation then throws.
    /// </summary>
    [Serializable]
    public class GroupSubDevice
    {
        #region Declaration
        private String m_strGroupSubDeviceName;
        private List<SubDevice> m_listSubDevice;
        private Link m_oLink;
        [NonSerialized]
        private Device m_oParentD;
        #endregion // Declaration

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oInfo">value to initial</param>
        public GroupSubDevice(InfoGroupSubDevice oInfo, Device oParentD)
        {
            this.m_oParentD = oParentD;
            this.m_strGroupSubDeviceName = oInfo.strGroupSubDeviceName;
            this.m_listSubDevice = new List<SubDevice>();
            this.m_oLink = new Link(oInfo.ucGroupSubDeviceID);  
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// SubDeviceID of the GroupSubDevice
        /// </summary>
        public byte ucGroupSubDeviceID
        {
            // The ID is read back from the Link built in the constructor; it is not stored
            // separately.
            get { return m_oLink.uc1GroupSubDeviceID; }
        }

        /// <summary>
        /// Name of the GroupSubDevice
        /// </summary>
        public String strGroupSubDeviceName
        {
            get { return m_strGroupSubDeviceName; }
        }

        /// <summary>
        /// List of SubDevices in this GroupSubDevice
        /// </summary>
        public List<SubDevice> listSubDevice
        {
            get
            {
                // Snapshot taken under the lock, so callers may iterate or change the returned
                // list without holding it. The SubDevice objects themselves are shared.
                List<SubDevice> list = new List<SubDevice>();
                lock (m_listSubDevice)
                {
                    foreach (SubDevice oSD in m_listSubDevice)
                        list.Add(oSD);
                }
                return list;
            }
        }

        /// <summary>
        /// Link with the GroupSubDeviceID
        /// </summary>
        public Link oLink
        {
            // Each call returns a new Link built from the stored one, never the stored instance.
            get { return new Link(m_oLink); }
        }

        public String strResourceName
        {
            get { return this.oLink.GetResourceString() + "_GroupName"; }
        }

        /// <summary>
        /// location string
        /// </summary>
        public String strLocation
        {
            get { return m_oParentD.strLocation; }
        }

        /// <summary>
        /// Device, to whom belong the SubDeviceType
        /// </summary>
        public Device oParentD
        {
            get { return m_oParentD; }
        }
        #endregion // Properties

        #region Methodes
        /// <summary>
        /// search SubDevice from List
        /// </summary>
        /// <param name="oLink">Link</param>
        /// <returns>the SubDevice</returns>
        public SubDevice GetSubDevice(Link oLink)
        {
            SubDevice oSD;
            // Matches on the sub-device instance only and ignores the rest of the link. Returns
            // null when nothing matches.
            lock (m_listSubDevice)
                oSD = m_listSubDevice.Find(delegate(SubDevice e) { return ((e.ucInstance == oLink.uc2SubDeviceInstance)); });
            return oSD;
        }

        /// <summary>
        /// add SubDevice to List
        /// </summary>
        /// <param name="oInfo">SubDevice to add</param>
        internal void AddSubDevice(InfoSubDevice oInfo)
        {
            lock (m_listSubDevice)
            {
                // A duplicate instance is silently ignored. Sorting after each add keeps the list
                // ordered by ucInstance.
                if (m_listSubDevice.Find(delegate(SubDevice e) { return ((e.ucInstance == oInfo.ucInstance)); }) == null)
                {
                    m_listSubDevice.Add(new SubDevice(oInfo, this));
                    m_listSubDevice.Sort(delegate(SubDevice x, SubDevice y)
                    {
                        return (x.ucInstance.CompareTo(y.ucInstance));
                    }
                    );
                }
            }
        }

        /// <summary>
        /// remove SubDevice from List
        /// </summary>
        /// <param name="oLink">Link of SubDevice to remove</param>
        internal void RemoveSubDevice(Link oLink)
        {
            SubDevice oSD;
            lock (m_listSubDevice)
            {
                // Removing an absent instance does nothing.
                oSD = m_listSubDevice.Find(delegate(SubDevice e) { return ((e.ucInstance == oLink.uc2SubDeviceInstance)); });
                if (oSD != null)
                    m_listSubDevice.Remove(oSD);
            }
        }

        /// <summary>
        /// update all the Flags like bReadConfig, bReadLog, bReadStatus and so on
        /// </summary>
        internal void UpdateAllFlags()
        {
            lock (m_listSubDevice)
            {
                // Every child's update runs while this list lock is held, so adds and removes on
                // other threads wait until all are done.
                foreach (SubDevice oSD in m_listSubDevice)
                    oSD.UpdateAllFlags();
            }
        }
        #endregion // Methodes
    }
}
