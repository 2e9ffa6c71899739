/*
 * Models one device: its device number, its FC array and an ID-ordered list of GroupSubDevice
 * children under a parent Location. A Link is resolved by walking down this hierarchy. Each Get
 * method reuses the lookup one level above, then asks that child for the next level, and returns
 * null as soon as a level is missing. The group list is the lock object for every read and write
 * of it, and its public getter returns copies. Internal callers drive flag updates, link reference
 * generation and the up-to-date wait.
 */
using System;
using System.Collections.Generic;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.ThyroServiceReference;

namespace ThyroWCFLibrary.Model
{
  [Serializable]
  public class Device
  {
    private Byte[] m_aucDeviceNumber;
    private FC[] m_aoFC;
    private List<GroupSubDevice> m_listGroupSubDevice;
    /// <summary>
    /// The parent location, firmware and link reference are excluded from serialization.
    /// </summary>
    [NonSerialized]
    private Location m_oParentL;
    [NonSerialized]
    private Firmware m_oFirmware = new Firmware();
    [NonSerialized]
    private LinkReference m_oLinkReference;
    public Boolean bDeviceUpToDate;

    public Byte[] aucDeviceNumber
    {
      get
      {
        // Returns a copy so callers cannot alter the stored number.
        return (Byte[])m_aucDeviceNumber.Clone();
      }
    }

    public FC[] aoFC
    {
      get
      {
        return (FC[])m_aoFC.Clone();
      }
    }

    public List<GroupSubDevice> listGroupSubDevice
    {
      get
      {
        List<GroupSubDevice> listGroupSubDevice = new List<GroupSubDevice>();
        lock (m_listGroupSubDevice)
        {
          foreach (GroupSubDevice oGroupSubDevice in m_listGroupSubDevice)
          {
            listGroupSubDevice.Add(oGroupSubDevice);
          }
        }
        return listGroupSubDevice;
      }
    }

    public String strLocation
    {
      get
      {
        // Needs a non-null parent location.
        return m_oParentL.strLocation;
      }
    }

    public Location oParentL
    {
      get
      {
        return m_oParentL;
      }
    }

    public GroupSubDevice oFirstGroupSubDevice
    {
      get
      {
        // Index 0 holds the first group ever added, since AddGroupSubDevice never inserts before
        // it.
        lock (m_listGroupSubDevice)
        {
          if (m_listGroupSubDevice.Count >= 1)
          {
            return m_listGroupSubDevice[0];
          }
        }
        return null;
      }
    }

    public SubDevice oFirstSubDevice
    {
      get
      {
        GroupSubDevice oGroupSubDevice = this.oFirstGroupSubDevice;
        if (oGroupSubDevice != null)
        {
          List<SubDevice> listSubDevice = oGroupSubDevice.listSubDevice;
          if (listSubDevice.Count >= 1)
          {
            return listSubDevice[0];
          }
        }
        return null;
      }
    }

    public Firmware oFirmware
    {
      get
      {
        return m_oFirmware;
      }
    }

    public Device(InfoDevice oInfo, Location oParentL)
    {
      InitAll(oInfo, oParentL);
    }

    public void InitAll(InfoDevice oInfo, Location oParentL)
    {
      // Null arrays from the info become empty arrays, so the getters' Clone never sees null;
      // non-null arrays are copied, so later changes to oInfo do not reach this device.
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
      // Calling InitAll again discards any groups added before.
      m_listGroupSubDevice = new List<GroupSubDevice>();
      m_oParentL = oParentL;
    }

