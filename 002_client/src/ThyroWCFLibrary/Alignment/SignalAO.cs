/*
 * Describes how an analog output signal is calibrated. It stores the IO signal, the master-only
 * flag and the maximum value. It then pairs each parameter name with the value to write as a
 * HWParam in the inherited list: average, range, phase, value, value ph, scale min and scale max,
 * in that order. The last three names become Links for the output value, the offset and the cal
 * targets. If any of the ten names is null, the signal is marked not OK and nothing is added.
 */
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Calibration for Signal AO
    /// </summary>
    class SignalAO : Signal
    {
        internal SignalAO(IO_Signal oIOS, bool bMasterOnly, float fMaxValue,
            string strAverage, ulong ulAverageValue,
            string strRange, ulong ulRangeValue,
            string strPhase, ulong ulPhaseValue,
            string strValue, ulong ulValueValue,
            string strValuePh, ulong ulValuePhValue,
            string strScaleMin, float fScaleMinValue,
            string strScaleMax, float fScaleMaxValue,
            string strOutputValue, string strAOOffset, string strAOCal)            
        {
            m_oIOS = oIOS;
            m_bMasterOnly = bMasterOnly;
            m_fMaxValue = fMaxValue;

            // All ten names are checked before any Link is built, so the list is never partly
            // filled. The IO signal, master flag and maximum value are already stored when this
            // check fails.
            if (strAverage == null || 
                strRange == null || 
                strPhase == null || 
                strValue == null || 
                strValuePh == null || 
                strScaleMin == null || 
                strScaleMax == null || 
                strOutputValue == null || 
                strAOOffset == null || 
                strAOCal == null)
            {
                m_bStatusOK = false;
                return;
            }
            
            m_listHWParam.Add(new HWParam(new Link(strAverage), ulAverageValue));
            m_listHWParam.Add(new HWParam(new Link(strRange), ulRangeValue));
            m_listHWParam.Add(new HWParam(new Link(strPhase), ulPhaseValue));
            m_listHWParam.Add(new HWParam(new Link(strValue), ulValueValue));
            m_listHWParam.Add(new HWParam(new Link(strValuePh), ulValuePhValue));
            // Scale min and max are passed as float here, while SignalSP passes them as ulong, so
            // a different HWParam constructor overload is chosen.
            m_listHWParam.Add(new HWParam(new Link(strScaleMin), fScaleMinValue));
            m_listHWParam.Add(new HWParam(new Link(strScaleMax), fScaleMaxValue));

            m_oOutputValue = new Link(strOutputValue);
            m_oAOOffset = new Link(strAOOffset);
            m_oAOCal = new Link(strAOCal);
        }
    }
}
