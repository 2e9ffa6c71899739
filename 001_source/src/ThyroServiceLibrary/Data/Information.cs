using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;

/// @file 
/// @brief Enthält die Klasse Information.
namespace ThyroServiceLibrary.Data
{
    /// @brief Klasse für Infomationstransport von @ref PortListService zum Client.
    /// @ingroup ThyroServiceLibrary
    [DataContract]
    [KnownType(typeof(InfoGroupParamAssembly))]
    [KnownType(typeof(InfoParamAssembly))]
    [KnownType(typeof(InfoParam))]
    [KnownType(typeof(InfoSendFunction))]
    [KnownType(typeof(InfoParamValue))]
    [KnownType(typeof(InfoParamLinkList))]
    [KnownType(typeof(InfoParamValueList))]
    [KnownType(typeof(InfoOther))]
    [KnownType(typeof(InfoDevice))]
    [KnownType(typeof(InfoGroupSubDevice))]
    [KnownType(typeof(InfoSubDevice))]
    public class Information
    {
        /// @brief Infotyp.
        [DataMember]
        public UInt32 m_unInfoTyp;
        /// @brief Portname.
        [DataMember]
        public String m_strPortName;        
        /// @brief Zu informierender Link.
        [DataMember]
        public Byte[] m_aucLink;
        /// @brief Zu versendendes Objekt.
        [DataMember]
        public Object m_oObject;
    }
}
