namespace ThyroWCFLibrary.ThyroServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ThyroServiceReference.IThyroService", CallbackContract=typeof(IThyroServiceCallback))]
    public interface IThyroService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IThyroService/ChangeAddress", ReplyAction="http://tempuri.org/IThyroService/ChangeAddressResponse")]
        System.UInt32 ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IThyroService/ReadParam", ReplyAction="http://tempuri.org/IThyroService/ReadParamResponse")]
        ThyroWCFLibrary.ThyroServiceReference.ReturnReadParam ReadParam(string strPortName, byte[] aucLink);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IThyroService/ReadParamAssembly", ReplyAction="http://tempuri.org/IThyroService/ReadParamAssemblyResponse")]
        ThyroWCFLibrary.ThyroServiceReference.ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IThyroService/WriteParam", ReplyAction="http://tempuri.org/IThyroService/WriteParamResponse")]
        System.UInt32 WriteParam(string strPortName, byte[] aucLink, ulong ulValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IThyroService/SendFunctionCode", ReplyAction="http://tempuri.org/IThyroService/SendFunctionCodeResponse")]
        System.UInt32 SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IThyroService/DoOrder", ReplyAction="http://tempuri.org/IThyroService/DoOrderResponse")]
        System.UInt32 DoOrder(string strPortName, byte[] aucLink, byte ucOC);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IThyroService/GetServerDateTime", ReplyAction="http://tempuri.org/IThyroService/GetServerDateTimeResponse")]
        System.DateTime GetServerDateTime();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IThyroServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IThyroService/NewInfo", ReplyAction="http://tempuri.org/IThyroService/NewInfoResponse")]
        void NewInfo(ThyroWCFLibrary.ThyroServiceReference.Information oInfo);
    }
}
