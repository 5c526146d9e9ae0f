/*
 * Builds a traverse for audit-log transfer whose selection is one node covering a single web
 * application. The builder looks that application up by id in the farm and sets the operation code
 * to AUDITLOG.
 */
using galsaRio.Logic;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Belvovan.SPAccessCore;

namespace Belvovan.Core.Logic.TraverseBuilder.ConcreteBuilders
{
    public class AuditTransferTraverseBuilder: TraverseBuilder
    {
        private System.Guid _wapGuid;

        public AuditTransferTraverseBuilder(System.Guid wapGuid)
        {
            // The traverse is created with null, false and null arguments, and Dispose later
            // releases it.
            _traverse = new galsaRio.Logic.Traverse(null, false, null);
            _wapGuid = wapGuid;
        }

        public override System.Collections.Generic.List<PTTreeNode> BuildTree()
        {
            List<PTTreeNode> list = new List<PTTreeNode>();
            SPFarm farm = SPAccessC.GetFarm();
            // The stored id is resolved against the farm, and the result is cast to a web
            // application.
            SPWebApplication wap = (SPWebApplication)farm.GetObject(this._wapGuid);
            string str = Common.GetDisplayName(SPAccessC.GetCPWap(wap), false);
            string wAPUrl = SPAccessC.GetWAPUrl(wap, SPUrlZone.Default);
            PTTreeNode item = new PTTreeNode(-1, wap.Id, "WAP", str, wAPUrl, -1)
            {
                FARMGUID = farm.Id
            };
            // AllChildren is set on the node, and it is the only node in the list.
            item.AllChildren = true;
            list.Add(item);
            // The selection is stored on the traverse as well as returned, since the director
            // ignores the return value.
            _traverse.selection = list;
            return list;
        }

        public override void SetOperationCode()
        {
            _traverse.sGOperationCode = "AUDITLOG";
        }
    }
}
