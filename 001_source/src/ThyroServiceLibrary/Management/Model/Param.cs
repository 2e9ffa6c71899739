/*
 * Stores a parameter's value, default and limits as UInt64 and sign-extends them according to the
 * type bits of its Property, so that signed values fill all 64 bits. It also keeps a changed flag:
 * ValueChanged sets it directly, AllChanged raises it only when the value really differs, and
 * ClearChanged resets it.
 */
using System;

using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Management.Model
{
    public class Param
    {
        private String m_strSymbol;

        private Property m_oProperty;

        private UInt64 m_ulDefault;
        private UInt64 m_ulMin;
        private UInt64 m_ulMax;
        private UInt64 m_ulValue;

        private Boolean m_bChanged;

        private Link m_oLink;

        public Byte ucParamID { get { return m_oLink.uc5ParamID; } }
        public String strSymbol { get { return m_strSymbol; } }

        public Property oProperty { get { return m_oProperty; } }

        public UInt64 ulDefault { get { return m_ulDefault; } }
        public UInt64 ulMin { get { return m_ulMin; } }
        public UInt64 ulMax { get { return m_ulMax; } }
        public UInt64 ulValue { get { return m_ulValue; } }

        public Boolean bChanged { get { return m_bChanged; } }

        public Link oLink { get { return new Link(m_oLink); } }

        public Param(InfoParam oInfo, Link oLinkParent)
        {
            m_strSymbol = oInfo.strSymbol;

            // Must be set before the CheckSigned calls below, because CheckSigned reads the type
            // from m_oProperty.
            m_oProperty = new Property(oInfo.ulProperty);

            m_ulDefault = CheckSigned(oInfo.ulDefault);
            m_ulMin = CheckSigned(oInfo.ulMin);
            m_ulMax = CheckSigned(oInfo.ulMax);
            m_ulValue = CheckSigned(oInfo.ulValue);

            m_bChanged = false;

            m_oLink = new Link(oLinkParent);
            m_oLink.uc5ParamID = oInfo.ucParamID;
        }

        /// <summary>
        /// The flag is always set to bChanged, even if the value is unchanged. Passing false
        /// updates the value without marking it.
        /// </summary>
        internal void ValueChanged(UInt64 ulValue, Boolean bChanged = true)
        {
            m_ulValue = CheckSigned(ulValue);
            m_bChanged = bChanged;
        }

        /// <summary>
        /// The parameter m_ulDefault hides the field of the same name, which is why the assignment
        /// uses this.
        /// </summary>
        internal void AllChanged(UInt64 ulValue, UInt64 ulMin, UInt64 ulMax, UInt64 m_ulDefault, UInt64 ulProperty)
        {
            UInt64 ulCheckValue;

            // The new property is installed first, so the new type governs the sign extension of
            // every value that follows.
            m_oProperty = new Property(ulProperty);

            this.m_ulDefault = CheckSigned(m_ulDefault);
            m_ulMin = CheckSigned(ulMin);
            m_ulMax = CheckSigned(ulMax);

            ulCheckValue = CheckSigned(ulValue);
            if (m_ulValue != ulCheckValue)
            {      //Vorher noch Wert setzen, damit nötiger Vergleich über die Property  funktioniert
                m_ulValue = ulCheckValue;
                // The flag is only ever raised here. A call with an unchanged value leaves it as
                // it was.
                m_bChanged = true;
            }
        }

        internal void ClearChanged()
        {
            m_bChanged = false;
        }

        /// <summary>
        /// Keeps only the low 8, 16 or 32 bits and sign-extends them. For example, S8 with 0xFF
        /// becomes 0xFFFFFFFFFFFFFFFF, S16 with 0x8000 becomes 0xFFFFFFFFFFFF8000, and all other
        /// types pass through unchanged.
        /// </summary>
        internal UInt64 CheckSigned(UInt64 ulValue)
        {
            switch (m_oProperty.oTyp)
            {
                case PropertyTyp.S8:
                    return (UInt64)(SByte)ulValue;

                case PropertyTyp.S16:
                    return (UInt64)(Int16)ulValue;

                case PropertyTyp.S32:
                    return (UInt64)(Int32)ulValue;
            }

            return ulValue;
        }
    }
}
