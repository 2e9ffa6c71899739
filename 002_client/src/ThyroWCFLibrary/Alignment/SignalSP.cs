/*
 * Describes how a setpoint signal is calibrated. It stores the IO signal, master flag and maximum
 * value, then adds range, scale min and scale max as HWParams in that order, and keeps Links for
 * the actual value and the SP cal target. A null name marks the signal not OK and leaves the list
 * and Links unset.
 */
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Calibration for Signal SP
    /// </summary>
    class SignalSP : Signal
    {
        internal SignalSP(IO_Signal oIOS, bool bMasterOnly, float fMaxValue,
            string strRange, ulong ulRangeValue,
            string strScaleMin, ulong ulScaleMinValue,
            string strScaleMax, ulong ulScaleMaxValue, 
            string strActualValue, string strSPCal)
        {
            m_oIOS = oIOS;
            m_bMasterOnly = bMasterOnly;
            m_fMaxValue = fMaxValue;

            // Only these five names exist for this signal kind, and all are checked before
            // anything is added.
            if (strRange == null || 
                strActualValue == null || 
                strScaleMin == null || 
                strScaleMax == null || 
                strSPCal == null)
            {
                m_bStatusOK = false;
                return;
            }
            
            m_listHWParam.Add(new HWParam(new Link(strRange), ulRangeValue));
            m_listHWParam.Add(new HWParam(new Link(strScaleMin), ulScaleMinValue));
            m_listHWParam.Add(new HWParam(new Link(strScaleMax), ulScaleMaxValue));
            
            m_oActualValue = new Link(strActualValue);
            m_oSPCal = new Link(strSPCal);
        }

    }
}
