/*
 * Writes messages to the SharePoint Unified Logging Service through a diagnostics service
 * registered in the local farm. The service declares one area holding two categories. The static
 * LogError and LogInfo methods use a lazily created shared instance, look up their category by
 * name in that area, and trace through it.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;

namespace Brabefen.SharePoint.Telerik.ReportViewer45.Code 
{
    public class LoggingManager : SPDiagnosticsServiceBase
    {
        public static string UserEnableDiagnosticAreaName = "SAEF.ThirdPartyPackage";
        private static LoggingManager _Current;
        public static LoggingManager Current
        {
            get
            {
                if (_Current == null)
                {
                    _Current = new LoggingManager();
                }
                return _Current;
            }
        }

        /// <summary>
        /// The service is registered under the same name as the area that ProvideAreas returns.
        /// Reading Current therefore needs access to the local SharePoint farm.
        /// </summary>
        private LoggingManager() : base(UserEnableDiagnosticAreaName, SPFarm.Local)
        {
        }

        /// <summary>
        /// The category names listed here must stay in step with the string keys that LogError and
        /// LogInfo look up through Areas. Renaming a category on only one side breaks those
        /// lookups.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {

            List<SPDiagnosticsArea> diagnosticAreas = new List<SPDiagnosticsArea>
            {
                new SPDiagnosticsArea(
                    UserEnableDiagnosticAreaName,
                    new List<SPDiagnosticsCategory>
                    {
                        new SPDiagnosticsCategory( "Exception",  TraceSeverity.Unexpected,  EventSeverity.Error ),
                        new SPDiagnosticsCategory( "Information",  TraceSeverity.Verbose,  EventSeverity.Error ),
                    }
                )
            };

            return diagnosticAreas;
        }


        public static void LogError(string categoryName, string errorMessage)
        {
            SPDiagnosticsCategory category = LoggingManager.Current.Areas[UserEnableDiagnosticAreaName].Categories["Exception"];
            // Event ID 0 is used. The severity passed matches the Exception category's default
            // trace severity of Unexpected.
            LoggingManager.Current.WriteTrace(0, category, Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, errorMessage);
        }

        public static void LogInfo(string categoryName, string errorMessage)
        {
            SPDiagnosticsCategory category = LoggingManager.Current.Areas[UserEnableDiagnosticAreaName].Categories["Information"];
            // Traced at Verbose, so these entries appear in ULS only when the trace level for this
            // category is lowered to Verbose.
            LoggingManager.Current.WriteTrace(0, category, Microsoft.SharePoint.Administration.TraceSeverity.Verbose, errorMessage);

        }

    }
}
