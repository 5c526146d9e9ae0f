/*
 * Shared helpers for the scheduling services: a security check that initializes the application on
 * first use, retrieval of the token and the Scheduling URL, and per-job culture and user setup.
 * CheckSecurity installs xcScheduleProto.CallProcessOperation into Traverse before the first
 * initialization, and stores configuration settings on every call. InitializeAdminServiceStd pairs
 * the token from xcActionStd.rAction with the Scheduling.svc URL that xcScheduleProto uses to
 * start jobs.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.DataContract;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using xcStandardLib;
using Belvovan.Services;
using Belvovan.CPCommon;
using cpPresenter.Services;
using System.Web;

namespace xcAdmin.Services
{
    public class ServicesCommon
    {
        public static void CheckSecurity(string Token)
        {
            CheckSecurity(Token, true, false);
        }

        /// <summary>
        /// The base check runs first. The hook assignment and InitializeApplication happen only
        /// while xcSecurity reports that it is not initialized, but StoreConfigurationSettings runs
        /// on every call.
        /// </summary>
        public static void CheckSecurity(string Token, bool CheckSecurity4User, bool SkipContextCheck)
        {
            WCFServiceBase.CheckSecurity(Token, CheckSecurity4User, SkipContextCheck);
            if (!Belvovan.SPAccessAdmin.xcSecurity.IsInitialized)
            {
                Traverse.CallProcessOperation = cpPresenter.Services.xcScheduleProto.CallProcessOperation;
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(() => CPCommonA.InitializeApplication());
            }
            CPCommonA.StoreConfigurationSettings();
        }

        /// <summary>
        /// Every parameter is ignored; the token always comes from rAction.
        /// </summary>
        public static string InitializeAdminService(string strRequestURL, int timeout = -1, string domain = "", string loginName = "", string password = "")
        {
            return xcActionStd.rAction();
        }

        public static String GetServiceURL(String RequestURL, String ServicePartialURL)
        {
            return WCFServiceBase.GetURL(RequestURL, ServicePartialURL);
        }

        public static void InitializeAdminServiceStd(out string token, out string serviceurl)
        {
            token = InitializeAdminService("", -1, "", "", "");
            serviceurl = GetServiceURL("", "Services/Scheduling.svc");
        }

        /// <summary>
        /// Changes the thread culture only when the job names one that differs from the current
        /// culture. For example, "fr-FR" sets both CurrentCulture and CurrentUICulture, while the
        /// neutral "fr" sets only CurrentCulture.
        /// </summary>
        public static void InitializeCulture(xcJobDataContract job)
        {
            if (!string.IsNullOrEmpty(job.CultureName) && job.CultureName != System.Threading.Thread.CurrentThread.CurrentCulture.Name)
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(job.CultureName);
                if (!System.Threading.Thread.CurrentThread.CurrentCulture.IsNeutralCulture)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                }
            }
            // Under the client object model, when the session has no AUTHHOSTED entry, this logs
            // in the job's sUser with its Chruken.
            if (SPAccessC.isClientOM && HttpContext.Current.Session["AUTHHOSTED"] == null)
            {
                //Bridge when the task is running in the context of the remote farm.
                DetailsA.LogInRemoteUser(job.sUser, job.Chruken);
            }
        }


    }
}
