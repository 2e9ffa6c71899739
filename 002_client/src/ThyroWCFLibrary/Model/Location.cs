/*
 * Classifies a location string as file, COM port, IP address or unknown, and holds at most one
 * Device plus an optional open FileStream. The constructor only assigns FILE, COM, IP or UNKNOWN.
 * FILE2VIRTUAL is reached through ChangeType, and VIRTUAL only when AddDevice meets an existing
 * device in FILE2VIRTUAL. The flag properties answer questions from the current type, so they
 * change as the type moves.
 */
using System;
using System.Net;
using System.IO;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.ThyroServiceReference;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// one location 
    /// </summary>
    public class Location : IDisposable
    {
        #region Declaration
        private string m_strLocation;
        private Device m_oDevice;
        private LocationType m_oLocationType;
        /// <summary>
        /// Opened outside this class; CloseFile and Dispose close it.
        /// </summary>
        internal FileStream m_oFileStream;
        #endregion // Declaration

        #region properties
        /// <summary>
        /// string of the location from Ethernet
        /// </summary>
        public string strLocation { get { return this.m_strLocation; } }

        /// <summary>
        /// device
        /// </summary>
        public Device oDevice { get { return this.m_oDevice; } }

        /// <summary>
        /// is file
        /// </summary>
        public bool bIsFile { get { return (this.m_oLocationType == LocationType.FILE || this.m_oLocationType == LocationType.FILE2VIRTUAL || this.m_oLocationType == LocationType.VIRTUAL); } }

        /// <summary>
        /// is device
        /// </summary>
        public bool bIsDevice { get { return (this.m_oLocationType == LocationType.COM || this.m_oLocationType == LocationType.IP ); } }

        /// <summary>
        /// Type
        /// </summary>
        public LocationType oLocationType { get { return m_oLocationType; } }

        /// <summary>
        /// is VIRTUAL
        /// </summary>
        public bool bIsVirtual { get { return m_oLocationType == LocationType.VIRTUAL; } }

        /// <summary>
        /// Only a plain FILE location counts as locally changeable.
        /// </summary>
        public bool bChangeLocal {
            get { return (m_oLocationType == LocationType.FILE); }
        }

        /// <summary>
        /// Devices and VIRTUAL locations are changed remotely; FILE and FILE2VIRTUAL are not.
        /// </summary>
        public bool bChangeRemote
        {
            get { return (bIsDevice || bIsVirtual); }
        }
        #endregion // properties

        #region constructors
        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="strLocation">location from ethernet</param>
        public Location(string strLocation)
        {
            this.m_strLocation = strLocation;

                // The order of these tests decides the type. Any directory separator makes the
                // location FILE, even if it contains "COM". Next, "COM" anywhere, in any case,
                // gives COM, as for "com3". Only after that is IP parsing tried. A null string
                // throws here.
                if (strLocation.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                    this.m_oLocationType = LocationType.FILE;
                else
                    if (strLocation.ToUpper().Contains("COM"))
                        this.m_oLocationType = LocationType.COM;
                    else
                    {
                        try
                        {
                            // Parse throws for text it cannot read, and the catch turns every
                            // exception into UNKNOWN.
                            IPAddress.Parse(strLocation);
                            this.m_oLocationType = LocationType.IP;
                        }
                        catch
                        {
                            this.m_oLocationType = LocationType.UNKNOWN;
                        }
                    }
        }
        #endregion // constructors

        #region Destructor
        /// <summary>
        /// destructor
        /// </summary>
        public void Dispose()
        {
            // Only the file is closed; the device stays attached.
            this.CloseFile();
        }
        #endregion // Destructor

        #region Methodes
        /// <summary>
        /// close file if it is opened
        /// </summary>
        internal void CloseFile()
        {
            if (this.m_oFileStream != null)
            {
                try
                {
                    this.m_oFileStream.Close();
                    // The stream is set to null on both paths, so repeated calls do nothing.
                    this.m_oFileStream = null;
                }
                catch (Exception ex)
                {
                    HelperClass.Helper.ConsoleWriteLine("Exception Location.CloseFile: " + ex.Message);
                    this.m_oFileStream = null;
                }
            }
        }

        /// <summary>
        /// add device to location
        /// </summary>
        /// <param name="oInfo">device</param>
        internal void AddDevice(InfoDevice oInfo)
        {
            // The first call creates the device. Later calls are ignored unless the type is
            // FILE2VIRTUAL, in which case the existing device is reinitialised and the location
            // becomes VIRTUAL.
            if (this.m_oDevice == null)
                this.m_oDevice = new Device(oInfo, this);
            else
            {
                if (this.m_oLocationType == LocationType.FILE2VIRTUAL)
                {
                    this.m_oDevice.InitAll(oInfo, this);
                    this.m_oLocationType = LocationType.VIRTUAL;
                }
            }
        }

        /// <summary>
        /// remove device from location
        /// </summary>
        internal void RemoveDevice()
        {
            // In FILE2VIRTUAL the device is kept.
            if (this.m_oLocationType != LocationType.FILE2VIRTUAL)
                this.m_oDevice = null;
        }

        /// <summary>
        /// from FILE2VIRTUAL to FILE if no Write-Rights
        /// </summary>
        public ReturnCode ChangeType(LocationType oLocationType)
        {
            // Only FILE2VIRTUAL to FILE and FILE to FILE2VIRTUAL are allowed. Any other request,
            // including asking for the current type, returns ERROR and leaves the type as it is.
            if (oLocationType == LocationType.FILE && this.m_oLocationType == LocationType.FILE2VIRTUAL)
            {
                this.m_oLocationType = oLocationType;
                return ReturnCode.OK;
            }

            if (oLocationType == LocationType.FILE2VIRTUAL && this.m_oLocationType == LocationType.FILE)
            {
                this.m_oLocationType = oLocationType;
                return ReturnCode.OK;
            }

            return ReturnCode.ERROR;
        }
        #endregion // Methodes
    }
}
