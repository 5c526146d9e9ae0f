using System;
using System.Diagnostics;

using Microsoft.SharePoint;

using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// SETAUDIT: sets the audit settings of every site collection in the selection from the
    /// action's CollectionData. With addAudit the flags are added to the ones already set,
    /// otherwise they replace them.
    /// </summary>
    public class SetAuditOperation : OperationBase
    {
        public SetAuditOperation()
            : base()
        {
        }

        public override bool ProcessSiteCollectionAction(SPSite spSiteColl, bool blnIncludeChanged)
        {
            CollectionData data = (CollectionData)trv.ActionData;
            try
            {
                SetAudit(spSiteColl, data.AuditFlags, data.addAudit);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spSiteColl.RootWeb,
                    "Audit settings: " + AuditLogOperation.GetAuditSettingsDescription((int)spSiteColl.Audit.AuditFlags), false);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "SetAuditOperation: " + spSiteColl.Url + " " + ex, Traverse.TraverseTimingSwitch);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spSiteColl.RootWeb, ex.Message, true);
            }
            return false;
        }

        /// <summary>Writes the flags into the site collection's audit settings and saves them.</summary>
        public static void SetAudit(SPSite site, int auditFlags, bool addAudit)
        {
            SPAuditMaskType flags = (SPAuditMaskType)auditFlags;
            if (addAudit)
                flags |= site.Audit.AuditFlags;
            site.Audit.AuditFlags = flags;
            site.Audit.Update();
        }
    }
}
