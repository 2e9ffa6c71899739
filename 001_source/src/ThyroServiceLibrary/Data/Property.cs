using System;

namespace ThyroServiceLibrary.Data
{
    /// <summary>
    /// Read-only view of a 64-bit property word. Bits 0-7 are flags, bits 8-12 the type, bits 13-18
    /// the unit and bits 20-22 the "Append" flags.
    /// </summary>
    public class Property
    {
        private UInt64 m_ulProperty;

        public UInt64 ulProperty { get { return m_ulProperty; } }

        public bool bException { get { return (m_ulProperty & 0x01UL) != 0; } }      //Ist bei 'Exception' != 0

        public bool bDisplayEth { get { return (m_ulProperty & 0x02UL) != 0; } } //Ist bei 'Eth' != 0
        public bool bDisplayLCD { get { return (m_ulProperty & 0x04UL) != 0; } } //Ist bei 'LCD' != 0

        public bool bCanWrite { get { return (m_ulProperty & 0x08UL) != 0; } }      //Ist bei 'Writing/Reading' != 0
        public bool bActualValue { get { return (m_ulProperty & 0x10UL) != 0; } }         //Ist bei 'ActualValue' != 0
        public bool bInternal { get { return (m_ulProperty & 0x20UL) != 0; } }                    //Ist bei 'Internal' != 0
        public bool bPassword { get { return (m_ulProperty & 0x40UL) != 0; } }                    //Ist bei 'Password' != 0
        public bool bNotFromDevice { get { return (m_ulProperty & 0x80UL) != 0; } }              //Ist bei 'NotFromDevive' != 0

        /// <summary>
        /// Five bits give types 0..31. For example, 0x0300 &gt;&gt; 8 = 3 gives type 3.
        /// </summary>
        public PropertyTyp oTyp { get { return (PropertyTyp)((byte)(m_ulProperty >> 8) & 0x1F); } }             //Für Zugriffe auf Param

        /// <summary>
        /// Six bits give units 0..63. For example, 0x4000 &gt;&gt; 13 = 2 gives unit 2. Bits 19 and
        /// above are dropped by the mask.
        /// </summary>
        public PropertyUnit oUnit { get { return (PropertyUnit)((byte)(m_ulProperty >> 13) & 0x3F); } }

        //Datumteil "Append"
        public bool bPush_AVSel { get { return (m_ulProperty & 0x100000UL) != 0; } }
        public bool bAV_Not_In_LBA { get { return (m_ulProperty & 0x200000UL) != 0; } }           //Anlagevariable wird in LBA nicht angezeigt

        public bool bRead_Only_In_File { get { return (m_ulProperty & 0x400000UL) != 0; } }     //darf beim Hochladen in Komponente nicht geändert werden

        public Property(UInt64 ulProperty)
        {
            m_ulProperty = ulProperty;
        }
    }
}
