/*
 * Groups the parameter assemblies of one group under a sub-device and tracks whether the group
 * should be shown. The constructor derives the group's Link from the parent sub-device plus the
 * group ID. AddParamAssembly and AddParam then fill a list sorted by instance, and each added
 * parameter folds its assembly's show flags into this group's flags. All list access locks on the
 * list itself. ShowGroupParamAssembly combines the flags with the current access rights.
 */
using System;
using System.Collections.Generic;
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
	[Serializable]
	public class GroupParamAssembly
	{
		#region Member

		private string						m_strGroupParamAssemblyName;
		private List<ParamAssembly>		m_listParamAssembly;
		
		private Link							m_oLink;

		private bool							m_bShow;
		private bool							m_bShowInt;
		private bool							m_bShowPW;
		private bool							m_bShowPWInt;

		/// <summary>
		/// Excluded from serialization, so this field is null on a deserialized instance.
		/// </summary>
		[NonSerialized]
		private SubDevice					m_oParentSD;

		#endregion

		#region Properties

		public byte ucGroupParamAssemblyID
		{
			get { return m_oLink.uc3GroupParamAssemblyID; }
		}

		public string strGroupParamAssemblyName
		{
			get { return m_strGroupParamAssemblyName; }
		}

		/// <summary>
		/// Returns a new list filled under the lock, so callers can iterate it while other threads
		/// add assemblies.
		/// </summary>
		public List<ParamAssembly> listParamAssembly
		{
			get
			{
				List<ParamAssembly> listRetVal = new List<ParamAssembly>();
				lock (m_listParamAssembly)
				{
					foreach (ParamAssembly oPA in m_listParamAssembly)
					{
						listRetVal.Add(oPA);
					}
				}
				return listRetVal;
			}
		}

		/// <summary>
		/// Hands out a new Link built from the stored one instead of the field itself.
		/// </summary>
		public Link oLink
		{
			get { return new Link(m_oLink); }
		}

		/// <summary>
		/// The key is the link's resource string with the suffix "_GroupName".
		/// </summary>
		public string strResourceName
		{
			get
			{
				Helper.StringToResource(m_strGroupParamAssemblyName);
				return oLink.GetResourceString() + "_GroupName";
			}
		}

		public string strResourceToolTip
		{
			get
			{
				Helper.StringToResource(m_strGroupParamAssemblyName);
				return oLink.GetResourceString() + "_GroupToolTip";
			}
		}

		public SubDevice oParentSD { get { return m_oParentSD; } }

		#endregion

		public
		GroupParamAssembly(InfoGroupParamAssembly oInfo, SubDevice oParentSD)
		{
			m_oParentSD = oParentSD;
			m_strGroupParamAssemblyName = oInfo.strGroupParamAssemblyName;
			m_listParamAssembly = new List<ParamAssembly>();

			Link oLinkSD = m_oParentSD.oLink;
			m_bShow = false;
			m_bShowInt = false;
			m_bShowPW = false;
			m_bShowPWInt = false;

			// Only levels 1 to 3 are set here; the assembly instance is held by each ParamAssembly
			// as ucInstance.
			m_oLink = new Link();
			m_oLink.uc1GroupSubDeviceID = oLinkSD.uc1GroupSubDeviceID;
			m_oLink.uc2SubDeviceInstance = oLinkSD.uc2SubDeviceInstance;
			m_oLink.uc3GroupParamAssemblyID = oInfo.ucGroupParamAssemblyID;
		}

		public ParamAssembly
		GetParamAssembly(Link oLink)
		{
			ParamAssembly oRetVal;

			lock (m_listParamAssembly)
			{
				// Returns null when no assembly matches the link's level-4 instance.
				oRetVal = m_listParamAssembly.Find(e => e.ucInstance == oLink.uc4ParamAssemblyInstance);
			}
			return oRetVal;
		}

#region Internal
		internal void
		AddParamAssembly(InfoParamAssembly oInfo)
		{
			lock (m_listParamAssembly)
			{
				// Duplicate instances are ignored. After each insert the list is re-sorted by
				// ucInstance ascending, e.g. adding 3 to [1, 5] gives [1, 3, 5].
				if (m_listParamAssembly.Find(e => e.ucInstance == oInfo.ucInstance) == null)
				{
					m_listParamAssembly.Add(new ParamAssembly(oInfo, this));
					m_listParamAssembly.Sort
						(delegate(ParamAssembly x, ParamAssembly y)
						{
							return (x.ucInstance.CompareTo(y.ucInstance));
						}
					);
				}
			}
		}

		internal void
		AddParam(Link oLink, InfoParam oInfo)
		{
			lock (m_listParamAssembly)
			{
				ParamAssembly oPA;

				oPA = m_listParamAssembly.Find(e => e.ucInstance == oLink.uc4ParamAssemblyInstance);
				// A parameter whose assembly instance was not added first is dropped silently.
				if (oPA != null)
				{
					oPA.AddParam(oInfo);
					UpdateFlags(oPA);
				}
			}
		}

		public bool
		ShowGroupParamAssembly()
		{
			// Shown if the plain flag is set, or if the password, internal or combined flag
			// matches the current access rights; the combined flag needs both rights.
			return m_bShow || (m_bShowPW && AllData.m_oAccessRights.bPassword) || (m_bShowInt && AllData.m_oAccessRights.bInternal) || (m_bShowPWInt && AllData.m_oAccessRights.bPassword && AllData.m_oAccessRights.bInternal);
		}

		internal void
		ClearChanged(Link oLink)
		{
			lock (m_listParamAssembly)
			{
				foreach (ParamAssembly oParamAssembly in m_listParamAssembly)
				{
					// Instance 0xFF works as a wildcard that clears every assembly.
					if ((oLink.uc4ParamAssemblyInstance == 0xFF) ||
						  (oLink.uc4ParamAssemblyInstance == oParamAssembly.oLink.uc4ParamAssemblyInstance))
						oParamAssembly.ClearChanged(oLink);
				}
			}
		}

		internal void
		UpdateAllFlags()
		{
			lock (m_listParamAssembly)
			{
				// The flags are reset first because UpdateFlags can only set them, never clear
				// them.
				m_bShow = false;
				m_bShowPW = false;
				m_bShowInt = false;
				m_bShowPWInt = false;
				foreach (ParamAssembly oParamAssembly in m_listParamAssembly)
				{
					oParamAssembly.UpdateAllFlags();
					UpdateFlags(oParamAssembly);
				}
			}
		}

		/// <summary>
		/// ORs in the assembly's flags. It takes no lock itself, so callers in this class invoke it
		/// while holding the list lock.
		/// </summary>
		internal void
		UpdateFlags(ParamAssembly oPA)
		{
			m_bShow |= oPA.bShow;
			m_bShowPW |= oPA.bShowPW;
			m_bShowInt |= oPA.bShowInt;
			m_bShowPWInt |= oPA.bShowPWInt;
		}

#endregion
	}
}
