using System;
using System.Collections.Generic;
using Belvovan.Core.Logic.SensitiveActivity.Entities;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.SensitiveActivity
{
    /// <summary>
    /// Describes AdminCore interface to perform operations related to sensitive activity
    /// </summary>
    public interface ISensitiveActivityOperation
    {
        /// <summary>
        /// Gets sensitive auditactivities.
        /// </summary>
        /// <param name="startDate">start date.</param>
        /// <param name="endDate">end date.</param>
        /// <param name="selection">selection.</param>
        /// <param name="sentivityDocuments">sentivity documents.</param>        
        /// <returns>The sensitive audit activities</returns>
        List<SensitiveAuditActivity> GetSensitiveAuditActivities(DateTime startDate,
            DateTime endDate,
            List<PTTreeNode> selection,
            List<SensitiveDocument> sentivityDocuments);

        /// <summary>
        /// Gets the sensitive child documents.
        /// </summary>
        /// <param name="startDate">start date.</param>
        /// <param name="endDate">end date.</param>
        /// <param name="selection">selection.</param>
        /// <returns>List containg the conditional child documents</returns>
        List<SensitiveDocument> GetSensitiveDocuments(DateTime startDate,
            DateTime endDate,
            List<PTTreeNode> selection);

        /// <summary>
        /// Get latest scan data.
        /// </summary>
        ScanData GetLatestScan(List<PTTreeNode> selection);
    }
}
