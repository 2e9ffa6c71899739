using System.Collections.Generic;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;


namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Describes one calibratable channel. Links left null are skipped by SetDefault; m_listHWParam
    /// holds the hardware settings applied before measuring.
    /// </summary>
    internal class Signal
    {
        internal IO_Signal m_oIOS;                      // IO_Signal zwischen Alignment und IMeasureSignal
        internal bool      m_bMasterOnly;               // Nur Verarbeitung auf Master möglich (Status wird am Master abgefragt)
        internal float     m_fMaxValue;                 // Maximaler Wert, auf den Istwert prozentual normiert wird, z.B. Temperatur: Sensor-AD-Wert
        internal Link      m_oActualValue;              // Istwert
        internal Link      m_oOffset;                   // Offset im Regler intern
        internal Link      m_oScaleInside;              // Skalierung im Regler intern, z.B. R11 bzw. AC1002_1020
        internal Link      m_oScaleTransformer;         // Skalierung externe Signalwandler, z.B. AO 4..20 mA = CHMM_U5, CHMM_R80
        internal Link      m_oOffsetEff;                // Erforderliches Offset für alle Skalierungen und Aktuatoren
        internal Link      m_oSPCal;                    // SP_Cal bzw.    AC1010_1020
        internal Link      m_oAOCal;                    // AO_Cal bzw. AC1010_1110
        internal Link      m_oAOOffset;                 // AO_Offset bzw. AC1010_1112
        internal Link      m_oOutputValue;              // z.B. neuer Analogausgang
        internal Link      m_oTempOffset;               // Temperatur Offset
        /// <summary>
        /// Starts true; a constructor clears it when its configuration is incomplete, and
        /// PrepareSignal then refuses the signal.
        /// </summary>
        internal bool      m_bStatusOK = true;

        protected List<HWParam> m_listHWParam = new List<HWParam>();


        /// <summary>
        /// Signal auf Default
        /// </summary>
        /// <param name="strLocation">Strasse, an der Parameter versucht wird zu setzen.</param>
        /// <returns></returns>
        internal ReturnCode SetDefault(string strLocation)
        {
            ReturnCode rc;

            // Offsets are reset to 0 and scale factors to 1.0. The literal types (ulong, float,
            // long) select the WriteParam overload, so they must stay as they are.
            if (m_oOffset != null)
            {
                rc = Alignment.s_oModelAccess.WriteParam(strLocation, m_oOffset, (ulong)0);
                // Returns on the first error; values already written stay written, and later links
                // are not reset.
                if (rc.IsError()) return rc;
            }
            if (m_oScaleInside != null)
            {
                rc = Alignment.s_oModelAccess.WriteParam(strLocation, m_oScaleInside, 1.0f);
                if (rc.IsError()) return rc;
            }
            if (m_oScaleTransformer != null)
            {
                rc = Alignment.s_oModelAccess.WriteParam(strLocation, m_oScaleTransformer, 1.0f);
                if (rc.IsError()) return rc;
            }
            if (m_oOffsetEff != null)
            {
                rc = Alignment.s_oModelAccess.WriteParam(strLocation, m_oOffsetEff, 0.0f);
                if (rc.IsError()) return rc;
            }
            if (m_oSPCal != null)
            {
                rc = Alignment.s_oModelAccess.WriteParam(strLocation, m_oSPCal, 1.0f);
                if (rc.IsError()) return rc;
            }
            if (m_oAOCal != null)
            {
                rc = Alignment.s_oModelAccess.WriteParam(strLocation, m_oAOCal, 1.0f);
                if (rc.IsError()) return rc;
            }
            if (m_oAOOffset != null)
            {
                rc = Alignment.s_oModelAccess.WriteParam(strLocation, m_oAOOffset, (long)0);
                if (rc.IsError()) return rc;
            }

            return ReturnCode.OK;
        }


        /// <summary>
        /// Parameter für dieses Alignmentsignals setzen
        /// </summary>
        /// <param name="strLocation"></param>
        /// <returns></returns>
        internal ReturnCode SetHardware(string strLocation)
        {
            // Parameters are applied in insertion order; for SignalUI that means range first, then
            // the external mask.
            foreach (HWParam oHWParam in m_listHWParam)
            {
                ReturnCode rc = oHWParam.SetHWParam(strLocation);
                if (rc.IsError())
                    return rc;
            }
            return ReturnCode.OK;
        }
    }




    internal class SignalUI : Signal  
    {
        internal SignalUI(IO_Signal oIOS, bool bMasterOnly, string strRange, ulong ulRangeValue, string strExternal, ulong ulExternalMask, ulong ulExternalValue,
                          string strActualValue, string strOffset, string strScaleInside, string strScaleTransformer, string strOffsetEff)
          {
              m_oIOS = oIOS;
              m_bMasterOnly = bMasterOnly;
        
              // If any name is missing, no hardware parameters or links are created and the signal
              // is only marked as faulty, so PrepareSignal rejects it.
              if (strRange == null || strExternal == null ||
                  strActualValue == null || strOffset == null || strScaleInside == null || strScaleTransformer == null || strOffsetEff == null)
              {
                  m_bStatusOK = false;
                  return;
              }

              // The range is written as a whole value, while the external parameter gets a mask
              // and a value.
              m_listHWParam.Add(new HWParam(new Link(strRange), (object)ulRangeValue));
              m_listHWParam.Add(new HWParam(new Link(strExternal), ulExternalMask, ulExternalValue));

              m_oActualValue     = new Link(strActualValue);
              m_oOffset          = new Link(strOffset);
              m_oScaleInside     = new Link(strScaleInside);
              m_oScaleTransformer= new Link(strScaleTransformer);
              m_oOffsetEff       = new Link(strOffsetEff);
        }
    }

}
