using System;
using System.Linq;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Eigenschaft
    /// 22      bRead_Only_In_File
    /// 21      bAV_Not_In_LBA
    /// 20      bPush_AVSel
    /// 18..13  PropertyUnit
    /// 12..8   PropertyTyp
    /// 7..0    flags
    /// </summary>
    [Serializable()]
    public class Property
    {
        #region Declaration
        /// <summary>
        /// Packed word set only in the constructor. Every property below derives from it on each
        /// read.
        /// </summary>
        private UInt64 m_ulProperty;
        #endregion // Declaration

        #region Properties
        /// <summary>
        /// UInt64 - Value
        /// </summary>
        public UInt64 ulProperty
        {
            get { return this.m_ulProperty; }
        }

        /// <summary>
        /// Ausnahme is set - Cast initiates an exception
        /// </summary>
        public Boolean bException
        {
            get { return ((this.m_ulProperty & Bit.BO00) != 0); }
        }

        /// <summary>
        /// Parameter is valid to display on Ethernet
        /// </summary>
        public Boolean bDisplayEth
        {
            get { return ((this.m_ulProperty & Bit.BO01) != 0); }
        }

        /// <summary>
        /// Parameter is valid to display on LCD
        /// </summary>
        public Boolean bDisplayLCD
        {
            get { return ((this.m_ulProperty & Bit.BO02) != 0); }
        }

        /// <summary>
        /// Parameter is valid to write to Unit
        /// </summary>
        public Boolean bCanWrite
        {
            get { return ((this.m_ulProperty & Bit.BO03) != 0); }
        }

        /// <summary>
        /// Parameter is a actual value - run monitor (in PC-SW start with Q)
        /// </summary>
        public Boolean bActualValue
        {
            get { return ((this.m_ulProperty & Bit.BO04) != 0); }
        }

        /// <summary>
        /// Parameter is a internal value - it cannot display or (not) set from Ethernet 
        /// </summary>
        public Boolean bInternal
        {
            get { return ((this.m_ulProperty & Bit.BO05) != 0); }
        }

        /// <summary>
        /// Parameter is a password
        /// </summary>
        public Boolean bPassword
        {
            get { return ((this.m_ulProperty & Bit.BO06) != 0); }
        }
        /// <summary>
        /// Parameter is not read from the device
        /// </summary>
        public Boolean bNotFromDevice
        {
            get { return ((this.m_ulProperty & Bit.BO07) != 0); }
        }

        /// <summary>
        /// Type of the Limit
        /// </summary>
        public PropertyTyp oTyp
        {
            // Bits 12..8, five bits. Example: 0x2A0B >> 8 = 0x2A, and 0x2A & 0x1F = 0x0A, so the
            // type value is 10.
            get { return (PropertyTyp)((m_ulProperty >> 8) & 0x1F); }
        }

        /// <summary>
        /// Unit of Limit
        /// </summary>
        public PropertyUnit oUnit
        {
            // Bits 18..13, six bits. Example: 0x2A0B >> 13 = 1, and 1 & 0x3F = 1, so the unit
            // value is 1. No getter here reads bit 19 or any bit above 22.
            get { return (PropertyUnit)((m_ulProperty >> 13) & 0x3F); }
        }

        public Boolean bPush_AVSel
        {
            get { return ((this.m_ulProperty & Bit.BO20) != 0); }
        }

        public Boolean bAV_Not_In_LBA
        {
            get { return ((this.m_ulProperty & Bit.BO21) != 0); }
        }

        public Boolean bRead_Only_In_File
        {
            get { return ((this.m_ulProperty & Bit.BO22) != 0); }
        }
        #endregion // Properties

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="ulProperty">Property</param>
        public Property(UInt64 ulProperty)
        {
            m_ulProperty = ulProperty;
        }
        #endregion // constructor

        #region Methodes
        /// <summary>
        /// get Enum is a member with flag SpecialPropertyUnit of the Enum-class PropertyUnit
        /// </summary>
        /// <returns></returns>
        public bool IsPropertyUnitInSpecialGroup()
        {
            return IsPropertyUnitInSpecialGroup(this.oUnit);
        }

        /// <summary>
        /// get Enum is a member with flag SpecialPropertyUnit of the Enum-class PropertyUnit
        /// </summary>
        /// <returns></returns>
        public bool IsPropertyUnitInSpecialGroup(PropertyUnit myPropertyUnit)
        {
            // Matches by member name, not by number: the unit counts as special when
            // SpecialPropertyUnit has a member spelled the same. A unit value with no PropertyUnit
            // name becomes a digit string and never matches.
            if (Enum.IsDefined(typeof(SpecialPropertyUnit), myPropertyUnit.ToString()))
                return true;

            return false;
        }

        /// <summary>
        /// get the type to cast to for this.oTyp
        /// </summary>
        /// <returns>type to cast to</returns>
        public Type GetCastingTypeOfPropertyType()
        {
            // oTyp can hold 0..31 from its five bits. Values not named in the switch fall through
            // to string.
            return this.GetCastingTypeOfPropertyType(this.oTyp);
        }

        /// <summary>
        /// get the type to cast to for the given property type
        /// </summary>
        /// <param name="myType">property type</param>
        /// <returns>type to cast to</returns>
        public Type GetCastingTypeOfPropertyType(PropertyTyp myType)
        {
            switch (myType)
            {
                case PropertyTyp.U8:
                    {
                        return typeof(Byte);
                    }

                case PropertyTyp.U16:
                    {
                        return typeof(UInt16);
                    }
                case PropertyTyp.U32:
                    {
                        return typeof(UInt32);
                    }
                case PropertyTyp.U64:
                    {
                        return typeof(UInt64);
                    }
                case PropertyTyp.S8:
                    {
                        return typeof(SByte);
                    }
                case PropertyTyp.S16:
                    {
                        return typeof(Int16);
                    }
                case PropertyTyp.S32:
                    {
                        return typeof(Int32);
                    }
                case PropertyTyp.S64:
                    {
                        return typeof(Int64);
                    }
                case PropertyTyp.F32:
                    {
                        return typeof(float);
                    }
                case PropertyTyp.F64:
                    {
                        return typeof(double);
                    }
                case PropertyTyp.LINK_SHORT:
                    {
                        return typeof(LinkShort);
                    }
                case PropertyTyp.LINK:
                    {
                        return typeof(Link);
                    }
                // All three character-fragment types map to char[].
                case PropertyTyp.CHAR_START:
                case PropertyTyp.CHAR_MIDDLE:
                case PropertyTyp.CHAR_END:
                    {
                        return typeof(char[]);
                    }
                // Any other type is treated as string, including raw values with no named member.
                default:
                    return typeof(string);
            }
        }
        #endregion // Methodes
    }
}
