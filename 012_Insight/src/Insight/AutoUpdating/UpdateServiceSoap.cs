namespace Insight.AutoUpdating {
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://portal.updates.example/", ConfigurationName="AutoUpdating.UpdateServiceSoap")]
    public interface UpdateServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://portal.updates.example/LatestVersion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Detect3DVersion LatestVersion();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://portal.updates.example/LatestVersion", ReplyAction="*")]
        System.IAsyncResult BeginLatestVersion(System.AsyncCallback callback, object asyncState);
        
        Detect3DVersion EndLatestVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://portal.updates.example/LatestProductVersion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AppVersion LatestProductVersion(string productString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://portal.updates.example/LatestProductVersion", ReplyAction="*")]
        System.IAsyncResult BeginLatestProductVersion(string productString, System.AsyncCallback callback, object asyncState);
        
        AppVersion EndLatestProductVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://portal.updates.example/GetVersionHistory", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Detect3DVersion[] GetVersionHistory();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://portal.updates.example/GetVersionHistory", ReplyAction="*")]
        System.IAsyncResult BeginGetVersionHistory(System.AsyncCallback callback, object asyncState);
        
        Detect3DVersion[] EndGetVersionHistory(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://portal.updates.example/GetProductVersionHistory", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AppVersion[] GetProductVersionHistory(string productString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://portal.updates.example/GetProductVersionHistory", ReplyAction="*")]
        System.IAsyncResult BeginGetProductVersionHistory(string productString, System.AsyncCallback callback, object asyncState);
        
        AppVersion[] EndGetProductVersionHistory(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://portal.updates.example/UpdateLatestVersion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool UpdateLatestVersion(string newVersion, bool isCodeOnly, string signature);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://portal.updates.example/UpdateLatestVersion", ReplyAction="*")]
        System.IAsyncResult BeginUpdateLatestVersion(string newVersion, bool isCodeOnly, string signature, System.AsyncCallback callback, object asyncState);
        
        bool EndUpdateLatestVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://portal.updates.example/UpdateLatestProductVersion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool UpdateLatestProductVersion(string newVersion, bool isCodeOnly, string signature, string productString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://portal.updates.example/UpdateLatestProductVersion", ReplyAction="*")]
        System.IAsyncResult BeginUpdateLatestProductVersion(string newVersion, bool isCodeOnly, string signature, string productString, System.AsyncCallback callback, object asyncState);
        
        bool EndUpdateLatestProductVersion(System.IAsyncResult result);
    }
}
