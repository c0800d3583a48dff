#pragma warning disable 1591

namespace Insight.AutoUpdating
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1038.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vendor.example/updates/")]
    public partial class Detect3DVersion : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string versionField;
        
        private string componentNameField;
        
        private string serverComponentNameField;
        
        private string updateDateField;
        
        private string changeLogField;
        
        private string serverPackageNameField;
        
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
                this.RaisePropertyChanged("Version");
            }
        }
        
        public string ComponentName {
            get {
                return this.componentNameField;
            }
            set {
                this.componentNameField = value;
                this.RaisePropertyChanged("ComponentName");
            }
        }
        
        public string ServerComponentName {
            get {
                return this.serverComponentNameField;
            }
            set {
                this.serverComponentNameField = value;
                this.RaisePropertyChanged("ServerComponentName");
            }
        }
        
        public string UpdateDate {
            get {
                return this.updateDateField;
            }
            set {
                this.updateDateField = value;
                this.RaisePropertyChanged("UpdateDate");
            }
        }
        
        public string ChangeLog {
            get {
                return this.changeLogField;
            }
            set {
                this.changeLogField = value;
                this.RaisePropertyChanged("ChangeLog");
            }
        }
        
        public string ServerPackageName {
            get {
                return this.serverPackageNameField;
            }
            set {
                this.serverPackageNameField = value;
                this.RaisePropertyChanged("ServerPackageName");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1038.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vendor.example/updates/")]
    public partial class AppVersion : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string versionField;
        
        private string componentNameField;
        
        private string serverComponentNameField;
        
        private string updateDateField;
        
        private string changeLogField;
        
        private string serverPackageNameField;

        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
                this.RaisePropertyChanged("Version");
            }
        }
        
        public string ComponentName {
            get {
                return this.componentNameField;
            }
            set {
                this.componentNameField = value;
                this.RaisePropertyChanged("ComponentName");
            }
        }
        
        public string ServerComponentName {
            get {
                return this.serverComponentNameField;
            }
            set {
                this.serverComponentNameField = value;
                this.RaisePropertyChanged("ServerComponentName");
            }
        }
        
        public string UpdateDate {
            get {
                return this.updateDateField;
            }
            set {
                this.updateDateField = value;
                this.RaisePropertyChanged("UpdateDate");
            }
        }
        
        public string ChangeLog {
            get {
                return this.changeLogField;
            }
            set {
                this.changeLogField = value;
                this.RaisePropertyChanged("ChangeLog");
            }
        }
        
        public string ServerPackageName {
            get {
                return this.serverPackageNameField;
            }
            set {
                this.serverPackageNameField = value;
                this.RaisePropertyChanged("ServerPackageName");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute()]
    public interface UpdateServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://vendor.example/updates/UpdateService/LatestVersion", ReplyAction="http://vendor.example/updates/UpdateService/LatestVersionResponse")]
        Detect3DVersion LatestVersion();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://vendor.example/updates/UpdateService/LatestVersion", ReplyAction="http://vendor.example/updates/UpdateService/LatestVersionResponse")]
        System.IAsyncResult BeginLatestVersion(System.AsyncCallback callback, object asyncState);
        
        Detect3DVersion EndLatestVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://vendor.example/updates/UpdateService/LatestProductVersion", ReplyAction="http://vendor.example/updates/UpdateService/LatestProductVersionResponse")]
        AppVersion LatestProductVersion(string productString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://vendor.example/updates/UpdateService/LatestProductVersion", ReplyAction="http://vendor.example/updates/UpdateService/LatestProductVersionResponse")]
        System.IAsyncResult BeginLatestProductVersion(string productString, System.AsyncCallback callback, object asyncState);
        
        AppVersion EndLatestProductVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetVersionHistory", ReplyAction="http://vendor.example/updates/UpdateService/GetVersionHistoryResponse")]
        Detect3DVersion[] GetVersionHistory();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.vendor.example/GetVersionHistory", ReplyAction="http://vendor.example/updates/UpdateService/GetVersionHistoryResponse")]
        System.IAsyncResult BeginGetVersionHistory(System.AsyncCallback callback, object asyncState);
        
        Detect3DVersion[] EndGetVersionHistory(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetProductVersionHistory", ReplyAction="http://vendor.example/updates/UpdateService/GetProductVersionHistoryRespons" +
            "e")]
        AppVersion[] GetProductVersionHistory(string productString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.vendor.example/GetProductVersionHistory", ReplyAction="http://vendor.example/updates/UpdateService/GetProductVersionHistoryRespons" +
            "e")]
        System.IAsyncResult BeginGetProductVersionHistory(string productString, System.AsyncCallback callback, object asyncState);
        
        AppVersion[] EndGetProductVersionHistory(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://vendor.example/updates/UpdateService/UpdateLatestVersion", ReplyAction="http://vendor.example/updates/UpdateService/UpdateLatestVersionResponse")]
        bool UpdateLatestVersion(string newVersion, bool isCodeOnly, string signature);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://vendor.example/updates/UpdateService/UpdateLatestVersion", ReplyAction="http://vendor.example/updates/UpdateService/UpdateLatestVersionResponse")]
        System.IAsyncResult BeginUpdateLatestVersion(string newVersion, bool isCodeOnly, string signature, System.AsyncCallback callback, object asyncState);
        
        bool EndUpdateLatestVersion(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://vendor.example/updates/UpdateService/UpdateLatestProductVersion", ReplyAction="http://vendor.example/updates/UpdateService/UpdateLatestProductVersionRespons" +
            "e")]
        bool UpdateLatestProductVersion(string newVersion, bool isCodeOnly, string signature, string productString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://vendor.example/updates/UpdateService/UpdateLatestProductVersion", ReplyAction="http://vendor.example/updates/UpdateService/UpdateLatestProductVersionRespons" +
            "e")]
        System.IAsyncResult BeginUpdateLatestProductVersion(string newVersion, bool isCodeOnly, string signature, string productString, System.AsyncCallback callback, object asyncState);
        
        bool EndUpdateLatestProductVersion(System.IAsyncResult result);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface UpdateServiceSoapChannel : UpdateServiceSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpdateServiceSoapClient : System.ServiceModel.ClientBase<UpdateServiceSoap>, UpdateServiceSoap {
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.BeginOperationDelegate onBeginLatestVersionDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.EndOperationDelegate onEndLatestVersionDelegate;
        
        private System.Threading.SendOrPostCallback onLatestVersionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.BeginOperationDelegate onBeginLatestProductVersionDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.EndOperationDelegate onEndLatestProductVersionDelegate;
        
        private System.Threading.SendOrPostCallback onLatestProductVersionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.BeginOperationDelegate onBeginGetVersionHistoryDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.EndOperationDelegate onEndGetVersionHistoryDelegate;
        
        private System.Threading.SendOrPostCallback onGetVersionHistoryCompletedDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.BeginOperationDelegate onBeginGetProductVersionHistoryDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.EndOperationDelegate onEndGetProductVersionHistoryDelegate;
        
        private System.Threading.SendOrPostCallback onGetProductVersionHistoryCompletedDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.BeginOperationDelegate onBeginUpdateLatestVersionDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.EndOperationDelegate onEndUpdateLatestVersionDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateLatestVersionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.BeginOperationDelegate onBeginUpdateLatestProductVersionDelegate;
        
        private System.ServiceModel.ClientBase<UpdateServiceSoap>.EndOperationDelegate onEndUpdateLatestProductVersionDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateLatestProductVersionCompletedDelegate;
        
        public UpdateServiceSoapClient() {
        }
        
        public UpdateServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UpdateServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UpdateServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<LatestVersionCompletedEventArgs> LatestVersionCompleted;
        
        public event System.EventHandler<LatestProductVersionCompletedEventArgs> LatestProductVersionCompleted;
        
        public event System.EventHandler<GetVersionHistoryCompletedEventArgs> GetVersionHistoryCompleted;
        
        public event System.EventHandler<GetProductVersionHistoryCompletedEventArgs> GetProductVersionHistoryCompleted;
        
        public event System.EventHandler<UpdateLatestVersionCompletedEventArgs> UpdateLatestVersionCompleted;
        
        public event System.EventHandler<UpdateLatestProductVersionCompletedEventArgs> UpdateLatestProductVersionCompleted;
        
        public Detect3DVersion LatestVersion() {
            return base.Channel.LatestVersion();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginLatestVersion(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLatestVersion(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Detect3DVersion EndLatestVersion(System.IAsyncResult result) {
            return base.Channel.EndLatestVersion(result);
        }
        
        private System.IAsyncResult OnBeginLatestVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((UpdateServiceSoap)(this)).BeginLatestVersion(callback, asyncState);
        }
        
        private object[] OnEndLatestVersion(System.IAsyncResult result) {
            Detect3DVersion retVal = ((UpdateServiceSoap)(this)).EndLatestVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnLatestVersionCompleted(object state) {
            if ((this.LatestVersionCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.LatestVersionCompleted(this, new LatestVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LatestVersionAsync() {
            this.LatestVersionAsync(null);
        }
        
        public void LatestVersionAsync(object userState) {
            if ((this.onBeginLatestVersionDelegate == null)) {
                this.onBeginLatestVersionDelegate = new BeginOperationDelegate(this.OnBeginLatestVersion);
            }
            if ((this.onEndLatestVersionDelegate == null)) {
                this.onEndLatestVersionDelegate = new EndOperationDelegate(this.OnEndLatestVersion);
            }
            if ((this.onLatestVersionCompletedDelegate == null)) {
                this.onLatestVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLatestVersionCompleted);
            }
            base.InvokeAsync(this.onBeginLatestVersionDelegate, null, this.onEndLatestVersionDelegate, this.onLatestVersionCompletedDelegate, userState);
        }
        
        public AppVersion LatestProductVersion(string productString) {
            return base.Channel.LatestProductVersion(productString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginLatestProductVersion(string productString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLatestProductVersion(productString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AppVersion EndLatestProductVersion(System.IAsyncResult result) {
            return base.Channel.EndLatestProductVersion(result);
        }
        
        private System.IAsyncResult OnBeginLatestProductVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string productString = ((string)(inValues[0]));
            return ((UpdateServiceSoap)(this)).BeginLatestProductVersion(productString, callback, asyncState);
        }
        
        private object[] OnEndLatestProductVersion(System.IAsyncResult result) {
            AppVersion retVal = ((UpdateServiceSoap)(this)).EndLatestProductVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnLatestProductVersionCompleted(object state) {
            if ((this.LatestProductVersionCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.LatestProductVersionCompleted(this, new LatestProductVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LatestProductVersionAsync(string productString) {
            this.LatestProductVersionAsync(productString, null);
        }
        
        public void LatestProductVersionAsync(string productString, object userState) {
            if ((this.onBeginLatestProductVersionDelegate == null)) {
                this.onBeginLatestProductVersionDelegate = new BeginOperationDelegate(this.OnBeginLatestProductVersion);
            }
            if ((this.onEndLatestProductVersionDelegate == null)) {
                this.onEndLatestProductVersionDelegate = new EndOperationDelegate(this.OnEndLatestProductVersion);
            }
            if ((this.onLatestProductVersionCompletedDelegate == null)) {
                this.onLatestProductVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLatestProductVersionCompleted);
            }
            base.InvokeAsync(this.onBeginLatestProductVersionDelegate, new object[] {
                        productString}, this.onEndLatestProductVersionDelegate, this.onLatestProductVersionCompletedDelegate, userState);
        }
        
        public Detect3DVersion[] GetVersionHistory() {
            return base.Channel.GetVersionHistory();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetVersionHistory(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetVersionHistory(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Detect3DVersion[] EndGetVersionHistory(System.IAsyncResult result) {
            return base.Channel.EndGetVersionHistory(result);
        }
        
        private System.IAsyncResult OnBeginGetVersionHistory(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((UpdateServiceSoap)(this)).BeginGetVersionHistory(callback, asyncState);
        }
        
        private object[] OnEndGetVersionHistory(System.IAsyncResult result) {
            Detect3DVersion[] retVal = ((UpdateServiceSoap)(this)).EndGetVersionHistory(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetVersionHistoryCompleted(object state) {
            if ((this.GetVersionHistoryCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetVersionHistoryCompleted(this, new GetVersionHistoryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetVersionHistoryAsync() {
            this.GetVersionHistoryAsync(null);
        }
        
        public void GetVersionHistoryAsync(object userState) {
            if ((this.onBeginGetVersionHistoryDelegate == null)) {
                this.onBeginGetVersionHistoryDelegate = new BeginOperationDelegate(this.OnBeginGetVersionHistory);
            }
            if ((this.onEndGetVersionHistoryDelegate == null)) {
                this.onEndGetVersionHistoryDelegate = new EndOperationDelegate(this.OnEndGetVersionHistory);
            }
            if ((this.onGetVersionHistoryCompletedDelegate == null)) {
                this.onGetVersionHistoryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetVersionHistoryCompleted);
            }
            base.InvokeAsync(this.onBeginGetVersionHistoryDelegate, null, this.onEndGetVersionHistoryDelegate, this.onGetVersionHistoryCompletedDelegate, userState);
        }
        
        public AppVersion[] GetProductVersionHistory(string productString) {
            return base.Channel.GetProductVersionHistory(productString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetProductVersionHistory(string productString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetProductVersionHistory(productString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AppVersion[] EndGetProductVersionHistory(System.IAsyncResult result) {
            return base.Channel.EndGetProductVersionHistory(result);
        }
        
        private System.IAsyncResult OnBeginGetProductVersionHistory(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string productString = ((string)(inValues[0]));
            return ((UpdateServiceSoap)(this)).BeginGetProductVersionHistory(productString, callback, asyncState);
        }
        
        private object[] OnEndGetProductVersionHistory(System.IAsyncResult result) {
            AppVersion[] retVal = ((UpdateServiceSoap)(this)).EndGetProductVersionHistory(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetProductVersionHistoryCompleted(object state) {
            if ((this.GetProductVersionHistoryCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetProductVersionHistoryCompleted(this, new GetProductVersionHistoryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetProductVersionHistoryAsync(string productString) {
            this.GetProductVersionHistoryAsync(productString, null);
        }
        
        public void GetProductVersionHistoryAsync(string productString, object userState) {
            if ((this.onBeginGetProductVersionHistoryDelegate == null)) {
                this.onBeginGetProductVersionHistoryDelegate = new BeginOperationDelegate(this.OnBeginGetProductVersionHistory);
            }
            if ((this.onEndGetProductVersionHistoryDelegate == null)) {
                this.onEndGetProductVersionHistoryDelegate = new EndOperationDelegate(this.OnEndGetProductVersionHistory);
            }
            if ((this.onGetProductVersionHistoryCompletedDelegate == null)) {
                this.onGetProductVersionHistoryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetProductVersionHistoryCompleted);
            }
            base.InvokeAsync(this.onBeginGetProductVersionHistoryDelegate, new object[] {
                        productString}, this.onEndGetProductVersionHistoryDelegate, this.onGetProductVersionHistoryCompletedDelegate, userState);
        }
        
        public bool UpdateLatestVersion(string newVersion, bool isCodeOnly, string signature) {
            return base.Channel.UpdateLatestVersion(newVersion, isCodeOnly, signature);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateLatestVersion(string newVersion, bool isCodeOnly, string signature, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateLatestVersion(newVersion, isCodeOnly, signature, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndUpdateLatestVersion(System.IAsyncResult result) {
            return base.Channel.EndUpdateLatestVersion(result);
        }
        
        private System.IAsyncResult OnBeginUpdateLatestVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string newVersion = ((string)(inValues[0]));
            bool isCodeOnly = ((bool)(inValues[1]));
            string signature = ((string)(inValues[2]));
            return ((UpdateServiceSoap)(this)).BeginUpdateLatestVersion(newVersion, isCodeOnly, signature, callback, asyncState);
        }
        
        private object[] OnEndUpdateLatestVersion(System.IAsyncResult result) {
            bool retVal = ((UpdateServiceSoap)(this)).EndUpdateLatestVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUpdateLatestVersionCompleted(object state) {
            if ((this.UpdateLatestVersionCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateLatestVersionCompleted(this, new UpdateLatestVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateLatestVersionAsync(string newVersion, bool isCodeOnly, string signature) {
            this.UpdateLatestVersionAsync(newVersion, isCodeOnly, signature, null);
        }
        
        public void UpdateLatestVersionAsync(string newVersion, bool isCodeOnly, string signature, object userState) {
            if ((this.onBeginUpdateLatestVersionDelegate == null)) {
                this.onBeginUpdateLatestVersionDelegate = new BeginOperationDelegate(this.OnBeginUpdateLatestVersion);
            }
            if ((this.onEndUpdateLatestVersionDelegate == null)) {
                this.onEndUpdateLatestVersionDelegate = new EndOperationDelegate(this.OnEndUpdateLatestVersion);
            }
            if ((this.onUpdateLatestVersionCompletedDelegate == null)) {
                this.onUpdateLatestVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateLatestVersionCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateLatestVersionDelegate, new object[] {
                        newVersion,
                        isCodeOnly,
                        signature}, this.onEndUpdateLatestVersionDelegate, this.onUpdateLatestVersionCompletedDelegate, userState);
        }
        
        public bool UpdateLatestProductVersion(string newVersion, bool isCodeOnly, string signature, string productString) {
            return base.Channel.UpdateLatestProductVersion(newVersion, isCodeOnly, signature, productString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateLatestProductVersion(string newVersion, bool isCodeOnly, string signature, string productString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateLatestProductVersion(newVersion, isCodeOnly, signature, productString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndUpdateLatestProductVersion(System.IAsyncResult result) {
            return base.Channel.EndUpdateLatestProductVersion(result);
        }
        
        private System.IAsyncResult OnBeginUpdateLatestProductVersion(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string newVersion = ((string)(inValues[0]));
            bool isCodeOnly = ((bool)(inValues[1]));
            string signature = ((string)(inValues[2]));
            string productString = ((string)(inValues[3]));
            return ((UpdateServiceSoap)(this)).BeginUpdateLatestProductVersion(newVersion, isCodeOnly, signature, productString, callback, asyncState);
        }
        
        private object[] OnEndUpdateLatestProductVersion(System.IAsyncResult result) {
            bool retVal = ((UpdateServiceSoap)(this)).EndUpdateLatestProductVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUpdateLatestProductVersionCompleted(object state) {
            if ((this.UpdateLatestProductVersionCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateLatestProductVersionCompleted(this, new UpdateLatestProductVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateLatestProductVersionAsync(string newVersion, bool isCodeOnly, string signature, string productString) {
            this.UpdateLatestProductVersionAsync(newVersion, isCodeOnly, signature, productString, null);
        }
        
        public void UpdateLatestProductVersionAsync(string newVersion, bool isCodeOnly, string signature, string productString, object userState) {
            if ((this.onBeginUpdateLatestProductVersionDelegate == null)) {
                this.onBeginUpdateLatestProductVersionDelegate = new BeginOperationDelegate(this.OnBeginUpdateLatestProductVersion);
            }
            if ((this.onEndUpdateLatestProductVersionDelegate == null)) {
                this.onEndUpdateLatestProductVersionDelegate = new EndOperationDelegate(this.OnEndUpdateLatestProductVersion);
            }
            if ((this.onUpdateLatestProductVersionCompletedDelegate == null)) {
                this.onUpdateLatestProductVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateLatestProductVersionCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateLatestProductVersionDelegate, new object[] {
                        newVersion,
                        isCodeOnly,
                        signature,
                        productString}, this.onEndUpdateLatestProductVersionDelegate, this.onUpdateLatestProductVersionCompletedDelegate, userState);
        }
    }
}
#pragma warning restore 1591
