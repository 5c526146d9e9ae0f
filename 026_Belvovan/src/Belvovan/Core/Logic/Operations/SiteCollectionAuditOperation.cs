/*
 * Writes a site collection's audit settings into a report row. Every row counts as valuable. For
 * each site collection, the audit mask of the underlying SPSite is reduced to ten yes/no groups
 * and written as "+" or "-" into the columns AUDITFLAG1 through AUDITFLAG10.
 */
using System.Collections.Generic;
using System.Data;
using galsaRio.Logic;

using Belvovan.SPObjects;
using Belvovan.SPAccessCore;

using Microsoft.SharePoint;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Operation to collect audit settings of site collection
    /// </summary>
    public class SiteCollectionAuditOperation : OperationBase
    {
        /// <summary>
        /// Constructor to configure special behavior of the operation instance
        /// </summary>
        public SiteCollectionAuditOperation()
        {
            AlwaysProcessSiteCollectionLive = true;
        }

        /// <summary>
        /// Every row is valuable for this operation
        /// </summary>
        /// <param name="workRow"></param>
        /// <returns></returns>
        internal override bool isRowValuable(DataRow workRow)
        {
            return true;
        }

        public override bool ProcessSiteCollectionReport(
            IxcCPSite spSiteColl, 
            ref DataRow workRow, 
            galsaRio.Logic.SPLevel level)
        {
            SPAuditMaskType auditFlags = (spSiteColl as CPSite).GetSPSite().Audit.AuditFlags;
            bool[] flags = GetAuditFlagValues(auditFlags);
            // Under the client object model the row is replaced by a renewed one before the flags
            // are written; because workRow is passed by ref, the caller receives the new row.
            if (SPAccessC.isClientOM)
            {
                workRow = trv.RenewRowSimple(workRow, level);
            }
            // The bound of 9 matches the ten masks in GetAuditFlagValues. Index i goes to column
            // i+1, so flags[5] (SecurityChange) fills AUDITFLAG6.
            for (int i = 0; i <= 9; i++)
            {
                string key = string.Format("AUDITFLAG{0}", (i + 1).ToString());
                workRow[key] = flags[i] ? "+" : "-";
            }
            return true;
        }

        private static bool[] GetAuditFlagValues(SPAuditMaskType AuditFlags)
        {
            // A group that combines two flags counts as set when either one is on. For example,
            // CheckIn alone makes flags[0] true.
            SPAuditMaskType[] maskTypes = {
                SPAuditMaskType.CheckOut | SPAuditMaskType.CheckIn,
                SPAuditMaskType.Copy | SPAuditMaskType.Move,
                SPAuditMaskType.Delete | SPAuditMaskType.Undelete,
                SPAuditMaskType.Update,
                SPAuditMaskType.ProfileChange | SPAuditMaskType.SchemaChange,
                SPAuditMaskType.SecurityChange,
                SPAuditMaskType.Search,
                SPAuditMaskType.View,
                SPAuditMaskType.Workflow,
                SPAuditMaskType.ChildDelete
            };
            bool[] flags = new bool[maskTypes.Length];
            // With a None mask, every entry keeps its default of false, so every column gets "-".
            if (AuditFlags != SPAuditMaskType.None)
            {
                for (int i = 0; i < maskTypes.Length; i++)
                {
                    flags[i] = (AuditFlags & maskTypes[i]) != SPAuditMaskType.None;
                }
            }
            return flags;
        }
    }
}
