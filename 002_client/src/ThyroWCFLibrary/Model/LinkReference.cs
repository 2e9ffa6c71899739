using System;
using System.Collections.Generic;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Builds selectable trees of LinkReferencePart for a device, nested as sub-device, then param
    /// assembly, then param. One tree per link PropertyUnit is built up front, and the filtering
    /// below depends on m_oPropertyUnit.
    /// </summary>
    internal class LinkReference
    {
        private Device m_oDevice;
        private PropertyUnit m_oPropertyUnit = PropertyUnit.LINK_PUSH_P;

        private List<LinkReferencePart> m_listLinkReferencePart_P;
        private List<LinkReferencePart> m_listLinkReferencePart_P_AI;
        private List<LinkReferencePart> m_listLinkReferencePart_P_AVSEL;
        private List<LinkReferencePart> m_listLinkReferencePart_P_AVSEL_AI;
        private List<LinkReferencePart> m_listLinkReferencePart_AV;
        private List<LinkReferencePart> m_listLinkReferencePart_P_AV;
        private List<LinkReferencePart> m_listLinkReferencePart_Info;

        /// <summary>
        /// The helpers read m_oPropertyUnit rather than taking it as an argument, so each
        /// assignment must come before its GetStringLinkSD call. The field is left at LINK_INFO
        /// afterwards. A null device gives empty lists.
        /// </summary>
        public LinkReference(Device oDevice)
        {
            m_oDevice = oDevice;
            m_oPropertyUnit = PropertyUnit.LINK_PUSH_P;
            m_listLinkReferencePart_P = GetStringLinkSD();

            m_oPropertyUnit = PropertyUnit.LINK_PUSH_P_AI;
            m_listLinkReferencePart_P_AI = GetStringLinkSD();

            m_oPropertyUnit = PropertyUnit.LINK_PUSH_P_AVSEL;
            m_listLinkReferencePart_P_AVSEL = GetStringLinkSD();

            m_oPropertyUnit = PropertyUnit.LINK_PUSH_P_AVSEL_AI;
            m_listLinkReferencePart_P_AVSEL_AI = GetStringLinkSD();

            m_oPropertyUnit = PropertyUnit.LINK_PULL_AV;
            m_listLinkReferencePart_AV = GetStringLinkSD();

            m_oPropertyUnit = PropertyUnit.LINK_PULL_P_AV;
            m_listLinkReferencePart_P_AV = GetStringLinkSD();

            m_oPropertyUnit = PropertyUnit.LINK_INFO;
            m_listLinkReferencePart_Info = GetStringLinkSD();
        }

        /// <summary>
        /// Returns the cached list itself, so every caller shares it. LINK_PULL_P reuses the
        /// LINK_PUSH_P tree because GetStringLinkP applies the same filter to both and neither mode
        /// adds group entries. Units without a tree give null.
        /// </summary>
        public List<LinkReferencePart> GetLinkReference(PropertyUnit oPropertyUnit)
        {
            switch (oPropertyUnit)
            {
                case PropertyUnit.LINK_PUSH_P:
                     return m_listLinkReferencePart_P;
                case PropertyUnit.LINK_PUSH_P_AI:
                     return m_listLinkReferencePart_P_AI;
                case PropertyUnit.LINK_PUSH_P_AVSEL:
                     return m_listLinkReferencePart_P_AVSEL;
                case PropertyUnit.LINK_PUSH_P_AVSEL_AI:
                     return m_listLinkReferencePart_P_AVSEL_AI;
                case PropertyUnit.LINK_PULL_P:
                     return m_listLinkReferencePart_P;
                case PropertyUnit.LINK_PULL_AV:
                     return m_listLinkReferencePart_AV;
                case PropertyUnit.LINK_PULL_P_AV:
                     return m_listLinkReferencePart_P_AV;
                case PropertyUnit.LINK_INFO:
                     return m_listLinkReferencePart_Info;
                default:
                     return null;
            }
        }
        /// <summary>
        /// Builds a single chain for one link: one sub-device entry holding one param assembly
        /// entry holding at most one param entry. The value 255 marks a level as not set. The
        /// result is an empty list when uc1GroupSubDeviceID is 255, and the param assembly list
        /// stays empty when uc3GroupParamAssemblyID is 255.
        /// </summary>
        public List<LinkReferencePart> GetLinkReference(PropertyUnit oPropertyUnit, LinkShort oLinkShort, Device oDevice)
        {
            List<LinkReferencePart> listLinkReferencePart_ParamSet = new List<LinkReferencePart>();
            List<LinkReferencePart> listLinkReferencePart_ParamAssembly = new List<LinkReferencePart>();
            List<LinkReferencePart> listLinkReferencePart_SubDevice = new List<LinkReferencePart>();
            LinkShort oLinkShortWork;

            oLinkShortWork = new LinkShort(oLinkShort);
            if (oLinkShortWork.uc1GroupSubDeviceID != 255)
            {
                if (oLinkShortWork.uc3GroupParamAssemblyID != 255)
                {
                    if (oLinkShortWork.uc5ParamID != 255)
                    {
                        // The param entry is added before its ID is cleared. Clearing it
                        // afterwards makes the outer levels' links and resource strings describe
                        // only their own level.
                        listLinkReferencePart_ParamSet.Add(new LinkReferencePart(oLinkShortWork.GetResourceString() + "_Name", new Link(oLinkShortWork), null));
                        oLinkShortWork.uc5ParamID = 255;
                    }
                    // Instance 255 stands for the whole group, which is named by its "_GroupName"
                    // resource instead of a looked-up assembly.
                    if (oLinkShortWork.uc4ParamAssemblyInstance == 255)
                    {
                        listLinkReferencePart_ParamAssembly.Add(new LinkReferencePart(oLinkShortWork.GetResourceString() + "_GroupName", new Link(oLinkShortWork), listLinkReferencePart_ParamSet));
                    }
                    else
                    {
                        ParamAssembly oParamAssembly;

                        oParamAssembly = oDevice.GetParamAssembly(new Link(oLinkShortWork));
                        // If nothing is found under the given sub-device instance, the assembly is
                        // looked up again under instance 0.
                        if (oParamAssembly == null)
                        {
                            Link oLinkWork = new Link(oLinkShortWork);

                            oLinkWork.uc2SubDeviceInstance = 0;
                            oParamAssembly = oDevice.GetParamAssembly(oLinkWork);
                        }
                        // An unresolved assembly still gets an entry with empty text, so the chain
                        // keeps its shape.
                        if (oParamAssembly != null)
                            listLinkReferencePart_ParamAssembly.Add(new LinkReferencePart(oParamAssembly.strResourceName, new Link(oLinkShortWork), listLinkReferencePart_ParamSet));
                        else
                            listLinkReferencePart_ParamAssembly.Add(new LinkReferencePart("", new Link(oLinkShortWork), listLinkReferencePart_ParamSet));
                    }
                    // Both are cleared so the sub-device level below sees only sub-device fields.
                    oLinkShortWork.uc3GroupParamAssemblyID = 255;
                    oLinkShortWork.uc4ParamAssemblyInstance = 255;
                }
                if (oLinkShortWork.uc2SubDeviceInstance == 255)
                {
                    listLinkReferencePart_SubDevice.Add(new LinkReferencePart(oLinkShortWork.GetResourceString() + "_GroupName", new Link(oLinkShortWork), listLinkReferencePart_ParamAssembly));
                }
                else
                {
                    SubDevice oSubDevice;

                    oSubDevice = oDevice.GetSubDevice(new Link(oLinkShortWork));
                    if (oSubDevice != null)
                        listLinkReferencePart_SubDevice.Add(new LinkReferencePart(oSubDevice.strResourceName, new Link(oLinkShortWork), listLinkReferencePart_ParamAssembly));
                    else
                        listLinkReferencePart_SubDevice.Add(new LinkReferencePart("", new Link(oLinkShortWork), listLinkReferencePart_ParamAssembly));
                }
            }

            return listLinkReferencePart_SubDevice;
        }

        /// <summary>
        /// Adds one entry per sub-device that has at least one matching param assembly. Sub-devices
        /// with none are left out.
        /// </summary>
        private List<LinkReferencePart> GetStringLinkSD()
        {
            List<LinkReferencePart> listLinkReferencePart_SubDevice = new List<LinkReferencePart>();

            if (m_oDevice != null)
            {
                foreach (GroupSubDevice oGroupSubDevice in m_oDevice.listGroupSubDevice)
                {
                    List<LinkReferencePart> listLinkReferencePart_ParamAssembly;
                    Boolean bPush_AI;

                    // Reset for each group, so at most one group entry is inserted per group.
                    bPush_AI = m_oPropertyUnit == PropertyUnit.LINK_PUSH_P_AI || m_oPropertyUnit == PropertyUnit.LINK_PUSH_P_AVSEL_AI;

                    foreach (SubDevice oSubDevice in oGroupSubDevice.listSubDevice)
                    {
                        listLinkReferencePart_ParamAssembly = GetStringLinkPA(oSubDevice);
                        if (listLinkReferencePart_ParamAssembly != null && listLinkReferencePart_ParamAssembly.Count > 0)
                        {
                            // In the AI modes, a group with more than one sub-device gets an extra
                            // entry ahead of its first contributing sub-device. Its links, and
                            // those of the two levels copied below, carry uc2SubDeviceInstance 255
                            // to address every instance. Example: a group with sub-devices 0 and 1
                            // yields the group entry, then sub-device 0, then sub-device 1. If no
                            // sub-device contributes, no group entry appears.
                            if (bPush_AI && oGroupSubDevice.listSubDevice.Count > 1)
                            {
                                bPush_AI = false;

                                List<LinkReferencePart> listLinkReferencePart_GroupPA = new List<LinkReferencePart>();
                                foreach (LinkReferencePart oLinkReferencePart_GR in listLinkReferencePart_ParamAssembly)
                                {
                                    List<LinkReferencePart> listLinkReferencePart_PS = new List<LinkReferencePart>();
                                    foreach (LinkReferencePart oLinkReferencePart_PS in oLinkReferencePart_GR.m_listStringAndID)
                                    {
                                        // New Link objects are built so that the sub-device's own
                                        // entries keep their instance.
                                        Link oLinkPS = new Link(oLinkReferencePart_PS.m_oLink);

                                        oLinkPS.uc2SubDeviceInstance = 255;
                                        listLinkReferencePart_PS.Add(new LinkReferencePart(oLinkReferencePart_PS.m_strText, oLinkPS, null));
                                    }
                                    Link oLinkGP = new Link(oLinkReferencePart_GR.m_oLink);

                                    oLinkGP.uc2SubDeviceInstance = 255;
                                    listLinkReferencePart_GroupPA.Add(new LinkReferencePart(oLinkReferencePart_GR.m_strText, oLinkGP, listLinkReferencePart_PS));
                                }

                                Link oLinkA = new Link(oSubDevice.oLink);

                                oLinkA.uc2SubDeviceInstance = 255;
                                listLinkReferencePart_SubDevice.Add(new LinkReferencePart(oGroupSubDevice.strResourceName, oLinkA, listLinkReferencePart_GroupPA));
                            }
                            listLinkReferencePart_SubDevice.Add(new LinkReferencePart(oSubDevice.strResourceName, oSubDevice.oLink, listLinkReferencePart_ParamAssembly));
                        }
                    }
                }
            }

            return listLinkReferencePart_SubDevice;
        }
        /// <summary>
        /// Same pattern one level down. Param assemblies with no matching param are left out, and
        /// in the AI modes a group with several assemblies gets a leading entry with
        /// uc4ParamAssemblyInstance 255.
        /// </summary>
        private List<LinkReferencePart> GetStringLinkPA(SubDevice oSD)
        {
            List<LinkReferencePart> listLinkReferencePart_ParamAssembly = new List<LinkReferencePart>();

            if (oSD != null)
            {
                foreach (GroupParamAssembly oGroupParamAssembly in oSD.listGroupParamAssembly)
                {
                    List<LinkReferencePart> listLinkReferencePart_ParamSet;
                    Boolean bPush_AI;

                    bPush_AI = m_oPropertyUnit == PropertyUnit.LINK_PUSH_P_AI || m_oPropertyUnit == PropertyUnit.LINK_PUSH_P_AVSEL_AI;

                    foreach (ParamAssembly oParamAssembly in oGroupParamAssembly.listParamAssembly)
                    {
                        listLinkReferencePart_ParamSet = GetStringLinkP(oParamAssembly);
                        if (listLinkReferencePart_ParamSet != null && listLinkReferencePart_ParamSet.Count > 0)
                        {
                            if (bPush_AI && oGroupParamAssembly.listParamAssembly.Count > 1)
                            {
                                bPush_AI = false;

                                List<LinkReferencePart> listLinkReferencePart_GroupPS = new List<LinkReferencePart>();
                                foreach (LinkReferencePart oLinkReferencePart_PS in listLinkReferencePart_ParamSet)
                                {
                                    Link oLinkPS = new Link(oLinkReferencePart_PS.m_oLink);

                                    oLinkPS.uc4ParamAssemblyInstance = 255;
                                    listLinkReferencePart_GroupPS.Add(new LinkReferencePart(oLinkReferencePart_PS.m_strText, oLinkPS, null));
                                }
                                Link oLinkGPA = new Link(oParamAssembly.oLink);

                                oLinkGPA.uc4ParamAssemblyInstance = 255;
                                listLinkReferencePart_ParamAssembly.Add(new LinkReferencePart(oGroupParamAssembly.strResourceName, oLinkGPA, listLinkReferencePart_GroupPS));
                            }
                            listLinkReferencePart_ParamAssembly.Add(new LinkReferencePart(oParamAssembly.strResourceName, oParamAssembly.oLink, listLinkReferencePart_ParamSet));
                        }
                    }
                }
            }

            return listLinkReferencePart_ParamAssembly;
        }
        /// <summary>
        /// Collects the params of one assembly that suit the current link unit. Only properties
        /// whose oTyp is below 10 and whose unit is neither IP nor BITFIELD qualify. Password and
        /// internal properties are excluded in every mode except LINK_INFO. Units not listed in the
        /// switch add nothing.
        /// </summary>
        private List<LinkReferencePart> GetStringLinkP(ParamAssembly oPA)
        {
            List<LinkReferencePart> listLinkReferencePart_ParamSet = new List<LinkReferencePart>();

            if (oPA != null)
                foreach (Param oParam in oPA.listParam)
                {
                    Property oProperty;
                    oProperty = oParam.oProperty;
                    if ((byte)(oProperty.oTyp) < 10 && oProperty.oUnit != PropertyUnit.IP && oProperty.oUnit != PropertyUnit.BITFIELD)
                        switch (m_oPropertyUnit)
                        {
                            // Parameter links only; actual values are excluded.
                            case PropertyUnit.LINK_PUSH_P:
                            case PropertyUnit.LINK_PUSH_P_AI:
                            case PropertyUnit.LINK_PULL_P:
                                if (oProperty.bActualValue || oProperty.bPassword || oProperty.bInternal)
                                    break;
                                listLinkReferencePart_ParamSet.Add(new LinkReferencePart(oParam.strResourceName, oParam.oLink, null));
                                break;
                            // As above, except that actual values flagged bPush_AVSel are allowed.
                            case PropertyUnit.LINK_PUSH_P_AVSEL:
                            case PropertyUnit.LINK_PUSH_P_AVSEL_AI:
                                if ((oProperty.bActualValue && !oProperty.bPush_AVSel) || oProperty.bPassword || oProperty.bInternal)
                                    break;
                                listLinkReferencePart_ParamSet.Add(new LinkReferencePart(oParam.strResourceName, oParam.oLink, null));
                                break;
                            // Actual values only.
                            case PropertyUnit.LINK_PULL_AV:
                                if (!oProperty.bActualValue || oProperty.bPassword || oProperty.bInternal)
                                    break;
                                listLinkReferencePart_ParamSet.Add(new LinkReferencePart(oParam.strResourceName, oParam.oLink, null));
                                break;
                            // Parameters and actual values both.
                            case PropertyUnit.LINK_PULL_P_AV:
                                if (oProperty.bPassword || oProperty.bInternal)
                                    break;
                                listLinkReferencePart_ParamSet.Add(new LinkReferencePart(oParam.strResourceName, oParam.oLink, null));
                                break;
                            // No filter beyond the type and unit check.
                            case PropertyUnit.LINK_INFO:
                                listLinkReferencePart_ParamSet.Add(new LinkReferencePart(oParam.strResourceName, oParam.oLink, null));
                                break;
                        }
                }

            return listLinkReferencePart_ParamSet;
        }
    }
}
