/*
 * One timestamped entry of a parameter set, holding the raw values from an InfoParamValueList,
 * optional float values and its ID in the set. The constructors store the arrays they are given
 * without copying them. The getters hand out clones, so callers who change a returned array do not
 * change the entry.
 */
using System;
using ThyroWCFLibrary.ThyroServiceReference;

namespace ThyroWCFLibrary.Model
{
    public class ParamSetEntry
    {
        #region Declaration
        private DateTime m_oDateTime;
        private UInt64[] m_aulValue;
        private float[] m_afValue;

        private int m_intEntryID;
        #endregion // Declaration

        #region Properties
        /// <summary>
        /// date and time the parameter was changed
        /// </summary>
        public DateTime oDateTime
        {
            get { return m_oDateTime; }
        }

        /// <summary>
        /// values
        /// </summary>
        public UInt64[] aulValue
        {
            get 
            {
                // A null array stays null, and cloning a UInt64 array copies its values.
                if (m_aulValue != null)
                    return (UInt64[])m_aulValue.Clone();

                return null;
            }
        }

        /// <summary>
        /// values
        /// </summary>
        public float[] afValue
        {
            get 
            {
                // Null whenever the two-argument constructor was used.
                if (m_afValue != null)
                    return (float[])m_afValue.Clone();

                return null;
            }
        }

        /// <summary>
        /// the id in the whole ParamSet
        /// </summary>
        public int intEntryID
        {
            get { return m_intEntryID; }
        }
        #endregion // Properties

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ParamSetEntry(InfoParamValueList oInfo, int intEntryID)
        {
            this.m_oDateTime = oInfo.oDateTime;
            // The stored array is the same instance as oInfo.aulValue, so later changes through
            // oInfo show up here.
            this.m_aulValue = oInfo.aulValue;
            this.m_intEntryID = intEntryID;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ParamSetEntry(InfoParamValueList oInfo, int intEntryID, float[] afInValue)
            : this(oInfo, intEntryID)
        {
            // The chained constructor has already set the time, values and ID when this line runs.
            this.m_afValue = afInValue;
        }
        #endregion // constructors
    }
}
