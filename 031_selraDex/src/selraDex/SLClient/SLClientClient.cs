#pragma warning disable 1591

namespace selraDex.SLClient {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SLClientClient : System.ServiceModel.ClientBase<ISLClient>, ISLClient {
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginGetDSNamesDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndGetDSNamesDelegate;
        
        private System.Threading.SendOrPostCallback onGetDSNamesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginGetDataSetDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndGetDataSetDelegate;
        
        private System.Threading.SendOrPostCallback onGetDataSetCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginGetMenusDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndGetMenusDelegate;
        
        private System.Threading.SendOrPostCallback onGetMenusCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginSetChachedSelectionDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndSetChachedSelectionDelegate;
        
        private System.Threading.SendOrPostCallback onSetChachedSelectionCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginLogErrorDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndLogErrorDelegate;
        
        private System.Threading.SendOrPostCallback onLogErrorCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginSaveGridSettingsDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndSaveGridSettingsDelegate;
        
        private System.Threading.SendOrPostCallback onSaveGridSettingsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginDeleteGridSettingsDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndDeleteGridSettingsDelegate;
        
        private System.Threading.SendOrPostCallback onDeleteGridSettingsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginGetGridSettingsDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndGetGridSettingsDelegate;
        
        private System.Threading.SendOrPostCallback onGetGridSettingsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginSaveSuppressAnimationSettingsDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndSaveSuppressAnimationSettingsDelegate;
        
        private System.Threading.SendOrPostCallback onSaveSuppressAnimationSettingsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public event System.EventHandler<GetDSNamesCompletedEventArgs> GetDSNamesCompleted;
        
        public event System.EventHandler<GetDataSetCompletedEventArgs> GetDataSetCompleted;
        
        public event System.EventHandler<GetMenusCompletedEventArgs> GetMenusCompleted;
        
        public event System.EventHandler<SetChachedSelectionCompletedEventArgs> SetChachedSelectionCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> LogErrorCompleted;
        
        public event System.EventHandler<SaveGridSettingsCompletedEventArgs> SaveGridSettingsCompleted;
        
        public event System.EventHandler<DeleteGridSettingsCompletedEventArgs> DeleteGridSettingsCompleted;
        
        public event System.EventHandler<GetGridSettingsCompletedEventArgs> GetGridSettingsCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SaveSuppressAnimationSettingsCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        public SLClientClient() {
        }
        
