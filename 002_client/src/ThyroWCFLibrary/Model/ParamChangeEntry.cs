/*
 * Records one parameter change: its time, the old and new Param, and an entry ID. The constructor
 * and each getter build new Param objects from the stored ones with the Param(Param) constructor,
 * so callers never hold the stored instances.
 */
using System;

namespace ThyroWCFLibrary.Model
{
    public class ParamChangeEntry
    {
        /// <summary>
        /// A public field, so unlike the other members it can be overwritten directly.
        /// </summary>
        public DateTime m_oDateTime;
        private Param m_oParamOld;
        private Param m_oParamNew;
        private int m_intEntryID;

        public DateTime oDateTime
        {
            get { return m_oDateTime; }
        }

        public Param oParamOld
        {
            get { return new Param(m_oParamOld); }
        }

        public Param oParamNew
        {
            get { return new Param(m_oParamNew); }
        }

        public int intEntryID
        {
            get { return m_intEntryID; }
        }

        public ParamChangeEntry(DateTime oDateTime, Param oParamOld, Param oParamNew, int intEntryID)
        {
            this.m_oDateTime = oDateTime;
            this.m_oParamOld = new Param(oParamOld);
            this.m_oParamNew = new Param(oParamNew);
            this.m_intEntryID = intEntryID;
        }
    }
}
