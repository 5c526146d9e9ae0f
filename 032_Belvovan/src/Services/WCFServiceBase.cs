/*
 * Provides the shared WCF plumbing for the services: a host factory that decides which address
 * each service listens on, and a base class with the authentication, authorization and
 * error-reporting helpers that operations call. The factory builds a listening URL from the home
 * farm URL and the layouts path, and looks for an IIS base address with the same first host label,
 * scheme, port and path. It falls back to the IIS base addresses when the override is disabled or
 * an error occurs. CheckSecurity validates a token, optionally ensures an SPContext, and then runs
 * CheckUserSecurity or CheckUserSecurityNoContext. Both of those store the configuration settings,
 * and in offline mode they require isUserWCFAllowed to succeed. isUserWCFAllowed grants access
 * through a fixed sequence of checks: local or client-object-model requests, claims, the
 * application pool identity, the foreign authorities list, and finally group membership.
 */
using System;
using Belvovan.Core.Logic.DataContract;
using System.ServiceModel;
using Belvovan.CPCommon;
using System.Security.Authentication;
using System.Web;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.SPAccessAdmin;
using Belvovan.Datalayer;
using Belvovan.SPAccessCore;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Details;
using Belvovan.Services;
using Belvovan.Core.Logic;
using System.Security.Principal;
using Belvovan.Lib;
using System.Diagnostics;
using xcStandardLib;
using System.Threading;
using galsaRio.Logic;
using System.ServiceModel.Activation;

namespace Belvovan.Services
{
    /// <summary>
    /// Services hosted through this factory get either claims configuration (via the string
    /// overload) or an explicit listening address (via the type overload).
    /// </summary>
    public class WCFServiceFactoryBase : ServiceHostFactory
    {

        /// <summary>
        /// Shared by the factory and by isUserWCFAllowed; it is configured under the name
        /// "WCFTrace".
        /// </summary>
        public static TraceSwitch WCFTraceSwitch = new TraceSwitch("WCFTrace","Switch for WCF tracing");


        /// <summary>
        /// The host is created by the base factory first; VersionCompatible then configures it only
        /// when the Belvovan web application has claims enabled.
        /// </summary>
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            ServiceHostBase host = base.CreateServiceHost(constructorString, baseAddresses);

            if (CoreCommon.IsBelvovanWAPClaimsEnabled())
            {
                VersionCompatible.ConfigureServiceHost(host);
            }

            return host;
        }

          
        /// <summary>
        /// Picks the single address a ServiceHost listens on, in place of all IIS base addresses.
        /// </summary>
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Only the value "false", compared case-insensitively, disables the override; an empty
            // or any other value keeps it.
            String overrideWCFFilter = LibCommon.getAppSettings("OVERRIDEWCFFILTER");
            if (!String.IsNullOrEmpty(overrideWCFFilter) && overrideWCFFilter.ToLower() == "false")
                return new ServiceHost(serviceType, baseAddresses);

