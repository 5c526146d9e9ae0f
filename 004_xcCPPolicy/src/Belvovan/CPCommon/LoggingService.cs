/*
 * Writes trace messages to the SharePoint diagnostics log under one custom area and category. A
 * single lazily created instance, registered against the local farm, supplies that area and
 * category to the base service through ProvideAreas. The static LogMessage looks the category up
 * by the same constant names and writes the message with the caller's severity. It discards any
 * error so logging never interrupts the caller.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Belvovan.CPCommon
{
    public sealed class LoggingService : SPDiagnosticsServiceBase
    {
        #region Singleton private constructor
        private LoggingService() : base(
           LoggingConstants.DiagnosticAreaName, //Service name and area.
           SPFarm.Local //Persisted in the farm config, since SP object names should be unique
                        //We can store remotely by using something like SPWebService.ContentService
        )
        {
            //Just pass to the base class.
        }
        #endregion

        #region Singleton public instance get
        /// <summary>
        /// volatile makes a fully built instance visible to threads that read it outside the lock,
        /// which the double-checked pattern below relies on.
        /// </summary>
        private static volatile LoggingService instance;
        private static object syncRoot = new Object();

        public static LoggingService Instance
        {
            get
            {
                // The outer check skips locking once the instance exists; the inner check stops
                // two threads that both saw null from each constructing one.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new LoggingService();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region [Required, abstract override]
        /// <summary>
        /// Declares one area with one category whose default trace and event severities are Medium
        /// and Error.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            //Service name and area should be unqie.  This means in your farm, only one service should exist.
            //You cannot penetrate an existing service name, nor provide new areas.
            List<SPDiagnosticsArea> sCon = new List<SPDiagnosticsArea>() {
                    new SPDiagnosticsArea(LoggingConstants.DiagnosticAreaName, 
                        new List<SPDiagnosticsCategory>(){
                            new SPDiagnosticsCategory(LoggingConstants.CategoryName,
                                TraceSeverity.Medium, EventSeverity.Error)
                            }
                        )
                };

            return sCon;
        }
        #endregion

        #region Log methods
        public static void LogMessage(string message, TraceSeverity tsSeverity)
        {
            try
            {
                // The area and category are found by the same LoggingConstants names used in
                // ProvideAreas. If either lookup fails, the exception is swallowed and nothing is
                // written.
                SPDiagnosticsCategory sCategory = Instance.Areas[LoggingConstants.DiagnosticAreaName].Categories[LoggingConstants.CategoryName];
                Instance.WriteTrace(LoggingConstants.EventID, sCategory, tsSeverity, message);
            }
            catch (Exception)
            {
                //Do not thrown any exceptions from the logging service.
            }
        }
        #endregion

    }
    /// <summary>
    /// These are mutable public static fields, so a change at runtime affects both area
    /// registration and later lookups.
    /// </summary>
    public static class LoggingConstants
    {
        public static string DiagnosticAreaName = "ControlPoint";
        public static string CategoryName = "ControlPoint xcCPPolicy Logging Service";
        /// <summary>
        /// Every trace is written with uint.MaxValue as its event ID.
        /// </summary>
        public static uint EventID = uint.MaxValue;
        public static Guid CorrelationId = Guid.Empty;
    }
}
