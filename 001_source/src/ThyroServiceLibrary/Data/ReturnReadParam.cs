/*
 * Data contracts for parameter read results: a return code with one 64-bit value, or a return code
 * with an array of parameter IDs and an array of values.
 */
using System;
using System.Runtime.Serialization;

namespace ThyroServiceLibrary.Data
{
    [DataContract]
    public class ReturnReadParam
    {
        [DataMember]
        public UInt32 m_unRC;
        [DataMember]
        public UInt64 m_ulValue;
    }

    [DataContract]
    public class ReturnReadParamAssembly
    {
        [DataMember]
        public UInt32 m_unRC;
        [DataMember]
        public byte[] m_aucParamID;
        [DataMember]
        public UInt64[] m_aulValue;
    }
}
