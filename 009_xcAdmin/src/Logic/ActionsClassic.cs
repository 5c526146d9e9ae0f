/*
 * Runs one copy, move or delete job chosen by its job code, passing the job's parameter XML to the
 * admin service or to SiteActions. The job's parameter XML is deserialized into
 * MovingSiteParameters, either a list or a single object depending on the code. Copy and move jobs
 * first have the task id and user stamped in. Each branch reverts to the process identity, creates
 * a service client with a ten-hour timeout and stores the outcome in job.sStatus. Successful
 * copies then ask xcSchedule to add a follow-up schedule.
 */
namespace xcAdmin.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Security.Principal;
    using System.Text;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Discovery;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using Belvovan.AdminBridge.Logic.Operations;
    using Belvovan.CommonCore;
    using Belvovan.CPCommon;
    using xcAdmin.xcAdminService;
    using galsaRio.Logic;
    using System.Data.Linq.SqlClient;
    public class ActionsClassic
    {
        #region Added for Job Scheduling - Using Classes

        /// <summary>
        /// Job codes that match no branch do nothing. For copy and move codes, job.TaskID must
        /// parse as a Guid; that parse runs outside the try blocks, so a bad value throws to the
        /// caller.
        /// </summary>
        static public void RunOperations(xcJobDataContract job, List<PTTreeNode> selection, bool isScheduled)
        {
            string taskId = job.TaskID;

            // These five codes share one path, and their parameter XML is a list of
            // MovingSiteParameters.
            if ((job.sJobCode == "CopySite") ||
                        (job.sJobCode == "MoveSite") || (job.sJobCode == "Move_Site_to_New_Content_Database") ||
                        (job.sJobCode == "CopyList") ||
                        (job.sJobCode == "MoveList"))
            {
                List<galsaRio.Logic.SiteActions.MovingSiteParameters> destObject =
                    CoreCommon.DeserializeXMLToObject<List<galsaRio.Logic.SiteActions.MovingSiteParameters>>(job.sParmXml);

                // Every entry gets the same task id and user, so the service reports all of them
                // under one task.
                foreach (galsaRio.Logic.SiteActions.MovingSiteParameters mParam in destObject)
                {
                    mParam.TaskID = new Guid(taskId);
                    mParam.SPUserName = job.sUser;
                }
                // The list is re-serialized so the XML sent by CopyMove carries the stamped task
                // id and user.
                job.sParmXml = CoreCommon.SerializeObjectToXML(destObject, typeof(List<galsaRio.Logic.SiteActions.MovingSiteParameters>));

                // Only the first entry is used for the content-database move, for error details
                // and for scheduling; an empty list throws here.
                var param = destObject[0];
                string detailsString = string.Empty;

                string paramXML = CoreCommon.SerializeObjectToXML(param, typeof(galsaRio.Logic.SiteActions.MovingSiteParameters));

                // Impersonating IntPtr.Zero reverts to the process identity, so the service calls
                // run under it rather than under the caller's identity.
                System.Security.Principal.WindowsImpersonationContext wic =
                    WindowsIdentity.Impersonate(IntPtr.Zero);
                var cMaintSvc = Actions.InitializeAdminService("", 36000000);//36000000 ms = 10 hours
                try
                {
                    // The content-database move takes the single first entry's XML, while the
                    // other codes send the whole list.
                    if (job.sJobCode != "Move_Site_to_New_Content_Database")
                        detailsString = cMaintSvc.CopyMove(job.sParmXml);
                    else
                        detailsString = cMaintSvc.CopySiteAnotherContent(paramXML);

                    // The analyzer updates these flags and the warnings builder through its ref
                    // parameters.
                    bool isCopyMoveSuccess = true; bool isCopyMoveFail = false; StringBuilder sbWarningsOrInfo = new StringBuilder(); bool isUserLicence = false;
                    Belvovan.AdminBridge.Logic.Operations.CPCopyMove.CopyMoveResultAnalize(detailsString, ref isCopyMoveSuccess, ref sbWarningsOrInfo, ref isCopyMoveFail, ref isUserLicence);
                    // The status is only non-empty when the analyzer sets isUserLicence; then it
                    // holds the collected warnings text, which also stops the follow-up schedule
                    // below.
                    if (isUserLicence == false)
                        job.sStatus = string.Empty;
                    else
                        job.sStatus = sbWarningsOrInfo.ToString();
                    if (wic != null)
                        wic.Undo();
                }
                catch (Exception ex)
                {
                    // On failure the exception text is written to the task detail and traced with
                    // id 850, and job.sStatus keeps its earlier value.
                    detailsString = ex.ToString();
                    galsaRio.Logic.SiteActions.SetTaskDetail(param, detailsString);
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch, 850);
                }

                // A follow-up schedule is added only for CopyAfter or CopyInPlace actions whose
                // status ended up empty.
                if ((string.IsNullOrEmpty(job.sStatus)) && (param.Action == galsaRio.Logic.SiteActions.MovingSiteParameters.ActionTypes.CopyAfter ||
                    param.Action == galsaRio.Logic.SiteActions.MovingSiteParameters.ActionTypes.CopyInPlace))
                    xcSchedule.InsertScheduleForCopy(param, job);
            }            
            else if (job.sJobCode == "DeleteSourceSite")
            {
                // The status is cleared first, so an empty status after the branch means no
                // exception was caught.
                job.sStatus = "";
                System.Security.Principal.WindowsImpersonationContext wic =
                    WindowsIdentity.Impersonate(IntPtr.Zero);
                var cMaintSvc = Actions.InitializeAdminService("", 36000000);//10 hours                
                try
                {
                    List<galsaRio.Logic.SiteActions.MovingSiteParameters> destObject =
                        (List<galsaRio.Logic.SiteActions.MovingSiteParameters>)galsaRio.Logic.Common.DeserializeXMLToObject(job.sParmXml, typeof(List<galsaRio.Logic.SiteActions.MovingSiteParameters>), false);
                    // The task is registered with the service under the site owner's login before
                    // the delete runs.
                    cMaintSvc.SetSiteActionTaskInfo(CoreCommon.SerializeObjectToXML(
                        destObject[0], typeof(galsaRio.Logic.SiteActions.MovingSiteParameters)), destObject[0].SiteOwnerLogin);
                    string res = cMaintSvc.DeleteSourceSite(CoreCommon.SerializeObjectToXML(
                            destObject[0], typeof(galsaRio.Logic.SiteActions.MovingSiteParameters)));
                    taskId = destObject[0].TaskID.ToString();
                    // A non-null service result is recorded as the task detail; a null result
                    // records nothing.
                    if (res != null)
                        galsaRio.Logic.SiteActions.SetTaskDetail(res, false);
                }
                catch (Exception ex)
                {
                    // Any exception text becomes the job status, and the identity is still
                    // restored below.
                    job.sStatus = CoreCommon.GetExceptionString(ex);
                }
                if (wic != null)
                    wic.Undo();
            }

            else if (job.sJobCode == "DeleteSourceList")
            {
                // This branch matches DeleteSourceSite but calls DeleteSourceList on the service.
                job.sStatus = "";
                System.Security.Principal.WindowsImpersonationContext wic =
                    WindowsIdentity.Impersonate(IntPtr.Zero);
                var cMaintSvc = Actions.InitializeAdminService("", 36000000);//10 hours
                try
                {
                    List<galsaRio.Logic.SiteActions.MovingSiteParameters> destObject =
                        (List<galsaRio.Logic.SiteActions.MovingSiteParameters>)galsaRio.Logic.Common.DeserializeXMLToObject(job.sParmXml, typeof(List<galsaRio.Logic.SiteActions.MovingSiteParameters>), false);
                    cMaintSvc.SetSiteActionTaskInfo(CoreCommon.SerializeObjectToXML(
                        destObject[0], typeof(galsaRio.Logic.SiteActions.MovingSiteParameters)), destObject[0].SiteOwnerLogin);
                    string res = cMaintSvc.DeleteSourceList(CoreCommon.SerializeObjectToXML(
                            destObject[0], typeof(galsaRio.Logic.SiteActions.MovingSiteParameters)));
                    taskId = destObject[0].TaskID.ToString();
                    if (res != null)
                        galsaRio.Logic.SiteActions.SetTaskDetail(res, false);
                }
                catch (Exception ex)
                {
                    job.sStatus = CoreCommon.GetExceptionString(ex);
                }
                if (wic != null)
                    wic.Undo();
            }
                            
            else if ((job.sJobCode == "CopyListItem") || (job.sJobCode == "MoveListItem"))
            {
                // List-item jobs carry a single parameter object, not a list.
                galsaRio.Logic.SiteActions.MovingSiteParameters mParam = CoreCommon.DeserializeXMLToObject<galsaRio.Logic.SiteActions.MovingSiteParameters>(job.sParmXml);

                mParam.TaskID = new Guid(taskId);
                mParam.SPUserName = job.sUser;
                string copyMoveXML = CoreCommon.SerializeObjectToXML(mParam, typeof(galsaRio.Logic.SiteActions.MovingSiteParameters));

                System.Security.Principal.WindowsImpersonationContext wic =
                    WindowsIdentity.Impersonate(IntPtr.Zero);
                var cMaintSvc = Actions.InitializeAdminService("", 36000000);//10 hours
                
                string detailsString = string.Empty;
                try
                {
                    detailsString = cMaintSvc.CopyMoveListItem(copyMoveXML);

                    // The ProcessCompletedWithSomeErrors text counts as success for the status,
                    // which is set to empty; any other returned text, such as an error message,
                    // becomes the status as is.
                    if (detailsString == Belvovan.CommonCore.xcAdminResources.ProcessCompletedWithSomeErrors)
                        job.sStatus = string.Empty;
                    else
                        job.sStatus = detailsString;
                    if (wic != null)
                        wic.Undo();
                    // Any non-empty result, including the partial-errors text, is also saved as
                    // the task detail.
                    if (!string.IsNullOrEmpty(detailsString))
                        galsaRio.Logic.SiteActions.SetTaskDetail(mParam, detailsString);
                }
                catch (Exception ex)
                {
                    detailsString = CoreCommon.GetExceptionString(ex);
                    galsaRio.Logic.SiteActions.SetTaskDetail(mParam, detailsString);
                    // Failures are traced with id 851, and the exception text stays in
                    // detailsString, which blocks the schedule below.
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Belvovan.AdminBridge.Logic.Operations.CPCopyMove.SiteActionsSwitch, 851);
                }
                
                // Scheduling needs an empty result, so a partial-errors result clears the status
                // but still adds no schedule for a CopyListItem action.
                if ((string.IsNullOrEmpty(detailsString)) && (mParam.Action == galsaRio.Logic.SiteActions.MovingSiteParameters.ActionTypes.CopyListItem))
                    xcSchedule.InsertScheduleForCopy(mParam, job);
            }
            else if (job.sJobCode == "DeleteSourceListItem")
            {
                job.sStatus = "";
                System.Security.Principal.WindowsImpersonationContext wic =
                    WindowsIdentity.Impersonate(IntPtr.Zero);
                var cMaintSvc = Actions.InitializeAdminService("", 36000000);//10 hours
                try
                {
                    galsaRio.Logic.SiteActions.MovingSiteParameters mParam = 
                        CoreCommon.DeserializeXMLToObject<galsaRio.Logic.SiteActions.MovingSiteParameters>(job.sParmXml);
                    // The raw job XML is registered as is, because this code has no list wrapper
                    // to unpack.
                    cMaintSvc.SetSiteActionTaskInfo(job.sParmXml, mParam.SiteOwnerLogin);
                    // Unlike the other delete branches, the items are deleted through SiteActions
                    // directly rather than through the service client.
                    string res = galsaRio.Logic.SiteActions.DeleteSourceListItems(mParam);
                    taskId = mParam.TaskID.ToString();
                    if (res != null)
                        galsaRio.Logic.SiteActions.SetTaskDetail(res, false);
                }
                catch (Exception ex)
                {
                    // As in the other delete branches, the exception text becomes the job status
                    // before the identity is restored.
                    job.sStatus = CoreCommon.GetExceptionString(ex);
                }
                if (wic != null)
                    wic.Undo();
            }
        }


        #endregion
    }
}
