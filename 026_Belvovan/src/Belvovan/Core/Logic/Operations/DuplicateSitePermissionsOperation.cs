/*
 * Copies the permissions of one selected source object onto target webs. ProcessJob builds a
 * DupOrRestorePermParameters from the job XML and the first selected node, then passes it, with
 * the deserialized target selection, to PermissionsCommon.DuplicatePermissionsFromSiteToTarget.
 * ProcessWebAction handles one target web, taking the source guids, the source permission table,
 * and the lists and groups from trv.ActionData, which must hold a DupSitePermissionData.
 */
using System;
using System.Collections.Generic;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint;
using System.Data;
using Belvovan.Lib;
using System.Diagnostics;
using galsaRio = Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using galsaRio.Logic;
using Belvovan.Core.Logic.Selection;

namespace Belvovan.Core.Logic.Operations
{
    public class DuplicateSitePermissionsOperation : OperationBase
    {
        /// <summary>
        /// These fields are overwritten from trv.ActionData on each DuplicatePermissionsByWeb call,
        /// so they describe the source of the latest web handled.
        /// </summary>
        public Guid sourceSiteGuid;
        public Guid sourceWebGuid;
        public DataTable srcDT;

        public override void ProcessWebAction(SPWeb tgtWeb, ref Boolean continueToNext)
        {
            DuplicatePermissionsByWeb(tgtWeb);
        }


        public void DuplicatePermissionsByWeb(SPWeb tgtWeb)
        {

            // The as cast gives null when ActionData holds another type, and the dspd.dpp access
            // below then throws outside the try, so the exception reaches the caller. Guid strings
            // that new Guid cannot parse fail the same way.
            DupSitePermissionData dspd = trv.ActionData as DupSitePermissionData;
            Boolean bSameSC = false;
            String errorMsg = "";


            sourceSiteGuid = new Guid(dspd.dpp.sSrcSiteGuid);
            sourceWebGuid = new Guid(dspd.dpp.sSrcWebGuid);

            srcDT = dspd.sourcePermissionsDT;

            try
            {


                // Nothing is created when the pre-check returns false, and dpp.bReplacePerms is
                // passed on to it.
                if (PermissionsCommon.PreCheckPermissionsBeforeDuplicating(sourceSiteGuid, sourceWebGuid, tgtWeb.Site.ID, tgtWeb.ID, trv, dspd.pdlg, dspd.dpp.bReplacePerms))
                {
                    // bSameSC is true only when the target web sits in the source site collection,
                    // compared as guid strings.
                    if (dspd.dpp.sSrcSiteGuid.ToString() == tgtWeb.Site.ID.ToString())
                    {
                        bSameSC = true;
                    }
                    // Runs elevated and stamps DateTime.Now where a restore passes the backup
                    // time.
                    xcSecurity.RunWithElevatedPrivileges(() => { PermissionsCommon.CreatePermissionFromDT(dspd.dpp, tgtWeb.ID.ToString(), tgtWeb.Site.ID.ToString(), srcDT, false, trv.DBManager, DateTime.Now, bSameSC, dspd.pdlg, trv); });
                }


            }
            catch (Exception ex)
            {
                // Failures are traced and written as a task detail against the target web, and are
                // not rethrown.
                LoggingUtil.WriteTrace(TraceLevel.Error, " Exception creating duplicate permissions: \n" + ex.ToString(), Traverse.TraverseTimingSwitch, 350);
                errorMsg = " Exception creating duplicate permissions: \n" + ex.ToString();
                TaskWriter.WriteTaskDetail(dspd.dpp.taskId, trv.DBManager, tgtWeb, errorMsg);
            }

        }

        public override void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            DupOrRestorePermParameters dpp = global::galsaRio.Logic.CoreCommon.DeserializeXMLToObject<DupOrRestorePermParameters>(job.sParmXml);
            dpp.taskId = TaskID;
            // selection[0] must exist; only the first selected node serves as the source, and an
            // empty list throws.
            dpp.sSrcSiteGuid = selection[0].SITEGUID.ToString();
            dpp.sSrcWebGuid = selection[0].WEBGUID.ToString();
            dpp.sSelGuid = selection[0].guid.ToString();
            dpp.sSrcNodeType = selection[0].type;
            dpp.sSelectedObjName = selection[0].name;
            dpp.sWebName = selection[0].WEBNAME;
            // No backup list is used for a duplicate, and these four flags are fixed whatever the
            // job XML held.
            dpp.IDInfo = null;
            dpp.bRestoreGroups = true;
            dpp.bRestoreUsrToGrps = true;
            dpp.bResetSiteAdmins = false;
            dpp.bLatestOnly = false;


            List<PTTreeNode> targetSelection = new List<PTTreeNode>();
            // The target nodes come from the XML in dpp.xmlTargetSelection, replacing the empty
            // list created above.
            targetSelection = SelectionCommon.DeserializeSelection(dpp.xmlTargetSelection);
            PermissionsCommon.DuplicatePermissionsFromSiteToTarget(dpp, targetSelection, selection);

        }
    }
}
