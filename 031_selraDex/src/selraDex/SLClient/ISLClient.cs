namespace selraDex.SLClient
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SLClient.ISLClient")]
    public interface ISLClient
    {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/GetDSNames", ReplyAction="http://tempuri.org/ISLClient/GetDSNamesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/GetDSNamesCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginGetDSNames(string UniqueId, System.AsyncCallback callback, object asyncState);
        
        System.Collections.ObjectModel.ObservableCollection<string> EndGetDSNames(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/GetDataSet", ReplyAction="http://tempuri.org/ISLClient/GetDataSetResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/GetDataSetCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginGetDataSet(string UniqueId, string DSName, System.AsyncCallback callback, object asyncState);
        
        DataSetDataContract EndGetDataSet(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/GetMenus", ReplyAction="http://tempuri.org/ISLClient/GetMenusResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/GetMenusCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginGetMenus(string sCurrentUser, string sCurrentCulture, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, PTAction>>> EndGetMenus(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/SetChachedSelection", ReplyAction="http://tempuri.org/ISLClient/SetChachedSelectionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/SetChachedSelectionCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginSetChachedSelection(string selection, string type, System.AsyncCallback callback, object asyncState);
        
        string EndSetChachedSelection(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/LogError", ReplyAction="http://tempuri.org/ISLClient/LogErrorResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/LogErrorCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginLogError(string SessionId, string source, string message, string stackTrace, string user, System.AsyncCallback callback, object asyncState);
        
        void EndLogError(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/SaveGridSettings", ReplyAction="http://tempuri.org/ISLClient/SaveGridSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/SaveGridSettingsCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginSaveGridSettings(ReportSettingsDataContract settings, string user, System.AsyncCallback callback, object asyncState);
        
        string EndSaveGridSettings(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/DeleteGridSettings", ReplyAction="http://tempuri.org/ISLClient/DeleteGridSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/DeleteGridSettingsCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginDeleteGridSettings(string reportName, string dataSetName, string settingName, string user, System.AsyncCallback callback, object asyncState);
        
        string EndDeleteGridSettings(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/GetGridSettings", ReplyAction="http://tempuri.org/ISLClient/GetGridSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/GetGridSettingsCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginGetGridSettings(string reportName, string dataSetName, string name, System.AsyncCallback callback, object asyncState);
        
        ReportSettingsDataContract EndGetGridSettings(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISLClient/SaveSuppressAnimationSettings", ReplyAction="http://tempuri.org/ISLClient/SaveSuppressAnimationSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(CPException), Action="http://tempuri.org/ISLClient/SaveSuppressAnimationSettingsCPExceptionFault", Name="CPException", Namespace="http://schemas.datacontract.org/2004/07/Belvovan.Core.Logic.DataContract")]
        System.IAsyncResult BeginSaveSuppressAnimationSettings(bool suppress, string user, System.AsyncCallback callback, object asyncState);
        
        void EndSaveSuppressAnimationSettings(System.IAsyncResult result);
    }
}
