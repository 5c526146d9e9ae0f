/*
 * Holds a shared, public static table of ten SharePoint audit masks; four of the entries combine
 * two related events, such as check-out with check-in or delete with undelete, into one mask.
 */
using Microsoft.SharePoint;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Client;
using Belvovan.SPAccessCore.ClientOM;

namespace Belvovan.Core.Logic.CommonProcessing
{
    class ClassicCommon
    {
        public static SPAuditMaskType[] AuditMasks = new SPAuditMaskType[10]
        {
            SPAuditMaskType.View,
            SPAuditMaskType.Update,
            SPAuditMaskType.CheckOut | SPAuditMaskType.CheckIn,
            SPAuditMaskType.Copy | SPAuditMaskType.Move,
            SPAuditMaskType.Delete | SPAuditMaskType.Undelete,
            SPAuditMaskType.ProfileChange | SPAuditMaskType.SchemaChange,
            SPAuditMaskType.Search,
            SPAuditMaskType.SecurityChange,
            SPAuditMaskType.Workflow,
            SPAuditMaskType.ChildDelete
        };
    }
}