        public SLClientClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SLClientClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SLClientClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SLClientClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Net.CookieContainer CookieContainer
        {
            get
            {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null))
                {
                    return httpCookieContainerManager.CookieContainer;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null))
                {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else
                {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an" +
                            " HttpCookieContainerBindingElement.");
                }
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginGetDSNames(string UniqueId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDSNames(UniqueId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Collections.ObjectModel.ObservableCollection<string> ISLClient.EndGetDSNames(System.IAsyncResult result) {
            return base.Channel.EndGetDSNames(result);
        }
        
        private System.IAsyncResult OnBeginGetDSNames(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string UniqueId = ((string)(inValues[0]));
            return ((ISLClient)(this)).BeginGetDSNames(UniqueId, callback, asyncState);
        }
        
        private object[] OnEndGetDSNames(System.IAsyncResult result) {
            System.Collections.ObjectModel.ObservableCollection<string> retVal = ((ISLClient)(this)).EndGetDSNames(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDSNamesCompleted(object state) {
            if ((this.GetDSNamesCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.GetDSNamesCompleted(this, new GetDSNamesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDSNamesAsync(string UniqueId) {
            this.GetDSNamesAsync(UniqueId, null);
        }
        
        public void GetDSNamesAsync(string UniqueId, object userState) {
            if ((this.onBeginGetDSNamesDelegate == null)) {
                this.onBeginGetDSNamesDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginGetDSNames);
            }
            if ((this.onEndGetDSNamesDelegate == null)) {
                this.onEndGetDSNamesDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndGetDSNames);
            }
            if ((this.onGetDSNamesCompletedDelegate == null)) {
                this.onGetDSNamesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDSNamesCompleted);
            }
            base.InvokeAsync(this.onBeginGetDSNamesDelegate, new object[] {
                        UniqueId}, this.onEndGetDSNamesDelegate, this.onGetDSNamesCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginGetDataSet(string UniqueId, string DSName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDataSet(UniqueId, DSName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DataSetDataContract ISLClient.EndGetDataSet(System.IAsyncResult result) {
            return base.Channel.EndGetDataSet(result);
        }
        
        private System.IAsyncResult OnBeginGetDataSet(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string UniqueId = ((string)(inValues[0]));
            string DSName = ((string)(inValues[1]));
            return ((ISLClient)(this)).BeginGetDataSet(UniqueId, DSName, callback, asyncState);
        }
        
        private object[] OnEndGetDataSet(System.IAsyncResult result) {
            DataSetDataContract retVal = ((ISLClient)(this)).EndGetDataSet(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDataSetCompleted(object state) {
            if ((this.GetDataSetCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.GetDataSetCompleted(this, new GetDataSetCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDataSetAsync(string UniqueId, string DSName) {
            this.GetDataSetAsync(UniqueId, DSName, null);
        }
        
        public void GetDataSetAsync(string UniqueId, string DSName, object userState) {
            if ((this.onBeginGetDataSetDelegate == null)) {
                this.onBeginGetDataSetDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginGetDataSet);
            }
            if ((this.onEndGetDataSetDelegate == null)) {
                this.onEndGetDataSetDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndGetDataSet);
            }
            if ((this.onGetDataSetCompletedDelegate == null)) {
                this.onGetDataSetCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDataSetCompleted);
            }
            base.InvokeAsync(this.onBeginGetDataSetDelegate, new object[] {
                        UniqueId,
                        DSName}, this.onEndGetDataSetDelegate, this.onGetDataSetCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginGetMenus(string sCurrentUser, string sCurrentCulture, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetMenus(sCurrentUser, sCurrentCulture, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, PTAction>>> ISLClient.EndGetMenus(System.IAsyncResult result) {
            return base.Channel.EndGetMenus(result);
        }
        
        private System.IAsyncResult OnBeginGetMenus(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string sCurrentUser = ((string)(inValues[0]));
            string sCurrentCulture = ((string)(inValues[1]));
            return ((ISLClient)(this)).BeginGetMenus(sCurrentUser, sCurrentCulture, callback, asyncState);
        }
        
        private object[] OnEndGetMenus(System.IAsyncResult result) {
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, PTAction>>> retVal = ((ISLClient)(this)).EndGetMenus(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetMenusCompleted(object state) {
            if ((this.GetMenusCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.GetMenusCompleted(this, new GetMenusCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetMenusAsync(string sCurrentUser, string sCurrentCulture) {
            this.GetMenusAsync(sCurrentUser, sCurrentCulture, null);
        }
        
        public void GetMenusAsync(string sCurrentUser, string sCurrentCulture, object userState) {
            if ((this.onBeginGetMenusDelegate == null)) {
                this.onBeginGetMenusDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginGetMenus);
            }
            if ((this.onEndGetMenusDelegate == null)) {
                this.onEndGetMenusDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndGetMenus);
            }
            if ((this.onGetMenusCompletedDelegate == null)) {
                this.onGetMenusCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetMenusCompleted);
            }
            base.InvokeAsync(this.onBeginGetMenusDelegate, new object[] {
                        sCurrentUser,
                        sCurrentCulture}, this.onEndGetMenusDelegate, this.onGetMenusCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginSetChachedSelection(string selection, string type, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSetChachedSelection(selection, type, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ISLClient.EndSetChachedSelection(System.IAsyncResult result) {
            return base.Channel.EndSetChachedSelection(result);
        }
        
        private System.IAsyncResult OnBeginSetChachedSelection(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string selection = ((string)(inValues[0]));
            string type = ((string)(inValues[1]));
            return ((ISLClient)(this)).BeginSetChachedSelection(selection, type, callback, asyncState);
        }
        
        private object[] OnEndSetChachedSelection(System.IAsyncResult result) {
            string retVal = ((ISLClient)(this)).EndSetChachedSelection(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSetChachedSelectionCompleted(object state) {
            if ((this.SetChachedSelectionCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.SetChachedSelectionCompleted(this, new SetChachedSelectionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetChachedSelectionAsync(string selection, string type) {
            this.SetChachedSelectionAsync(selection, type, null);
        }
        
        public void SetChachedSelectionAsync(string selection, string type, object userState) {
            if ((this.onBeginSetChachedSelectionDelegate == null)) {
                this.onBeginSetChachedSelectionDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginSetChachedSelection);
            }
            if ((this.onEndSetChachedSelectionDelegate == null)) {
                this.onEndSetChachedSelectionDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndSetChachedSelection);
            }
            if ((this.onSetChachedSelectionCompletedDelegate == null)) {
                this.onSetChachedSelectionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetChachedSelectionCompleted);
            }
            base.InvokeAsync(this.onBeginSetChachedSelectionDelegate, new object[] {
                        selection,
                        type}, this.onEndSetChachedSelectionDelegate, this.onSetChachedSelectionCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginLogError(string SessionId, string source, string message, string stackTrace, string user, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLogError(SessionId, source, message, stackTrace, user, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void ISLClient.EndLogError(System.IAsyncResult result) {
            base.Channel.EndLogError(result);
        }
        
        private System.IAsyncResult OnBeginLogError(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string SessionId = ((string)(inValues[0]));
            string source = ((string)(inValues[1]));
            string message = ((string)(inValues[2]));
            string stackTrace = ((string)(inValues[3]));
            string user = ((string)(inValues[4]));
            return ((ISLClient)(this)).BeginLogError(SessionId, source, message, stackTrace, user, callback, asyncState);
        }
        
        private object[] OnEndLogError(System.IAsyncResult result) {
            ((ISLClient)(this)).EndLogError(result);
            return null;
        }
        
        private void OnLogErrorCompleted(object state) {
            if ((this.LogErrorCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.LogErrorCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LogErrorAsync(string SessionId, string source, string message, string stackTrace, string user) {
            this.LogErrorAsync(SessionId, source, message, stackTrace, user, null);
        }
        
        public void LogErrorAsync(string SessionId, string source, string message, string stackTrace, string user, object userState) {
            if ((this.onBeginLogErrorDelegate == null)) {
                this.onBeginLogErrorDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginLogError);
            }
            if ((this.onEndLogErrorDelegate == null)) {
                this.onEndLogErrorDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndLogError);
            }
            if ((this.onLogErrorCompletedDelegate == null)) {
                this.onLogErrorCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLogErrorCompleted);
            }
            base.InvokeAsync(this.onBeginLogErrorDelegate, new object[] {
                        SessionId,
                        source,
                        message,
                        stackTrace,
                        user}, this.onEndLogErrorDelegate, this.onLogErrorCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginSaveGridSettings(ReportSettingsDataContract settings, string user, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveGridSettings(settings, user, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ISLClient.EndSaveGridSettings(System.IAsyncResult result) {
            return base.Channel.EndSaveGridSettings(result);
        }
        
        private System.IAsyncResult OnBeginSaveGridSettings(object[] inValues, System.AsyncCallback callback, object asyncState) {
            ReportSettingsDataContract settings = ((ReportSettingsDataContract)(inValues[0]));
            string user = ((string)(inValues[1]));
            return ((ISLClient)(this)).BeginSaveGridSettings(settings, user, callback, asyncState);
        }
        
        private object[] OnEndSaveGridSettings(System.IAsyncResult result) {
            string retVal = ((ISLClient)(this)).EndSaveGridSettings(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSaveGridSettingsCompleted(object state) {
            if ((this.SaveGridSettingsCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.SaveGridSettingsCompleted(this, new SaveGridSettingsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SaveGridSettingsAsync(ReportSettingsDataContract settings, string user) {
            this.SaveGridSettingsAsync(settings, user, null);
        }
        
        public void SaveGridSettingsAsync(ReportSettingsDataContract settings, string user, object userState) {
            if ((this.onBeginSaveGridSettingsDelegate == null)) {
                this.onBeginSaveGridSettingsDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginSaveGridSettings);
            }
            if ((this.onEndSaveGridSettingsDelegate == null)) {
                this.onEndSaveGridSettingsDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndSaveGridSettings);
            }
            if ((this.onSaveGridSettingsCompletedDelegate == null)) {
                this.onSaveGridSettingsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveGridSettingsCompleted);
            }
            base.InvokeAsync(this.onBeginSaveGridSettingsDelegate, new object[] {
                        settings,
                        user}, this.onEndSaveGridSettingsDelegate, this.onSaveGridSettingsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginDeleteGridSettings(string reportName, string dataSetName, string settingName, string user, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginDeleteGridSettings(reportName, dataSetName, settingName, user, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string ISLClient.EndDeleteGridSettings(System.IAsyncResult result) {
            return base.Channel.EndDeleteGridSettings(result);
        }
        
        private System.IAsyncResult OnBeginDeleteGridSettings(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string reportName = ((string)(inValues[0]));
            string dataSetName = ((string)(inValues[1]));
            string settingName = ((string)(inValues[2]));
            string user = ((string)(inValues[3]));
            return ((ISLClient)(this)).BeginDeleteGridSettings(reportName, dataSetName, settingName, user, callback, asyncState);
        }
        
        private object[] OnEndDeleteGridSettings(System.IAsyncResult result) {
            string retVal = ((ISLClient)(this)).EndDeleteGridSettings(result);
            return new object[] {
                    retVal};
        }
        
        private void OnDeleteGridSettingsCompleted(object state) {
            if ((this.DeleteGridSettingsCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.DeleteGridSettingsCompleted(this, new DeleteGridSettingsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void DeleteGridSettingsAsync(string reportName, string dataSetName, string settingName, string user) {
            this.DeleteGridSettingsAsync(reportName, dataSetName, settingName, user, null);
        }
        
        public void DeleteGridSettingsAsync(string reportName, string dataSetName, string settingName, string user, object userState) {
            if ((this.onBeginDeleteGridSettingsDelegate == null)) {
                this.onBeginDeleteGridSettingsDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginDeleteGridSettings);
            }
            if ((this.onEndDeleteGridSettingsDelegate == null)) {
                this.onEndDeleteGridSettingsDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndDeleteGridSettings);
            }
            if ((this.onDeleteGridSettingsCompletedDelegate == null)) {
                this.onDeleteGridSettingsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnDeleteGridSettingsCompleted);
            }
            base.InvokeAsync(this.onBeginDeleteGridSettingsDelegate, new object[] {
                        reportName,
                        dataSetName,
                        settingName,
                        user}, this.onEndDeleteGridSettingsDelegate, this.onDeleteGridSettingsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginGetGridSettings(string reportName, string dataSetName, string name, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetGridSettings(reportName, dataSetName, name, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ReportSettingsDataContract ISLClient.EndGetGridSettings(System.IAsyncResult result) {
            return base.Channel.EndGetGridSettings(result);
        }
        
        private System.IAsyncResult OnBeginGetGridSettings(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string reportName = ((string)(inValues[0]));
            string dataSetName = ((string)(inValues[1]));
            string name = ((string)(inValues[2]));
            return ((ISLClient)(this)).BeginGetGridSettings(reportName, dataSetName, name, callback, asyncState);
        }
        
        private object[] OnEndGetGridSettings(System.IAsyncResult result) {
            ReportSettingsDataContract retVal = ((ISLClient)(this)).EndGetGridSettings(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetGridSettingsCompleted(object state) {
            if ((this.GetGridSettingsCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.GetGridSettingsCompleted(this, new GetGridSettingsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetGridSettingsAsync(string reportName, string dataSetName, string name) {
            this.GetGridSettingsAsync(reportName, dataSetName, name, null);
        }
        
        public void GetGridSettingsAsync(string reportName, string dataSetName, string name, object userState) {
            if ((this.onBeginGetGridSettingsDelegate == null)) {
                this.onBeginGetGridSettingsDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginGetGridSettings);
            }
            if ((this.onEndGetGridSettingsDelegate == null)) {
                this.onEndGetGridSettingsDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndGetGridSettings);
            }
            if ((this.onGetGridSettingsCompletedDelegate == null)) {
                this.onGetGridSettingsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetGridSettingsCompleted);
            }
            base.InvokeAsync(this.onBeginGetGridSettingsDelegate, new object[] {
                        reportName,
                        dataSetName,
                        name}, this.onEndGetGridSettingsDelegate, this.onGetGridSettingsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ISLClient.BeginSaveSuppressAnimationSettings(bool suppress, string user, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSaveSuppressAnimationSettings(suppress, user, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void ISLClient.EndSaveSuppressAnimationSettings(System.IAsyncResult result) {
            base.Channel.EndSaveSuppressAnimationSettings(result);
        }
        
        private System.IAsyncResult OnBeginSaveSuppressAnimationSettings(object[] inValues, System.AsyncCallback callback, object asyncState) {
            bool suppress = ((bool)(inValues[0]));
            string user = ((string)(inValues[1]));
            return ((ISLClient)(this)).BeginSaveSuppressAnimationSettings(suppress, user, callback, asyncState);
        }
        
        private object[] OnEndSaveSuppressAnimationSettings(System.IAsyncResult result) {
            ((ISLClient)(this)).EndSaveSuppressAnimationSettings(result);
            return null;
        }
        
        private void OnSaveSuppressAnimationSettingsCompleted(object state) {
            if ((this.SaveSuppressAnimationSettingsCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.SaveSuppressAnimationSettingsCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SaveSuppressAnimationSettingsAsync(bool suppress, string user) {
            this.SaveSuppressAnimationSettingsAsync(suppress, user, null);
        }
        
        public void SaveSuppressAnimationSettingsAsync(bool suppress, string user, object userState) {
            if ((this.onBeginSaveSuppressAnimationSettingsDelegate == null)) {
                this.onBeginSaveSuppressAnimationSettingsDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginSaveSuppressAnimationSettings);
            }
            if ((this.onEndSaveSuppressAnimationSettingsDelegate == null)) {
                this.onEndSaveSuppressAnimationSettingsDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndSaveSuppressAnimationSettings);
            }
            if ((this.onSaveSuppressAnimationSettingsCompletedDelegate == null)) {
                this.onSaveSuppressAnimationSettingsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveSuppressAnimationSettingsCompleted);
            }
            base.InvokeAsync(this.onBeginSaveSuppressAnimationSettingsDelegate, new object[] {
                        suppress,
                        user}, this.onEndSaveSuppressAnimationSettingsDelegate, this.onSaveSuppressAnimationSettingsCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<ISLClient>.InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<ISLClient>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<ISLClient>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override ISLClient CreateChannel() {
            return new SLClientClientChannel(this);
        }
        
        private class SLClientClientChannel : System.ServiceModel.ClientBase<ISLClient>.ChannelBase<ISLClient>, ISLClient {
            
            public SLClientClientChannel(System.ServiceModel.ClientBase<ISLClient> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetDSNames(string UniqueId, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = UniqueId;
                System.IAsyncResult _result = base.BeginInvoke("GetDSNames", _args, callback, asyncState);
                return _result;
            }
            
            public System.Collections.ObjectModel.ObservableCollection<string> EndGetDSNames(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Collections.ObjectModel.ObservableCollection<string> _result = ((System.Collections.ObjectModel.ObservableCollection<string>)(base.EndInvoke("GetDSNames", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetDataSet(string UniqueId, string DSName, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = UniqueId;
                _args[1] = DSName;
                System.IAsyncResult _result = base.BeginInvoke("GetDataSet", _args, callback, asyncState);
                return _result;
            }
            
            public DataSetDataContract EndGetDataSet(System.IAsyncResult result) {
                object[] _args = new object[0];
                DataSetDataContract _result = ((DataSetDataContract)(base.EndInvoke("GetDataSet", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetMenus(string sCurrentUser, string sCurrentCulture, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = sCurrentUser;
                _args[1] = sCurrentCulture;
                System.IAsyncResult _result = base.BeginInvoke("GetMenus", _args, callback, asyncState);
                return _result;
            }
            
            public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, PTAction>>> EndGetMenus(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, PTAction>>> _result = ((System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, PTAction>>>)(base.EndInvoke("GetMenus", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginSetChachedSelection(string selection, string type, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = selection;
                _args[1] = type;
                System.IAsyncResult _result = base.BeginInvoke("SetChachedSelection", _args, callback, asyncState);
                return _result;
            }
            
            public string EndSetChachedSelection(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("SetChachedSelection", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginLogError(string SessionId, string source, string message, string stackTrace, string user, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[5];
                _args[0] = SessionId;
                _args[1] = source;
                _args[2] = message;
                _args[3] = stackTrace;
                _args[4] = user;
                System.IAsyncResult _result = base.BeginInvoke("LogError", _args, callback, asyncState);
                return _result;
            }
            
            public void EndLogError(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("LogError", _args, result);
            }
            
            public System.IAsyncResult BeginSaveGridSettings(ReportSettingsDataContract settings, string user, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = settings;
                _args[1] = user;
                System.IAsyncResult _result = base.BeginInvoke("SaveGridSettings", _args, callback, asyncState);
                return _result;
            }
            
            public string EndSaveGridSettings(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("SaveGridSettings", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginDeleteGridSettings(string reportName, string dataSetName, string settingName, string user, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[4];
                _args[0] = reportName;
                _args[1] = dataSetName;
                _args[2] = settingName;
                _args[3] = user;
                System.IAsyncResult _result = base.BeginInvoke("DeleteGridSettings", _args, callback, asyncState);
                return _result;
            }
            
            public string EndDeleteGridSettings(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("DeleteGridSettings", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetGridSettings(string reportName, string dataSetName, string name, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[3];
                _args[0] = reportName;
                _args[1] = dataSetName;
                _args[2] = name;
                System.IAsyncResult _result = base.BeginInvoke("GetGridSettings", _args, callback, asyncState);
                return _result;
            }
            
            public ReportSettingsDataContract EndGetGridSettings(System.IAsyncResult result) {
                object[] _args = new object[0];
                ReportSettingsDataContract _result = ((ReportSettingsDataContract)(base.EndInvoke("GetGridSettings", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginSaveSuppressAnimationSettings(bool suppress, string user, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = suppress;
                _args[1] = user;
                System.IAsyncResult _result = base.BeginInvoke("SaveSuppressAnimationSettings", _args, callback, asyncState);
                return _result;
            }
            
            public void EndSaveSuppressAnimationSettings(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("SaveSuppressAnimationSettings", _args, result);
            }
        }
    }
}

#pragma warning restore 1591
