using System;
using System.Collections.Generic;
using System.Linq;

namespace ThyroWCFLibrary.Model
{
    public class LocationList
    {
        /// <summary>
        /// Every access to this list locks on the list object itself.
        /// </summary>
        private List<Location> m_listLocation = new List<Location>();

        /// <summary>
        /// Returns a new filtered copy on every call. UNKNOWN locations are left out, and adding to
        /// or removing from the result does not change this list.
        /// </summary>
        public List<Location> listLocation
        {
            get
            {
                List<Location> listLocationTMP = new List<Location>();
                lock (m_listLocation)
                {
                    foreach (Location oLocation in m_listLocation)
                    {
                        if (oLocation.bIsFile || oLocation.bIsDevice)
                        {
                            listLocationTMP.Add(oLocation);
                        }
                    }
                }
                return listLocationTMP;
            }
        }

        public LocationList()
        { }

        /// <summary>
        /// Initializes a new instance of the LocationList class.
        /// uses the given Location List.
        /// </summary>
        /// <param name="listLocation">The Location List to use.</param>
        public LocationList(List<Location> listLocation)
        {
            // The caller's list is kept by reference, not copied, so the caller and this instance
            // share it. Null keeps the empty list.
            if (listLocation != null)
                m_listLocation = listLocation;
        }

        /// <summary>
        /// Returns the Location in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        public Location GetLocation(string m_strLocation)
        {
            Location oLocation;
            lock (m_listLocation)
            {
                // Exact, case-sensitive match on the location string. Returns the first match, or
                // null if there is none.
                oLocation = m_listLocation.Find(e => e.strLocation.Equals(m_strLocation));
            }
            return oLocation;
        }

        /// <summary>
        /// Returns the Device in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        public Device GetDevice(string m_strLocation)
        {
            Location oLocation = GetLocation(m_strLocation);
            // A FILE2VIRTUAL location still holds a device but reports none, so every lookup below
            // also returns null for it.
            if (oLocation == null || oLocation.oLocationType == LocationType.FILE2VIRTUAL)
                return null;

            return oLocation.oDevice;
        }

        /// <summary>
        /// Returns the Firmware in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        public Firmware GetFirmware(string m_strLocation)
        {
            // Each lookup below stops with null at the first missing level, and the same Link is
            // passed down to every level.
            Device oDevice = GetDevice(m_strLocation);
            if (oDevice == null)
                return null;

            return oDevice.oFirmware;
        }

        /// <summary>
        /// Returns the GroupSubDevice in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        /// <param name="oLink">Link of theGroupSubDevice to find.</param>
        public GroupSubDevice GetGroupSubDevice(string m_strLocation, Link oLink)
        {
            Device oDevice = GetDevice(m_strLocation);
            if (oDevice == null)
                return null;

            return oDevice.GetGroupSubDevice(oLink);
        }

        /// <summary>
        /// Returns the SubDevice in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        /// <param name="oLink">Link of the SubDevice to find.</param>
        public SubDevice GetSubDevice(string m_strLocation, Link oLink)
        {
            GroupSubDevice oGroupSubDevice = GetGroupSubDevice(m_strLocation, oLink);
            if (oGroupSubDevice == null)
                return null;

            return oGroupSubDevice.GetSubDevice(oLink);
        }

        /// <summary>
        /// Returns the GroupParamAssembly in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        /// <param name="oLink">Link of theGroupParamAssembly to find.</param>
        public GroupParamAssembly GetGroupParamAssembly(string m_strLocation, Link oLink)
        {
            SubDevice oSubDevice = GetSubDevice(m_strLocation, oLink);
            if (oSubDevice == null)
                return null;

            return oSubDevice.GetGroupParamAssembly(oLink);
        }

        /// <summary>
        /// Returns the ParamAssembly in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        /// <param name="oLink">Link of theParamAssembly to find.</param>
        public ParamAssembly GetParamAssembly(string m_strLocation, Link oLink)
        {
            GroupParamAssembly oGroupParamAssembly = GetGroupParamAssembly(m_strLocation, oLink);
            if (oGroupParamAssembly == null)
                return null;

            return oGroupParamAssembly.GetParamAssembly(oLink);
        }

        /// <summary>
        /// Returns the Param in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        /// <param name="oLink">Link of theParam to find.</param>
        public Param GetParam(string m_strLocation, Link oLink)
        {
            ParamAssembly oParamAssembly = GetParamAssembly(m_strLocation, oLink);
            if (oParamAssembly == null)
                return null;

            return oParamAssembly.GetParam(oLink);
        }

        /// <summary>
        /// Returns the DataLogger in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        /// <param name="oLink">Link of the DataLogger.</param>
        public DataLogger GetDataLogger(string m_strLocation, Link oLink)
        {
            SubDevice oSubDevice = GetSubDevice(m_strLocation, oLink);
            if (oSubDevice == null)
                return null;

            return oSubDevice.oDataLogger;
        }

        /// <summary>
        /// Returns the Actual Values in the list.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        /// <param name="oLink">Link of theParam to find.</param>
        public ActualValues GetActualValues(string m_strLocation, Link oLink)
        {
            SubDevice oSubDevice = GetSubDevice(m_strLocation, oLink);
            if (oSubDevice == null)
                return null;

            return oSubDevice.oActualValues;
        }

        /// <summary>
        /// Adds a new FilePath, Location, Portname to the List if it doesnt exists.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        internal void AddLocation(string m_strLocation)
        {
            // Holding the lock across the lookup and the Add keeps duplicates out. GetLocation
            // takes the same lock again, which is allowed because Monitor locks are re-entrant on
            // one thread.
            lock (m_listLocation)
            {
                Location oLocation = GetLocation(m_strLocation);
                if (oLocation == null)
                {
                    m_listLocation.Add(new Location(m_strLocation));
                }
            }
        }

        /// <summary>
        /// Helper function. Removes the FilePath, Location, Portname from the List.
        /// </summary>
        /// <param name="m_strLocation">FilePath, Location, Portname.</param>
        /// <returns>true=Removed else false.</returns>
        internal bool RemoveLocation(string m_strLocation)
        {
            Location oLocation = GetLocation(m_strLocation);
            if (oLocation != null)
            {
                lock (m_listLocation)
                {
                    // The file is closed before the location leaves the list, so no stream is left
                    // open on an unreachable entry.
                    oLocation.CloseFile();
                    m_listLocation.Remove(oLocation);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every COM, IP and VIRTUAL location. With a prefix, only those whose string
        /// starts with it are removed. Returns true if at least one was removed.
        /// </summary>
        internal bool RemoveAllPorts(string strStartsWith = null)
        {
            bool bRemoved = false;
            Boolean bHit = true;
            lock (m_listLocation)
            {
                // A list cannot be changed during foreach, so each removal breaks out and the scan
                // starts again. The loop ends after a full pass with no match, which costs O(n²)
                // for n entries.
                while (bHit)
                {
                    bHit = false;
                    foreach (Location oLocation in m_listLocation)
                    {
                        bHit = oLocation.bChangeRemote;
                        if (strStartsWith != null && oLocation.strLocation.StartsWith(strStartsWith) == false)
                            bHit = false;
                        if (bHit)
                        {
                            m_listLocation.Remove(oLocation);
                            bRemoved = true;
                            break;
                        }
                    }
                }
            }
            return bRemoved;
        }
    } //class LocationList
} //namespace ThyroWCFLibrary.Model
