/*
 * Declares a WCF service contract whose operations serve data set names and data sets by unique
 * id, action menus per user and culture, cached selections, error logging, saved grid settings and
 * an animation preference.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Belvovan.Core.Logic.DataContract;

namespace xcAdmin.Services
{
    /// <summary>
    /// The data service the interactive analysis client calls (SLClient.svc); its client proxy is selraDex.SLClient.ISLClient.
    /// </summary>
    [ServiceContract]
    public interface ISLClient
    {
        [OperationContract]
        List<string> GetDSNames(string UniqueId);

        [OperationContract]
        DataSetDataContract GetDataSet(string UniqueId, string DSName);

        /// <summary>
        /// Menus come as three nested string-keyed plain Dictionary levels ending in PTAction, so
        /// unlike TreeNavigation's type actions no level is sorted by key.
        /// </summary>
        [OperationContract]
        Dictionary<string, Dictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>>> GetMenus(string sCurrentUser, string sCurrentCulture);

        [OperationContract]
        string SetChachedSelection(string selection, string type);

        [OperationContract]
        void LogError(string SessionId, string source, string message, string stackTrace, string user);

        [OperationContract]
        string SaveGridSettings(ReportSettingsDataContract settings, string user);

        [OperationContract]
        string DeleteGridSettings(string reportName, string dataSetName, string settingName, string user);

        [OperationContract]
        ReportSettingsDataContract GetGridSettings(string reportName, string dataSetName, string name);

        [OperationContract]
        void SaveSuppressAnimationSettings(bool suppress, string user);
    }
}