    public GroupSubDevice GetGroupSubDevice(Link oLink)
    {
      GroupSubDevice oGroupSubDevice;
      lock (m_listGroupSubDevice)
      {
        // Matches on the group ID carried in the link; returns null when no group matches.
        oGroupSubDevice = m_listGroupSubDevice.Find(e => e.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
      }
      return oGroupSubDevice;
    }

    public SubDevice GetSubDevice(Link oLink)
    {
      GroupSubDevice oGroupSubDevice = this.GetGroupSubDevice(oLink);
      if (oGroupSubDevice == null)
      {
        return null;
      }
      return oGroupSubDevice.GetSubDevice(oLink);
    }

    public GroupParamAssembly GetGroupParamAssembly(Link oLink)
    {
      SubDevice oSubDevice = this.GetSubDevice(oLink);
      if (oSubDevice == null)
      {
        return null;
      }
      return oSubDevice.GetGroupParamAssembly(oLink);
    }

    public ParamAssembly GetParamAssembly(Link oLink)
    {
      GroupParamAssembly oGroupParamAssembly = this.GetGroupParamAssembly(oLink);
      if (oGroupParamAssembly == null)
      {
        return null;
      }
      return oGroupParamAssembly.GetParamAssembly(oLink);
    }

    public Param GetParam(Link oLink)
    {
      // Resolves group, sub device and parameter assembly group in turn through the methods above,
      // then asks the assembly for the param.
      ParamAssembly oParamAssembly = this.GetParamAssembly(oLink);
      if (oParamAssembly == null)
      {
        return null;
      }
      return oParamAssembly.GetParam(oLink);
    }

    public object GetObject(Link oLink)
    {
      // Dispatches on the name of the type the link refers to; unknown names give null.
      switch (oLink.GetLinkType().Name)
      {
        case "Device":
          return this;
        case "GroupSubDevice":
          return this.GetGroupSubDevice(oLink);
        case "SubDevice":
          return this.GetSubDevice(oLink);
        case "GroupParamAssembly":
          return this.GetGroupParamAssembly(oLink);
        case "ParamAssembly":
          return this.GetParamAssembly(oLink);
        case "Param":
          return this.GetParam(oLink);
        default:
          return null;
      }
    }

    public string GetDeviceName()
    {
      String strDeviceName = "";
      GroupSubDevice oGroupSubDevice = this.oFirstGroupSubDevice;
      SubDevice oSubDevice = this.oFirstSubDevice;
      string strAddDeviceName = "";
      string strConnectionName = "";
      if (oSubDevice != null)
      {
        if (oSubDevice.strConnectionName != null && oSubDevice.strConnectionName != "")
        {
          strConnectionName = oSubDevice.strConnectionName + " ";
        }
        // Looks up the parameter addressed from the first sub device's link with the suffix
        // "x_x_0_0_19" and uses its converted value as the added name.
        Param oParamAddDeviceName = this.GetParam(new Link(oSubDevice.oLink, "x_x_0_0_19"));
        if (oParamAddDeviceName != null)
        {
          strAddDeviceName = oParamAddDeviceName.ValueToStringConverter(true);
        }
        strDeviceName = strConnectionName + strAddDeviceName;
        // If both the connection name and the added name are empty, falls back to group name, a
        // dash and instance name, e.g. "G" and "1" give "G-1"; with no sub device the result stays
        // empty.
        if (strDeviceName == "")
        {
          string strGroupSubDeviceName = "";
          if (oGroupSubDevice != null)
          {
            strGroupSubDeviceName = oGroupSubDevice.strGroupSubDeviceName;
          }
          strDeviceName = strGroupSubDeviceName + "-" + oSubDevice.strInstanceName;
        }
      }
      return strDeviceName;
    }

    internal void AddGroupSubDevice(InfoGroupSubDevice oInfo)
    {
      lock (m_listGroupSubDevice)
      {
        // A group whose ID is already present is ignored.
        if (m_listGroupSubDevice.Find(e => e.ucGroupSubDeviceID == oInfo.ucGroupSubDeviceID) == null)
        {
          if (m_listGroupSubDevice.Count == 0)
          {
            m_listGroupSubDevice.Add(new GroupSubDevice(oInfo, this));
          }
          else
          {
            // The scan never compares against the first group and inserts before the first later
            // group with a larger ID; e.g. adding 6 to IDs [2, 5, 8] stops at 8 with pos 2, giving
            // [2, 5, 6, 8].
            int pos = 0;
            foreach (GroupSubDevice oGroupSubDevice in m_listGroupSubDevice)
            {
              if (pos > 0 && oGroupSubDevice.oLink.uc1GroupSubDeviceID > oInfo.ucGroupSubDeviceID)
              {
                break;
              }
              pos++;
            }
            m_listGroupSubDevice.Insert(pos, new GroupSubDevice(oInfo, this));
          }
        }
      }
    }

    internal void RemoveGroupSubDevice(Link oLink)
    {
      GroupSubDevice oGroupSubDevice;
      lock (m_listGroupSubDevice)
      {
        oGroupSubDevice = m_listGroupSubDevice.Find(e => e.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
        if (oGroupSubDevice != null)
        {
          m_listGroupSubDevice.Remove(oGroupSubDevice);
        }
      }
    }

    internal void GenerateLinkReference()
    {
      // Must run before GetLinkReference, which returns null until then.
      m_oLinkReference = new LinkReference(this);
    }

    internal List<LinkReferencePart> GetLinkReference(PropertyUnit oPropertyUnit)
    {
      if (m_oLinkReference != null)
      {
        return m_oLinkReference.GetLinkReference(oPropertyUnit);
      }
      return null;
    }

    internal List<LinkReferencePart> GetLinkReference(PropertyUnit oPropertyUnit, LinkShort oLinkShort)
    {
      if (m_oLinkReference != null)
      {
        return m_oLinkReference.GetLinkReference(oPropertyUnit, oLinkShort, this);
      }
      return null;
    }

    internal void UpdateAllFlags()
    {
      // Runs under the group list lock, so adds and removes wait until every group has updated.
      lock (m_listGroupSubDevice)
      {
        foreach (GroupSubDevice oGroupSubDevice in m_listGroupSubDevice)
        {
          oGroupSubDevice.UpdateAllFlags();
        }
      }
    }

    internal bool WaitUpToDate(uint unTimeOut_ms)
    {
      uint unTimer = 0;
      // Two rounds: each clears bDeviceUpToDate and polls every 10 ms until another thread sets
      // it, so the flag must be set twice after the call. The timer spans both rounds; with
      // unTimeOut_ms 100 the call returns false once 110 ms of sleeps pass without both signals.
      for (int i = 0; i < 2; i++)
      {
        bDeviceUpToDate = false;
        while (bDeviceUpToDate == false)
        {
          System.Threading.Thread.Sleep(10);
          unTimer += 10;
          if (unTimer > unTimeOut_ms)
          {
            return false;
          }
        }
      }
      return true;
    }
  }
}
