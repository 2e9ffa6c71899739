using System;

namespace ThyroWCFLibrary.Model
{
    /// <summary>
    /// Actual values of a subdevice: the same list of links and entries as the data logger
    /// </summary>
    public class ActualValues : DataLogger
    {
        // Members
        //
        private string m_strLocation;

        public string strLocation
        {
            get
            {
                return m_strLocation;
            }
        }

        public ActualValues(ThyroServiceReference.InfoParamLinkList oInfo, string strLocation)
            : base(oInfo)
        {
            m_strLocation = strLocation;
        }
    }
}
