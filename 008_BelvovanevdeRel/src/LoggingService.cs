using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Belvovan.evdeRel
{
    public sealed class LoggingService : SPDiagnosticsServiceBase
    {
        //Private singleton constructor.
        private LoggingService ( )
            : base ( LoggingConstants.DiagnosticAreaName, SPFarm.Local )
        { }

        //Private static instance variable.
        private static volatile LoggingService instance;

        //Private sync root.
        private static object syncRoot = new Object ( );

        //Public singleton property.
        public static LoggingService Instance
        {
            get
            {
                //If instance is null...
                if ( instance == null )
                {
                    //Lock it so that only one thread can hit this codeblock at a time.
                    lock ( syncRoot )
                    {
                        //Needed to check for a double-checked lock optimization.
                        if ( instance == null )
                        {
                            //Instantiate LoggingService.
                            instance = new LoggingService ( );
                        }
                    }
                }

                //return new or existing instance of LoggingService.
                return instance;
            }
        }

        //Provide diagnostic areas.
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas ( )
        {
            // The single category defaults to Medium trace and Information event severity;
            // LogMessage looks up the area and category by these same names.
            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>
            {
                new SPDiagnosticsArea (
                    LoggingConstants.DiagnosticAreaName,
                    new List<SPDiagnosticsCategory>
                    {
                        new SPDiagnosticsCategory (
                            LoggingConstants.CategoryName,
                            TraceSeverity.Medium,
                            EventSeverity.Information )
                    }
                )
            };

            return areas;
        }

        public static void LogMessage ( string message, TraceSeverity tsSeverity )
        {
            // All logging errors are swallowed, so a failure to log never breaks the caller.
            try
            {
                //Grab the category.
                SPDiagnosticsCategory category =
                    Instance.Areas [ LoggingConstants.DiagnosticAreaName ].Categories
                    [ LoggingConstants.CategoryName ];

                //Write the information. If we don't have permission to write, then don't write it.
                Instance.WriteTrace ( LoggingConstants.EventID, category, tsSeverity, message );
            }
            catch ( Exception )
            {
                
            }
        }
    }

    public static class LoggingConstants
    {
        public static String DiagnosticAreaName = "ControlPoint";
        public static String CategoryName = "ControlPoint evdeRel Logging Service";

        //If you don't want to specify the EventID, use "uint.MaxValue".
        public static uint EventID = uint.MaxValue;

        //Don't have a specific activity to log, use Guid.Empty.
        public static Guid CorrelationId = Guid.Empty;
    }
}
