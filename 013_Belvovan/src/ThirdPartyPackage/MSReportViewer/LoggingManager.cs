/*
 * Registers a SharePoint diagnostics service for the local farm with one area holding an
 * "Exception" and an "Information" category, and writes trace messages through a single lazily
 * created instance. The static log methods look up their category by name among the areas this
 * service provides, then write with trace id 0 and a fixed severity.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;

namespace Belvovan.ThirdPartyPackage.MSReportViewer
{
    public class LoggingManager : SPDiagnosticsServiceBase
    {
        //Singleton for the Diagnostic Service
        private static LoggingManager _Current;
        public static string UserEnableDiagnosticAreaName = "SAEF.ThirdPartyPackage";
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
        private LoggingManager() : base(@"SAEF.ThirdPartyPackage", SPFarm.Local)
        {

        }
        /// <summary>
        /// The area name and both category names here must match the lookups in LogError and
        /// LogInfo, since those methods index the areas and categories by these strings.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>
                {
                    new SPDiagnosticsArea(
                        UserEnableDiagnosticAreaName, new List<SPDiagnosticsCategory>
                              {
                                  new SPDiagnosticsCategory(
                                      "Exception", 
                                    TraceSeverity.Unexpected,
                                      EventSeverity.Error),
                                    new SPDiagnosticsCategory(
                                      "Information", 
                                    TraceSeverity.Verbose,
                                      EventSeverity.Error)
                              })
                };

            return areas;
        }

        public static void LogError(string categoryName, string errorMessage)
        {
            // Messages go to the "Exception" category at Unexpected severity, the highest trace
            // level used here.
            SPDiagnosticsCategory category = Current.Areas[UserEnableDiagnosticAreaName].Categories["Exception"];
            Current.WriteTrace(0, category, TraceSeverity.Unexpected, errorMessage);
        }

        public static void LogInfo(string categoryName, string errorMessage)
        {
            // At Verbose severity these traces appear only when the trace level set for this
            // category allows verbose output.
            SPDiagnosticsCategory category = Current.Areas[UserEnableDiagnosticAreaName].Categories["Information"];
            Current.WriteTrace(0, category, TraceSeverity.Verbose, errorMessage);
        }
    }
}
