/*
 * Represents one device parameter as raw 64-bit default, minimum, maximum and current values,
 * together with a Property (type and unit) and a Link that addresses it. GetObject turns raw
 * values into typed objects such as DateTime, IPAddress, PhysicalAddress, char arrays, floats or
 * sign-correct integers. The string converters turn those objects into display text and parse text
 * back into the same kinds of objects. Params are chained through previous and next references.
 * The next links assemble values that span several Params (CHAR_START/MIDDLE/END, and MAC split
 * over two). The previous links carry changed flags and events back toward the start of the chain.
 * Visibility depends on property flags and the global access rights in AllData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Net;
using System.Net.NetworkInformation;
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// The parent assembly and both event delegates are marked NonSerialized, so a serialized copy
    /// carries neither its owner nor any subscribers.
    /// </summary>
    [Serializable]
    public class Param
    {
        #region Interne Variablen
        private string m_strSymbol;

        /// <summary>
        /// Decoded from the raw property word; its oTyp and oUnit drive every conversion switch in
        /// this class.
        /// </summary>
        private Property m_oProperty;

        /// <summary>
        /// All four raw values pass through CheckSigned before they are stored, so S8/S16/S32
        /// values are kept sign-extended to 64 bits.
        /// </summary>
        private UInt64 m_ulDefault;
        private UInt64 m_ulMin;
        private UInt64 m_ulMax;
        private UInt64 m_ulValue;

        /// <summary>
        /// SetChanged forces this to false for actual-value parameters that are not internal.
        /// </summary>
        private Boolean m_bChanged;

        /// <summary>
        /// Copy of the parent's link with this parameter's ID filled in. The public oLink getter
        /// hands out further copies.
        /// </summary>
        private Link m_oLink;

        [NonSerialized]
        private ParamAssembly m_oParentPA;

        /// <summary>
        /// UpdateFlags clears this for CHAR_MIDDLE and CHAR_END, so only the first part of a
        /// multi-part value is shown.
        /// </summary>
        private bool m_bShow;

        /// <summary>
        /// Neighbours in the parameter chain, set by SetPreviousParam and SetNextParam. Previous
        /// carries flags and events backward; next is followed to assemble multi-part values.
        /// </summary>
        private Param m_oPreviousParam = null;
        private Param m_oNextParam = null;

        [NonSerialized]
        private EventHandler ParamValueChangedHandler;
        [NonSerialized]
        private EventHandler ParamAllChangedHandler;
        #endregion
        #region Events
        /// <summary>
        /// Custom accessors add and remove subscribers without a lock. They build the new delegate
        /// from a snapshot and retry until no other thread has replaced the field in between.
        /// </summary>
        public event EventHandler ParamValueChanged
        {
            add
            {
                EventHandler handler = ParamValueChangedHandler;
                EventHandler newHandler;
                do
                {
                    newHandler = handler;
                    EventHandler tempHandler = (EventHandler)Delegate.Combine(newHandler, value);
                    // CompareExchange returns the value it found. That equals the snapshot only
                    // when the swap happened; otherwise the loop repeats with the newer delegate.
                    handler = Interlocked.CompareExchange(ref ParamValueChangedHandler, tempHandler, newHandler);
                } while (handler != newHandler);
            }
            remove
            {
                EventHandler handler = ParamValueChangedHandler;
                EventHandler newHandler;
                do
                {
                    newHandler = handler;
                    EventHandler tempHandler = (EventHandler)Delegate.Remove(newHandler, value);
                    handler = Interlocked.CompareExchange(ref ParamValueChangedHandler, tempHandler, newHandler);
                } while (handler != newHandler);
            }
        }
        /// <summary>
        /// Same lock-free add and remove pattern as ParamValueChanged, for the event that reports a
        /// full refresh of property, limits and value.
        /// </summary>
        public event EventHandler ParamAllChanged
        {
            add
            {
                EventHandler handler = ParamAllChangedHandler;
                EventHandler newHandler;
                do
                {
                    newHandler = handler;
                    EventHandler tempHandler = (EventHandler)Delegate.Combine(newHandler, value);
                    handler = Interlocked.CompareExchange(ref ParamAllChangedHandler, tempHandler, newHandler);
                } while (handler != newHandler);
            }
            remove
            {
                EventHandler handler = ParamAllChangedHandler;
                EventHandler newHandler;
                do
                {
                    newHandler = handler;
                    EventHandler tempHandler = (EventHandler)Delegate.Remove(newHandler, value);
                    handler = Interlocked.CompareExchange(ref ParamAllChangedHandler, tempHandler, newHandler);
                } while (handler != newHandler);
            }
        }
        #endregion
        #region Funktionen
        /// <summary>
        /// Funktion um den Parameter in einen Anzeigewert umzuwandeln mit Parameter
        /// </summary>
        /// <param name="myValueObject">Übergebener zu wandelnder Wert</param>
        /// <param name="doRounding">Rundung vom Tool</param>
        /// <returns></returns>
        public string ValueToStringConverter(object myValueObject, bool doRounding = true)
        {
            // A null argument yields null here, unlike the parameterless overload, which formats
            // the current value.
            if (myValueObject == null)
            {
                return null;
            }
            else
            {
                return GenericValueToStringConverter(myValueObject, doRounding);
            }
        }
        /// <summary>
        /// Funktion um den Parameter in einen Anzeigewert umzuwandeln ohne Parameter
        /// </summary>
        /// <returns></returns>
        public string ValueToStringConverter(bool doRounding = true)
        {
            // Passing null tells the shared converter to format the current value from GetValue.
            return GenericValueToStringConverter(null, doRounding);
        }
        /// <summary>
        /// Funktion um den Parameter in einen Anzeigewert umzuwandeln
        /// </summary>
        /// <param name="myNewValueObject"></param>
        /// <param name="doRounding"></param>
        private string GenericValueToStringConverter(object myNewValueObject, bool doRounding)
        {
            // The object must be of the kind GetObject produces for this property: DateTime for
            // TIME_UTC, PhysicalAddress for MAC, IPAddress for IP, char[] for char types. A
            // mismatched type throws at the cast. If GetValue returns null, the result is null.
            object myUsedObject;
            if (myNewValueObject == null)
            {
                myUsedObject = GetValue();
            }
            else
            {
                myUsedObject = myNewValueObject;
            }
            if(myUsedObject != null)
            {
                switch (m_oProperty.oUnit)
                {
                    case PropertyUnit.TIME_UTC:
                        // Uses the current culture's default date and time format.
                        string myTimeString = Convert.ToString((DateTime)myUsedObject);
                        return myTimeString;
                    case PropertyUnit.MAC:
                        string myMacString = "";
                        // Each byte becomes two upper-case hex digits with hyphens between them,
                        // so bytes 00 1A 2B give "00-1A-2B".
                        byte[] ucTemp = ((PhysicalAddress)myUsedObject).GetAddressBytes();

                        for (int i = 0; i < ucTemp.Length; i++)
                        {
                            myMacString += ucTemp[i].ToString("X2");
                            if (i != ucTemp.Length - 1)
                                myMacString += "-";
                        }

                        return myMacString;
                    case PropertyUnit.IP:
                        string myIPAdressString = ((IPAddress)myUsedObject).ToString();

                        return myIPAdressString;
                    case PropertyUnit.STRING:
                        {
                            // Char-typed strings are cut at the first NUL, so characters
                            // 'A','B','\0','\0' give "AB".
                            if (m_oProperty.oTyp == PropertyTyp.CHAR_START ||
                                m_oProperty.oTyp == PropertyTyp.CHAR_MIDDLE ||
                                m_oProperty.oTyp == PropertyTyp.CHAR_END)
                            {
                                string myStringValue = new string((char[])myUsedObject);
                                if (myStringValue.Contains('\0'))
                                {
                                    myStringValue = myStringValue.Remove(myStringValue.IndexOf('\0'));
                                }

                                return myStringValue;
                            }
                            else
                            {
                                return myUsedObject.ToString();
                            }
                        }
                    default:
                        {
                            // Other units are formatted by the runtime type of the value. Float
                            // and double get special text for NaN and the infinities, plus
                            // optional rounding.
                            TypeCode myType = Type.GetTypeCode(myUsedObject.GetType());
                            switch (myType)
                            {
                                case TypeCode.Single:
                                    float myToConvertFloat = (float)myUsedObject;

                                    if (Single.IsNaN(myToConvertFloat))
                                        return "---";
                                    if (Single.IsNegativeInfinity(myToConvertFloat))
                                        return "-∞";
                                    if (Single.IsPositiveInfinity(myToConvertFloat))
                                        return "+∞";
                                    if (doRounding)
                                    {
                                        String sResultString;
                                        // Convert.ToDecimal throws for magnitudes beyond the
                                        // decimal range (about 7.9e28); that case is shown as
                                        // "error".
                                        try
                                        {
                                            sResultString = GetRoundedString(Convert.ToDecimal(myToConvertFloat));
                                        }
                                        catch
                                        {
                                            sResultString = "error";
                                        }
                                        return sResultString;
                                    }
                                    else
                                    {
                                        // Without rounding, the default ToString of the current
                                        // culture is used.
                                        return myToConvertFloat.ToString();
                                    }

                                case TypeCode.Double:
                                    double myToConvertDouble = (double)myUsedObject;

                                    if (Double.IsNaN(myToConvertDouble))
                                        return "---";
                                    if (Double.IsNegativeInfinity(myToConvertDouble))
                                        return "-∞";
                                    if (Double.IsPositiveInfinity(myToConvertDouble))
                                        return "+∞";
                                    if (doRounding)
                                    {
                                        String sResultString;
                                        try
                                        {
                                            sResultString = GetRoundedString(Convert.ToDecimal(myToConvertDouble));
                                        }
                                        catch
                                        {
                                            sResultString = "error";
                                        }
                                        return sResultString;
                                    }
                                    else
                                    {
                                        return myToConvertDouble.ToString();
                                    }

                                default:
                                    {
                                        return myUsedObject.ToString();
                                    }
                            }
                        }
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Ohm values keep three decimals and all others two. Midpoints round away from zero on the
        /// exact decimal, so 2.345 gives "2.35" and 1.0005 ohm gives "1.001".
        /// </summary>
        private string GetRoundedString(decimal dValue)
        {
            string sResult;
            switch (m_oProperty.oUnit)
            {
                case PropertyUnit.RESISTANCE_OHM:
                    sResult = String.Format("{0:F3}", Math.Round(dValue, 3, MidpointRounding.AwayFromZero));
                    break;
                default:
                    sResult = String.Format("{0:F2}", Math.Round(dValue, 2, MidpointRounding.AwayFromZero));
                    break;
            }
            return sResult;
        }
        /// <summary>
        /// Wandelt einen Anzeige String in einen Wert um
        /// </summary>
        /// <param name="myValueString">Zu wandelnder String</param>
        /// <param name="MinMaxValidation">Wert gegen Minimum und Maximum prüfen</param>
        /// <returns></returns>
        public Object StringToValueConverter(String myValueString, bool MinMaxValidation)
        {
            // Returns an object of the same kind GetObject produces for this property, or null
            // when parsing fails, the value is outside the inclusive minimum and maximum, or the
            // type has no parser here. Numbers are parsed with the current culture.
            switch (m_oProperty.oUnit)
            {
                case PropertyUnit.TIME_UTC:
                    try
                    {
                        return Convert.ToDateTime(myValueString);
                    }
                    catch
                    {
                        return null;
                    }
                // Percent parameters are parsed as a float percentage and compared with GetMin and
                // GetMax, which are also percentages for this unit. The result is the percentage,
                // not the raw 15-bit value.
                case PropertyUnit.BITS15_PERCENT:
                    switch (m_oProperty.oTyp)
                    {
                        case PropertyTyp.U8:
                        case PropertyTyp.U16:
                        case PropertyTyp.U32:
                        case PropertyTyp.U64:
                        case PropertyTyp.S8:
                        case PropertyTyp.S16:
                        case PropertyTyp.S32:
                        case PropertyTyp.S64:
                        case PropertyTyp.F32:
                            try
                            {
                                if (MinMaxValidation)
                                {
                                    float myNumberToCheck = float.Parse(myValueString);
                                    if ((myNumberToCheck >= Convert.ToSingle(GetMin())) && (myNumberToCheck <= Convert.ToSingle(GetMax())))
                                        return myNumberToCheck;
                                    else
                                        return null;
                                }
                                else
                                {
                                    return float.Parse(myValueString);
                                }
                            }
                            catch
                            {
                                return null;
                            }
                    }
                    // Types without a percent parser leave the switch and end with null.
                    break;
                case PropertyUnit.MAC:
                    try
                    {
                        return PhysicalAddress.Parse(myValueString);
                    }
                    catch
                    {
                        return null;
                    }
                // Text is returned as a char array; its length is not checked against the width of
                // the char chain here.
                case PropertyUnit.STRING:
                    return myValueString.ToCharArray();
                case PropertyUnit.IP:
                    try
                    {
                        return IPAddress.Parse(myValueString);
                    }
                    catch
                    {
                        return null;
                    }
                // All other units are parsed by storage type. F64, link and char types have no
                // parser and fall through to null.
                default:
                    switch(m_oProperty.oTyp)
                    {
                        case PropertyTyp.F64:
                        case PropertyTyp.LINK_SHORT:
                        case PropertyTyp.LINK:
                        case PropertyTyp.CHAR_START:
                        case PropertyTyp.CHAR_MIDDLE:
                        case PropertyTyp.CHAR_END:
                            break;
                        case PropertyTyp.U8:
                        case PropertyTyp.U16:
                        case PropertyTyp.U32:
                        case PropertyTyp.U64:
                            // Parse errors, overflow and failed casts of the boxed limits are all
                            // caught and give null.
                            try
                            {
                                if (MinMaxValidation)
                                {
                                    ulong myNumberToCheck = ulong.Parse(myValueString);
                                    // GetMin and GetMax return boxed values, so these casts unbox
                                    // them. For unsigned types GetObject boxes a ulong.
                                    if ((myNumberToCheck >= (ulong)GetMin()) && (myNumberToCheck <= (ulong)GetMax()))
                                        return myNumberToCheck;
                                    else
                                        return null;
                                }
                                else
                                {
                                    return ulong.Parse(myValueString);
                                }
                            }
                            catch
                            {
                                return null;
                            }
                        case PropertyTyp.S8:
                        case PropertyTyp.S16:
                        case PropertyTyp.S32:
                        case PropertyTyp.S64:
                            try
                            {
                                if (MinMaxValidation)
                                {
                                    // For signed types GetObject boxes an Int64, which this
                                    // unboxing cast expects.
                                    long myNumberToCheck = long.Parse(myValueString);
                                    if ((myNumberToCheck >= (long)GetMin()) && (myNumberToCheck <= (long)GetMax()))
                                        return myNumberToCheck;
                                    else
                                        return null;
                                }
                                else
                                {
                                    return long.Parse(myValueString);
                                }
                            }
                            catch
                            {
                                return null;
                            }
                        case PropertyTyp.F32:
                            try
                            {
                                if (MinMaxValidation)
                                {
                                    float myNumberToCheck = float.Parse(myValueString);
                                    if ((myNumberToCheck >= (float)GetMin()) && (myNumberToCheck <= (float)GetMax()))
                                        return myNumberToCheck;
                                    else
                                        return null;
                                }
                                else
                                {
                                    return float.Parse(myValueString);
                                }
                            }
                            catch
                            {
                                return null;
                            }
                    }
                    break;
            }
            return null;
        }
        #endregion
        #region Getter
        /// <summary>
        /// ParamID des Parameters
        /// </summary>
        public byte ucParamID
        {
            get
            {
                // The ID comes from the internal link, which the constructors fill from InfoParam.
                return m_oLink.uc5ParamID;
            }
        }
        /// <summary>
        /// Symbol des Parameter um das Ressource String zu generieren
        /// </summary>
        public String strSymbol
        {
            get
            {
                return m_strSymbol;
            }
        }
        /// <summary>
        /// Eigenschaft des Parameter
        /// </summary>
        public Property oProperty
        {
            get
            {
                return m_oProperty;
            }
        }
        /// <summary>
        /// Defaultwert
        /// </summary>
        public ulong ulDefault
        {
            get
            {
                return m_ulDefault;
            }
        }
        /// <summary>
        /// Minimale Wert
        /// </summary>
        public ulong ulMin
        {
            get
            {
                return m_ulMin;
            }
        }
        /// <summary>
        /// Maximale Wert
        /// </summary>
        public ulong ulMax
        {
            get
            {
                return m_ulMax;
            }
        }
        /// <summary>
        /// Aktueler Wert
        /// </summary>
        public ulong ulValue
        {
            get
            {
                return m_ulValue;
            }
        }
        /// <summary>
        /// Flag ob sich der Wert seit der letzen Lesung geändert hat.
        /// </summary>
        public bool bChanged
        {
            get
            {
                return m_bChanged;
            }
        }
        /// <summary>
        /// Linkinformation
        /// </summary>
        public Link oLink
        {
            get
            {
                // Returns a new Link on every call, so callers cannot change the internal link
                // through it.
                return new Link (m_oLink);
            }
        }
        internal bool bShow
        {
            get
            {
                return m_bShow;
            }
        }
        /// <summary>
        /// Ressource String
        /// </summary>
        public string strResourceName
        {
            get
            {
                // The resource key is the link's resource string plus "_Name". The same base is
                // used for the tooltip and option keys.
                return oLink.GetResourceString() +"_Name";
            }
        }
        /// <summary>
        /// Ressource ToolTip
        /// </summary>
        public string strResourceToolTip
        {
            get
            {
                return oLink.GetResourceString() + "_ToolTip";
            }
        }
        /// <summary>
        /// Ressource Options
        /// </summary>
        public string[] strResourceOptions
        {
            get
            {
                string[] strRessourceArray;
                // ON_OFF yields one key ending in "_0". BITFIELD and COMBO yield a 65-slot array
                // where slot i holds key "_i" only when bit i of the option mask is set.
                // INFO_SELECTION yields the key for the current value. Other units yield an empty
                // array.
                switch (m_oProperty.oUnit)
                {
                    case PropertyUnit.ON_OFF:
                        strRessourceArray = new string[1];
                        strRessourceArray[0] = oLink.GetResourceString() + "_0";
                        break;
                    case PropertyUnit.BITFIELD:
                    case PropertyUnit.COMBO:
                        // The option mask takes the low 32 bits from the raw minimum and the next
                        // 32 from the raw maximum. Minimum 0b101 with maximum 0 enables slots 0
                        // and 2.
                        UInt64 ulOptions = (m_ulMin & 0xFFFFFFFF) + (m_ulMax << 32);
                        strRessourceArray = new string[0x41];

                        for (int i = 0; i < 64; i++)
                        {
                            if ((ulOptions & 1) > 0)
                            {
                                strRessourceArray[i] = oLink.GetResourceString() + "_" + i.ToString();
                            }
                            ulOptions >>= 1;
                        }
                        // Slot 64 stays null; GetObject clamps COMBO values of 64 and above to 64,
                        // which points at this slot.
                        strRessourceArray[64] = null;
                        break;
                    case PropertyUnit.INFO_SELECTION:
                        strRessourceArray = new string[1];
                        // Only values below 256 get a key, which matches the 256 clamp that
                        // GetObject applies for INFO_SELECTION.
                        if (ulValue < 256)
                        {
                            strRessourceArray[0] = oLink.GetResourceString() + "_" + (byte)ulValue;
                        }
                        else
                        {
                            strRessourceArray[0] = null;
                        }
                        break;
                    default:
                        strRessourceArray = new string[0];
                        break;
                }

                return strRessourceArray;
            }
        }
        /// <summary>
        /// Ressource Einheit
        /// </summary>
        public string strResourceUnit
        {
            get
            {
                // The listed physical units map to "UnitName_" followed by the numeric enum value;
                // all other units have no unit text.
                switch (m_oProperty.oUnit)
                {
                    case PropertyUnit.VOLTAGE_V:
                    case PropertyUnit.CURRENT_MA:
                    case PropertyUnit.CURRENT_A:
                    case PropertyUnit.POWER_W:
                    case PropertyUnit.ENERGIE_WS:
                    case PropertyUnit.TIME_MS:
                    case PropertyUnit.TIME_S:
                    case PropertyUnit.TIME_H:
                    case PropertyUnit.TIME_US:
                    case PropertyUnit.TIME_PERIODS:
                    case PropertyUnit.DEGREE_EL:
                    case PropertyUnit.DEGREE_TEMP:
                    case PropertyUnit.PERCENT:
                    case PropertyUnit.RESISTANCE_OHM:
                    case PropertyUnit.FREQUENCY:
                    case PropertyUnit.DEGREE_EL_PER_PER:
                    case PropertyUnit.BITS15_PERCENT:
                    case PropertyUnit.ENERGIE_KWH:
                        return "UnitName_" + (byte)m_oProperty.oUnit;

                    default:
                        return null;
                }
            }
        }
        /// <summary>
        /// Übergeordnetes ParameterAssembly
        /// </summary>
        public ParamAssembly oParentPA
        {
            get
            {
                return m_oParentPA;
            }
        }
        #endregion
        #region Konstruktoren
        /// <summary>
        /// m_oProperty is assigned before the CheckSigned calls because CheckSigned reads its type.
        /// The link is copied from the parent assembly, then given this parameter's ID.
        /// </summary>
        public Param(InfoParam oInfo, ParamAssembly oPA)
        {
            m_strSymbol = oInfo.strSymbol;
            m_oProperty = new Property(oInfo.ulProperty);
            m_ulDefault = CheckSigned(oInfo.ulDefault);
            m_ulMin = CheckSigned(oInfo.ulMin);
            m_ulMax = CheckSigned(oInfo.ulMax);
            m_ulValue = CheckSigned(oInfo.ulValue);
            m_oParentPA = oPA;
            m_bChanged = false;
            m_oLink = new Link(m_oParentPA.oLink);
            m_oLink.uc5ParamID = oInfo.ucParamID;

            UpdateFlags();
        }
        /// <summary>
        /// Without a parent assembly, m_oParentPA stays null, so GetLinkReference cannot reach the
        /// device and returns null.
        /// </summary>
        public Param(InfoParam oInfo, Link oParentLink)
        {
            m_strSymbol = oInfo.strSymbol;
            m_oProperty = new Property(oInfo.ulProperty);
            m_ulDefault = CheckSigned(oInfo.ulDefault);
            m_ulMin = CheckSigned(oInfo.ulMin);
            m_ulMax = CheckSigned(oInfo.ulMax);
            m_ulValue = CheckSigned(oInfo.ulValue);
            m_oParentPA = null;
            m_bChanged = false;
            m_oLink = new Link(oParentLink);
            m_oLink.uc5ParamID = oInfo.ucParamID;

            UpdateFlags();
        }
        /// <summary>
        /// Copies values, flags and a fresh Link, but not the chain neighbours or event
        /// subscribers. The copy stands alone.
        /// </summary>
        public Param(Param oParam)
        {
            m_strSymbol = oParam.strSymbol;
            m_oProperty = new Property(oParam.m_oProperty.ulProperty);
            m_ulDefault = CheckSigned(oParam.ulDefault);
            m_ulMin = CheckSigned(oParam.ulMin);
            m_ulMax = CheckSigned(oParam.ulMax );
            m_ulValue = CheckSigned(oParam.ulValue);
            m_oParentPA = oParam.m_oParentPA;
            m_bChanged = oParam.m_bChanged;
            m_oLink = new Link(oParam.m_oLink);
            UpdateFlags();
        }
        #endregion

        internal void SetPreviousParam(Param oP)
        {
            m_oPreviousParam = oP;
        }
        internal void SetNextParam(Param oP) 
        {
            m_oNextParam = oP;
        }
        internal void ValueChanged(InfoParamValue oInfo)
        {
            ValueChanged(oInfo.ulValue, oInfo.bChanged);
        }
        /// <summary>
        /// Recurses to the previous parameter first, so the earliest parameter in the chain raises
        /// its event first. An exception from a handler is only logged, and the later parameters
        /// still raise theirs.
        /// </summary>
        internal void SentEventAllChanged()
        {
            if (m_oPreviousParam != null)
            {
                m_oPreviousParam.SentEventAllChanged();
            }
            if (ParamAllChangedHandler != null)
            {
                try
                {
                    ParamEventArgs myParamEventArgs = new ParamEventArgs("ParamAllChanged");
                    ParamAllChangedHandler(this, myParamEventArgs);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Param.SentEventAllChanged: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Same backward recursion and exception handling as SentEventAllChanged, for value
        /// changes.
        /// </summary>
        internal void SentEventValueChanged()
        {
            if (m_oPreviousParam != null)
            {
                m_oPreviousParam.SentEventValueChanged();
            }
            if (ParamValueChangedHandler != null)
            {
                try
                {
                    ParamEventArgs myParamEventArgs = new ParamEventArgs("ParamValueChanged");
                    ParamValueChangedHandler(this, myParamEventArgs);
                }
                catch (Exception e)
                {
                    Helper.ConsoleWriteLine("Exception Param.SentEventValueChanged: " + e.Message);
                }
            }
        }
        /// <summary>
        /// The new Property is stored before the CheckSigned calls, so the new type decides sign
        /// extension. The flag is set without an event, then a single ParamAllChanged is raised.
        /// </summary>
        internal void AllChanged(InfoParam oInfo) 
        {
            m_oProperty = new Property(oInfo.ulProperty);
            m_ulDefault = CheckSigned(oInfo.ulDefault);
            m_ulMin = CheckSigned(oInfo.ulMin);
            m_ulMax = CheckSigned(oInfo.ulMax);
            m_ulValue = CheckSigned(oInfo.ulValue);
            SetChanged(oInfo.bChanged, false);
            SentEventAllChanged();
        }
        /// <summary>
        /// Wert des Parameters ändern
        /// </summary>
        /// <param name="ulNewValue"></param>
        public void ValueChanged(UInt64 ulNewValue, bool bChanged = true)
        {
            // The comparison uses the sign-extended value. If the value changed, the flag is set
            // without an event and one ValueChanged is raised. Otherwise only the flag is updated,
            // and that raises an event only if the flag itself changes.
            UInt64 ulNewValueSigned = CheckSigned(ulNewValue);
            if (m_ulValue != ulNewValueSigned)
            {
                m_ulValue = ulNewValueSigned;
                SetChanged(bChanged, false);
                SentEventValueChanged();
            }
            else
            {
                SetChanged(bChanged);
            }
        }
        /// <summary>
        /// Flag ob der Wert geändert wurde setzen.
        /// </summary>
        /// <param name="bChanged">Flag Einstellung</param>
        internal void SetChanged(bool bChanged, bool bSendEvent = true)
        {
            // Actual-value parameters that are not internal never keep the changed flag.
            if ((m_oProperty.bActualValue) && (!m_oProperty.bInternal))
            {
                bChanged = false;
            }
            if (m_bChanged != bChanged)
            {
                m_bChanged = bChanged;
                // The new flag is passed back toward the chain start, so a change in a CHAR_END
                // part also marks CHAR_START. The recursion stops at the first earlier parameter
                // whose flag already matches.
                if (m_oPreviousParam != null)
                {
                    m_oPreviousParam.SetChanged(bChanged, bSendEvent);
                }

                if (bSendEvent)
                    SentEventValueChanged();
            }
        }
        /// <summary>
        /// Frage ob ein Parameter angezeigt werden soll
        /// </summary>
        /// <returns></returns>
        public bool ShowParam()
        {
            // Visible only when shown, not an actual value, not password-protected unless the
            // password right is granted, and not internal unless the internal right is granted.
            if ((m_bShow) && (!m_oProperty.bActualValue))
            {
                if ((m_oProperty.bPassword == false) || AllData.m_oAccessRights.bPassword)
                {

                    return ((m_oProperty.bInternal == false) || AllData.m_oAccessRights.bInternal);

                }
            }
            return false;
        }
        public bool ShowParamCopy()
        {
            //Wenn es einen zweiten oder dritten CHAR-Type gibt.
            //Dann fange von da an zu gehen und zeige den dortigen ersten CHAR-Type an.
            if (m_oProperty.oTyp == PropertyTyp.CHAR_MIDDLE || m_oProperty.oTyp == PropertyTyp.CHAR_END)
            {
                // Walks back past MIDDLE and END parts to the first other parameter. If that is
                // CHAR_START, its visibility decides; otherwise the loop breaks and the check
                // below applies, which is false for MIDDLE and END because UpdateFlags cleared
                // m_bShow.
                Param myCurrentParam = this;
                while (myCurrentParam.m_oPreviousParam != null)
                {
                    myCurrentParam = myCurrentParam.m_oPreviousParam;
                    if ((myCurrentParam.m_oProperty.oTyp != PropertyTyp.CHAR_MIDDLE) && (myCurrentParam.m_oProperty.oTyp != PropertyTyp.CHAR_END))
                    {
                        if (myCurrentParam.m_oProperty.oTyp == PropertyTyp.CHAR_START)
                        {
                            if ((myCurrentParam.m_bShow) && (!myCurrentParam.m_oProperty.bActualValue))
                            {
                                if ((myCurrentParam.m_oProperty.bPassword == false) || AllData.m_oAccessRights.bPassword)
                                {
                                    return ((myCurrentParam.m_oProperty.bInternal == false) || AllData.m_oAccessRights.bInternal);
                                }
                            }
                            return false;
                        }
                        break;
                    }
                }
            }
            if ((m_bShow) && (!m_oProperty.bActualValue))
            {
                if ((m_oProperty.bPassword == false) || AllData.m_oAccessRights.bPassword)
                {
                    
                    return ((m_oProperty.bInternal == false) || AllData.m_oAccessRights.bInternal);
                    
                }
            }
            return false;
        }
        /// <summary>
        /// Wert des Parameters aktuellen Wert konvertiert zurliefern
        /// </summary>
        /// <returns></returns>
        public object GetValue()
        {
            return GetObject(this.ulValue);
        }
        /// <summary>
        /// Wert des Parameters eines übergebenen Wertes konvertiert zurliefern
        /// </summary>
        /// <param name="oValue"></param>
        /// <returns></returns>
        public object GetValueFromValue(UInt64 ulValue)
        {
            return GetObject(ulValue);
        }
        /// <summary>
        /// minimalen des Parameters konvertiert zurliefern
        /// </summary>
        /// <returns></returns>
        public object GetMin()
        {
            // Selection-type units have a fixed minimum of 0 and text-like units none. All others
            // convert the raw minimum like a value.
            switch (m_oProperty.oUnit)
            {
                case PropertyUnit.ON_OFF:
                case PropertyUnit.BITFIELD:
                case PropertyUnit.COMBO:
                case PropertyUnit.INFO_SELECTION:
                    return (ulong)0;

                case PropertyUnit.TIME_UTC:
                case PropertyUnit.MAC:
                case PropertyUnit.STRING:
                case PropertyUnit.IP:
                    return null;
                default:
                    return GetObject(this.m_ulMin);
            }
        }
        /// <summary>
        /// maximalen des Parameters konvertiert zurliefern
        /// </summary>
        /// <returns></returns>
        public object GetMax()
        {
            // The fixed maxima match the option ranges: one bit for ON_OFF, bit indices 0 to 63
            // for BITFIELD and COMBO, one byte for INFO_SELECTION.
            switch (m_oProperty.oUnit)
            {
                case PropertyUnit.ON_OFF:
                    return (ulong)1;
                case PropertyUnit.BITFIELD:
                case PropertyUnit.COMBO:
                    return (ulong)63;
                case PropertyUnit.INFO_SELECTION:
                    return (ulong)255;

                case PropertyUnit.TIME_UTC:
                case PropertyUnit.MAC:
                case PropertyUnit.STRING:
                case PropertyUnit.IP:
                    return null;
                default:
                    return GetObject(this.m_ulMax);
            }
        }
        /// <summary>
        /// Standardwert des Parameters konvertiert zurliefern
        /// </summary>
        /// <returns></returns>
        public object GetDefault()
        {
            return GetObject(this.ulDefault, true);
        }
        /// <summary>
        /// Converts a raw value by storage type, then by unit for unsigned types. The bDefault flag
        /// makes the multi-part cases read the default of later chain parts instead of their
        /// current value.
        /// </summary>
        private object GetObject(ulong ulIn, bool bDefault = false)
        {
            switch (m_oProperty.oTyp)
            {
                case PropertyTyp.S8:
                case PropertyTyp.S16:
                case PropertyTyp.S32:
                case PropertyTyp.S64:
                    // Signed values are stored sign-extended, so this cast restores the sign; an
                    // S8 raw 0xFF is stored as all ones and returns -1.
                    return (Int64)ulIn;
                case PropertyTyp.U8:
                case PropertyTyp.U16:
                case PropertyTyp.U32:
                case PropertyTyp.U64:
                    switch (m_oProperty.oUnit)
                    {
                        case PropertyUnit.TIME_UTC:
                            // The raw value counts seconds since 1970-01-01, so 86400 gives
                            // 1970-01-02 00:00; the DateTime kind is left unspecified.
                            DateTime oDT = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                            oDT = oDT.AddSeconds(ulIn);
                            return oDT;
                        case PropertyUnit.IP:
                            // IPAddress(long) takes the first octet from the lowest byte, so
                            // 0x0100007F gives 127.0.0.1.
                            IPAddress oIpAddress = new IPAddress((long)ulIn);
                            return oIpAddress;
                        case PropertyUnit.BITS15_PERCENT:
                            float fPercent = 0;
                            // 0x8000 stands for 100 percent, so a raw 0x4000 gives 50.0.
                            fPercent = (float)(100.0 * (double)(ulIn) / (double)(0x8000));
                            return fPercent;
                        case PropertyUnit.COMBO:
                            // COMBO values of 64 or more and INFO_SELECTION values of 256 or more
                            // are clamped to those single out-of-range values.
                            if (ulIn < 64)
                                return ulIn;//Options to small
                            else
                                return (UInt64)64;//Options to big
                        case PropertyUnit.INFO_SELECTION:
                            if (ulIn < 256)
                                return ulIn;//Options to small
                            else
                                return (UInt64)256;//Options to big
                        default:
                            return ulIn;
                    }
                case PropertyTyp.F32:
                    // DataType.GetF32 reinterprets the raw bits as a float rather than converting
                    // the number.
                    return DataType.GetF32(ulIn);
                case PropertyTyp.LINK_SHORT:
                    return new LinkShort((UInt32)ulIn);
                case PropertyTyp.CHAR_START:
                    char[] myChars = new char[0];
                    switch (m_oProperty.oUnit)
                    {
                        case PropertyUnit.MAC:
                            // The six MAC bytes come from the low three bytes of this parameter
                            // and then the low three bytes of the next one, lowest byte first. A
                            // raw 0x563412 therefore yields the first bytes 12-34-56.
                            Byte[] ucIn = new Byte[6];//MAC
                            if (m_oNextParam == null)
                            {
                                return null;
                            }

                            ucIn[0] = (Byte)(ulIn);
                            ucIn[1] = (Byte)(ulIn >> 8);
                            ucIn[2] = (Byte)(ulIn >> 16);

                            ulIn = bDefault ? m_oNextParam.ulDefault : m_oNextParam.ulValue;
                            ucIn[3] = (Byte)(ulIn);
                            ucIn[4] = (Byte)(ulIn >> 8);
                            ucIn[5] = (Byte)(ulIn >> 16);

                            return new PhysicalAddress(ucIn);
                        default:
                            // Other char units concatenate the bytes of this parameter and every
                            // following parameter in the chain.
                            Param oP = this;
                            do
                            {
                                myChars = AddChars(oP, myChars, bDefault);
                                oP = oP.m_oNextParam;
                            } while (oP != null);
                            break;

                    }
                    return myChars;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Each part contributes as many characters as bytes are needed to hold its raw maximum,
        /// taken from the value lowest byte first. A maximum of 0xFFFF with value 0x4241 adds
        /// 'A','B'; a maximum of 0 adds nothing.
        /// </summary>
        private char[] AddChars(Param oP, char[] acIn, bool bDefault)
        {
            if (oP == null)
            {
                return acIn;
            }

            UInt64 ulMax = oP.ulMax;
            UInt64 ulValue = bDefault ? oP.m_ulDefault : oP.ulValue;
            int i = 0;
            int j = 0;
            while (ulMax > 0)
            {
                ulMax >>= 8;
                j++;
            }
            char[] acOut = new char[acIn.Length + j];
            for (i = 0; i < acIn.Length; i++)
            {
                acOut[i] = acIn[i];
            }
            for (; i < acOut.Length; i++)
            {
                acOut[i] = (Char)(ulValue & 0xFF);
                ulValue >>= 8;
            }
            return (acOut);
        }
        /// <summary>
        /// Sign-extends the low bits for S8, S16 and S32, so an S16 value 0xFFFE becomes
        /// 0xFFFFFFFFFFFFFFFE (-2). S64 and unsigned values pass unchanged. The result depends on
        /// m_oProperty already being set.
        /// </summary>
        internal ulong CheckSigned(UInt64 ulValue)
        {
            switch (m_oProperty.oTyp)
            {
                case PropertyTyp.S8:
                    return unchecked((ulong)(sbyte)ulValue);
                case PropertyTyp.S16:
                    return unchecked((ulong)(Int16)ulValue);
                case PropertyTyp.S32:
                    return unchecked((ulong)(Int32)ulValue);
                default:
                    return ulValue;
            }
        }
        /// <summary>
        /// Vergleicht ob ein Param den selben Value hat
        /// </summary>
        /// <param name="oParam"></param>
        /// <returns></returns>
        public bool EqualsValue(Param oParam)
        {
            if (this.oLink == null)
                return false;
            switch (m_oProperty.oTyp)
            {
                case PropertyTyp.F32:
                case PropertyTyp.F64:
                    // Float values count as equal when their raw bit patterns differ by less than
                    // 15. The unsigned difference wraps, and the Int64 cast turns it into a signed
                    // difference, so operand order does not matter.
                    return Math.Abs((Int64)(m_ulValue - oParam.m_ulValue)) < 15;
                default:
                    return m_ulValue == oParam.m_ulValue;
            }
        }
        /// <summary>
        /// Liefert den Link mit der Referenz zu diesem Parameter
        /// </summary>
        /// <returns>Reverenliste</returns>
        public List<LinkReferencePart> GetLinkReference()
        {
            try 
            { 
                // Walks the owner chain up to the device; any missing link in that chain throws,
                // is caught, and yields null.
                return this.m_oParentPA.oParentGPA.oParentSD.oParentGSD.oParentD.GetLinkReference(m_oProperty.oUnit);
            }
            catch{ }
            return null;
        }
        /// <summary>
        /// Liefert den Link mit der Referenz zu diesem Parameter
        /// </summary>
        /// <param name="oLinkShort">Shortlink als Suchreferenz</param>
        /// <returns></returns>
        public List<LinkReferencePart> GetLinkReference(LinkShort oLinkShort)
        {
            try
            {
                // Same owner walk as the overload above, with the short link as an extra search
                // key.
                return this.m_oParentPA.oParentGPA.oParentSD.oParentGSD.oParentD.GetLinkReference(m_oProperty.oUnit, oLinkShort);
            }
            catch { }
            return null;
        }
        internal void UpdateFlags()
        {
            // Only the first part of a char chain is shown; MIDDLE and END parts are displayed
            // through it.
            m_bShow = (m_oProperty.oTyp != PropertyTyp.CHAR_MIDDLE) && (m_oProperty.oTyp != PropertyTyp.CHAR_END); 
        }
        /// <summary>
        /// Carries the event name as text to subscribers of both events.
        /// </summary>
        class ParamEventArgs : EventArgs
        {
            public string info;
            public ParamEventArgs(string myInfo)
            {
                info = myInfo;
            }
        }
    }
}
