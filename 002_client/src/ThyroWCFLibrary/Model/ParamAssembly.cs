/*
 * Holds the client-side parameters of one parameter assembly, kept sorted by ID, together with
 * four visibility flags for the combinations of password and internal access. A new parameter is
 * inserted in ID order, and CHAR string parts are chained to their neighbours; an existing ID is
 * updated in place instead. AddParam only ever raises the flags, while UpdateAllFlags recomputes
 * them from scratch. All list work happens under a lock on the list.
 */
using System;
using System.Collections.Generic;
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
	[Serializable]
	public class ParamAssembly
	{
		#region Member

		private string						m_strInstanceName;
		private List<Param>					m_listParam;

		private Link							m_oLink;

		private bool							m_bShow;
		private bool							m_bShowInt;
		private bool							m_bShowPW;
		private bool							m_bShowPWInt;

		/// <summary>
		/// Not serialized, so a deserialized copy has a null parent.
		/// </summary>
		[NonSerialized]
		private GroupParamAssembly			m_oParentGPA;

		#endregion

		#region Properties

		public byte ucInstance
		{
			get { return m_oLink.uc4ParamAssemblyInstance; }
		}

		public string strInstanceName
		{
			get { return m_strInstanceName; }
		}

		public List<Param> listParam
		{
			get
			{
				List<Param> listRetVal = new List<Param>();
				lock (m_listParam)
				{
					foreach (Param oParam in m_listParam)
					{
						listRetVal.Add(oParam);
					}
				}
				return listRetVal;
			}
		}

		public Link oLink
		{
			get { return new Link(m_oLink); }
		}

		public string strResourceName
		{
			get
			{
				Helper.StringToResource(m_strInstanceName);
				return oLink.GetResourceString() + "x" + ucInstance + "_InstanceName";
			}
		}

		public GroupParamAssembly oParentGPA { get { return m_oParentGPA; } }

		internal bool bShow { get { return m_bShow; } }
		internal bool bShowPW { get { return m_bShowPW; } }
		internal bool bShowInt { get { return m_bShowInt; } }
		internal bool bShowPWInt { get { return m_bShowPWInt; } }

		#endregion

		public
		ParamAssembly(InfoParamAssembly oInfo, GroupParamAssembly oParentGPA)
		{
			m_oParentGPA = oParentGPA;
			m_strInstanceName = oInfo.strInstanceName;
			m_listParam = new List<Param>();

			// Starts from the parent's link, adds the assembly instance and sets the parameter ID
			// to 255, which marks it as not set.
			m_oLink = m_oParentGPA.oLink;
			m_oLink.uc4ParamAssemblyInstance = oInfo.ucInstance;
			m_oLink.uc5ParamID = 255;
		}

		public Param
		GetParam(Link oLink)
		{
			Param oRetVal;

			lock (m_listParam)
			{
				oRetVal = m_listParam.Find(e => e.ucParamID == oLink.uc5ParamID);
			}
			return oRetVal;
		}

#region Internal
		/// <summary>
		/// Adds the parameter in the order of its ID, or changes all of it when it exists.
		/// The parts of a CHAR string are linked to their neighbours.
		/// </summary>
		internal void
		AddParam(InfoParam oInfo)
		{
			lock (m_listParam)
			{
				Param oParam = m_listParam.Find(e => e.ucParamID == oInfo.ucParamID);
				if (oParam != null)
				{
					// An existing ID is updated in place and returns early, so sorting, chaining
					// and flag updates are not redone for it.
					oParam.AllChanged(oInfo);
					return;
				}
				m_listParam.Add(new Param(oInfo, this));
				m_listParam.Sort
					(delegate(Param x, Param y)
					{
						return (x.ucParamID.CompareTo(y.ucParamID));
					}
				);
				// Each CHAR_MIDDLE or CHAR_END part is linked to the parameter just before it in
				// ID order. With IDs 10, 11 (middle) and 12 (end), 11 links back to 10 and 12 back
				// to 11. The chain is rebuilt over the whole list on every insert.
				for (int i = 1; i < m_listParam.Count; i++)
				{
					PropertyTyp oTyp = m_listParam[i].oProperty.oTyp;
					if ((oTyp == PropertyTyp.CHAR_MIDDLE) || (oTyp == PropertyTyp.CHAR_END))
					{
						m_listParam[i].SetPreviousParam(m_listParam[i - 1]);
						m_listParam[i - 1].SetNextParam(m_listParam[i]);
					}
				}
				// Only the new parameter can raise flags here; a flag set earlier is never
				// lowered.
				UpdateFlags(m_listParam.Find(e => e.ucParamID == oInfo.ucParamID));
			}
		}

		internal void
		ClearChanged(Link oLink)
		{
			lock (m_listParam)
			{
				foreach (Param oParam in m_listParam)
				{
					if ((oLink.uc5ParamID == 0xFF) || (oLink.uc5ParamID == oParam.ucParamID))
						oParam.SetChanged(false);
				}
			}
		}

		internal void
		UpdateAllFlags()
		{
			lock (m_listParam)
			{
				// All four flags are cleared first, so parameters that no longer qualify stop
				// marking the assembly as shown.
				m_bShow = false;
				m_bShowPW = false;
				m_bShowInt = false;
				m_bShowPWInt = false;
				foreach (Param oParam in m_listParam)
				{
					oParam.UpdateFlags();
					UpdateFlags(oParam);
				}
			}
		}

		/// <summary>
		/// A shown parameter (no CHAR continuation, no actual value) makes the assembly shown for its access rights
		/// </summary>
		private void
		UpdateFlags(Param oParam)
		{
			Property oProperty = oParam.oProperty;
			if ((oProperty.oTyp == PropertyTyp.CHAR_MIDDLE) || (oProperty.oTyp == PropertyTyp.CHAR_END) || oProperty.bActualValue)
			{
				return;
			}
			// Each qualifying parameter raises exactly one flag; for example, a password parameter
			// that is not internal raises only ShowPW.
			m_bShow |= !oProperty.bPassword && !oProperty.bInternal;
			m_bShowPW |= oProperty.bPassword && !oProperty.bInternal;
			m_bShowInt |= !oProperty.bPassword && oProperty.bInternal;
			m_bShowPWInt |= oProperty.bPassword && oProperty.bInternal;
		}

#endregion
	}
}
