/*
 * Routes service requests to the open port they name. Each public method looks the port up by name
 * in the inherited open-port list and forwards to that port's PortService, returning Unknown_Port
 * when no port matches. Several methods first check their arguments and return an error code
 * without touching the port. In the link checks, 255 marks a level as unset. The Virtual region
 * tests whether a virtual device file can be opened and opens or closes a port for it through
 * inherited helpers.
 */
using System;
using System.IO;

using ThyroServiceLibrary.Data;


namespace ThyroServiceLibrary.Management
{
  internal class PortListService : PortListEthernet
  {
    #region public

    public ReturnCode ChangeAddress (string strPortName, Link oLink, byte ucNewAddress)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;
      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        ec = pService.ChangeAddress (oLink, ucNewAddress);
      }
      return ec;
    }

    public ReturnReadParam ReadParam (string strPortName, Link oLink)
    {
      ReturnReadParam returnReadParam = new ReturnReadParam ();
      returnReadParam.m_unRC = (uint)ReturnCode.Unknown_Port;
      // Reading one parameter needs all five link levels set. Any level at 255 returns
      // InformationLinkInvalid before the port lookup.
      if (oLink == null || oLink.uc1GroupSubDeviceID == 255 || oLink.uc2SubDeviceInstance == 255 || oLink.uc3GroupParamAssemblyID == 255 || oLink.uc4ParamAssemblyInstance == 255 || oLink.uc5ParamID == 255)
      {
        returnReadParam.m_unRC = (uint)ReturnCode.InformationLinkInvalid;
        return returnReadParam;
      }

      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        returnReadParam = pService.ReadParam (oLink);
      }
      return returnReadParam;
    }

    public ReturnReadParamAssembly ReadParamAssembly (string strPortName, Link oLink)
    {
      ReturnReadParamAssembly returnReadParamAssembly = new ReturnReadParamAssembly ();
      returnReadParamAssembly.m_unRC = (uint)ReturnCode.Unknown_Port;
      // Levels one to four must be set, but uc5ParamID must be 255. So 1/2/3/4/255 passes, while
      // 1/2/3/4/7 is rejected.
      if (oLink == null || oLink.uc1GroupSubDeviceID == 255 || oLink.uc2SubDeviceInstance == 255 || oLink.uc3GroupParamAssemblyID == 255 || oLink.uc4ParamAssemblyInstance == 255 || oLink.uc5ParamID != 255)
      {
        returnReadParamAssembly.m_unRC = (uint)ReturnCode.InformationLinkInvalid;
        return returnReadParamAssembly;
      }

      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        returnReadParamAssembly = pService.ReadParamAssembly (oLink);
      }
      return returnReadParamAssembly;
    }

    public ReturnCode WriteParam (string strPortName, Link oLink, ulong ulValue)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;
      // Writing uses the same five-level rule as ReadParam.
      if (oLink == null || oLink.uc1GroupSubDeviceID == 255 || oLink.uc2SubDeviceInstance == 255 || oLink.uc3GroupParamAssemblyID == 255 || oLink.uc4ParamAssemblyInstance == 255 || oLink.uc5ParamID == 255)
      {
        return ReturnCode.InformationLinkInvalid;
      }
      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        ec = pService.WriteParam (oLink, ulValue);
      }
      return ec;
    }

    public ReturnCode SendFunctionCode (string strPortName, Link oLink, FC ucFC)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;
      if (oLink == null)
      {
        return ReturnCode.InformationLinkInvalid;
      }
      // Device-wide codes need levels three to five all at 255, and the load codes accept any
      // link. Every other code, including all read and write codes, returns ReturnCode.FC.
      switch (ucFC)
      {
        case FC.SAVE_CUSTOMER:
        case FC.QUIT:
        case FC.RESET:
        case FC.REGULATOR_OFF:
        case FC.REGULATOR_ON:
        case FC.DELETE_OPERATING_HOUR:
        case FC.DELETE_ENERGIE_COUNTER:
        case FC.SAVE_FACTORY:
        case FC.DELETE_DL:
        case FC.START_BOOTLOADER:
        case FC.START_HW_TEST:
          if (oLink.uc3GroupParamAssemblyID != 255 || oLink.uc4ParamAssemblyInstance != 255 || oLink.uc5ParamID != 255)
          {
            return ReturnCode.InformationLinkInvalid;
          }
          break;

        case FC.LOAD_CUSTOMER:
        case FC.LOAD_FACTORY:
        case FC.LOAD_DEFAULT:
          break;

        default:
          return ReturnCode.FC;
      }

      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        ec = pService.SendFunctionCode (oLink, ucFC);
      }
      return ec;
    }

    public ReturnCode SendCommandSequence (string strPortName, byte[] aucCS)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;

      if (aucCS == null)
      {
        return ReturnCode.InformationDataInvalid;
      }
      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        ec = pService.SendCommandSequence (aucCS);
      }
      return ec;
    }

    public ReturnCode UpdateFirmware (string strPortName, Service.WCF.FileUpdate oFileUpdate)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;

      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        ec = pService.Update (oFileUpdate);
      }
      return ec;
    }

    public ReturnCode UpdateFirmwareRestart (string strPortName, Service.WCF.FileUpdate oFileUpdate)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;

      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        ec = pService.UpdateRestart (oFileUpdate);
      }
      return ec;
    }

    public ReturnCode ChangeFwIds (string strPortName, byte[] aucData)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;

      if (aucData == null)
      {
        return ReturnCode.Data;
      }
      // Accepts 4 to 128 bytes in whole 4-byte steps: 8 bytes pass, 6 fail on the remainder, and
      // 132 exceed the limit.
      if (aucData.Length == 0 || aucData.Length > 128 || (aucData.Length % 4) != 0)
      {
        return ReturnCode.DataLength;
      }
      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        ec = pService.ChangeFwIds (strPortName, aucData);
      }
      return ec;
    }

    public ReturnCode StartBootloader (string strPortName)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;

      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        ec = pService.DoStartBootloader (strPortName);
      }
      return ec;
    }
    #endregion

    #region private
    /// <summary>
    /// Matches the name exactly and case-sensitively under m_oLock, and returns null when no port
    /// matches.
    /// </summary>
    private PortService GetPort (string strPortName) 
    {
      PortService pService;
      lock (m_oLock)
      {
        pService = m_oOpenPortList.Find ((PortService e) => { return e.m_strPortName.Equals (strPortName); });
      }
      return pService;
    }
    #endregion

    #region Virtual
    /// <summary>
    /// Only first-subdevice values 1, 2 and 201 are accepted; any other value returns
    /// Unknown_Device. For an accepted value, the file named by ChannelVirtual.GetFileName is
    /// opened for reading and closed at once. FileCanSwitchToVirtual therefore means the file could
    /// be opened, and any exception yields ERROR.
    /// </summary>
    public ReturnCode VirtualCanOpen (string strPortName, byte ucFirstSubDevice, byte ucVersion)
    {
      ReturnCode ec = ReturnCode.Unknown_Device;
      uint[] aun = new uint[] { 1, 2, 201 };
      try
      {
        int n = Array.IndexOf (aun, (uint)ucFirstSubDevice);
        if (n >= 0)
        {
          String strPathName = ChannelVirtual.GetFileName (ucFirstSubDevice, ucVersion);
          HelperClass.Helper.WriteStringToLogFile (String.Format (@"__VirtualCanOpen File name: {0}", strPathName));
          System.IO.FileStream of = System.IO.File.OpenRead (strPathName);
          of.Close ();
          ec = ReturnCode.FileCanSwitchToVirtual;
        }
      }
      catch (Exception ex)
      {
        HelperClass.Helper.WriteStringToLogFile (String.Format (@"__VirtualCanOpen exception: {0}", ex.Message));
        ec = ReturnCode.ERROR;
      }
      return ec;
    }

    /// <summary>
    /// An already open port returns ComPort_IsOpen. Otherwise the result of VirtualCanOpen is
    /// returned unchanged, unless it is FileCanSwitchToVirtual; then CheckVirtualIsOpen runs and OK
    /// is returned.
    /// </summary>
    public ReturnCode VirtualOpen (string strPortName, byte ucFirstSubDevice, byte ucVersion)
    {
      ReturnCode ec = ReturnCode.ComPort_IsOpen;
      PortService pService = GetPort (strPortName);
      if (pService == null)
      {
        ec = VirtualCanOpen (strPortName, ucFirstSubDevice, ucVersion);
        if (ec == ReturnCode.FileCanSwitchToVirtual)
        {
          CheckVirtualIsOpen (strPortName, ucFirstSubDevice, ucVersion);
          pService = GetPort (strPortName);
          ec = ReturnCode.OK;
        }
      }
      return ec;
    }

    /// <summary>
    /// Calls PortMustClose only when a port with this name is open.
    /// </summary>
    public ReturnCode VirtualClose (string strPortName)
    {
      ReturnCode ec = ReturnCode.Unknown_Port;
      PortService pService = GetPort (strPortName);
      if (pService != null)
      {
        PortMustClose (strPortName);
        ec = ReturnCode.OK;
      }
      return ec;
    }
    #endregion
  }
}
