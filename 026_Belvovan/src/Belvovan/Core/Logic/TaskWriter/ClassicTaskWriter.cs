/*
 * Records task progress in the TASKLOG database through a single shared instance. Every
 * WriteTaskDetail overload funnels into the seven-argument one. That overload unwraps the
 * securable object, resolves the audit event type, builds the insert parameters and picks a data
 * manager. It then opens the TASKLOG connection, runs INSERT_TASK_DETAIL and, when a traverse and
 * event type are given, adds an audit entry. WriteTaskInfo overloads hand off to
 * Common.SetTaskInfo.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using Belvovan.CPCommon;
using System;

namespace Belvovan.Core.Logic.TaskWriter
{
    internal class ClassicTaskWriter : ITaskWriter
    {
        static readonly ClassicTaskWriter _instance = new ClassicTaskWriter();
        public static ClassicTaskWriter Instance
        {
            get { return ClassicTaskWriter._instance; }
        }

        public void WriteTaskDetail(string taskId, object dbman, string taskMessage, bool isError)
        {
            // With no object supplied, the configuration site is used as the subject of the detail
            // row.
            WriteTaskDetail(taskId, dbman, SPAccessC.GetCPConfigurationSite(), taskMessage, isError, null,null);
        }
        
        public void WriteTaskDetail(string taskId, Traverse trv, object o, string taskMessage, bool isError, string eventType)
        {
            WriteTaskDetail(taskId, trv.DBManager, o, taskMessage, isError, trv, eventType);
        }

        public void WriteTaskDetail(string taskId, object dbman, object o, string taskMessage, bool isError)
        {
            WriteTaskDetail(taskId, dbman, o, taskMessage, isError, null, null);
        }

        public void WriteTaskDetail(string taskId, object dbman, object o, string taskMessage, bool isError, Traverse trv, object eventType = null)
        {
            CPSecurableObject cpObj = o as CPSecurableObject;
            
            if (cpObj != null)
            {
                // Wrapped objects are replaced by their underlying SharePoint object before
                // parameters and audit use them.
                o = cpObj.SPSecurableObject;
            }

            SPAuditEventType? auditEventType = null;
            
            if (eventType != null)
            {
                // A boxed SPAuditEventType converts directly; anything else yields null and falls
                // through to parsing its string form by member name, where Enum.Parse throws on an
                // unknown name.
                auditEventType = eventType as SPAuditEventType?;

                if (!auditEventType.HasValue)
                {
                    auditEventType = (SPAuditEventType)Enum.Parse(typeof(SPAuditEventType), eventType.ToString());
                }
            }

            Dictionary<string, object> lstPara = Common.GetTaskDetailParams(taskId, o, taskMessage, isError);

            // The trace is written only when the parameter map carries a Subject entry.
            if (lstPara != null && lstPara.ContainsKey("Subject"))
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format( "Before executing insert_task_detail:{0} {1}", lstPara["Subject"] , taskMessage), Traverse.TraverseTimingSwitch);
            }

            WebDataManager dm = dbman as WebDataManager;

            // An explicit WebDataManager wins; otherwise the traverse's data manager is used.
            if (dm == null && trv != null)
            {
                dm = trv.DBManager;
            }

            CommonC.OpenAdminConnection("TASKLOG", dm);

            LoggingUtil.WriteTrace(TraceLevel.Verbose, ("Re-opening connection: TASKLOG"), Traverse.TraverseTimingSwitch);
            dm.ExecuteSQL("TASKLOG", "SQL", "INSERT_TASK_DETAIL", lstPara);

            // Auditing needs both values, so only callers passing a traverse and event type, such
            // as the Traverse overload, produce an audit entry.
            if (trv != null && eventType != null)
            {
                trv.WriteAuditEntry(o, taskMessage, auditEventType);
            }
        }
        
        public void WriteTaskInfo(string taskId, string xmlinfo, string userName, string type)
        {
            Common.SetTaskInfo(taskId, xmlinfo, userName, type);
        }

        public void WriteTaskInfo(string taskId, string xmlinfo, string userName, string taskName, Traverse trv)
        {
            galsaRio.Logic.Common.SetTaskInfo(taskId, xmlinfo, userName, trv.DBManager, taskName);
        }

        public void WriteTaskInfo(string taskId, string xmlinfo, string userName, object dbman, string type)
        {
            Common.SetTaskInfo(taskId, xmlinfo, userName, dbman as WebDataManager, type);
        }
    }
}
