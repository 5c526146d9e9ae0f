using System;
using System.Collections.Generic;
using System.Data;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.SPAccessCore;
using galsaRio.Logic;

namespace Belvovan.AdminBridge.Logic.CommonProcessing
{
    /// <summary>
    /// Public entry point for sensitive-data scan operations. Most members pass straight through to
    /// PIICommon.
    /// </summary>
    public class PIIAccess
    {

        /// <summary>
        /// Public access to check submission scan name  is unique or not
        /// </summary>
        public static bool IsSubmissionNameUnique(string submissionName)
        {
            return PIICommon.IsSubmissionNameUnique(submissionName);
        }

        /// <summary>
        /// Public access for Scan Progress
        /// </summary>
        public static DataTable GetScanProgress(string sessionID, List<PTTreeNode> nds)
        {
            return PIICommon.GetScanProgress(sessionID, nds);
        }

        /// <summary>
        /// Public access for detailedAnalysis
        /// </summary>
        public static DataTable GetDetailedAnalysis(string cpPiiSubmissionID)
        {
            return PIICommon.GetDetailedAnalysis(cpPiiSubmissionID);
        }

        /// <summary>
        /// Public access for TIIActionsTakenAnalysisReport
        /// </summary>
        public static DataTable GetDetailedActionsTakenAnalysis(string cpPiiSubmissionID)
        {
            return PIICommon.GetPiiActionsTakenDetailsBySubmissionId(cpPiiSubmissionID);
        }

        /// <summary>
        /// Reclassify the severity level of items
        /// </summary>
        public static void ReclassifyItems(string severityLevel, List<PIIReclassifyDetails> reclassifyItems)
        {
            try
            {
                // Each identifier string must parse as a Guid. Items are inserted one by one in
                // list order, so items before a failing one remain inserted.
                foreach (PIIReclassifyDetails details in reclassifyItems)
                {
                    // Each reclassification is recorded with the new level alongside the prior one
                    // and the author.
                    PIICommon.InsertPiiInterventionItem(
                        new Guid(details.cpDocPiiReturnId),
                        new Guid(details.cpPiiSubmissionId),
                        new Guid(details.cpDocPiiSubmissionId),
                        new Guid(details.cpDocPiiId),
                        severityLevel,
                        details.priorSeverityLevel,
                        details.createdBy);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public static List<PIIReclassifyDetails> CheckReclassificationState(List<PIIReclassifyDetails> reclassifyItems)
        {
            // Returns the list produced by PIICommon; the input is passed through without changes
            // here.
            return PIICommon.CheckReclassificationState(reclassifyItems);
        }

        /// <summary>
        /// Retrives all required data for the report
        /// </summary>
        public static string GetSubmissionIDfromName(string scanName)
        {
            return PIICommon.GetSubmissionIDfromName(scanName);
        }

        /// <summary>
        /// Retrives all required data for the report
        /// </summary>
        public static DataTable GetPiiSubmissionDataById(string Id)
        {
            return PIICommon.GetPiiSubmissionDataById(Id);
        }

        /// <summary>
        /// Retrives all required data for the report
        /// </summary>
        public static string GetNextScheduledScan()
        {
            return PIICommon.GetNextScheduledScan();
        }

    }
}
