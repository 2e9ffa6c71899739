using System.Collections.Generic;
using ThyroWCFLibrary.HelperClass;
using ThyroWCFLibrary.Model;

namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Rolle Kalibrierung
    /// </summary>
    internal class Cal
    {
        /// <summary>
        /// Can be null when the parameterless constructor is used; GetAV then returns
        /// IOSignalNoMeasureInterface instead of measuring.
        /// </summary>
        internal IMeasureSignal          m_oIMeasureSignal;            // Interface zur Messung (Aufbau ist vom Gerät abhängig, z.B. CHMM oder externe DIO)
        internal string                  m_strLocation;                // Strasse des zu kalibrierenden Gerätes
        internal Link                    m_oLink;                      // oLink des zu kalibrierenden Gerätes
        internal AlignmentDevice         m_oAlignmentDevice;           // Link, Device, Location des zu kalibrierenden Gerätes

        /// <summary>
        /// Never assigned in this class, so it stays false unless a derived role sets it, and
        /// master-only signals are then refused.
        /// </summary>
        protected bool                   m_bIsMaster;                  // IsMaster Kennung vom zu kalibrierenden Gerät
        protected List<SignalUI>         m_listSignalUI        = new List<SignalUI>();         // Signale für Userinterfaces
        protected List<SignalSP>         m_listSignalSP        = new List<SignalSP>();         // Signale für Setpoints
        protected List<SignalAO>         m_listSignalAO        = new List<SignalAO>();         // Signale für Analog-Outputs
        protected List<SignalTemp>       m_listSignalTemp      = new List<SignalTemp>();       // Signale für Temperatursensoren

        /// <summary>
        /// Wait time for user-interface signals; SetPeriodDuration overwrites it from the period,
        /// while m_nTimeWait stays fixed.
        /// </summary>
        internal int                     m_nTimeWaitUI         = 50;
        internal int                     m_nTimeWait           = 50;


        /// <summary>
        /// Leaves device, location, link and measure interface null; only the tolerance checks and
        /// wait-time helpers work without them.
        /// </summary>
        internal Cal()
        {
        }

        /// <summary>
        /// oAD must not be null; interface, location and link are read from it once, so later
        /// changes to oAD are not seen here.
        /// </summary>
        internal Cal(AlignmentDevice oAD)
        {
            m_oAlignmentDevice    = oAD;
            m_oIMeasureSignal     = m_oAlignmentDevice.oIMS;
            m_strLocation         = m_oAlignmentDevice.strLocation;
            m_oLink               = m_oAlignmentDevice.oLink;
        }

        /// <summary>
        /// Liste aller UserInterface-Signale des Gerätes
        /// (Signale sind vom Gerät abhängig)
        /// </summary>
        /// <returns></returns>
        internal ReturnCode GetSignalUI(IO_Signal oIOS, ref SignalUI oSignal)
        {
            // Find yields null when no signal has this IO_Signal; oSignal is assigned even when an
            // error code is returned, so callers must check the code before using it.
            oSignal = m_listSignalUI.Find(delegate(SignalUI e) { return (e.m_oIOS == oIOS); });
            return (PrepareSignal(oSignal));
        }
        /// <summary>
        /// Liste aller Setpoint-Signale des Gerätes  
        /// (Signale sind vom Gerät abhängig)
        /// </summary>
        /// <returns></returns>
        internal ReturnCode GetSignalSP(IO_Signal oIOS, ref SignalSP oSignal)
        {
            oSignal = m_listSignalSP.Find(delegate(SignalSP e) { return (e.m_oIOS == oIOS); });
            return (PrepareSignal(oSignal));
        }
        /// <summary>
        /// Liste aller Analogoutput-Signale des Gerätes  
        /// (Signale sind vom Gerät abhängig)
        /// </summary>
        /// <returns></returns>
        internal ReturnCode GetSignalAO(IO_Signal oIOS, ref SignalAO oSignal)
        {
            oSignal = m_listSignalAO.Find(delegate(SignalAO e) { return (e.m_oIOS == oIOS); });
            return (PrepareSignal(oSignal));
        }
        /// <summary>
        /// Liste aller Temperatur-Signale des Gerätes  
        /// (Signale sind vom Gerät abhängig)
        /// </summary>
        /// <returns></returns>
        internal ReturnCode GetSignalTemp(IO_Signal oIOS, ref SignalTemp oSignal)
        {
            oSignal = m_listSignalTemp.Find(delegate(SignalTemp e) { return (e.m_oIOS == oIOS); });
            return (PrepareSignal(oSignal));
        }

        /// <summary>
        /// Hardwareparameter auf dem Gerät setzen
        /// </summary>
        /// <param name="oSignal"></param>
        /// <returns></returns>
        internal ReturnCode PrepareSignal(Signal oSignal)
        {
            // Checks run in this order so that a missing or faulty signal is reported before the
            // master rule, and no hardware is written unless all three pass.
            if (oSignal == null)
            {
                return (ReturnCode.IOSignalNotExist);
            }
            if (!oSignal.m_bStatusOK)
            {
                return (ReturnCode.IOSignalStatusError);
            }
            // Signals marked master-only are never written to the hardware from a non-master
            // device.
            if (!m_bIsMaster && oSignal.m_bMasterOnly)
            {
                return (ReturnCode.IOSignalOnlyMaster);
            }

            // Writes the signal's hardware parameters in list order and stops at the first
            // failure.
            return (oSignal.SetHardware(m_strLocation));
        }


        /// <summary>
        /// Ablesezeit (Polling-Zeit: größer)
        /// </summary>
        /// <param name="oSignal"></param>
        /// <returns></returns>
        internal int GetTimeWait(Signal oSignal)
        {
            // Setpoint, analog-output and temperature channels use the fixed m_nTimeWait; every
            // other signal uses the period-dependent UI time.
            switch (oSignal.m_oIOS)
            {
                case IO_Signal.Temperature_1:
                case IO_Signal.SETPOINT_1_5V:
                case IO_Signal.SETPOINT_1_10V:
                case IO_Signal.SETPOINT_1_20mA:
                case IO_Signal.SETPOINT_2_5V:
                case IO_Signal.SETPOINT_2_10V:
                case IO_Signal.SETPOINT_2_20mA:
                case IO_Signal.ANALOG_OUTPUT_1_10V:
                case IO_Signal.ANALOG_OUTPUT_1_20mA:
                case IO_Signal.ANALOG_OUTPUT_2_10V:
                case IO_Signal.ANALOG_OUTPUT_2_20mA:
                case IO_Signal.ANALOG_OUTPUT_3_10V:
                case IO_Signal.ANALOG_OUTPUT_3_20mA:
                    return m_nTimeWait;
                default:
                    return m_nTimeWaitUI;
            }
        }


        /// <summary>
        /// Messung von Istwerten
        /// </summary>
        /// <param name="oSignal">Welches Signal?</param>
        /// <param name="fAV">Gemessener Istwert</param>
        internal ReturnCode GetAV(Signal oSignal, ref float fAV)
        {
            // fAV is set to 1.0 here rather than left unchanged, so callers must rely on the
            // return code and not on the value.
            if (m_oIMeasureSignal == null)              // if no interface to signal, there is an error                                                                                 
            {
                fAV = 1.0f;
                return ReturnCode.IOSignalNoMeasureInterface;
            }
            fAV = m_oIMeasureSignal.MeasureSignal(m_oAlignmentDevice, oSignal.m_oIOS);
           
            // An infinite reading is treated as a failure of the measure interface; fAV still
            // holds it on return.
            if (float.IsInfinity(fAV))
            {
                return ReturnCode.IOSignalErrorMeasureInterface;
            }
            return ReturnCode.OK;
        }

       
        /// <summary>
        /// Toleranzcheck absolut
        /// </summary>
        /// <param name="dAV">Gemessener Istwert (0..100 %)</param>
        /// <param name="dMax">Toleranz absolut (0..100 %)</param>
        /// <returns>0 oder Def.NameToleranceCheckError</returns>
        internal ReturnCode CheckToleranceAbs(double dAV, double dMax)
        {
            // This is a symmetric, inclusive band around zero. With dMax 2, both -2 and 2 pass and
            // 2.1 fails. A negative dMax makes every value fail.
            if (dAV > dMax || dAV < -dMax)       // Gibt es eine Abweichung?
            {
                return ReturnCode.IOSignalToHiAbs;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Toleranzcheck absolut mit Wert 
        /// </summary>
        /// <param name="dAV">Istwert (0..100 %)</param>
        /// <param name="dValue">Sollwert (0..100 %)</param>
        /// <param name="dMax">Toleranz absolut (0..100 %)</param>
        /// <returns>0 oder Def.NameToleranceCheckError</returns>
        internal ReturnCode CheckToleranceAbs(double dAV, double dValue, double dMax)
        {
            // The deviation is measured against the setpoint. For example, dAV 51 and dValue 50
            // with dMax 1 passes, because the difference is exactly 1.
            double dAbs = dAV - dValue;
            if (dAbs > dMax || dAbs < -dMax)    // Gibt es eine Abweichung?
            {
                return ReturnCode.IOSignalToHiAbs;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Toleranzcheck relativ    
        /// </summary>
        /// <param name="dAV">Gemessener Istwert (0..100 %)</param>
        /// <param name="dValue">Sollwert (0..100 %)</param>
        /// <param name="dMax">Toleranz relativ (0..100 %)</param>
        /// <returns>0 oder Def.NameToleranceCheckError</returns>
        internal ReturnCode CheckToleranceRel(double dAV, double dValue, double dMax)
        {
            // The percentage is relative to the measured value, not the setpoint. For example, dAV
            // 50 and dValue 49 give 2 %. If dAV is 0, the result is infinite (fails) or NaN when
            // dValue is also 0; NaN compares false, so it passes.
            double d = (100.0 * (dAV - dValue)/ dAV);
            if (d > dMax || d < -dMax)          // Gibt es eine Abweichung?
            {
                return ReturnCode.IOSignalToHiRel;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Alle Signale auf Default
        /// </summary>
        /// <returns></returns>
        internal virtual ReturnCode SetDefaultAll()
        {
            // The base role has nothing to reset and reports OK.
            return ReturnCode.OK;
        }

        /// <summary>
        /// Ablesezeit aus der Periodendauer (mindestens 20)
        /// </summary>
        /// <param name="nPeriodDuration"></param>
        internal void SetPeriodDuration(int nPeriodDuration)
        {
            // Period values below 20 are raised to 20. For example, 40 gives 100 and 10 gives 50.
            if (nPeriodDuration < 20)
            {
                nPeriodDuration = 20;
            }
            m_nTimeWaitUI = (int)(2.5 * nPeriodDuration);
        }

        /// <summary>
        /// These base versions report the signal as non-existent, so a role that does not override
        /// a calibration step rejects every IO_Signal for it.
        /// </summary>
        internal virtual ReturnCode CalOffset(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            return ReturnCode.IOSignalNotExist;
        }

        internal virtual ReturnCode CalOffsetEff(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            return ReturnCode.IOSignalNotExist;
        }

        internal virtual ReturnCode CalScaleInside(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            return ReturnCode.IOSignalNotExist;
        }

        internal virtual ReturnCode CalScaleTransformer(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            return ReturnCode.IOSignalNotExist;
        }

        internal virtual ReturnCode CalAnalogOutput(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            return ReturnCode.IOSignalNotExist;
        }

        internal virtual ReturnCode CalSetpoint(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
            return ReturnCode.IOSignalNotExist;
        }

        internal virtual ReturnCode CalTemperature(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
            return ReturnCode.IOSignalNotExist;
        }
    }
}
