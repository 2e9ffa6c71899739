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
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IThyroService/NewInfo")]
        void NewInfo(ThyroWCFLibrary.ThyroServiceReference.Information oInfo);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IThyroServiceChannel : ThyroWCFLibrary.ThyroServiceReference.IThyroService, System.ServiceModel.IClientChannel {
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ThyroServiceClient : System.ServiceModel.DuplexClientBase<ThyroWCFLibrary.ThyroServiceReference.IThyroService>, ThyroWCFLibrary.ThyroServiceReference.IThyroService {

        public ThyroServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }

        public uint ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress) {
            return base.Channel.ChangeAddress(strPortName, aucLink, ucNewAddress);
        }

        public ThyroWCFLibrary.ThyroServiceReference.ReturnReadParam ReadParam(string strPortName, byte[] aucLink) {
            return base.Channel.ReadParam(strPortName, aucLink);
        }

        public ThyroWCFLibrary.ThyroServiceReference.ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink) {
            return base.Channel.ReadParamAssembly(strPortName, aucLink);
        }

        public uint WriteParam(string strPortName, byte[] aucLink, ulong ulValue) {
            return base.Channel.WriteParam(strPortName, aucLink, ulValue);
        }

        public uint SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC) {
            return base.Channel.SendFunctionCode(strPortName, aucLink, ucFC);
        }

        public uint DoOrder(string strPortName, byte[] aucLink, byte ucOC) {
            return base.Channel.DoOrder(strPortName, aucLink, ucOC);
        }

        public System.DateTime GetServerDateTime() {
            return base.Channel.GetServerDateTime();
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoDevice))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoGroupSubDevice))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoSubDevice))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoGroupParamAssembly))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoParamAssembly))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoParam))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoParamValue))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoSendFunction))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoParamLinkList))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoParamValueList))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ThyroWCFLibrary.ThyroServiceReference.InfoOther))]
    public partial class Information {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint m_unInfoTyp;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string m_strPortName;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] m_aucLink;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object m_oObject;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public partial class ReturnReadParam {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint m_unRC;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong m_ulValue;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public partial class ReturnReadParamAssembly {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint m_unRC;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] m_aucParamID;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong[] m_aulValue;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoDevice
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte[] aucDeviceNumber;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte[] aucFC;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoGroupSubDevice
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte ucGroupSubDeviceID;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public string strGroupSubDeviceName; // = Group name
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoSubDevice
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte ucInstance;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte[] aucDeviceNumber;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte[] aucFC;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public string strInstanceName; // = Subdevice name
      [System.Runtime.Serialization.DataMemberAttribute()]
      public string strConnectionName; // = Port name of the port the subdevice is connected to
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoGroupParamAssembly
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte ucGroupParamAssemblyID;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public string strGroupParamAssemblyName;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoParamAssembly
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte ucInstance;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public string strInstanceName;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoParam
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte ucParamID;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public string strSymbol;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public ulong ulProperty;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public ulong ulDefault;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public ulong ulMin;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public ulong ulMax;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public ulong ulValue;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public bool bChanged;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoParamValue
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public System.DateTime oDateTime; // = UTC time always
      [System.Runtime.Serialization.DataMemberAttribute()]
      public ulong ulValue;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public bool bChanged;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoSendFunction
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public System.DateTime oDateTime; // = UTC time always
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte ucFC;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoParamLinkList
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte[][] aucValue;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoParamValueList
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public System.DateTime oDateTime; // = UTC time always
      [System.Runtime.Serialization.DataMemberAttribute()]
      public ulong[] aulValue;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/ThyroServiceLibrary.Data")]
    public class InfoOther
    {
      [System.Runtime.Serialization.DataMemberAttribute()]
      public System.UInt32 m_unInfoOtherTyp; //  0 = none,
      // > 0 see InfoOtherTyp
      [System.Runtime.Serialization.DataMemberAttribute()]
      public System.UInt32 m_unReturnCode;
      [System.Runtime.Serialization.DataMemberAttribute()]
      public byte[] aucData; // for int data 
      [System.Runtime.Serialization.DataMemberAttribute()]
      public string[] astrData; // for String data
    }
}
