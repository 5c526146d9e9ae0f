/*
 * Turns a scheduled report job into a one-off child job for a single web. ProcessWebAction reads
 * the parent schedule whose id is the first auxiliary value and passes it, with the target web, to
 * CreateJobforWebNode. That method serializes a one-node WEB selection as the child's scope. It
 * then inserts a non-recurring, active, pending schedule row linked to the parent by ParentJobId,
 * and copies the parent's first distribution entry onto the new job. The constructor flags ask the
 * base for auxiliary data and no list processing, and the site collection hook does no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.Logic.CommonProcessing;
using galsaRio.Logic;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Selection;

namespace Belvovan.Core.Logic.Operations
{
    class ScheduledReportExplosionOperation : OperationBase
    {
        public ScheduledReportExplosionOperation()
        {
            ProcessCommonAux = true;
            ProcessLists = false;
        }

        public override bool ProcessSiteCollectionAction(SPSite spSiteColl, bool blnIncludeChanged)
        {
            return false;
        }

        public override void ProcessWebAction(IxcCPWeb tgtWeb, ref bool continueToNext)
        {
            // The first auxiliary entry must parse as an integer schedule id; int.Parse throws on
            // anything else, and then no child job is created.
            xcJobDataContract sched = quaveRex.Logic.CommonProcessing.CommonC.GetJobScheduleById(int.Parse(trv.lstAux[0].ToString()));

            CreateJobforWebNode(sched , tgtWeb);
        }

        public void CreateJobforWebNode(xcJobDataContract job, IxcCPWeb tgtWeb)
        {
            string strjobScope = "";
            Dictionary<string, string> d = SelectionCommon.populateAuxRes(tgtWeb);
            PTTreeNode tvNode = new PTTreeNode(-1,tgtWeb.ID, "WEB", tgtWeb.Title, tgtWeb.Url, -1, d);
            strjobScope = SelectionCommon.SerializeSelection(new List<PTTreeNode>() { tvNode });
            string parms = job.sParmXml;
            // The child runs once, starting now: its window ends one hour later, and its next run
            // time equals the start.
            job.dtSchedStart = DateTime.Now;
            job.dtSchedEnd = DateTime.Now.AddHours(1);
            job.dtNextRun = job.dtSchedStart;
            // When the ID prints as a standard 36-character GUID, Substring(27) keeps its last
            // nine hex digits. For example, a web whose ID ends in "-0123456789ab" adds
            // "3456789ab" to the parent's output name, so children of the same parent get file
            // names that differ by web.
            string outputGuid = tgtWeb.ID.ToString().Substring(27);
            job.sOutputFileName = job.sOutputFileName + outputGuid;
            Dictionary<string, object> insertParms = new Dictionary<string, object>();
            insertParms.Add("@JobScope", strjobScope);
            insertParms.Add("@Parms", parms);
            insertParms.Add("@JobType", job.sJobType);
            insertParms.Add("@JobCode", job.sJobCode);
            insertParms.Add("@ReportFormat", job.sReportFormat);
            insertParms.Add("@JobName", job.sJobName);
            insertParms.Add("@Recurring", 0);
            insertParms.Add("@Active", 1);
            insertParms.Add("@TypeInterval", job.sIntervalType);
            insertParms.Add("@OutputFileName", job.sOutputFileName);
            insertParms.Add("@Interval", job.nInterval);
            insertParms.Add("@StartScheduleDt", job.dtSchedStart);
            insertParms.Add("@EndScheduleDt", job.dtSchedEnd);
            insertParms.Add("@NextRunDt", job.dtNextRun);
            insertParms.Add("@ScheduleJobText", job.sScheduleJobText);
            insertParms.Add("@ScheduleStatus", "Pending");
            if (job.distToAdmins)
                insertParms.Add("@DistToAdmins", 1);
            else
                insertParms.Add("@DistToAdmins", 0);
            if (job.distToSiteAdmins)
                insertParms.Add("@DistToSiteCollAdmins", 1);
            else
                insertParms.Add("@DistToSiteCollAdmins", 0);
            insertParms.Add("@RunByHierarchy", 0);
            insertParms.Add("@ParentJobId", job.nScheduledJobId);
            insertParms.Add("@UserId", job.nUserId);
            insertParms.Add("@IncludeDateTimeStamp",1);
            insertParms.Add("@UseListVersioning", 0);
            int jobID = quaveRex.Logic.CommonProcessing.CommonC.InsertScheduleRow(insertParms);
            xcJobDistributionData dist = new xcJobDistributionData();
            // The child gets the parent's first distribution entry with its type set to "Both" and
            // sequence 1. The parent needs at least one entry, since ElementAt(0) throws on an
            // empty sequence, and by that point the schedule row is already inserted.
            dist = quaveRex.Logic.CommonProcessing.CommonC.GetJobDistributionById(job.nScheduledJobId).ElementAt(0);
            dist.sDistType = "Both";
            dist.nSequence = 1;

            quaveRex.Logic.CommonProcessing.CommonC.insertJobDistribution(jobID, dist);
        }
    }
}
