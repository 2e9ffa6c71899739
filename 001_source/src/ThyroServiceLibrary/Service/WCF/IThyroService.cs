/*
 * Declares a duplex WCF contract. Clients call request/reply operations, most addressed by a port
 * name and a byte-array link, and the service can push Information objects back through the
 * callback contract.
 */
using System;
using System.ServiceModel;

using ThyroServiceLibrary.Data;

namespace ThyroServiceLibrary.Service.WCF
{
    /// <summary>
    /// Setting CallbackContract means clients must supply an IThyroServiceCallback implementation,
    /// so the binding must support duplex communication.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IThyroServiceCallback))]
    public interface IThyroService
    {
        [OperationContract]
        uint ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress);

        [OperationContract]
        ReturnReadParam ReadParam(string strPortName, byte[] aucLink);

        [OperationContract]
        ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink);

        [OperationContract]
        uint WriteParam(string strPortName, byte[] aucLink, ulong ulValue);

        [OperationContract]
        uint SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC);

        [OperationContract]
        uint DoOrder(string strPortName, byte[] aucLink, byte ucOC);

        [OperationContract]
        DateTime GetServerDateTime();
    }

    // Define a WCF service callback contract. 
    [ServiceContract]
    public interface IThyroServiceCallback
    {
        /// <summary>
        /// This is one-way, so the service sends NewInfo without waiting for the client to reply.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NewInfo(Information oInfo);
    }
}
