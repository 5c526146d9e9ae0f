using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Brabefen.ThirdPartyPackage.TelerikWebUIEntries
{
    /// <summary>
    /// Manages logging functionality across all of the features
    /// </summary>
    public class LoggingManager : SPDiagnosticsServiceBase
    {
        private static LoggingManager _Current;
        /// <summary>
        /// Returns LoggingManager Instance.
        /// </summary>
        public static LoggingManager Current
        {
            get
            {
                // Lazy creation without locking; concurrent first calls may build separate
                // instances.
                if (_Current == null)
                {
                    _Current = new LoggingManager();
                }
                return _Current;
            }

        }

        /// <summary>
        /// Prevents a default instance of the <see cref="LoggingManager"/> class from being created.
        /// </summary>
        private LoggingManager() : base("SAEF.ThirdPartyPackage", SPFarm.Local) { }

        /// <summary>
        /// Diagnostic Area Name while logging inside SPDiagonestic log
        /// </summary>
        public static string UserEnableDiagnosticAreaName = "SAEF.ThirdPartyPackage";

        /// <summary>
        /// Provides the areas.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>();

            // Area for SharePoint Solution Deployment Messages
            areas.Add(new SPDiagnosticsArea(UserEnableDiagnosticAreaName, new List<SPDiagnosticsCategory>
		    {
			    new SPDiagnosticsCategory("Exception", TraceSeverity.Unexpected, EventSeverity.Error),
			    new SPDiagnosticsCategory("Information", TraceSeverity.High, EventSeverity.Error)
		    }));
            return areas;
        }

        /// <summary>
        /// Logs the error in Sharepoint Diagnostic Logs.
        /// </summary>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="errorMessage">The error message.</param>
        public static void LogError(string categoryName, string errorMessage)
        {
            // Area and category names must match those registered in ProvideAreas, or the indexer
            // lookup fails.
            SPDiagnosticsCategory category = Current.Areas[UserEnableDiagnosticAreaName].Categories["Exception"];
            // The categoryName argument is ignored; all errors go to the fixed Exception category
            // with event id 0.
            Current.WriteTrace(0x0, category, TraceSeverity.Unexpected, errorMessage);
        }

        /// <summary>
        /// Logs the information in Sharepoint Diagnostic Logs.
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="errorMessage"></param>
        public static void LogInfo(string categoryName, string errorMessage)
        {
            SPDiagnosticsCategory category = Current.Areas[UserEnableDiagnosticAreaName].Categories["Information"];
            // The categoryName argument is ignored; all messages go to the fixed Information
            // category.
            Current.WriteTrace(0x0, category, TraceSeverity.High, errorMessage);

        }
    }
}
