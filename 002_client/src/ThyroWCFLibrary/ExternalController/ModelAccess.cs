/*
 * Gives client code one entry point to a device model held in AllData.m_oLocationList. Each
 * location there is either a port reached through a server connection or an XML file loaded into
 * memory. Connection state lives in static fields, so all instances share one Connection, one
 * pending ThreadConnection and one alive-check thread. ConnectServer has to succeed before any
 * remote call. Each call takes s_oConnectionLock, picks a branch from the location's flags,
 * forwards remote work to Connection and hands the code to CheckReturnCode, which drops the link
 * on fatal codes. File locations change through Information records posted to SubscriberWCF, XML
 * readers and writers, and CopyAndPasteModel.
 */
using System;
using System.Collections.Generic;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;
using System.IO;
using ThyroWCFLibrary.ModelFile;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net;
using ThyroWCFLibrary.InternalAccess;
using ThyroWCFLibrary.FirmwareFile;
using System.Linq;
using ThyroWCFLibrary.ThyroServiceReference;


namespace ThyroWCFLibrary.ExternalController
{
    /// <summary>
    /// An instance holds only the ModelChanged event; everything else is static, so two instances
    /// drive the same connection and see the same model.
    /// </summary>
    public class ModelAccess
    {

        /// <summary>
        /// Payload of ModelChanged: strInfo is a text describing the change, strLocation and oLink
        /// say where it happened; the disconnect paths in this class pass null for both.
        /// </summary>
        public class MyEventArgs : EventArgs
        {
            /// <summary>
            /// Free text of the notification, e.g. "Disconnect from Server".
            /// </summary>
            public string strInfo;
            /// <summary>
            /// Location name the change belongs to, or null when it concerns the whole connection.
            /// </summary>
            public string strLocation;
            /// <summary>
            /// Link inside the location, or null together with strLocation.
            /// </summary>
            public Link oLink;

            public  MyEventArgs (string strInfo, string strLocation, Link oLink)
            {
                this.strInfo = strInfo;
                this.strLocation = strLocation;
                this.oLink = oLink;
            }
        }

        /// <summary>
        /// Declared as a plain EventHandler, so handlers must cast the EventArgs argument to
        /// MyEventArgs to read its fields; raised only through FireEventModelChanged.
        /// </summary>
        public event EventHandler ModelChanged;




        /// <summary>
        /// The single active server connection; null means disconnected, which IsConnected reports
        /// and every remote branch checks before forwarding. It is replaced or cleared only while
        /// s_oConnectionLock is held.
        /// </summary>
        private static Connection s_oConnection = null;
        /// <summary>
        /// Guards s_oConnection. Because nearly every public method takes it, it also keeps model
        /// operations from running side by side. Monitor locks are re-entrant, so nested calls do
        /// not deadlock: DisconnectServer from CheckReturnCode, or SendOrder from
        /// CheckUpdateFirmwareDone.
        /// </summary>
        private static object s_oConnectionLock = new object();

        /// <summary>
        /// Holds a connection attempt while it runs so AbortConnectServer can reach it; it is set
        /// back to null when the attempt ends, either way. Where both locks are taken, this one is
        /// taken first and s_oConnectionLock inside it.
        /// </summary>
        private static ThreadConnection s_oThreadConnection = null;
        private static object s_oThreadConnectionLock = new object();
        /// <summary>
        /// Background liveness check. It is started with this instance after a successful connect
        /// and stopped on disconnect, abort or a failed connect.
        /// </summary>
        private static ThreadCheckAlive s_oThreadCheckAlive = new ThreadCheckAlive();

        /// <summary>
        /// Handed to each new ThreadConnection and read only when ConnectServer runs, so
        /// SetUseConfigFromFile has to be called before connecting to take effect.
        /// </summary>
        private static bool s_bUseConfigFromFile = false;

        /// <summary>
        /// Last exception seen by an XML save, returned by GetLastException. Every Save, SaveAs and
        /// SaveAsLang that reaches the writer overwrites it, also with the writer's own
        /// m_oException when nothing was thrown.
        /// </summary>
        private static Exception s_oException = null;


        /// <summary>
        /// Routes model change notifications from AllData to this instance. AllData.MyModelChanged
        /// holds a single delegate, so the most recently constructed instance replaces any earlier
        /// one and only its ModelChanged event fires.
        /// </summary>
        public ModelAccess()
        {
            AllData.MyModelChanged = new AllData.ModelChanged(FireEventModelChanged);
        }

        /// <summary>
        /// With bInit true this is the same as the parameterless constructor. With false,
        /// AllData.MyModelChanged keeps pointing at whichever instance registered before, which
        /// suits extra instances that only issue calls.
        /// </summary>
        public ModelAccess(bool bInit)
        {
            if (bInit) AllData.MyModelChanged = new AllData.ModelChanged(FireEventModelChanged);
        }

        /// <summary>
        /// Target of AllData.MyModelChanged. Wraps the three values in MyEventArgs and raises
        /// ModelChanged with this instance as sender; with no subscribers the notification is
        /// dropped.
        /// </summary>
        private void FireEventModelChanged(string strInfo, string strLocation, Link oLink)
        {
            // Event auslösen um alle Programmetielle zu informieren, dass sich die Daten geändert haben
            if (ModelChanged != null)
            {
                MyEventArgs currEventArgs = new MyEventArgs(strInfo, strLocation, oLink);
                ModelChanged(this, currEventArgs);
            }
        }

        /// <summary>
        /// DisconnectServer sets this to new DateTime(0), so after a disconnect it reads as tick 0
        /// until a new build time is stored in AllData.
        /// </summary>
        public static DateTime oBuildTimeServer { get { return AllData.oDateTimeServerBuild; } }
        public static bool bDemo { get { return HelperClass.MyRegistry.bDemo; } }
        public static string strAssembly { get { return HelperClass.MyRegistry.strAssembly; } }



        /// <summary>
        /// Sorts result codes. DisconnectFromServer, FaultException and
        /// SecurityAccessDeniedException drop the connection through DisconnectServer, which stops
        /// the alive check, clears all ports and raises ModelChanged. Any other code leaves the
        /// connection alone. Most remote branches below call this right after their Connection
        /// call, while still holding s_oConnectionLock.
        /// </summary>
        internal void CheckReturnCode(ReturnCode oRC)
        {
            switch (oRC)
            {
                case ReturnCode.DisconnectFromServer:
                case ReturnCode.FaultException:
                case ReturnCode.SecurityAccessDeniedException:
                    DisconnectServer();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Lets other code report a communication exception. Under the connection lock the error
        /// count is reset, Connection.CheckException turns e into a ReturnCode, and CheckReturnCode
        /// acts on it. Without a connection the call does nothing.
        /// </summary>
        internal void ReConnect(Exception e)
        {
            lock (s_oConnectionLock)
            {
                if (s_oConnection != null)
                {
                    s_oConnection.ClearErrorCount();
                    CheckReturnCode(s_oConnection.CheckException(e));
                }
            }
        }

        /// <summary>
        /// Takes effect on the next ConnectServer only; an existing connection is not rebuilt.
        /// </summary>
        public void SetUseConfigFromFile(bool bUseConfigFromFile)
        {
            s_bUseConfigFromFile = bUseConfigFromFile;
        }


        /// <summary>
        /// Same values as ConnectServer's own defaults: localhost, port 8550, no user, password or
        /// domain.
        /// </summary>
        public ReturnCode ConnectServerDefault()
        {
            return ConnectServer("localhost", 8550, null, null, null);
        }

        /// <summary>
        /// Combines the directory of the loaded ThyroWCFLibrary assembly with the fixed file name,
        /// so the config is looked up beside the DLL and not beside the running program.
        /// </summary>
        public string GetServerConfigPath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(typeof(ModelAccess)).Location), "ThyroWCFLibrary.dll.config");
        }

        /// <summary>
        /// Runs a full connect. Any existing connection is dropped first, a ThreadConnection is
        /// built with the given host, port and credentials, and the call blocks in ThreadWaitOne
        /// until that attempt ends. On success the new Connection becomes s_oConnection, its
        /// callback is activated, the alive check starts and a SetVersion order is sent, whose code
        /// is what the caller gets back. On abort the result is ConnectAbort, otherwise the
        /// attempt's own code; in both failure cases the attempt's connection is disposed.
        /// </summary>
        public ReturnCode ConnectServer(string strAdress = "localhost", ushort usPort = 8550, string strUser = null, string strPassword = null, string strDomain = null)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;

            Helper.ConsoleWriteLine("ModelAccess.ConnectServer");

            DisconnectServer();

            lock (s_oThreadConnectionLock)
            {
                // Published under the lock so AbortConnectServer, running on another thread, can
                // find and abort this attempt while the wait below blocks.
                s_oThreadConnection = new ThreadConnection(strAdress, usPort, strUser, strPassword, strDomain, s_bUseConfigFromFile);
            }

            // Waits outside the lock; holding s_oThreadConnectionLock here would keep
            // AbortConnectServer out until the attempt ended by itself.
            s_oThreadConnection.ThreadWaitOne();

            lock (s_oThreadConnectionLock)
            {
                // bAbort is tested before oRC, so an aborted attempt reports ConnectAbort whatever
                // code it may also have produced.
                if (s_oThreadConnection.bAbort)
                {
                    // The alive check is stopped on every failed or aborted attempt as well,
                    // although DisconnectServer at the start already stopped it.
                    s_oThreadCheckAlive.Stop();
                    s_oThreadConnection.oConnection.DoDispose();
                    s_oThreadConnection = null;
                    rc = ReturnCode.ConnectAbort;
                }
                else
                {

                    rc = s_oThreadConnection.oRC;
                    if (rc == ReturnCode.OK)
                    {
                        lock (s_oConnectionLock)
                        {
                            // The connection is installed and its callback activated under
                            // s_oConnectionLock, so no remote call sees the new connection before
                            // its callback is active.
                            s_oConnection = s_oThreadConnection.oConnection;
                            s_oConnection.ActivateCallback();
                        }
                        s_oThreadConnection = null;

                        Helper.ConsoleWriteLine("Connect to Server");

                        // The alive check starts only after s_oConnection is set and receives this
                        // instance.
                        s_oThreadCheckAlive.Start(this);
                    }
                    else
                    {
                        // A failed attempt leaves s_oConnection null, because DisconnectServer ran
                        // before the attempt and nothing was installed.
                        s_oThreadCheckAlive.Stop();
                        s_oThreadConnection.oConnection.DoDispose();
                        s_oThreadConnection = null;
                    }
                }
            }
                      
