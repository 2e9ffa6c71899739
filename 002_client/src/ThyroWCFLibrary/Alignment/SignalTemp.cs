/*
 * Describes how a temperature signal is calibrated. It keeps Links to the actual value and the
 * temperature offset, adds no HWParams and sets no maximum value. A null name marks it not OK.
 */
using ThyroWCFLibrary.ThyroServiceReference;
using ThyroWCFLibrary.Model;
using ThyroWCFLibrary.HelperClass;

namespace ThyroWCFLibrary.Alignment
{
    /// <summary>
    /// Calibration for Signal Temp
    /// </summary>
    class SignalTemp : Signal
    {
        internal SignalTemp(IO_Signal oIOS, bool bMasterOnly,
            string strActualValue, string strTempOffset)
        {
            m_oIOS = oIOS;
            m_bMasterOnly = bMasterOnly;

            if (strActualValue == null || 
                strTempOffset == null)
            {
                // This is the same inherited status field that the other signal kinds clear
                // without the base qualifier.
                base.m_bStatusOK = false;
                return;
            }
            
            m_oActualValue = new Link(strActualValue);
            m_oTempOffset = new Link(strTempOffset);
        }

    }
}
