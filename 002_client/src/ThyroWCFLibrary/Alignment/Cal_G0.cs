/*
 * Calibrates one signal at a time on the device at m_strLocation. Each calibration follows the
 * same pattern: write a parameter, wait for the signal to settle, read the actual value and check
 * it against the start tolerance. It then computes a correction, writes it, waits, reads again and
 * checks the end tolerance. Every read and write goes through Alignment.s_oModelAccess, and any
 * failing return code is passed straight back. A value outside tolerance is reported as
 * IOSignalToHiAbs/Rel Start before correction or End after it, so callers can tell which stage
 * failed.
 */
using System;
using System.Threading;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Alignment
{
    internal class Cal_G0 : Cal
    {
        #region SetDefaultAll

        /// <summary>
        /// Resets inputs, then setpoints, then analog outputs to their defaults, in that order; the
        /// first failing signal stops the loop, so signals after it keep their current values.
        /// </summary>
        internal override ReturnCode SetDefaultAll()
        {
            ReturnCode rc;

            // Alle Eingänge auf def setzen
            foreach (SignalUI Signal in m_listSignalUI)
            {
                rc = Signal.SetDefault(m_strLocation);
                if (Helper.IsError(rc))
                {
                    return rc;
                }
            }
            // Alle Setpoints auf def setzen
            foreach (SignalSP Signal in m_listSignalSP)
            {
                rc = Signal.SetDefault(m_strLocation);
                if (Helper.IsError(rc))
                {
                    return rc;
                }
            }
            // Alle Analogoutput auf def setzen
            foreach (SignalAO Signal in m_listSignalAO)
            {
                rc = Signal.SetDefault(m_strLocation);
                if (Helper.IsError(rc))
                {
                    return rc;
                }
            }
            return ReturnCode.OK;
        }

        #endregion

        #region CalOffset

        /// <summary>
        /// Clears the integer offset first, so the search in CalOffsetU8 starts from a known zero
        /// state.
        /// </summary>
        internal override ReturnCode CalOffset(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            ReturnCode rc;
            SignalUI Signal = null;

            rc = GetSignalUI(oIOS, ref Signal);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            // Offset setzen
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oOffset, (UInt64)0);
            if (Helper.IsError(rc))
            {
                return rc;
            }
            // The step search below does the actual calibration; its return code becomes this
            // method's result.
            return CalOffsetU8(Signal, dStartMaxAbs, dEndMaxAbs);
        }

        //------------------------------------------------------------------------
        internal ReturnCode CalOffsetU8(Signal oSignal, double dStartMaxAbs, double dEndMaxAbs)
        {
            // Settle time in milliseconds, used between every parameter write and the following
            // read.
            int iTimeWait = GetTimeWait(oSignal);
            ReturnReadParam oReturnReadParam;
            ReturnCode rc;
            double dValue;
            int iValue = 0;

            // Starting above the 0.05 threshold forces at least one pass through the search loop.
            dValue = 1;
            // Raises the integer offset by one per pass from 0 until the actual value drops to
            // 0.05 or below (any negative value also ends it); the loop otherwise stops only on an
            // error or a start-tolerance failure.
            while (dValue > 0.05)
            {
                rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, oSignal.m_oOffset, (UInt64)iValue);
                if (Helper.IsError(rc))
                {
                    return rc;
                }
                Thread.Sleep(iTimeWait);
                oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, oSignal.m_oActualValue);
                rc = (ReturnCode)oReturnReadParam.m_unRC;
                if (Helper.IsError(rc))
                {
                    return rc;
                }
                dValue = DataType.GetF32(oReturnReadParam.m_ulValue);
                // Every step must stay within dStartMaxAbs; a reading beyond it aborts with
                // IOSignalToHiAbsStart instead of a plain error code.
                rc = CheckToleranceAbs(dValue, dStartMaxAbs);
                if (Helper.IsError(rc))
                {
                    return ReturnCode.IOSignalToHiAbsStart;
                }
                iValue++;
            }

            // After the loop, iValue is one past the offset that crossed the threshold; if offset
            // 5 first gave 0.05 or less, iValue is 6 and this step writes 4.
            iValue -= 2;
            // Keeps the written offset non-negative when the threshold was crossed at offset 0 or
            // 1.
            if (iValue < 0)
            {
                iValue = 0;
            }
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, oSignal.m_oOffset, (UInt64)iValue);
            if (Helper.IsError(rc))
            {
                return rc;
            }
            Thread.Sleep(iTimeWait);

            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, oSignal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }
            dValue = DataType.GetF32(oReturnReadParam.m_ulValue);
            // The settled value at the backed-off offset must lie within dEndMaxAbs to count as
            // calibrated.
            rc = CheckToleranceAbs(dValue, dEndMaxAbs);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiAbsEnd;
            }
            return ReturnCode.OK;
        }

        #endregion

        #region CalOffsetEff
        /// <summary>
        /// Float-offset calibration: zeroes the effective offset, reads the raw actual value, then
        /// writes that measured value back as the offset and checks the result; for example, a
        /// reading of 0.3 becomes an offset of 0.3.
        /// </summary>
        internal override ReturnCode CalOffsetEff(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            ReturnReadParam oReturnReadParam;
            ReturnCode rc;
            float fValue;
            int iTimeWait;
            SignalUI Signal = null;

            rc = GetSignalUI(oIOS, ref Signal);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            iTimeWait = GetTimeWait(Signal);
            // Offset setzen
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oOffsetEff, (float)0);
            if (Helper.IsError(rc))
            {
                return rc;
            }
            Thread.Sleep(iTimeWait);

            // Actual lesen
            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, Signal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }
            fValue = DataType.GetF32(oReturnReadParam.m_ulValue);
            // The uncorrected reading must already lie within dStartMaxAbs before it is used as
            // the offset.
            rc = CheckToleranceAbs(fValue, dStartMaxAbs);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiAbsStart;
            }

            // The measured value itself becomes the new offset, with no scaling.
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oOffsetEff, fValue);
            if (Helper.IsError(rc))
            {
                return rc;
            }
            Thread.Sleep(iTimeWait);

            // Actual lesen
            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, Signal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }
            fValue = DataType.GetF32(oReturnReadParam.m_ulValue);
            // After the offset is applied, the re-read value is checked against the final limit
            // dEndMaxAbs.
            rc = CheckToleranceAbs(fValue, dEndMaxAbs);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiAbsEnd;
            }
            return ReturnCode.OK;
        }

        #endregion

        #region CalScale

        /// <summary>
        /// Shared scale calibration for both scale parameters of an input. It resets the given
        /// scale link to 1 and compares the reference value from GetAV with the signal's actual
        /// value. It then writes reference/actual as the new scale and checks both values again.
        /// </summary>
        ReturnCode CalScale(Signal oSignal, Link oScale, double dStartMaxRel, double dEndMaxRel)
        {
            Single fScaleNew=1;
            ReturnReadParam oReturnReadParam;
            ReturnCode rc;
            int iTimeWait;
            Single fScaleOld = 1;

            iTimeWait = GetTimeWait(oSignal);

            // Scale auf Default = 1
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, oScale, (Single)1.0);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            // Waits so the actual value read next already reflects the neutral scale of 1.
            Thread.Sleep(iTimeWait);

            // fScaleOld holds the reference value from GetAV, not a previous scale.
            rc = GetAV(oSignal, ref fScaleOld);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, oSignal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }
            fScaleNew = DataType.GetF32(oReturnReadParam.m_ulValue);

            // Relative deviation of the unscaled reading from the reference must be within
            // dStartMaxRel.
            rc = CheckToleranceRel(fScaleOld, fScaleNew, dStartMaxRel);
            if (Helper.IsError(rc))
            {
                return  ReturnCode.IOSignalToHiRelStart;
            }

            // Because the scale is 1 here, reference/actual is the correction factor; a reference
            // of 10 with a reading of 8 gives a scale of 1.25.
            fScaleNew = (Single)(fScaleOld / (fScaleNew / 1d));

            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, oScale, (Single)fScaleNew);
            if (Helper.IsError(rc))
            {
                return rc;
            }
            Thread.Sleep(iTimeWait);

            // Both values are fetched again after the new scale has settled, for the final
            // relative check.
            rc = GetAV(oSignal, ref fScaleOld);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, oSignal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }
            fScaleNew = DataType.GetF32(oReturnReadParam.m_ulValue);

            rc = CheckToleranceRel(fScaleOld, fScaleNew, dEndMaxRel);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiRelEnd;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Calibrates the scale parameter reached through m_oScaleInside of the input signal.
        /// </summary>
        internal override ReturnCode CalScaleInside(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            ReturnCode rc;
            SignalUI Signal = null;

            rc = GetSignalUI(oIOS, ref Signal);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            return CalScale(Signal, Signal.m_oScaleInside, dStartMaxRel, dEndMaxRel);
        }

        /// <summary>
        /// Calibrates the scale parameter reached through m_oScaleTransformer of the input signal.
        /// </summary>
        internal override ReturnCode CalScaleTransformer(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            ReturnCode rc;
            SignalUI Signal = null;

            rc = GetSignalUI(oIOS, ref Signal);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            return CalScale(Signal, Signal.m_oScaleTransformer, dStartMaxRel, dEndMaxRel);
        }

        #endregion

        #region CalAnalogOutput

        /// <summary>
        /// Two-point analog output calibration: it drives the raw output to a low and a high point
        /// and measures both. It derives a gain (m_oAOCal) and an offset (m_oAOOffset) from them,
        /// then measures both points again for the final check.
        /// </summary>
        internal override ReturnCode CalAnalogOutput(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            ReturnCode rc;
            Int64 lValue;
            float fCal;
            // Relative to iFactor (0x8000), iLow is one quarter and iHigh three quarters, which is
            // why the readings are compared with m_fMaxValue/4 and 3*m_fMaxValue/4.
            Int64 iLow = 0x2000;
            Int64 iHigh = 0x6000;
            Int64 iFactor = 0x8000;
            float fActualValueLow = 1f;
            float fActualValueHigh = 1f;
            int iTimeWait;
            SignalAO Signal = null;

            rc = GetSignalAO(oIOS, ref Signal);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            iTimeWait = GetTimeWait(Signal);
            // Default setzen
            rc = Signal.SetDefault(m_strLocation);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            // Output setzen
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oOutputValue, (UInt64)iLow);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            Thread.Sleep(iTimeWait);

            // Low-point reading; fActualValueLow is overwritten by GetAV.
            rc = GetAV(Signal, ref fActualValueLow);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            // Output setzen
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oOutputValue, (UInt64)iHigh);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            Thread.Sleep(iTimeWait);

            rc = GetAV(Signal, ref fActualValueHigh);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            // Both uncorrected points must be within dStartMaxRel of their ideal quarter and
            // three-quarter values before any correction is written.
            rc = CheckToleranceRel((Signal.m_fMaxValue * 3) / 4, fActualValueHigh, dStartMaxRel);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiRelStart;
            }

            rc = CheckToleranceRel(Signal.m_fMaxValue / 4, fActualValueLow, dStartMaxRel);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiRelStart;
            }

            // The two points should be m_fMaxValue/2 apart, so the gain is that ideal span over
            // the measured span; with m_fMaxValue 10, low 2.4 and high 7.4 this gives 5/5 = 1.0.
            fCal = (Signal.m_fMaxValue / 2) / (fActualValueHigh - fActualValueLow);
            // Offset in raw units divided by 8, using Int64 truncation. Continuing the example:
            // 7.4/10*32768*1.0 = 24248.32, truncated to 24248; (24576 - 24248)/8 = 41.
            lValue = (iHigh - (Int64)(fActualValueHigh / Signal.m_fMaxValue * iFactor * fCal)) / 8;

            // The offset is written before the gain; each write failure returns at once and may
            // leave only the offset changed.
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oAOOffset, lValue);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oAOCal, fCal);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            // Re-drives both points with the new offset and gain in place, for the final check
            // against dEndMaxRel.
            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oOutputValue, (UInt64)iLow);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            Thread.Sleep(iTimeWait);

            rc = GetAV(Signal, ref fActualValueLow);
            if (Helper.IsError(rc))
            {
                return rc;
            }

           rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oOutputValue, (UInt64)iHigh);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            Thread.Sleep(iTimeWait);

            rc = GetAV(Signal, ref fActualValueHigh);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            rc = CheckToleranceRel((Signal.m_fMaxValue * 3) / 4, fActualValueHigh, dEndMaxRel);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiRelEnd;
            }

            rc = CheckToleranceRel(Signal.m_fMaxValue / 4, fActualValueLow, dEndMaxRel);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiRelEnd;
            }
            return ReturnCode.OK;
        }
        #endregion

        #region CalSetpoint

        /// <summary>
        /// Setpoint calibration: compares the reference value from GetAV with the raw actual value
        /// scaled to engineering units. It writes their ratio as the setpoint gain and checks again
        /// after it settles.
        /// </summary>
        internal override ReturnCode CalSetpoint(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            ReturnCode rc;
            float fTemp;
            // Full-scale raw count: a raw value of 0x8000 corresponds to m_fMaxValue.
            float fMaxAbsInput = 0x8000;
            int iTimeWait;
            SignalSP Signal = null;
            float fAV;
            ReturnReadParam oReturnReadParam;

            fAV = 1;

            rc = GetSignalSP(oIOS, ref Signal);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            iTimeWait = GetTimeWait(Signal);

            // Default setzen
            rc = Signal.SetDefault(m_strLocation);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            Thread.Sleep(iTimeWait);

            rc = GetAV(Signal, ref fAV);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, Signal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }

            // Here m_ulValue is used as a raw integer count, not decoded as a float; with
            // m_fMaxValue 100 and raw 16384 the compared value is 50.
            rc = CheckToleranceRel(fAV, Signal.m_fMaxValue * oReturnReadParam.m_ulValue / fMaxAbsInput, dStartMaxRel);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiRelStart;
            }

            // Gain is reference divided by scaled raw value; with reference 55, m_fMaxValue 100
            // and raw 16384 this is 55/100*32768/16384 = 1.1.
            fTemp = (fAV / Signal.m_fMaxValue * fMaxAbsInput / oReturnReadParam.m_ulValue);

            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oSPCal, fTemp);
            if (Helper.IsError(rc))
            {
                return rc;
            }
            Thread.Sleep(iTimeWait);

            rc = GetAV(Signal, ref fAV);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, Signal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }

            // The re-read raw value, scaled the same way, must now be within dEndMaxRel of the
            // fresh reference.
            rc = CheckToleranceRel(fAV, Signal.m_fMaxValue * oReturnReadParam.m_ulValue / fMaxAbsInput, dEndMaxRel);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiRelEnd;
            }
            return ReturnCode.OK;
        }

        #endregion

        #region CalTemperature

        /// <summary>
        /// Temperature calibration by additive offset: after defaults are set, the difference
        /// between the reference value from GetAV and the float actual value is written as
        /// m_oTempOffset. The result is then checked again.
        /// </summary>
        internal override ReturnCode CalTemperature(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            ReturnCode rc;
            float fValue;
            int iTimeWait;
            Single fAV = 1;
            ReturnReadParam oReturnReadParam;
            float fActualValue;
            SignalTemp Signal = null;

            rc = GetSignalTemp(oIOS, ref Signal);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            iTimeWait = GetTimeWait(Signal);

            // Default setzen
            rc = Signal.SetDefault(m_strLocation);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            Thread.Sleep(iTimeWait);

            rc = GetAV(Signal, ref fAV);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, Signal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }

            fActualValue = DataType.GetF32(oReturnReadParam.m_ulValue);
            // Uses the two-value CheckToleranceAbs to compare reference and reading directly
            // against dStartMaxAbs.
            rc = CheckToleranceAbs(fAV, fActualValue, dStartMaxAbs);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiAbsStart;
            }

            // A reference of 25.0 and a reading of 24.2 give an offset of 0.8.
            fValue = (Single)(fAV - fActualValue);

            rc = Alignment.s_oModelAccess.WriteParam(m_strLocation, Signal.m_oTempOffset, fValue);
            if (Helper.IsError(rc))
            {
                return rc;
            }
            Thread.Sleep(iTimeWait);

            rc = GetAV(Signal, ref fAV);
            if (Helper.IsError(rc))
            {
                return rc;
            }

            oReturnReadParam = Alignment.s_oModelAccess.ReadParam(m_strLocation, Signal.m_oActualValue);
            rc = (ReturnCode)oReturnReadParam.m_unRC;
            if (Helper.IsError(rc))
            {
                return rc;
            }

            fActualValue = DataType.GetF32(oReturnReadParam.m_ulValue);
            // Final absolute check of the re-read temperature against a freshly read reference.
            rc = CheckToleranceAbs(fAV, fActualValue, dEndMaxAbs);
            if (Helper.IsError(rc))
            {
                return ReturnCode.IOSignalToHiAbsEnd;
            }
            return ReturnCode.OK;
        }

        #endregion
    }
}