            if (rc==ReturnCode.OK)
            {
                // Location "1" may be unknown, but SendOrder skips the Unknown_Location check for
                // SetVersion. Because "1" contains no directory separator, the order goes to the
                // server with the bytes of an empty Link. A fatal code here drops the new
                // connection again through CheckReturnCode.
                rc=SendOrder("1", new Link().GetArray(), OrderCode.SetVersion);
            }

            return rc;
        }

      

        /// <summary>
        /// Always returns OK. Under the connection lock the alive check is stopped first. If a
        /// connection exists, it is disposed, every port is removed from the location list,
        /// ModelChanged is raised and the server build time is cleared, before s_oConnection
        /// becomes null. With no connection, only the alive check is stopped.
        /// </summary>
        public ReturnCode DisconnectServer()
        {
            Helper.ConsoleWriteLine("ModelAccess.DisconnectServer");

            lock (s_oConnectionLock)
            {
                // Stopped before the connection is disposed, so the alive check does not act on a
                // connection that is going away.
                s_oThreadCheckAlive.Stop();
                if (s_oConnection != null)
                {
                    s_oConnection.DoDispose();
                    AllData.m_oLocationList.RemoveAllPorts(null);
                    Helper.ConsoleWriteLine("Disconnect from Server");
                    // Raised while the lock is still held, so ModelChanged handlers run inside it;
                    // a handler that calls back into this class on the same thread re-enters the
                    // lock.
                    AllData.MyModelChanged("Disconnect from Server", null, null);
                    AllData.oDateTimeServerBuild=new DateTime(0);
                    s_oConnection = null;
                }
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Cancels a connect in progress or, if none is pending, tears down the current connection.
        /// The thread lock is taken before the connection lock, the same order as in ConnectServer.
        /// The disconnect notification fires on every call, and a second time when an existing
        /// connection is disposed. The result is always OK.
        /// </summary>
        public ReturnCode AbortConnectServer()
        {
            ReturnCode rc = ReturnCode.UNKNOWN;

            Helper.ConsoleWriteLine("ModelAccess.AbortConnectServer");

            lock (s_oThreadConnectionLock)
            {
                // Stopped in every case, pending attempt or not.
                s_oThreadCheckAlive.Stop();
                if (s_oThreadConnection != null)
                {
                    // Only signals the attempt. The blocked ConnectServer reads bAbort after its
                    // wait, disposes the attempt's connection and returns ConnectAbort.
                    s_oThreadConnection.ThreadAbort(true);
                }
                else lock (s_oConnectionLock)
                    {
                        if (s_oConnection != null)
                        {
                            s_oConnection.DoDispose();
                            AllData.m_oLocationList.RemoveAllPorts(null);
                            Helper.ConsoleWriteLine("Disconnect from Server");
                            AllData.MyModelChanged("Disconnect from Server", null, null);
                            s_oConnection = null;
                        }

                        // Runs whether or not a connection existed, so ports are cleared on every
                        // abort that finds no pending attempt.
                        AllData.m_oLocationList.RemoveAllPorts(null);
                    }

                Helper.ConsoleWriteLine("Abort connect from Server");
                AllData.MyModelChanged("Disconnect from Server", null, null);
                rc = ReturnCode.OK;
            }

            return rc;
        }

        /// <summary>
        /// Replaces the callback object on the live connection. Without a connection the call is
        /// ignored and nothing is stored, so a later ConnectServer does not pick it up from here.
        /// </summary>
        public void SetCallback(ThyroWCFLibrary.ThyroServiceReference.IThyroServiceCallback oThyroServiceCallback)
        {
            lock (s_oConnectionLock)
            {
                if (s_oConnection != null)
                {
                    s_oConnection.SetCallback(oThyroServiceCallback);
                }
            }
        }

        /// <summary>
        /// Returns a new LocationList object built from AllData's listLocation rather than the
        /// shared LocationList itself.
        /// </summary>
        public LocationList GetLocationList()
        {
            return new LocationList(AllData.m_oLocationList.listLocation);       
        }

        /// <summary>
        /// Reads the shared model directly, without taking the connection lock; the other Get
        /// methods below that only forward to AllData.m_oLocationList do the same.
        /// </summary>
        public Location GetLocation(string strLocation)
        {
            return AllData.m_oLocationList.GetLocation(strLocation);
        }

        /// <summary>
        /// Changes a device's bus address through the server. Only locations with bIsDevice are
        /// accepted: files give NotPosibleWithFile and unknown names Unknown_Location. It has no
        /// access modifier, so it is private to this class.
        /// </summary>
        ReturnCode ChangeAddress(string strLocation, Link oLink, byte ucNewAddress)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation = null;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        rc = s_oConnection.ChangeAddress(strLocation, oLink, ucNewAddress);
                    }
                    else
                    {
                        rc =  ReturnCode.DisconnectFromServer;
                    }
                    // Checked even for the local DisconnectFromServer code, which then runs
                    // DisconnectServer with no connection and only stops the alive check.
                    CheckReturnCode(rc);
                }
                else
                {
                    rc = ReturnCode.NotPosibleWithFile;
                }
            }
            return rc;
        }




        /// <summary>
        /// Plain lookup of one parameter by location and link; the result reflects whatever the
        /// model holds at that moment, with no server round trip.
        /// </summary>
        public Param GetParam(string strLocation, Link oLink)
        {
            return AllData.m_oLocationList.GetParam(strLocation, oLink);
        }

        public ParamAssembly GetParamAssembly(string strLocation, Link oLink)
        {
            return AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
        }

        public GroupParamAssembly GetGroupParamAssembly(string strLocation, Link oLink)
        {
            return AllData.m_oLocationList.GetGroupParamAssembly(strLocation, oLink);
        }

        /// <summary>
        /// Returns the first sub-device of the first group that has any, by returning from inside
        /// the inner loop on its first pass; null when every group is empty. The location must
        /// exist, because the device lookup result is used directly.
        /// </summary>
        public SubDevice GetSubDeviceFromFile(string strLocation) // for TH/Thyro files to get first subdevice
        {
            Device oDevice = AllData.m_oLocationList.GetDevice(strLocation);
            foreach (GroupSubDevice oGroupSubDevice in oDevice.listGroupSubDevice)
            {
                foreach (SubDevice oSubDevice in oGroupSubDevice.listSubDevice)
                {
                    return oSubDevice;
                }
            }
           
            return null;
        }

        /// <summary>
        /// Sub-device by link, from the model only; compare GetSubDeviceFromFile, which ignores
        /// links and takes the first one.
        /// </summary>
        public SubDevice GetSubDevice(string strLocation, Link oLink)
        {
            return AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
        }

        public GroupSubDevice GetGroupSubDevice(string strLocation, Link oLink)
        {
            return AllData.m_oLocationList.GetGroupSubDevice(strLocation, oLink);
        }

        public Device GetDevice(string strLocation)
        {
            return AllData.m_oLocationList.GetDevice(strLocation);
        }

        /// <summary>
        /// Returns the firmware record the model holds for the location; ChangeFirmwareIDs polls
        /// this same call to watch for boot mode.
        /// </summary>
        public ThyroWCFLibrary.Model.Firmware GetFirmware(string strLocation)
        {
            return AllData.m_oLocationList.GetFirmware(strLocation);
        }

        /// <summary>
        /// Reads one parameter value. For locations with bChangeRemote the server is asked and its
        /// code is checked for a disconnect. Otherwise the value comes from the Param held in the
        /// model, or Unknown_Param when the link finds none. The return code travels as UInt32 in
        /// m_unRC.
        /// </summary>
        public ReturnReadParam ReadParam(string strLocation, Link oLinkIn)
        {
            ReturnReadParam oReturnReadParam = new ReturnReadParam();
            Location oLocation;

            // The lookup uses a new Link object built from oLinkIn, not the caller's own instance.
            Link oLink = new Link(oLinkIn);

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    oReturnReadParam.m_unRC = (UInt32)ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bChangeRemote)
                {
                    if (s_oConnection != null)
                    {
                        // The server's result object replaces the local one entirely, code and
                        // value together.
                        oReturnReadParam=s_oConnection.ReadParam(strLocation, oLink);
                        
                    }
                    else
                    {
                        oReturnReadParam.m_unRC= (UInt32)ReturnCode.DisconnectFromServer;
                    }
                    // The UInt32 code is cast back to ReturnCode, so server codes reach
                    // CheckReturnCode unchanged.
                    CheckReturnCode((ReturnCode)oReturnReadParam.m_unRC);
                }
                else
                {
                    Param oParam = AllData.m_oLocationList.GetParam(strLocation, oLink);
                    if (oParam != null)
                    {
                        // The raw 64-bit stored value is returned as is; decoding by parameter
                        // type is left to the caller.
                        oReturnReadParam.m_ulValue = oParam.ulValue;
                        oReturnReadParam.m_unRC = (UInt32)ReturnCode.OK;
                    }
                    else
                    {
                        
                        oReturnReadParam.m_unRC = (UInt32)ReturnCode.Unknown_Param;

                    }
              

                }
            }

            return oReturnReadParam;
        }

        /// <summary>
        /// Writes an already encoded 64-bit value to one parameter, with no type check. Remote
        /// locations pass it to the server. For other locations a ParamChanged Information stamped
        /// with the current time is posted to SubscriberWCF.NewInformation, but only after GetParam
        /// confirms the parameter exists; otherwise the result is Unknown_Param.
        /// </summary>
        public ReturnCode WriteParamLong(string strLocation, Link oLinkIn, UInt64 ulValue)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;
            Link oLink = new Link(oLinkIn);

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bChangeRemote)
                {
                    if (s_oConnection != null)
                    {
                        rc = s_oConnection.WriteParam(strLocation, oLink, ulValue);
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    CheckReturnCode(rc);
                }
                else
                {
                    // The record carries the port name, the link as a byte array and an
                    // InfoParamValue with the value, the current time and bChanged set to true.
                    SubscriberWCF oSubscriberWCF = new SubscriberWCF();
                    Information oInformation = new Information();
                    InfoParamValue oInfoParamValue = new InfoParamValue();

                    oInformation.m_strPortName = strLocation;
                    oInformation.m_unInfoTyp = (uint)InformationTyp.ParamChanged;
                    oInformation.m_aucLink = oLink.GetArray();
                    oInfoParamValue.oDateTime = DateTime.Now;
                    oInfoParamValue.ulValue = ulValue;
                    oInfoParamValue.bChanged = true;
                    oInformation.m_oObject = oInfoParamValue;
                    try
                    {
                        Param oParam = AllData.m_oLocationList.GetParam(strLocation, oLink);
                        if (oParam == null)
                        {
                            rc = ReturnCode.Unknown_Param;
                        }
                        else
                        {
                            oSubscriberWCF.NewInformation(oInformation); ;
                            rc = ReturnCode.OK;
                        }
                    }
                    catch (Exception e)
                    {
                        Helper.ConsoleWriteLine("Exception ModelAccess.WriteParam: " + e.Message);
                        rc = ReturnCode.Exception;
                    }

                }
            }


            return rc;
        }

        /// <summary>
        /// Replaces a parameter's value together with its limits, and only for locations without
        /// bChangeRemote; remote ones give NotPosibleWithPort. The CLR type of oValue must suit the
        /// parameter's PropertyTyp by the same table as ObjectToArrayUnsignedLong, without the
        /// LINK_SHORT and BITS15_PERCENT cases. oMin and oMax are unboxed to that exact type, so
        /// all three must be boxed alike, e.g. three ints.
        /// </summary>
        public ReturnCode WriteParamMinMax(string strLocation, Link oLinkIn, Object oValue, Object oMin, Object oMax)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;
            Link oLink = new Link(oLinkIn);
            bool bParamNotChanged = false;


            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bChangeRemote)
                {
                    rc = ReturnCode.NotPosibleWithPort;

                }
                else
                {
                    UInt64 ulValue = 0;
                    UInt64 ulMin = 0;
                    UInt64 ulMax = 0;

                    // Goes through this class's GetParam, which reads the model without further
                    // locking.
                    Param oParam = GetParam(strLocation, oLink);
                    if (oParam == null)
                    {
                        rc = ReturnCode.Unknown_Param;
                    }
                    else
                    {
                        {
                            SubscriberWCF oSubscriberWCF = new SubscriberWCF();
                            Information oInformation = new Information();
                            InfoParam oInfoParam = new InfoParam();

                            // oValue must not be null, since its runtime type selects the case
                            // below.
                            TypeCode oTypeCode = Type.GetTypeCode(oValue.GetType());

                            oInformation.m_strPortName = strLocation;
                            // Posted as AddParam with a full InfoParam, which, unlike the
                            // InfoParamValue used by the other write methods, also carries symbol,
                            // property, default, min and max.
                            oInformation.m_unInfoTyp = (uint)InformationTyp.AddParam;
                            oInformation.m_oObject = oInfoParam;
                            // Starts as NotSame_ObjectType, and only a matching case sets OK. An
                            // unmatched CLR type, or a parameter type outside a case's list, keeps
                            // that code and nothing is posted.
                            rc = ReturnCode.NotSame_ObjectType;
                            switch (oTypeCode)
                            {
                                case TypeCode.SByte:
                                    if (oParam.oProperty.oTyp == PropertyTyp.S8)
                                    {
                                        // Signed values are sign-extended: (UInt64)(SByte)-1 gives
                                        // 0xFFFFFFFFFFFFFFFF, the same bit pattern the wider
                                        // signed cases produce for -1.
                                        ulValue = (UInt64)(SByte)oValue;
                                        ulMin = (UInt64)(SByte)oMin;
                                        ulMax = (UInt64)(SByte)oMax;
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                                case TypeCode.Byte:
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8)
                                    {
                                        ulValue = (Byte)oValue;
                                        ulMin = (Byte)oMin;
                                        ulMax = (Byte)oMax;
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                                case TypeCode.Int16:
                                    if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16)
                                    {
                                        ulValue = (UInt64)(Int16)oValue;
                                        ulMin = (UInt64)(Int16)oMin;
                                        ulMax = (UInt64)(Int16)oMax;
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                                case TypeCode.UInt16:
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16)
                                    {
                                        // Unsigned values are zero-extended: a UInt16 of 65535
                                        // becomes 0x000000000000FFFF.
                                        ulValue = (UInt16)oValue;
                                        ulMin = (UInt16)oMin;
                                        ulMax = (UInt16)oMax;
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                                case TypeCode.Int32:
                                    if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16 || oParam.oProperty.oTyp == PropertyTyp.S32)
                                    {
                                        ulValue = (UInt64)(int)oValue;
                                        ulMin = (UInt64)(int)oMin;
                                        ulMax = (UInt64)(int)oMax;
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                                case TypeCode.UInt32:
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16 || oParam.oProperty.oTyp == PropertyTyp.U32)
                                    {
                                        ulValue = (UInt32)oValue;
                                        ulMin = (UInt32)oMin;
                                        ulMax = (UInt32)oMax;
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                                case TypeCode.Int64:
                                    if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16 || oParam.oProperty.oTyp == PropertyTyp.S32 || oParam.oProperty.oTyp == PropertyTyp.S64)
                                    {
                                        ulValue = (UInt64)(Int64)oValue;
                                        ulMin = (UInt64)(Int64)oMin;
                                        ulMax = (UInt64)(Int64)oMax;
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                                case TypeCode.UInt64:
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16 || oParam.oProperty.oTyp == PropertyTyp.U32 || oParam.oProperty.oTyp == PropertyTyp.U64)
                                    {
                                        ulValue = (UInt64)oValue;
                                        ulMin = (UInt64)oMin;
                                        ulMax = (UInt64)oMax;
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                                case TypeCode.Single:
                                    if (oParam.oProperty.oTyp == PropertyTyp.F32)
                                    {
                                        // Floats are accepted only for F32 parameters and are
                                        // turned into their 64-bit form by DataType.GetU64.
                                        ulValue = DataType.GetU64((float)oValue);
                                        ulMin = DataType.GetU64((float)oMin);
                                        ulMax = DataType.GetU64((float)oMax);
                                        rc = ReturnCode.OK;
                                    }
                                    break;
                            }

                            // The InfoParam is filled even after a failed type check, but it is
                            // posted only when rc is OK.
                            oInformation.m_aucLink = oLink.GetArray();
                            oInfoParam.ucParamID = oLink.uc5ParamID;
                            // Symbol, property word, default and changed flag come from the
                            // existing Param, so only value, min and max differ from what the
                            // model already holds.
                            oInfoParam.strSymbol = oParam.strSymbol;
                            oInfoParam.ulProperty = oParam.oProperty.ulProperty;
                            oInfoParam.ulDefault = oParam.ulDefault;
                            oInfoParam.bChanged = oParam.bChanged;
                            oInfoParam.ulValue = ulValue;
                            oInfoParam.ulMin = ulMin;
                            oInfoParam.ulMax = ulMax;

                            if (rc == ReturnCode.OK)
                            {
                                oSubscriberWCF.NewInformation(oInformation); ;
                            }
                        }
                    }
                }
            }

            if (bParamNotChanged && rc == ReturnCode.ParameterNotChanged)
            {
                rc = ReturnCode.OK;
            }

            return rc;
        }

        /// <summary>
        /// General typed write. ObjectToArrayUnsignedLong turns oValue into one or more 64-bit
        /// words for the target parameter. Null means the value could not be converted
        /// (NotSame_ObjectType). An empty list means no word came out, e.g. the CLR type did not
        /// fit the parameter type (NotSame_Type). Each word goes to the next parameter ID, so an
        /// 8-char string makes two writes, to IDs n and n+1.
        /// </summary>
        public ReturnCode WriteParam(string strLocation, Link oLinkIn, Object oValue)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;
            List<UInt64> listValue ;
            Link oLink = new Link(oLinkIn);
            bool bParamNotChanged = false;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                {
                    // Conversion runs before the remote or local choice, so both branches write
                    // the same words.
                    listValue = ObjectToArrayUnsignedLong(strLocation, oLink, oValue);
                    if (listValue == null)
                    {
                        rc = ReturnCode.NotSame_ObjectType;
                    }
                    else if (listValue.Count==0)
                    {
                        rc = ReturnCode.NotSame_Type;
                    }
                    else if (oLocation.bChangeRemote)
                    {
                        // The whole list is sent while s_oConnectionLock is held, so no other call
                        // of this class interleaves with a multi-word write.
                        if (s_oConnection != null)
                        {
                            foreach (UInt64 ulValue in listValue)
                            {
                                // The loop stops at the first code Helper.IsError flags. Non-error
                                // codes let it go on, and rc keeps the last code returned.
                                rc = s_oConnection.WriteParam(strLocation, oLink, ulValue);
                                if (Helper.IsError(rc))
                                {
                                    break;
                                }
                                else
                                {
                                    if (rc==ReturnCode.OK)
                                    {
                                        // Records that at least one word came back OK; the check
                                        // after the lock uses this.
                                        bParamNotChanged = true;                                     
                                    }
                                }
                                // Moves to the next parameter for the next word. oLink is the
                                // object created from oLinkIn at the top, so these increments do
                                // not reach oLinkIn.
                                oLink.uc5ParamID++;
                            }
                        }
                        else
                        {
                            rc =  ReturnCode.DisconnectFromServer;
                        }
                        // Checked once after the loop with the last code only, e.g. a fatal code
                        // on the second of three words drops the connection after the loop breaks.
                        CheckReturnCode(rc);
                    }
                    else
                    {
                        // Local branch: one ParamChanged record per word is posted, stamped once
                        // with the time taken here.
                        SubscriberWCF oSubscriberWCF = new SubscriberWCF();
                        Information oInformation = new Information();
                        InfoParamValue oInfoParamValue = new InfoParamValue();

                        oInformation.m_strPortName = strLocation;
                        oInformation.m_unInfoTyp = (uint)InformationTyp.ParamChanged;
                        oInfoParamValue.oDateTime = DateTime.Now;
                        oInfoParamValue.bChanged = true;
                        oInformation.m_oObject = oInfoParamValue;
                        try
                        {
                            foreach (UInt64 ulValue in listValue)
                            {
                                // The same Information and InfoParamValue objects are reused for
                                // every word; only the link bytes and the value are replaced
                                // before each post.
                                oInformation.m_aucLink = oLink.GetArray();
                                oInfoParamValue.ulValue = ulValue;

                                oSubscriberWCF.NewInformation(oInformation); ;
                                oLink.uc5ParamID++;
                            }
                            // OK is set only after every word was posted; an exception partway
                            // leaves earlier words posted and returns Exception.
                            rc = ReturnCode.OK;
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception ModelAccess.WriteParam: " + e.Message);
                            rc = ReturnCode.Exception;
                        }

                    }
                }
            }

            // If some word was written OK and the last one came back ParameterNotChanged, the
            // write as a whole reports OK. For example, OK then ParameterNotChanged gives OK,
            // while a single word answering ParameterNotChanged keeps that code.
            if (bParamNotChanged && rc == ReturnCode.ParameterNotChanged)
            {
                rc = ReturnCode.OK;
            }

            return rc;
        }

        /// <summary>
        /// Encodes oValue into the 64-bit words the parameter at oLink expects. The parameter is
        /// found through its ParamAssembly; if either is missing, or a numeric CLR type does not
        /// fit the PropertyTyp, the list stays empty. Unsupported CLR types, unsupported units for
        /// object values, and any exception give null. Integers fit parameter types of the same
        /// signedness and equal or smaller width, e.g. an Int32 for S8, S16 or S32, and are stored
        /// sign- or zero-extended.
        /// </summary>
        private List<UInt64> ObjectToArrayUnsignedLong(string strLocation, Link oLink, Object oValue)
        {
            List<UInt64> listValue = new List<UInt64>();
            Param oParam;
            ParamAssembly oParamAssembly;
            TypeCode oTypeCode;
            UInt64 ulValue;
            DateTime oDateTime;
            TimeSpan oTimeSpan;
            int j;
            int i;
            char[] aRead;
            char[] aObject;
            UInt64 ulWert;
            PhysicalAddress oPhysicalAddress;
            Byte[] aucAdress;
            UInt64 ulAdress;
            IPAddress oIPAddress;
            Byte[] aucIP;
            UInt64 ulIP;
            try
            {
                oParamAssembly = AllData.m_oLocationList.GetParamAssembly(strLocation, oLink);
                if (oParamAssembly != null)
                {
                    oParam = oParamAssembly.GetParam(oLink);
                    if (oParam != null)
                    {
                        // A null oValue throws here and ends in the outer catch, which returns
                        // null.
                        oTypeCode = Type.GetTypeCode(oValue.GetType());
                        switch (oTypeCode)
                        {
                            case TypeCode.SByte: 
                                    if (oParam.oProperty.oTyp==PropertyTyp.S8)
                                    {
                                        listValue.Add((UInt64)(SByte)oValue);
                                    }

                                    break;
                            case TypeCode.Byte:
                                if (oParam.oProperty.oTyp == PropertyTyp.U8)
                            {
                                    listValue.Add((Byte)oValue);
                                }

                                break;
                            case TypeCode.Int16:
                                if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16)
                                {
                                    listValue.Add((UInt64)(Int16)oValue);
                                }
                                break;
                            case TypeCode.UInt16:
                                if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16)
                                {
                                    listValue.Add((UInt64)(UInt16)oValue);
                                }
                                break;
                            case TypeCode.Int32:
                                if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16 || oParam.oProperty.oTyp == PropertyTyp.S32)
                                {
                                    listValue.Add((UInt64)(int)oValue);
                                }
                                break;
                            case TypeCode.UInt32:
                                // UInt32 additionally fits LINK_SHORT parameters, the only case
                                // that admits that type.
                                if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16 || oParam.oProperty.oTyp == PropertyTyp.U32 || oParam.oProperty.oTyp == PropertyTyp.LINK_SHORT)
                                {
                                    listValue.Add((UInt32)oValue);
                                }
                                break;
                            case TypeCode.Int64:
                                if (oParam.oProperty.oTyp == PropertyTyp.S8 || oParam.oProperty.oTyp == PropertyTyp.S16 || oParam.oProperty.oTyp == PropertyTyp.S32 || oParam.oProperty.oTyp == PropertyTyp.S64)
                                    {
                                        listValue.Add((UInt64)(Int64)oValue);
                                    }
                                    break;
                             case TypeCode.UInt64:
                                    if (oParam.oProperty.oTyp == PropertyTyp.U8 || oParam.oProperty.oTyp == PropertyTyp.U16 || oParam.oProperty.oTyp == PropertyTyp.U32 || oParam.oProperty.oTyp == PropertyTyp.U64)
                                    {
                                        listValue.Add((UInt64)oValue);
                                    }
                                    break;
                             case TypeCode.Single:
                                if (oParam.oProperty.oTyp == PropertyTyp.F32)
                                {
                                        listValue.Add(DataType.GetU64((float)oValue));
                                }
                                else if (oParam.oProperty.oUnit==PropertyUnit.BITS15_PERCENT)
                                {
                                   ulValue = (UInt64)(((float)oValue * 32768f) / 100.0);
                                   listValue.Add(ulValue);
                                }
                                    break;
                             case TypeCode.DateTime:
                                // A DateTime is stored as whole seconds since the Unix epoch,
                                // fraction dropped, without looking at DateTime.Kind; one day
                                // after the epoch gives 86400. Only U32 and U64 parameters accept
                                // it.
                                if (oParam.oProperty.oTyp == PropertyTyp.U32||oParam.oProperty.oTyp == PropertyTyp.U64)
                                {
                                        oDateTime = (DateTime)oValue;
                                        oTimeSpan = oDateTime - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                                        ulValue = (UInt64)oTimeSpan.TotalSeconds;
                                        listValue.Add(ulValue);
                                }
                                break;
                             // TypeCode.Object covers arrays and class instances. The parameter's
                             // unit decides how oValue is read, and a wrong runtime type throws
                             // InvalidCastException, which the inner catch turns into null.
                             case TypeCode.Object:
                                try
                                {
                                    switch (oParam.oProperty.oUnit)
                                    {
                                        // Strings arrive as char[] and are packed four characters
                                        // per word, first character in the lowest byte. The
                                        // parameter must be of type CHAR_START, and its current
                                        // value, also a char[], sets the total length; a longer
                                        // input returns null.
                                        case PropertyUnit.STRING:
                                            aRead = (char[])oValue;
                                            aObject = (char[])oParam.GetValue();
                                            if (oParam.oProperty.oTyp != PropertyTyp.CHAR_START || aObject.Count() < aRead.Count())
                                            {
                                                return null;
                                            }
                                            j = 0;
                                            ulWert = 0;
                                            for (i = 0; i < aRead.Count(); i++)
                                            {
                                                // Characters above 255 do not fit one byte and are
                                                // replaced by '_'. aRead is the caller's own array,
                                                // cast from oValue, so the replacement is visible to
                                                // the caller.
                                                if (aRead[i]>255)
                                                {
                                                    aRead[i] = '_';
                                                }
                                                // Worked example, "ABCDE" against a current value of
                                                // 8 chars: A, B, C and D give 0x44434241 as the
                                                // first word, added when j passes 3; E lands in the
                                                // low byte of the next word and j becomes 1.
                                                ulWert += (UInt64)aRead[i] << 8 * j;
                                                j++;
                                                if (j > 3)
                                                {
                                                    listValue.Add(ulWert);
                                                    j = 0;
                                                    ulWert = 0;
                                                }
                                            }
                                            // Pads up to the length of the current value with zero
                                            // bytes. In the example, positions 5, 6 and 7 raise j
                                            // to 4, so the word 0x45 is added and j resets, giving
                                            // two words in all. An input as long as the value adds
                                            // nothing here.
                                            for (; i < aObject.Count(); i++)
                                            {
                                                j++;
                                                if (j > 3)
                                                {
                                                    listValue.Add(ulWert);
                                                    j = 0;
                                                    ulWert = 0;
                                                }
                                            }
                                            // Flushes a partly filled last word, e.g. a 6-char
                                            // value ends with j = 2 and adds its second word here.
                                            if (j > 0)
                                            {
                                                listValue.Add(ulWert);
                                            }


                                            break;
                                        // A MAC address becomes two 24-bit words with byte 0
                                        // lowest: for bytes b0..b5 the words are b2<<16 | b1<<8 |
                                        // b0 and b5<<16 | b4<<8 | b3. Fewer than six bytes makes
                                        // the indexing throw, which gives null.
                                        case PropertyUnit.MAC:
                                            oPhysicalAddress = (PhysicalAddress)oValue;
                                            aucAdress = oPhysicalAddress.GetAddressBytes();
                                            ulAdress = ((UInt64)aucAdress[2] << 8) + aucAdress[1];
                                            ulAdress = (ulAdress << 8) + aucAdress[0];
                                            listValue.Add(ulAdress);
                                            ulAdress = ((UInt64)aucAdress[5] << 8) + aucAdress[4];
                                            ulAdress = (ulAdress << 8) + aucAdress[3];
                                            listValue.Add(ulAdress);
                                            break;
                                        // The first four address bytes b0..b3 become one word,
                                        // b3<<24 | b2<<16 | b1<<8 | b0, so the first byte of the
                                        // dotted form ends up lowest. For an IPv6 address only its
                                        // first four bytes are used.
                                        case PropertyUnit.IP:
                                            oIPAddress = (IPAddress)oValue;
                                            aucIP = oIPAddress.GetAddressBytes();
                                            ulIP = ((UInt64)aucIP[3] << 8) + aucIP[2];
                                            ulIP = (ulIP << 8) + aucIP[1];
                                            ulIP = (ulIP << 8) + aucIP[0];
                                            listValue.Add(ulIP);
                                            break;
                                        default:
                                            return null;
                                    }
                                }
                                catch
                                {
                                    return null;
                                }

                                break;
                            default:
                                // Other CLR types, among them String, Boolean and Double, are
                                // logged to the application event log as errors and rejected with
                                // null.
                                Helper.AddApplicationEventLogEntry("type write: " + oTypeCode.ToString(), EventLogEntryType.Error);
                                    return null;
                            }
                        }
                }
            }
            catch
            {
                Helper.AddApplicationEventLogEntry("excettion write:", EventLogEntryType.Error);
                return null;
            }

          

            return listValue;
        }

        #region Order

        /// <summary>
        /// Devices are told to store their settings with FC.SAVE_CUSTOMER. For a file location the
        /// model is written back to its XML file; on success a SubDeviceClearChanged Information
        /// for oLink is posted. The writer's exception, if any, is kept for GetLastException.
        /// </summary>
        public ReturnCode Save(string strLocation, Link oLink)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        // Unlike SendFunctionCode, this branch is chosen by bIsDevice rather than
                        // bChangeRemote.
                        rc = s_oConnection.SendFunctionCode(strLocation, oLink, FC.SAVE_CUSTOMER);
                    }
                    else
                    {
                        rc =  ReturnCode.DisconnectFromServer;
                    }
                    CheckReturnCode(rc);
                }
                else
                {
                    SubscriberWCF oSubscriberWCF = new SubscriberWCF();
                    XMLFileWrite oXMLFileWrite = new XMLFileWrite();
                    try
                    {
                        // The file branch passes only the location name, so the write covers
                        // whatever XMLFileWrite selects for that location; oLink is used only in
                        // the notification below.
                        rc= oXMLFileWrite.WriteSubDeviceToXML(strLocation);
                        s_oException = oXMLFileWrite.m_oException;
                    }
                    catch (Exception e)
                    {
                        s_oException = e;
                        Helper.ConsoleWriteLine("Exception ModelAccess.Save: " + e.Message);
                        rc = ReturnCode.Exception;
                    }

                    // The notification is posted only after a successful write, and a failure to
                    // post turns the overall result into Exception even though the file was
                    // written.
                    if (rc == ReturnCode.OK)
                    {
                        Information oInformation = new Information();
                        oInformation.m_unInfoTyp = (uint)InformationTyp.SubDeviceClearChanged;
                        oInformation.m_strPortName = strLocation;
                        oInformation.m_aucLink = oLink.GetArray();
                        oInformation.m_oObject = null;
                        try
                        {
                            oSubscriberWCF.NewInformation(oInformation);
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception ModelAccess.Save: " + e.Message);
                            rc = ReturnCode.Exception;
                        }
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Writes to strLocationFile through XMLFileWrite with an empty language string, whether
        /// the source is a port or a file, and passes bAll through. The connection lock only
        /// serialises it against other calls of this class.
        /// </summary>
        public ReturnCode SaveAs(string strLocation, Link oLink, string strLocationFile, bool bAll = true)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;

            lock (s_oConnectionLock)
            {
                XMLFileWrite oXMLFileWrite = new XMLFileWrite();
                try
                {
                    rc = oXMLFileWrite.WriteSubDeviceToXML(strLocation, oLink, strLocationFile,"",bAll);
                    s_oException = oXMLFileWrite.m_oException;
                }
                catch (Exception e)
                {
                    s_oException = e;
                    Helper.ConsoleWriteLine("Exception ModelAccess.SaveAs: " + e.Message);
                    rc = ReturnCode.Exception;
                }
            }

            return rc;
        }

        /// <summary>
        /// Same as SaveAs but hands strLang to the writer instead of an empty string.
        /// </summary>
        public ReturnCode SaveAsLang(string strLocation, Link oLink, string strLocationFile, string strLang, bool bAll = true)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;

            lock (s_oConnectionLock)
            {
                XMLFileWrite oXMLFileWrite = new XMLFileWrite();
                try
                {
                    rc = oXMLFileWrite.WriteSubDeviceToXML(strLocation, oLink, strLocationFile,strLang,bAll);
                    s_oException = oXMLFileWrite.m_oException;
                }
                catch (Exception e)
                {
                    s_oException = e;
                    Helper.ConsoleWriteLine("Exception ModelAccess.SaveAs: " + e.Message);
                    rc = ReturnCode.Exception;
                }
            }

            return rc;
        }

        /// <summary>
        /// Goes through SendFunctionCode, so it needs a location with bChangeRemote and a live
        /// connection; files give NotPosibleWithFile.
        /// </summary>
        public ReturnCode SaveFactory(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.SAVE_FACTORY);
        }

        /// <summary>
        /// Dry check before a sub-device transmit. Both links must carry the same group sub-device
        /// ID (NotSame_GroupSubDeviceID otherwise), and both sub-devices must exist;
        /// CopyAndPasteModel.CheckTransmitTo, called with false, decides the rest. Unlike
        /// TransmitTo there is no whole-device path.
        /// </summary>
        public ReturnCode CheckTransmitTo(string strLocationSource, Link oLinkSource, string strLocationDestination, Link oLinkDestination)
        {
            lock (s_oConnectionLock)
            {
                {
                    if (oLinkSource.uc1GroupSubDeviceID != oLinkDestination.uc1GroupSubDeviceID)
                    {
                        return ReturnCode.NotSame_GroupSubDeviceID;
                    }

                    SubDevice oSubDeviceSource = AllData.m_oLocationList.GetSubDevice(strLocationSource, oLinkSource);
                    if (oSubDeviceSource == null)
                    {
                        return ReturnCode.Unknown_SubDevice;
                    }

                    SubDevice oSubDeviceDestination = AllData.m_oLocationList.GetSubDevice(strLocationDestination, oLinkDestination);
                    if (oSubDeviceDestination == null)
                    {
                        return ReturnCode.Unknown_SubDevice;
                    }


                    ReturnCode rc = CopyAndPasteModel.CheckTransmitTo(oSubDeviceSource, oSubDeviceDestination, false);
                    if (rc != ReturnCode.OK)
                    {
                        return rc;
                    }

                }
                return ReturnCode.OK;
            }
        }

        /// <summary>
        /// Applies a type file to a location already in the model. strLocationSource is a file path
        /// that must not be open yet (TypeFileIsOpen otherwise). It is loaded as its own location,
        /// copied, and closed again before transmission. A load failure or a null copy gives
        /// TypeFileCantOpen. The copy goes through TransmitObjectTo, where oLinkSource selects one
        /// part or, with group ID 255, the whole device.
        /// </summary>
        public ReturnCode TransmitTypeFileTo(string strLocationSource, Link oLinkSource, string strLocationDestination, Link oLinkDestination)
        {
            lock (s_oConnectionLock)
            {
                {
                    Location oLocation = AllData.m_oLocationList.GetLocation(strLocationSource);
                    if (oLocation != null)
                    {
                        return ReturnCode.TypeFileIsOpen;
                    }

                    ReturnCode rc;
                    try
                    {
                        rc = LoadFile(strLocationSource);
                        if (rc != ReturnCode.OK)
                        {
                            // Closing after a failed load removes whatever the reader registered;
                            // if nothing was registered CloseFile just answers FileIsNotOpen,
                            // which is ignored.
                            CloseFile(strLocationSource);
                            return ReturnCode.TypeFileCantOpen;
                        }

                        // The copy is taken with an empty Link and before CloseFile, so it holds
                        // the whole device as read from the file.
                        object oDeviceSource = CopyAndPasteModel.GetCopy(strLocationSource, new Link());
                        CloseFile(strLocationSource);
                        if (oDeviceSource == null)
                        {
                            return ReturnCode.TypeFileCantOpen;
                        }
                        rc = TransmitObjectTo(oLinkSource, (Device)oDeviceSource, strLocationDestination, oLinkDestination);

                    }
                    catch (Exception)
                    {
                        // The source file is closed on every exit from the try, including
                        // exceptions thrown during the transmit.
                        CloseFile(strLocationSource);
                        return ReturnCode.Exception;
                    }

                    return rc;
                }

            }
        }

        /// <summary>
        /// Copies settings between two locations already in the model. A group sub-device ID of 255
        /// in oLinkSource selects the whole-device path, where devices are looked up by location
        /// only. Any other value transmits the sub-device at oLinkSource to the one at
        /// oLinkDestination. Both paths pass false as the third argument to
        /// CopyAndPasteModel.TransmitTo, the position TransmitObjectTo uses for bTypeFile.
        /// </summary>
        public ReturnCode TransmitTo(string strLocationSource, Link oLinkSource, string strLocationDestination, Link oLinkDestination)
        {
            ReturnCode rc;
            lock (s_oConnectionLock)
            {

                if (oLinkSource.uc1GroupSubDeviceID != 255)
                {
                    SubDevice oSubDeviceSource = AllData.m_oLocationList.GetSubDevice(strLocationSource, oLinkSource);
                    if (oSubDeviceSource == null)
                    {
                        rc = ReturnCode.Unknown_SubDevice;
                    }
                    else
                    {
                        SubDevice oSubDeviceDestination = AllData.m_oLocationList.GetSubDevice(strLocationDestination, oLinkDestination);
                        if (oSubDeviceDestination == null)
                        {
                            rc = ReturnCode.Unknown_SubDevice;
                        }
                        else
                        {
                            // Returns the code from CopyAndPasteModel in both outcomes; only
                            // lookup failures reach the return after the lock.
                            rc = CopyAndPasteModel.TransmitTo(oSubDeviceSource, oSubDeviceDestination, false);
                            if (rc == ReturnCode.OK)
                            {
                                return ReturnCode.OK;
                            }
                            else
                            {
                                return rc;
                            }

                        }
                    }
                }
                else
                {
                    Device oDeviceSource = AllData.m_oLocationList.GetDevice(strLocationSource);
                    if (oDeviceSource == null)
                    {
                        rc = ReturnCode.Unknown_Device;
                    }
                    else
                    {
                        Device oDeviceDestination = AllData.m_oLocationList.GetDevice(strLocationDestination);
                        if (oDeviceDestination == null)
                        {
                            rc = ReturnCode.Unknown_Device;
                        }
                        else
                        {
                            rc = CopyAndPasteModel.TransmitTo(oDeviceSource, oDeviceDestination, false);
                            if (rc == ReturnCode.OK)
                            {
                                return ReturnCode.OK;
                            }
                            else
                            {
                                return rc;
                            }
                        }
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Same lookups and transmission as TransmitTo, but the caller gets a list of errors. A
        /// failed lookup gives a one-entry list with the code and the link involved, an empty Link
        /// on the device path. After a transmission the result is
        /// CopyAndPasteModel.s_listTransmitToError, whatever code came back, and the caller
        /// receives that static list object itself.
        /// </summary>
        public List<TransmitToError> TransmitTo_TryAllSD(string strLocationSource, Link oLinkSource, string strLocationDestination, Link oLinkDestination)
        {
            ReturnCode rc;
            lock (s_oConnectionLock)
            {

                if (oLinkSource.uc1GroupSubDeviceID != 255)
                {
                    SubDevice oSubDeviceSource = AllData.m_oLocationList.GetSubDevice(strLocationSource, oLinkSource);
                    if (oSubDeviceSource == null)
                    {
                        return new List<TransmitToError>() { new TransmitToError(ReturnCode.Unknown_SubDevice, new Link(oLinkSource), "", "") };
                    }
                    else
                    {
                        SubDevice oSubDeviceDestination = AllData.m_oLocationList.GetSubDevice(strLocationDestination, oLinkDestination);
                        if (oSubDeviceDestination == null)
                        {
                            return new List<TransmitToError>() { new TransmitToError(ReturnCode.Unknown_SubDevice, new Link(oLinkDestination), "", "") };
                        }
                        else
                        {
                            rc = CopyAndPasteModel.TransmitTo(oSubDeviceSource, oSubDeviceDestination, false);
                            if (rc == ReturnCode.OK)
                            {
                                return CopyAndPasteModel.s_listTransmitToError;
                            }
                            else
                            {
                                return CopyAndPasteModel.s_listTransmitToError;
                            }

                        }
                    }
                }
                else
                {
                    Device oDeviceSource = AllData.m_oLocationList.GetDevice(strLocationSource);
                    if (oDeviceSource == null)
                    {
                        return new List<TransmitToError>() { new TransmitToError(ReturnCode.Unknown_Device, new Link(), "", "") };
                    }
                    else
                    {
                        Device oDeviceDestination = AllData.m_oLocationList.GetDevice(strLocationDestination);
                        if (oDeviceDestination == null)
                        {
                            return new List<TransmitToError>() { new TransmitToError(ReturnCode.Unknown_Device, new Link(), "", "") };
                        }
                        else
                        {
                            rc = CopyAndPasteModel.TransmitTo(oDeviceSource, oDeviceDestination, false);
                            if (rc == ReturnCode.OK)
                            {
                                return CopyAndPasteModel.s_listTransmitToError;
                            }
                            else
                            {
                                return CopyAndPasteModel.s_listTransmitToError;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to CopyAndPasteModel.Copy while holding the connection lock, so it does not run
        /// alongside other model operations of this class.
        /// </summary>
        public ReturnCode CopyItem(string strLocationSource, Link oLinkSource)
        {
            ReturnCode rc;
            lock (s_oConnectionLock)
            {
                {
                    rc = CopyAndPasteModel.Copy(strLocationSource, oLinkSource);
                }
            }
            return rc;
        }

        /// <summary>
        /// bCal is passed through unchanged to CopyAndPasteModel.PasteItemTo.
        /// </summary>
        public ReturnCode PasteItemTo(string strLocationDestination, Link oLinkDestination,bool bCal=false)
        {
            ReturnCode rc;
            lock (s_oConnectionLock)
            {
                {
                    rc=CopyAndPasteModel.PasteItemTo(strLocationDestination, oLinkDestination, bCal);
                }
            }
            return rc;
        }

        /// <summary>
        /// Drops the paste's ReturnCode and returns the static error list instead, read after the
        /// lock has been released.
        /// </summary>
        public List<TransmitToError> PasteItemTo_TryAllSD(string strLocationDestination, Link oLinkDestination, bool bCal = false)
        {
            lock (s_oConnectionLock)
            {
                {
                    CopyAndPasteModel.PasteItemTo(strLocationDestination, oLinkDestination, bCal);
                }
            }
            return CopyAndPasteModel.s_listTransmitToError;
        }



        /// <summary>
        /// Forwards the paste check for oLinkDestination to CopyAndPasteModel under the lock;
        /// nothing in the model is changed here.
        /// </summary>
        public ReturnCode CheckPasteItemTo(string strLocationDestination, Link oLinkDestination)
        {
            ReturnCode rc;
            lock (s_oConnectionLock)
            {
                {
                    rc = CopyAndPasteModel.CheckPasteItemTo(strLocationDestination, oLinkDestination);
                }               
            }
            return rc;
        }





        /// <summary>
        /// Reloads stored settings. Devices get FC.LOAD_CUSTOMER. For a file location the file is
        /// read again from disk into a second, temporary location, its device is copied, the
        /// temporary location is removed, and the copy is transmitted onto the open location at
        /// oLink. Read errors are returned as they come; exceptions give Exception.
        /// </summary>
        public ReturnCode LoadCustomer(string strLocation, Link oLink)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        rc = s_oConnection.SendFunctionCode(strLocation, oLink, FC.LOAD_CUSTOMER);
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    CheckReturnCode(rc);
                }
                else
                {
                    try
                    {
                        SubscriberWCF oSubscriberWCF = new SubscriberWCF();
                        XMLFileRead oXMLFileRead = new XMLFileRead();

                        // The temporary location is named by the decimal hash code of the path,
                        // possibly with a minus sign, so the file can be read in while the
                        // location named by the path itself stays open.
                        String strLocationT = strLocation.GetHashCode().ToString();
                        rc = oXMLFileRead.ReadDeviceFromXML(strLocation, strLocationT);
                        if (rc != ReturnCode.OK)
                        {
                            // This early return happens before the RemovePort post below, so a
                            // failed read does not remove the temporary location.
                            return rc;
                        }

                        // The copy is taken before the temporary location is removed, and the
                        // RemovePort record is posted even when the copy is null.
                        object oDeviceSource = CopyAndPasteModel.GetCopy(strLocationT, new ThyroWCFLibrary.Model.Link());

              

                        Information oInformation = new Information();
                        oInformation.m_unInfoTyp = (uint)InformationTyp.RemovePort;

                        oInformation.m_strPortName = strLocationT;
                        oInformation.m_oObject = null;
                        oSubscriberWCF.NewInformation(oInformation);

                        if (oDeviceSource == null)
                        {
                            return ReturnCode.TypeFileCantOpen;
                        }

                        // The fresh copy is sent through TransmitObjectTo to the open location at
                        // the same oLink, with bTypeFile left at its default of true.
                        rc = TransmitObjectTo(oLink, (Device)oDeviceSource, strLocation, oLink);
                    }
                    catch
                    {
                        return ReturnCode.Exception;
                    }
                }
            }

            return rc;
        }



        /// <summary>
        /// Loads an XML file as a new location named by its path. If a location with that name
        /// already exists it returns FileIsOpen without reading. Access errors map to
        /// FileAccessDenied and other exceptions to Exception, with the message written to the
        /// console.
        /// </summary>
        public ReturnCode LoadFile(string strLocationFile)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocationFile);
                if (oLocation != null)
                {
                    rc = ReturnCode.FileIsOpen;
                }
                else
                {
                    XMLFileRead oXMLFileRead = new XMLFileRead();

                    try
                    {
                        // The null second argument loads the file under its own path name, unlike
                        // LoadCustomer, which passes a separate name.
                        rc = oXMLFileRead.ReadDeviceFromXML(strLocationFile,null);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Helper.ConsoleWriteLine("Exception ModelAccess.LoadFile: " + e.Message);
                        rc = ReturnCode.FileAccessDenied;
                    }
                    catch (Exception e)
                    {
                        Helper.ConsoleWriteLine("Exception ModelAccess.LoadFile: " + e.Message);
                        rc = ReturnCode.Exception;
                    }
                }
            }

            return rc;
        }

        /// <summary>
        /// Removes a file location. One switched to virtual is closed on the server with
        /// VirtualClose; an ordinary file is removed by posting a RemovePort Information. The
        /// location may stay in the list after the request, so after an OK the method polls every
        /// 10 ms, at most 300 times (about 3 s), and returns FileCantClose if it is still there.
        /// </summary>
        public ReturnCode CloseFile(string strLocationFile)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocationFile);
                if (oLocation != null)
                {
                    // bIsVirtual selects the server path; this branch uses s_oConnection directly.
                    if (oLocation.bIsVirtual)
                    {
                        rc = s_oConnection.SendOrder(oLocation.strLocation, new Link().GetArray(), OrderCode.VirtualClose);
                    }
                    else
                    {
                        SubscriberWCF oSubscriberWCF = new SubscriberWCF();
                        Information oInformation = new Information();
                        oInformation.m_unInfoTyp = (uint)InformationTyp.RemovePort;
                        oInformation.m_strPortName = strLocationFile;
                        oInformation.m_oObject = null;

                        try
                        {
                            oSubscriberWCF.NewInformation(oInformation);
                            rc = ReturnCode.OK;
                        }
                        catch (Exception e)
                        {
                            Helper.ConsoleWriteLine("Exception ModelAccess.CloseFile: " + e.Message);
                            rc = ReturnCode.Exception;
                        }
                    }
                }
                else
                {
                    rc = ReturnCode.FileIsNotOpen;
                }


                // Only an OK request is followed by the wait; FileIsNotOpen and Exception return
                // at once.
                if (rc == ReturnCode.OK)
                {
                    int i;
                    for (i = 0; i < 300; i++)
                    {
                        if (AllData.m_oLocationList.GetLocation(strLocationFile) == null) break;
                        System.Threading.Thread.Sleep(10);
                    }
                    oLocation = AllData.m_oLocationList.GetLocation(strLocationFile);
                    if (oLocation!=null)
                    {
                        rc = ReturnCode.FileCantClose;
                    }
                }
            }

            return rc;
        }


        /// <summary>
        /// LoadFactory and the one-line wrappers below for operating hours, hardware test, energy
        /// counter, data logger, reset, quit and regulator on or off differ only in the FC value
        /// handed to SendFunctionCode.
        /// </summary>
        public ReturnCode LoadFactory(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.LOAD_FACTORY);
        }

        /// <summary>
        /// Resets to default values. SwitchToVirtual is tried first. If it succeeds, or the
        /// location is not of type FILE (NotPosibleWithPort), FC.LOAD_DEFAULT is sent through
        /// SendFunctionCode. If it fails with Unknown_Device, the location's own device is copied
        /// and transmitted back onto itself with bTypeFile false and bDefaultValues true. Any other
        /// code is returned unchanged.
        /// </summary>
        public ReturnCode LoadDefault(string strLocation, Link oLink)
        {
            lock (s_oConnectionLock)
            {
                // For a FILE location this first turns it into a virtual device on the server,
                // which is what lets the function code below reach it through bChangeRemote.
                ReturnCode rc = SwitchToVirtual(strLocation);
                if (rc == ReturnCode.OK || rc == ReturnCode.NotPosibleWithPort)
                {
                    return  SendFunctionCode(strLocation, oLink, FC.LOAD_DEFAULT);
                }
                else
                if (rc == ReturnCode.Unknown_Device)
                {
                    Location oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                    try
                    {
                        object oDeviceSource = CopyAndPasteModel.GetCopy(strLocation, new ThyroWCFLibrary.Model.Link());
                        if (oDeviceSource == null)
                        {
                            return ReturnCode.Unknown_Location;
                        }

                        // The copy goes back to the same location and link; bDefaultValues true is
                        // the only place in this class that sets that flag.
                        rc = TransmitObjectTo(oLink, (Device)oDeviceSource, strLocation, oLink,false,true);
                    }
                    catch
                    {
                        return ReturnCode.Exception;
                    }
                }
                return rc;
            }
        }

        public ReturnCode ClearOperatingHour(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.DELETE_OPERATING_HOUR);
        }

        public ReturnCode StartHwTest(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.START_HW_TEST);
        }

        public ReturnCode ClearEnergyCounter(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.DELETE_ENERGIE_COUNTER);
        }

        public ReturnCode ClearDatalogger(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.DELETE_DL);
        }

        /// <summary>
        /// Works only on the local model and without the connection lock, and always returns OK;
        /// the sub-device at oLink must exist, since the lookup result is used directly.
        /// </summary>
        public ReturnCode ClearChangeHistory(string strLocation, Link oLink)
        {
            SubDevice oSubDevice = AllData.m_oLocationList.GetSubDevice(strLocation, oLink);
            oSubDevice.ClearChangeHistory();
            return ReturnCode.OK;
        }



        public ReturnCode Reset(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.RESET);

        }

        public ReturnCode Quit(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.QUIT);
        }


        /// <summary>
        /// Sends an order code with a Link to the server. An unknown location is refused unless the
        /// name is empty or the order is CheckIPAddress or SetVersion: DoOrder("", link, X) passes
        /// for any order, and an unknown name passes only for those two orders.
        /// </summary>
        public ReturnCode DoOrder(string strLocation, Link oLink, OrderCode oOC)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null &&  !strLocation.Equals("") && oOC != OrderCode.CheckIPAddress && oOC != OrderCode.SetVersion)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (!strLocation.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    if (s_oConnection != null)
                    {
                        rc = s_oConnection.SendOrder(strLocation, oLink.GetArray(), oOC);
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    CheckReturnCode(rc);
                }
                else
                {
                    rc = ReturnCode.NotPosibleWithFile;
                }

            }

            return rc;
        }


        /// <summary>
        /// Sends a raw command sequence of 1 to 8 bytes to a known, non-file location. An empty
        /// name is refused as Unknown_Location, unlike DoOrder. A null array, an empty one, or more
        /// than 8 bytes returns DataLength before any connection check.
        /// </summary>
        public ReturnCode SendCommandSequence(string strLocation, byte[] aucCS)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null || strLocation.Equals(""))
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (!strLocation.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    if (aucCS == null || aucCS.Length < 1 || aucCS.Length > 8)
                    {
                        return ReturnCode.DataLength;
                    }

                    if (s_oConnection != null)
                    {
                        // The bytes travel in the link data slot of SendOrder, tagged as
                        // OrderCode.CommandSequence.
                        rc = s_oConnection.SendOrder(strLocation, aucCS, OrderCode.CommandSequence);
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    CheckReturnCode(rc);
                }
                else
                {
                    rc = ReturnCode.NotPosibleWithFile;
                }

            }

            return rc;
        }


        /// <summary>
        /// Same rules as DoOrder but with raw bytes instead of a Link. ConnectServer uses it for
        /// SetVersion, and the firmware methods use it with null data where the order takes none.
        /// </summary>
        internal  ReturnCode SendOrder(string strLocation, byte[] aucData, OrderCode oOC)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null && !strLocation.Equals("") && oOC != OrderCode.CheckIPAddress && oOC != OrderCode.SetVersion)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (!strLocation.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    if (s_oConnection != null)
                    {
                        rc = s_oConnection.SendOrder(strLocation, aucData, oOC);
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    CheckReturnCode(rc);
                }
                else
                {
                    rc = ReturnCode.NotPosibleWithFile;
                }

            }

            return rc;
        }

        /// <summary>
        /// Returns the server's clock, or the local clock when there is no connection. If the
        /// server call throws, the connection is dropped through DisconnectServer and the local
        /// clock is returned, so the caller cannot tell the two sources apart from the value.
        /// </summary>
        public DateTime GetServerDateTime()
        {

            lock (s_oConnectionLock)
            {
                try
                {
                    if (s_oConnection != null)
                    {
                        return s_oConnection.GetServerDateTime();
                    }
                    else
                    {
                        return System.DateTime.Now;
                    }
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception ModelAccess.GetServerDateTime: " + e.Message);
                    DisconnectServer();
                    return System.DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Uses a fixed default assembly name, the same value the two-argument overload falls back
        /// to.
        /// </summary>
        public bool SetPassword(string strPassword)
        {
            return AllData.m_oAccessRights.SetPassword(strPassword, "quavira");
        }

        public bool SetPassword(string strPassword, string strAssembly)
        {
            // A null or empty assembly name falls back to that same fixed default.
            if (strAssembly == null || strAssembly.Equals(""))
        {
                strAssembly = "quavira";
            }

            return AllData.m_oAccessRights.SetPassword(strPassword, strAssembly);
        }

       

        public bool IsPasswordActive()
        {
            return AllData.m_oAccessRights.bPassword;
        }


        /// <summary>
        /// Reads the shared field without taking the connection lock.
        /// </summary>
        public bool IsConnected()
        {
            return (s_oConnection != null);
        }

        public ReturnCode RegulatorOn(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.REGULATOR_ON);
        }

        public ReturnCode RegulatorOff(string strLocation, Link oLink)
        {
            return SendFunctionCode(strLocation, oLink, FC.REGULATOR_OFF);
        }

        /// <summary>
        /// Common path for function codes. It needs a known location with bChangeRemote, forwards
        /// to Connection.SendFunctionCode and lets CheckReturnCode react; files give
        /// NotPosibleWithFile. Save and LoadCustomer test bIsDevice instead and have their own file
        /// handling.
        /// </summary>
        ReturnCode SendFunctionCode(string strLocation, Link oLink, FC oFC)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bChangeRemote)
                {
                    if (s_oConnection != null)
                    {
                        rc = s_oConnection.SendFunctionCode(strLocation, oLink, oFC);
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    CheckReturnCode(rc);
                }
                else
                {
                    rc = ReturnCode.NotPosibleWithFile;
                }
            }

            return rc;
        }

        /// <summary>
        /// Starts a firmware update through Update.DoUpdate, which receives this instance, for
        /// device locations only; files give NotPosibleWithFile. The connection lock is held for
        /// the whole DoUpdate call.
        /// </summary>
        public ReturnCode UpdateFirmware(string strLocation, string strFirmwarePath)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        Update oUpdate =new Update();
                        rc = oUpdate.DoUpdate(this, strLocation, strFirmwarePath);
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    // Codes at or above OkErrorOffset skip CheckReturnCode, so only codes below it
                    // can drop the connection.
                    if (rc<ReturnCode.OkErrorOffset)
                    {
                        CheckReturnCode(rc);
                    }
                }
                else
                {
                    rc = ReturnCode.NotPosibleWithFile;
                }
            }
            return rc;
        }



        /// <summary>
        /// Sends UpdateCheckDone with no data through SendOrder, which re-enters the connection
        /// lock already held here.
        /// </summary>
        public ReturnCode CheckUpdateFirmwareDone(string strLocation)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        rc = SendOrder(strLocation, null, OrderCode.UpdateCheckDone);
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    if (rc < ReturnCode.OkErrorOffset)
                    {
                        CheckReturnCode(rc);
                    }
                }
                else
                {
                    rc = ReturnCode.NotPosibleWithFile;
                }
            }
            return rc;
        }


        /// <summary>
        /// Reads a firmware image in Intel HEX format without touching any location, and returns
        /// null unless IntelHexFile.LoadFile answers OK. The connection lock only serialises it
        /// with other calls.
        /// </summary>
        public ThyroWCFLibrary.Model.Firmware GetFirmwareInfoFromHexFile(string strFirmwarePath)
        {
            ThyroWCFLibrary.Model.Firmware oFirmware = null;
            ReturnCode rc = ReturnCode.UNKNOWN;

            lock (s_oConnectionLock)
            {
                IntelHexFile oIntelHexFile = new IntelHexFile();
                rc = oIntelHexFile.LoadFile(strFirmwarePath);
                if (rc == ReturnCode.OK)
                {
                    oFirmware = oIntelHexFile.GetFirmwareInfo();
                }
            }
            return oFirmware;
        }

        /// <summary>
        /// Two-step order. StartBootloader is sent first; then the location's firmware record is
        /// polled every 100 ms, at most 80 times (about 8 s), until its state has the BootMode
        /// flag, and only then ChangeFwIds is sent with aucData. If boot mode never shows, the
        /// result stays UNKNOWN. The connection lock is held during the whole wait.
        /// </summary>
        public ReturnCode ChangeFirmwareIDs(string strLocation, byte[] aucData)
        {
            ReturnCode rc = ReturnCode.UNKNOWN;
            Location oLocation;

            lock (s_oConnectionLock)
            {
                oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                if (oLocation == null)
                {
                    rc = ReturnCode.Unknown_Location;
                }
                else
                if (oLocation.bIsDevice)
                {
                    if (s_oConnection != null)
                    {
                        rc = SendOrder(strLocation, null, OrderCode.StartBootloader);
                        if (rc == ReturnCode.OK)
                        {
                            // Reset so that a timeout cannot be mistaken for the OK of
                            // StartBootloader.
                            rc = ReturnCode.UNKNOWN;
                            for (int i = 0; i < 80; i++)
                            {
                                ThyroWCFLibrary.Model.Firmware oFirmware = AllData.m_oLocationList.GetFirmware(strLocation);
                                // Tests the BootMode bit with a mask, so other state flags set
                                // alongside it do not matter.
                                if (oFirmware!=null && (oFirmware.oFirmwareState & FirmwareState.BootMode)>0 )
                                {
                                    rc = SendOrder(strLocation, aucData, OrderCode.ChangeFwIds);
                                    break ;
                                }
                                Thread.Sleep(100);
                            }   
                        }
                    }
                    else
                    {
                        rc = ReturnCode.DisconnectFromServer;
                    }
                    if (rc < ReturnCode.OkErrorOffset)
                    {
                        CheckReturnCode(rc);
                    }
                }
                else
                {
                    rc = ReturnCode.NotPosibleWithFile;
                }
            }
            return rc;
        }




        public Exception GetLastException()
        {
            return s_oException;
        }

        /// <summary>
        /// Opens a loaded file as a virtual device on the server and fills that device with the
        /// file's values. It only applies to locations of type FILE; others give
        /// NotPosibleWithPort. The location passes through FILE2VIRTUAL while the server opens it.
        /// When the switch fails it falls back to FILE, except after a failed final transmit, whose
        /// code is returned as is.
        /// </summary>
        public ReturnCode SwitchToVirtual(string strLocation)
        {
            lock (s_oConnectionLock)
            {
                try
                {
                    Location oLocation;
                    object oDeviceSource;
                    Link oLink;
                    int i;

                    oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                    if (oLocation == null)
                    {
                        return ReturnCode.Unknown_Location;
                    }
                    if (oLocation.oLocationType != LocationType.FILE)
                    {
                        return ReturnCode.NotPosibleWithPort;
                    }

                    // The link starts from the first group sub-device with instance, assembly and
                    // parameter set to 0, 0 and 1. That parameter's value, cut to one byte,
                    // becomes the parameter-ID byte sent with VirtualOpen: 0x0105 gives 5, and a
                    // missing parameter gives 0. CanSwitchToVirtual builds the same link.
                    oLink = oLocation.oDevice.oFirstGroupSubDevice.oLink;
                    oLink.uc2SubDeviceInstance = 0;
                    oLink.uc3GroupParamAssemblyID = 0;
                    oLink.uc4ParamAssemblyInstance = 0;
                    oLink.uc5ParamID = 1;
                    Param oParam = oLocation.oDevice.GetParam(oLink);
                    if (oParam != null)
                    {
                        oLink.uc5ParamID = (byte)oParam.ulValue;
                    }
                    else
                    {
                        oLink.uc5ParamID = 0;
                    }

                    // The current file contents are copied before switching, so they can be
                    // written into the virtual device once it is ready.
                    oDeviceSource = CopyAndPasteModel.GetCopy(oLocation.strLocation, new ThyroWCFLibrary.Model.Link());
                    if (oDeviceSource == null)
                    {
                        // Restores FILE even though the type has not been changed yet at this
                        // point.
                        oLocation.ChangeType(LocationType.FILE);
                        return ReturnCode.Unknown_Location;
                    }

                    // Checked only after the copy, so an unconnected client still pays for the
                    // copy before getting DisconnectFromServer.
                    if (s_oConnection == null)
                    {
                        return ReturnCode.DisconnectFromServer;
                    }
                    // FILE2VIRTUAL marks the switch as in progress; the failure paths of
                    // VirtualOpen and of the wait below send VirtualClose and restore FILE.
                    ReturnCode rc = oLocation.ChangeType(LocationType.FILE2VIRTUAL);
                    if (rc != ReturnCode.OK)
                    {
                        return rc;
                    }

                    rc=s_oConnection.SendOrder(oLocation.strLocation, oLink.GetArray(), OrderCode.VirtualOpen);
                    if (rc != ReturnCode.OK)
                    {
                        s_oConnection.SendOrder(oLocation.strLocation, oLink.GetArray(), OrderCode.VirtualClose);
                        oLocation.ChangeType(LocationType.FILE);
                        return rc;
                    }

                    // Cleared before the wait so WaitUpToDate further down waits for fresh data
                    // from the virtual device rather than returning on the file's state.
                    oLocation.oDevice.bDeviceUpToDate = false;

                    i = 0;
                    // Waits up to 300 × 10 ms, about 3 s, for other code to move the location out
                    // of FILE2VIRTUAL; the loop itself never changes the type.
                    while (i < 300 && oLocation.oLocationType == LocationType.FILE2VIRTUAL)
                    {
                        i++;
                        Thread.Sleep(10);
                    }

                    // Still in FILE2VIRTUAL means the server never confirmed; the close is sent
                    // with an empty Link, unlike the failure path above, and ERROR is returned.
                    if (oLocation.oLocationType == LocationType.FILE2VIRTUAL)
                    {
                        rc =s_oConnection.SendOrder(oLocation.strLocation, new Link().GetArray(), OrderCode.VirtualClose); ;
                        oLocation.ChangeType(LocationType.FILE);
                        return ReturnCode.ERROR;
                    }
                    // Waits with WaitUpToDate(5000), whose result is not checked, then transmits
                    // the saved copy with bTypeFile true; a transmit error is returned while the
                    // location keeps its new type.
                    oLocation.oDevice.WaitUpToDate(5000);
                    rc = TransmitObjectTo(new ThyroWCFLibrary.Model.Link(), (Device)oDeviceSource, oLocation.strLocation, new ThyroWCFLibrary.Model.Link(), true);
                    if (rc != ReturnCode.OK)
                    {
                        return rc;
                    }

                }
                catch
                {
                    return ReturnCode.Exception;
                }

                return ReturnCode.OK;
            }
        }

        /// <summary>
        /// Writes a device copy into a location already in the model. oDeviceSource must be exactly
        /// of type Device and the destination location must exist. A source link with a group ID
        /// other than 255 transmits one object; otherwise every sub-device is transmitted in turn.
        /// bTypeFile and bDefaultValues are passed through to CopyAndPasteModel.TransmitTo.
        /// </summary>
        private ReturnCode TransmitObjectTo(Link oLinkSource, Device oDeviceSource, string strLocationDestination, Link oLinkDestination,bool bTypeFile=true,bool bDefaultValues=false)
        {
            ReturnCode rc;

            lock (s_oConnectionLock)
            {
                {
                    // GetType() is compared exactly, so an object of a class derived from Device
                    // is rejected with Unknown_Device.
                    if (oDeviceSource == null || oDeviceSource.GetType() != typeof(Device))
                    {
                        return ReturnCode.Unknown_Device;
                    }
                    if (AllData.m_oLocationList.GetLocation(strLocationDestination) == null)
                    {
                        return ReturnCode.Unknown_Location;
                    }

                    try
                    {
                        // A null link or group ID 255 falls through to the whole-device loop.
                        // Otherwise both ends are resolved by link and must exist and share a
                        // runtime type, or NotSame_Type is returned.
                        if (oLinkSource != null && oLinkSource.uc1GroupSubDeviceID != 255)
                        {
                            object oObjectSource = oDeviceSource.GetObject(oLinkSource);
                            if (oObjectSource == null)
                            {
                                return ReturnCode.Unknown_SubDevice;
                            }
                            Device oDeviceDestination = AllData.m_oLocationList.GetDevice(strLocationDestination);
                            if (oDeviceDestination == null)
                            {
                                return ReturnCode.Unknown_Location;
                            }
                            object oObjectDestination = oDeviceDestination.GetObject(oLinkDestination);
                            if (oObjectDestination == null)
                            {
                                return ReturnCode.Unknown_Object;
                            }
                            if (oObjectSource.GetType() != oObjectDestination.GetType())
                            {
                                return ReturnCode.NotSame_Type;
                            }
                            rc = CopyAndPasteModel.TransmitTo(oObjectSource, oObjectDestination, bTypeFile, bDefaultValues);
                            if (rc == ReturnCode.OK)
                            {
                                return ReturnCode.OK;
                            }
                            else
                            {
                                return rc;
                            }
                        }

                        // Each sub-device of each group in the source is sent to the destination
                        // sub-device with the same link. The first missing destination or failed
                        // transmit returns at once, leaving earlier sub-devices already sent.
                        bool bFirst = true;
                        foreach (GroupSubDevice oGroupSubDeviceSource in oDeviceSource.listGroupSubDevice)
                        {
                            foreach (SubDevice oSubDeviceSource in oGroupSubDeviceSource.listSubDevice)
                            {
                                // The destination is found with a new Link built from the source
                                // sub-device's own link, so source and destination must be laid
                                // out alike.
                                Link oLink = new Link(oSubDeviceSource.oLink);
                                SubDevice oSubDeviceDestination = AllData.m_oLocationList.GetSubDevice(strLocationDestination, oLink);
                                if (oSubDeviceDestination == null)
                                {
                                    return ReturnCode.Unknown_SubDevice;
                                }
                                rc = CopyAndPasteModel.TransmitTo(oSubDeviceSource, oSubDeviceDestination, bTypeFile, bDefaultValues);
                                if (rc != ReturnCode.OK)
                                {
                                    return rc;
                                }
                                // After the first sub-device, if the source has more than one
                                // group, the destination device gets WaitUpToDate(5000), or the
                                // thread sleeps 5 s when the device cannot be found. This happens
                                // once per call.
                                if (bFirst)
                                {
                                    if (oDeviceSource.listGroupSubDevice.Count > 1)
                                    {
                                        Device oDeviceDestination = AllData.m_oLocationList.GetDevice(strLocationDestination);
                                        if (oDeviceDestination != null)
                                        {
                                            oDeviceDestination.WaitUpToDate(5000);
                                        }
                                        else
                                        {
                                            Thread.Sleep(5000);
                                        }
                                    }
                                    bFirst = false;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                        return ReturnCode.Exception;
                    }
                }
            }
                return ReturnCode.OK;
        }


        /// <summary>
        /// Asks the server whether a file location could be opened as virtual, building the same
        /// link as SwitchToVirtual and sending VirtualCanOpen. A location of any type other than
        /// FILE returns OK without a server call; an unknown name gives Unknown_Location and a
        /// missing connection DisconnectFromServer.
        /// </summary>
        public ReturnCode CanSwitchToVirtual(string strLocation)
        {
            ReturnCode rc = ReturnCode.OK;
            Location oLocation;
            Link oLink;
            Param oParam;


            lock (s_oConnectionLock)
            {
                try
                {
                    oLocation = AllData.m_oLocationList.GetLocation(strLocation);
                    if (oLocation == null)
                    {
                        return ReturnCode.Unknown_Location;
                    }
                    if (oLocation.oLocationType == LocationType.FILE)
                    {
                        if (s_oConnection != null)
                        {
                            oLink = oLocation.oDevice.oFirstGroupSubDevice.oLink;
                            oLink.uc2SubDeviceInstance = 0;
                            oLink.uc3GroupParamAssemblyID = 0;
                            oLink.uc4ParamAssemblyInstance = 0;
                            oLink.uc5ParamID = 1;
                            oParam = oLocation.oDevice.GetParam(oLink);
                            if (oParam != null)
                            {
                                oLink.uc5ParamID = (byte)oParam.ulValue;
                            }
                            else
                            {
                                oLink.uc5ParamID = 0;
                            }

                            // The server's answer is returned without CheckReturnCode, so a fatal
                            // code here does not drop the connection.
                            rc = s_oConnection.SendOrder(oLocation.strLocation, oLink.GetArray(), OrderCode.VirtualCanOpen);
                        }
                        else
                        {
                            rc = ReturnCode.DisconnectFromServer;
                        }
                    }
                }
                catch
                {
                    return ReturnCode.Exception;
                }

                return rc;
            }
        }

        #endregion


    }

}