            try
            {
                Uri wcfListeningAddr = null;
                if (CoreCommon.IsBelvovanWAPClaimsEnabled())
                {
                    // Under claims, ActionsService is addressed directly under the layouts path,
                    // while every other service sits under "Services/". Without claims, all
                    // services, ActionsService included, use the "Services/" form.
                    if (serviceType.Name != "ActionsService")
                    {
                        wcfListeningAddr = new Uri(CoreCommon.GetHomeFarmUrl() + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "Services/" + serviceType.Name + ".svc");
                    }
                    else
                    {
                        wcfListeningAddr = new Uri(CoreCommon.GetHomeFarmUrl() + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + serviceType.Name + ".svc");
                    }
                }
                else
                {
                    wcfListeningAddr = new Uri(CoreCommon.GetHomeFarmUrl() + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "Services/" + serviceType.Name + ".svc");
                }

                bool uriMatched = false;
                bool uriHostMatchd = false;
                string serviceHostName = "";

                // Only the first host label is compared, so "SRV1" and "srv1.domain.local" count
                // as the same host; a host without dots is used whole.
                int serviceHostDotIndex = wcfListeningAddr.Host.IndexOf(".");
                if (serviceHostDotIndex == -1)
                {
                    serviceHostName = wcfListeningAddr.Host;
                }
                else
                {
                    serviceHostName = wcfListeningAddr.Host.Substring(0, serviceHostDotIndex);
                }


                // uriHostMatchd is reset for each base address, so a match requires the host
                // label, scheme, port and absolute path of one single address to agree, all
                // compared case-insensitively.
                foreach (Uri ba in baseAddresses)
                {
                    string urlHostName = "";
                    int urlHostDotIndex = ba.Host.IndexOf(".");
                    if (urlHostDotIndex == -1)
                    {
                        urlHostName = ba.Host;
                    }
                    else
                    {
                        urlHostName = ba.Host.Substring(0, urlHostDotIndex);
                    }
                    uriHostMatchd = false;
                    if (urlHostName.ToLower() == serviceHostName.ToLower())
                        uriHostMatchd = true;
                    if (uriHostMatchd && ba.Scheme.ToLower() == wcfListeningAddr.Scheme.ToLower() && ba.Port == wcfListeningAddr.Port &&
                            ba.AbsolutePath.ToLower() == wcfListeningAddr.AbsolutePath.ToLower())
                    {
                        uriMatched = true;
                        break;
                    }
                }

                // Both outcomes listen on wcfListeningAddr; the match result only decides whether
                // an error or an info trace is written.
                if (!uriMatched)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, " Cannot find an exact match in IIS bindings to the URL address WCF service is listening to: " + wcfListeningAddr.ToString(), WCFTraceSwitch, 190);
                    return new ServiceHost(serviceType, new Uri[] { wcfListeningAddr });
                }
                else
                {

                    LoggingUtil.WriteTrace(TraceLevel.Info, DateTime.Now.ToString() + " WCF is listening to an overriden address " + wcfListeningAddr.ToString(), WCFTraceSwitch);
                    return new ServiceHost(serviceType, new Uri[] { wcfListeningAddr });

                }
            }
            catch (Exception ex)
            {
                // Any failure while building or comparing the address falls back to the original
                // IIS base addresses.
                LoggingUtil.WriteTrace(TraceLevel.Error, " Exception in CreateServiceHost: " + ex.Message, WCFTraceSwitch, 191);
                return new ServiceHost(serviceType, baseAddresses);
            }

        }
    }

    /// <summary>
    /// The constructor runs for each service instance; the static checks here are called at the
    /// start of service operations.
    /// </summary>
    public class WCFServiceBase 
    {
        public const string AUTHERROR = "You are not authorized to access this service";

        /// <summary>
        /// CPCommonA.InitializeCPOnline runs on every construction, before any operation of a
        /// derived service.
        /// </summary>
        public WCFServiceBase()
        {

            CPCommonA.InitializeCPOnline();
        }


        /// <summary>
        /// Never returns normally: it always throws a FaultException whose message and stack trace
        /// cover the whole inner-exception chain.
        /// </summary>
        protected void ProcessException(Exception ex)
        {
            //Note we are using exception stack unwrapping when exceptions are sent in the message body. 

            string exMessage = "";
            string exStackTrace = "";

            // Each message gets a trailing "." and inner ones are joined with a space. For
            // example, outer "Load failed" with inner "Timeout" gives "Load failed. Timeout.".
            if (ex.Message != null)
                exMessage = ex.Message + ".";
            if (ex.StackTrace != null)
                exStackTrace = ex.StackTrace + ".";

            Exception innerException = ex.InnerException;
            while (innerException != null)
            {
                if (innerException.Message != null)
                    exMessage = exMessage + " " + innerException.Message + ".";
                if (innerException.StackTrace != null)
                    exStackTrace = exStackTrace + " " + innerException.StackTrace + ".";

                innerException = innerException.InnerException;
            }
            LoggingUtil.WriteTrace(TraceLevel.Error, exMessage, xcDataManager.DataSwitch,192);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, exStackTrace, xcDataManager.DataSwitch);


            // Unlike the service wrappers, which keep only ex.Message, this fault carries the
            // gathered stack trace as well.
            throw new FaultException<CPException>(new CPException() { ErrorMessage = exMessage, StackTrace = exStackTrace});
        }
       

        /// <summary>
        /// Re-authenticates only when all of these hold: the install is client-object-model, forms
        /// authentication is on, a session exists, and that session has no "AUTHHOSTED" entry. In
        /// every other case it does nothing.
        /// </summary>
        public void AuthenticateIfOnline(xcJobDataContract job)
        {
           
            //if online if we are logged in we need to re-authenticate to gain SPContext access
            if (SPAccessC.isClientOM && DetailsA.isForms() && HttpContext.Current != null &&
                HttpContext.Current.Session != null && HttpContext.Current.Session["AUTHHOSTED"] == null)
            {
                // Jobs without a scheduler user authenticate as the job's own user, whose stored
                // values come from DetailsA.GetUserValues.
                if (string.IsNullOrEmpty(job.schedulerUser))
                {
                    var jUser = DetailsA.GetUserValues(job.sUser);
                    // When the stored password is empty, the job's Chruken value is used as the
                    // password.
                    Authenticate(jUser.sUser, string.IsNullOrEmpty(jUser.Pwd) ? job.Chruken : jUser.Pwd);
                }
                else
                {
                    Authenticate(job.schedulerUser, job.Chruken);
                }
            }
        }

        /// <summary>
        /// Turns a false result from SPACompatible.Authenticate into an AuthenticationException
        /// naming the login.
        /// </summary>
        private static void Authenticate(string login, string password)
        {

            if (!SPACompatible.Authenticate(login, password))
            {
                throw new AuthenticationException("User " + login + " is not authenticated");

            }
        }
 
        /** 
        * Function parses the Request URL...
        * @param: RequestURL - System.Web.HttpContext.Current.Request.Url.ToString()..
        */
        public static string GetURL(string RequestURL, string PartialURL)
        {
            // An empty or root-relative RequestURL is replaced by the current request URL; with no
            // HttpContext it stays as passed, and the search below then usually finds no match.
            // RequestURL must not be null, because StartsWith would throw.
            if (RequestURL == "" || RequestURL.StartsWith("/"))
            {
                if (HttpContext.Current != null)
                {
                    RequestURL = HttpContext.Current.Request.Url.ToString();
                    // When "INBOUNDCONTROLPOINTURL" is set, the scheme, host and port of the
                    // request URL are replaced by the home farm URL.
                    if (LibCommon.getAppSettings("INBOUNDCONTROLPOINTURL") != "")
                    {
                        Uri inCP = new Uri(RequestURL);
                        string dnsName = inCP.GetLeftPart(UriPartial.Authority);
                        RequestURL = RequestURL.Replace(dnsName, CoreCommon.GetHomeFarmUrl());
                    }
                }
            }
            string retPath="";
            //Look for /_layouts/15/ first. For backward compatibility on the client, 
            //we check for the older /_layouts as well
            string comparePath = "_layouts/15/";

            // The search is case-insensitive, but positions are taken from the lowered string and
            // applied to the original one.
            int keyPos = RequestURL.ToLower().IndexOf(comparePath);
            if (keyPos >= 0)
            {
                // Keeps everything up to the first "/" after "_layouts/15/". For example,
                // ".../_layouts/15/belvovan/page.aspx" with PartialURL "x.svc" gives
                // ".../_layouts/15/belvovan/x.svc", and ".../_layouts/15/belvovan" gives
                // ".../_layouts/15/belvovan/x.svc".
                keyPos = RequestURL.IndexOf("/", keyPos + comparePath.Length);
                if (keyPos >= 0)
                {
                    retPath = RequestURL.Substring(0,keyPos+1)+PartialURL;
                }
                else
                {
                    retPath = RequestURL + "/"+PartialURL; 
                }
            }
            else
            {
                // The same truncation is applied after "_layouts/", so "/_layouts/belvovan/a.aspx"
                // becomes "/_layouts/belvovan/" plus PartialURL.
                comparePath = "_layouts/";
                keyPos = RequestURL.ToLower().IndexOf(comparePath);

                if (keyPos >= 0)
                {
                    keyPos = RequestURL.IndexOf("/", keyPos + comparePath.Length);
                    if (keyPos >= 0)
                    {
                        retPath = RequestURL.Substring(0, keyPos + 1) + PartialURL;
                    }
                    else
                    {
                        retPath = RequestURL + "/" + PartialURL;
                    }
                }
            }
            // An empty string is returned when the URL contains neither layouts segment.
            return retPath;

        }

        /// <summary>
        /// Checks run in a fixed order, and the first one that grants access ends the evaluation.
        /// The final result is also true whenever the Belvovan web application has claims enabled,
        /// including when an exception occurs.
        /// </summary>
        public static bool isUserWCFAllowed()
        {
        	try
            {
                LoggingUtil.WriteMethodBeginTrace("IsUserWCFAllowed", "", WCFServiceFactoryBase.WCFTraceSwitch);
                bool UserAllowed = false;

                // Local requests and client-object-model installations are always allowed, before
                // any user name is read.
                if (HttpContext.Current.Request.IsLocal || SPAccessC.isClientOM)
                {
                    return true;
                }
                
                string username = SPAccessC.GetUserName();
                
                string lowerUsername = username.ToLower();
                try
                {
                    // If reading the claims setting fails, the failure is logged and the remaining
                    // checks still run.
                    if (VersionCompatible.IsClaimsEnabled( SPAccessC.GetBelvovanWAP()))
                    {
                        return true;
                    }
                }
                catch
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "IsUserWCFAllowed: Failed to obtain CP Site.",WCFServiceFactoryBase.WCFTraceSwitch,193);
                }

                // With an SPContext, the caller must match the web application's application pool
                // account; without one, the caller must match the thread principal's name. Both
                // comparisons ignore case.
                if (((SPContext.Current != null) && (lowerUsername == SPContext.Current.Site.WebApplication.ApplicationPool.Username.ToLower())) ||
                    ((SPContext.Current == null) && (lowerUsername == Thread.CurrentPrincipal.Identity.Name.ToLower())))
                {
                    UserAllowed = true;
                }


                if (!UserAllowed)
                {
                    // "FOREIGNAUTHORITIES" is a semicolon-separated list of account names that
                    // must match the whole lowered user name; empty entries are ignored.
                    String foreignAuthorities = (CoreCommon.getAppSettings("FOREIGNAUTHORITIES"));
                    if (foreignAuthorities != "")
                    {
                        string[] fAuthArray = foreignAuthorities.ToLower().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string fAuthority in fAuthArray)
                        {
                            if (fAuthority == lowerUsername)
                            {
                                UserAllowed = true;
                                break;
                            }
                        }

                    }
                }
                if (!UserAllowed)
                {
                    // When "RSAADMIN" is empty, access depends only on claims being enabled;
                    // otherwise the user must belong to one of the listed groups, checked against
                    // the configuration root site.
                    string foreignADgroups = (CoreCommon.getAppSettings("RSAADMIN"));
                    if (foreignADgroups == "")
                    {
                        UserAllowed = CoreCommon.IsBelvovanWAPClaimsEnabled();
                    }

                    if (!UserAllowed && !String.IsNullOrEmpty(foreignADgroups))
                    {
                        LoggingUtil.WriteMethodBeginTrace("IsUserWCFAllowed", "isUserAGroupMember", WCFServiceFactoryBase.WCFTraceSwitch);
                        UserAllowed = Details1.isUserAGroupMember(username, foreignADgroups, SPAccessC.GetCPConfigurationRootSite());
                        LoggingUtil.WriteMethodEndTrace("IsUserWCFAllowed", "isUserAGroupMember", WCFServiceFactoryBase.WCFTraceSwitch); 
                    }
                }
                LoggingUtil.WriteMethodEndTrace("IsUserWCFAllowed", "User Allowed: " + UserAllowed.ToString(), WCFServiceFactoryBase.WCFTraceSwitch);
                
                // Claims enablement overrides every earlier false result.
                return UserAllowed || CoreCommon.IsBelvovanWAPClaimsEnabled();
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing HttpContext, is logged and resolved by the
                // claims setting alone.
                LoggingUtil.WriteTrace(TraceLevel.Error, "User Cannot call the WCF service:" + ex.ToString(), Traverse.TraverseTimingSwitch, 194);
                return (CoreCommon.IsBelvovanWAPClaimsEnabled());
            }
        }

        /// <summary>
        /// Default form: validates the token, ensures an SPContext, and runs the full user check.
        /// </summary>
        public static void CheckSecurity(string Token)
        {
            CheckSecurity(Token, true,false);
        }
        
        /// <summary>
        /// Steps run in order: token, context, then user. A token that fails xcActionStd.vAction
        /// throws AUTHERROR before anything else is touched.
        /// </summary>
        public static void CheckSecurity(string Token, bool CheckSecurity4User, bool SkipContextCheck) 
        {
            if (!xcActionStd.vAction(Token))
            {
                throw new Exception(AUTHERROR);
            }

            // With SkipContextCheck set, no SPContext is created and the user check switches to
            // the variant that does not need one.
            if (!SkipContextCheck)
            {
                SPAccessC.CreateSPContextIfNull();
            }
            if (CheckSecurity4User)
            {
                if (SkipContextCheck)
                {
                    CheckUserSecurityNoContext();
                }
                else
                {
                    CheckUserSecurity();
                }
            }
        }

        /// <summary>
        /// Same flow as CheckUserSecurity, but offline it reads the claims flag from the farm
        /// through Common.IsFarmClaims instead of creating an SPContext.
        /// </summary>
        public static void CheckUserSecurityNoContext()
        {
            bool isClaims = false;
            if (!SPAccessC.isOnline)
            {
                isClaims = Common.IsFarmClaims(SPAccess.getFarmGuid().ToString()).Value;
            }

			// Online requests with no logged-in user return early, without storing configuration
			// settings or checking authorization.
			if (SPAccessC.isOnline && !SPAccessC.isUserLoggedIn())
            {
                return;
            }

            // Online installs always store settings with isClaims false, because the flag is only
            // computed offline.
            CPCommonA.StoreConfigurationSettings(isClaims);
            if (!SPAccessC.isOnline && !isUserWCFAllowed())
            {
                throw new Exception(AUTHERROR);
            }
        }

        /// <summary>
        /// Offline, it first ensures an SPContext so the Belvovan web application can be queried
        /// for claims, then stores the settings and requires isUserWCFAllowed, throwing AUTHERROR
        /// otherwise.
        /// </summary>
        public static void CheckUserSecurity()
        {
            bool isClaims = false;
            if (!SPAccessC.isOnline)
            {
                SPAccessC.CreateSPContextIfNull();
                isClaims = VersionCompatible.IsClaimsEnabled(SPAccessC.GetBelvovanWAP());

            }
			
			// Online installs return here when no user is logged in, and are never subject to the
			// isUserWCFAllowed check below.
			if (SPAccessC.isOnline && !SPAccessC.isUserLoggedIn())
            {
                return;
            }

            CPCommonA.StoreConfigurationSettings(isClaims);
            if (!SPAccessC.isOnline && !isUserWCFAllowed())
            {
                throw new Exception(AUTHERROR);
            }
        }
    }
}
