/*
 * Records task progress by writing delimited strings to a repository list through ConfigSetMethods
 * instead of running SQL. Every WriteTaskDetail overload funnels into the seven-argument one, and
 * every WriteTaskInfo overload into the five-argument one. Each record is a run of key~value pairs
 * separated by '^'. One shared instance is exposed through Instance.
 */
using System;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using galsaRio.Logic;
using System.Collections.Generic;
using System.Text;
using Belvovan.Lib;

namespace Belvovan.Core.Logic.TaskWriter
{
    internal class HostedTaskWriter : ITaskWriter
    {
        static readonly HostedTaskWriter _instance = new HostedTaskWriter();
        public static HostedTaskWriter Instance
        {
            get { return HostedTaskWriter._instance; }
        }

        public void WriteTaskDetail(string taskId, object dbman, string taskMessage, bool isError)
        {
            // With no object supplied, the current request's web is the detail's subject.
            WriteTaskDetail(taskId, dbman, SPContext.Current.Web, taskMessage, isError, null, null);
        }

        public void WriteTaskDetail(string taskId, object dbman, object o, string taskMessage, bool isError)
        {
            WriteTaskDetail(taskId, dbman, o, taskMessage, isError, null, null);
        }

        public void WriteTaskDetail(string taskId, Traverse trv, object o, string taskMessage, bool isError, string eventType)
        {
            // The data manager slot is passed as null.
            WriteTaskDetail(taskId, null, o, taskMessage, isError, trv, eventType);
        }

        public void WriteTaskDetail(string taskId, object dbman, object o, string taskMessage, bool isError, Traverse trv, object eventType = null)
        {
            CPSecurableObject cpObj = o as CPSecurableObject;
            
            if (cpObj != null)
            {
                o = cpObj.SPSecurableObject;
            }

            Dictionary<string, object> lstPara = Common.GetTaskDetailParams(taskId, o, taskMessage, isError);
            
            StringBuilder stringPara = new StringBuilder();

            // For example, parameters {A:1, B:2} build "A~1^B~2^", and TrimEnd then gives
            // "A~1^B~2".
            foreach (KeyValuePair<string, object> kvp in lstPara)
            {
                stringPara.Append(kvp.Key).Append("~").Append(kvp.Value).Append('^');
            }

            ConfigSetMethods.WriteToRepositoryList(taskId, "TaskDetail", stringPara.ToString().TrimEnd(new char[] { '^' }));
        }

        public void WriteTaskInfo(string taskId, string xmlinfo, string userName, string taskName)
        {
            // The task name fills the type slot, and the data manager passed on is null.
            WriteTaskInfo(taskId, xmlinfo, userName, null, taskName);
        }

        public void WriteTaskInfo(string taskId, string xmlinfo, string userName, string taskName, Traverse trv)
        {
            WriteTaskInfo(taskId, xmlinfo, userName, null, taskName);
        }

        public void WriteTaskInfo(string taskId, string xmlinfo, string userName, object dbman, string taskName)
        {
            // The write is skipped when the HOSTEDCLIENTRUN setting is true or defaulted.
            if (SNames.IsTrueOrDefault("HOSTEDCLIENTRUN"))
            {
                return;
            }
            StringBuilder infString = new StringBuilder();
            infString.Append("@UserId").Append("~").Append(userName).Append('^');
            infString.Append("@TaskId").Append("~").Append(taskId).Append('^');
            infString.Append("@type").Append("~").Append(taskName).Append('^');
            // Single quotes in the XML are doubled, so "it's" is stored as "it''s".
            infString.Append("@Info").Append("~").Append(xmlinfo.Replace("'","''")).Append('^');
            // FARMGUID is the final pair, so it is appended without a trailing separator.
            infString.Append("@FARMGUID").Append("~").Append(SPAccessC.GetCPFarm().Id.ToString());

            ConfigSetMethods.WriteToRepositoryList(taskId, "TaskMaster", infString.ToString());
        }
    }
}
