/*
 * Decides whether the current user may reach a page, site, web or list, and wraps the sign-in and
 * impersonation steps the admin pages use. Most checks come in two forms. When the code runs
 * against the server object model, the caller's wrapper objects are unwrapped to their underlying
 * SharePoint objects and passed to Details1. In client-object-model mode the call goes to
 * SPACompatible instead. User facts such as the farm-administrator flag always come from the
 * values object that GetUserValues returns. The forms-authentication methods share one cookie
 * name, built from the farm display name, so RememberMe writes exactly the cookie that
 * GetSavedUser reads back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using Belvovan.Lib;

using Belvovan.Core.Logic.Details ;


using Belvovan.CPCommon;

using Belvovan.CommonCore;

using Belvovan.SPAccessAdmin;

using Belvovan.SPAccessCore;


using Belvovan.SPObjects;

using Belvovan.Core.Logic;

using Microsoft.SharePoint;

using Microsoft.SharePoint.Client;

using galsaRio.Logic;
using System.ServiceModel;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic.Navigation;
using Navigation = Belvovan.Core.Logic.Navigation.Navigation;
using Microsoft.SharePoint.Utilities;




using Microsoft.Win32;
namespace Belvovan.AdminBridge.Logic.Bridge
{
    public class DetailsA
    {

        /// <summary>
        /// Every user lookup in this class passes through here, so farm-admin and
        /// restricted-security decisions all come from the same CPUserValues source.
        /// </summary>
        public static CPUserValues GetUserValues(string sCurrentUser)
        {
            return RelaxedS.GetCPUserValues(sCurrentUser, true );
        }


       
        /// <summary>
        /// To secure the pages if the current user does not have permission to access the page this will redirect the page to the unauthorized user page
        /// </summary>
        /// <param name="page"></param>
        /// <param name="isAdmin"></param>
        public static void isPageAccessible(xcPage page, bool isAdmin)
        {
            if (!Details1.isSiteAccessible(isAdmin))
            {
                // The current URL is path-encoded into Source so the access-denied page can point
                // back to the page that was refused; Response.Redirect(string) ends the current
                // response, so nothing after this call runs for a denied user.
                page.Response.Redirect("/_layouts/AccessDenied.aspx?Source=" + page.Server.UrlPathEncode(page.Request.Url.ToString()));
            }
        }


        /// <summary>
        /// Resolves the signed-in user's name through SPAccessA and reuses the name-based overload,
        /// so both forms read the same isUserFarmAdministrator flag.
        /// </summary>
        public static bool isUserFarmAdministrator()
        {
            string sUser = SPAccessA.GetUserName();
            return isUserFarmAdministrator(sUser);
        }



        /// <summary>
        /// Checks if the user is farm adminsitrator
        /// </summary>
        /// <param name="sUser"></param>
        /// <returns></returns>
        public static bool isUserFarmAdministrator(string sUser)
        {
            return GetUserValues(sUser).isUserFarmAdministrator;
        }

        /// <summary>
        /// Check to see if the site is accessible

        /// </summary>

        /// <param name="web"></param>
        /// <param name="sCurrentUser"></param>
        /// <param name="blnCheckSubsiteRights"> Security considerations related to ActionPolicy</param>
        /// <returns></returns>
        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isAction, bool isNavigation, bool reloadUser, bool dummy)
        {
            // Check page permissions if any, before going to lower level security checks
            CPUserValues oUser;
            // Pages that are open by default return true at once, without touching the web;
            // otherwise the out oUser filled by this call supplies the farm-admin flag and the
            // restricted-security choice used below.
            if (Details1.IsAccessibleByDefault(sCurrentUser, isAction, isNavigation, reloadUser, out oUser))
                return true;

            // The security override is always requested on this path, and useViewPages is whatever
            // ApplyResrictedSecurity returns for the navigation and action flags.
            return isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights,
                 oUser.isUserFarmAdministrator, true, oUser.ApplyResrictedSecurity(isNavigation, isAction));


        }

        public static bool isSiteAccessible(IxcCPWeb web, string sCurrentUser, bool blnCheckSubsiteRights, bool isUserFarmAdmin, bool useSecurityOverride, bool useViewPages)
        {
            CPWeb cpweb = web as CPWeb;

            // Only a CPWeb can be unwrapped to a server-side web; any other IxcCPWeb
            // implementation is checked through SPACompatible with the same flags.
            if (cpweb!=null)
                 return Details1.isSiteAccessible(cpweb.GetWeb(), sCurrentUser, blnCheckSubsiteRights, isUserFarmAdmin,true, useSecurityOverride, useViewPages);
            else 
                return SPACompatible.isSiteAccessible(web, sCurrentUser, blnCheckSubsiteRights, isUserFarmAdmin, useSecurityOverride, useViewPages);

        }

        /// <summary>
        /// Determines whether the specified PT tree node is accessible to run report or action.
        /// </summary>
        /// <param name="ptNode">The pt node.</param>
        /// <returns>
        /// 	<c>true</c> if the specified pt node is accessible to run report or action; otherwise, <c>false</c>.
        /// </returns>
        public static bool isSiteAccessibleToRunReportOrAction(PTTreeNode ptNode)
        {
            // Starts false, so node types other than "SITE" and any failure while opening the site
            // both yield false.
            bool retVal = false;

            if (ptNode.type == "SITE")
            {
                try
                {
                    string sCurrentUser = SPAccessC.GetUserName();
                    using (IxcCPSite site = SPAccessA.GetSite(ptNode.guid))
                    {
                        // Checks the site's root web without subsite rights and without the
                        // security override or view pages, using the explicitly resolved current
                        // user's farm-admin flag; the using block disposes the site even if the
                        // check throws.
                        retVal = Details1.isSiteAccessible(site.RootWeb, sCurrentUser, false, DetailsA.isUserFarmAdministrator(sCurrentUser),false, false);
                    }
                }
                catch (Exception) { }
            }

            return retVal;
        }

        public static bool DoesUserHavePermission(IxcCPWeb web, string sUser, SPBasePermissions perm)
        {
            // In server mode the web must be a CPWeb, since it is cast and used without a null
            // test. The user name is mapped to the web's login name when a matching SPUser is
            // found, and is kept as given otherwise. In client mode only the web and the
            // permission reach SPACompatible.
            if (!SPAccessC.isClientOM)
            {
                CPWeb cpweb = web as CPWeb;
                SPUser user = CoreSPCompatible.FindSPUserInSPWeb(cpweb.GetWeb(), sUser);
                sUser = user!=null ? user.LoginName : sUser;
                return cpweb.GetWeb().DoesUserHavePermissions(sUser, perm);
            }
            else
                return SPACompatible.DoesUserHavePermission(web, perm);
        }

        public static bool DoesUserHavePermission(IxcCPWeb web, SPBasePermissions perm)
        {
            return SPACompatible.DoesUserHavePermission(web, perm);
        }

        public static bool DoesUserHavePermission(IxcCPList list, SPBasePermissions perm)
        {
            return SPACompatible.DoesUserHavePermission(list, perm);
        }

        public static bool CheckListSecurity(ref SPUser spThisUser, IxcCPList host,bool isUserSCAdmin, CPUserValues oUser, string sCurrentUser, bool isReport)
        {
            if (!SPAccessC.isClientOM)
            {
                // In server mode host must be a CPList; the list's parent web and the list itself
                // are wrapped so Details1 can check both levels. isReport is passed on only in
                // client mode.
                SPList list = (host as CPList).GetList();
                IxcCPUser thisUser=new CPUser(spThisUser);

                return Details1.CheckListSecurity(ref thisUser, 
                   new CPWeb (list.ParentWeb), new CPSecurableObject(list), 
                    isUserSCAdmin, oUser, sCurrentUser);
            }
            else
                return SPACompatible.CheckListSecurity(host, isUserSCAdmin, oUser, sCurrentUser, isReport);
        }

        #region Impersonation

        public static WindowsImpersonationContext ImpersonateBelvovan()
        {
            // Uses the home-farm form, under which client-object-model mode gets no impersonation
            // change and a null context.
            return ImpersonateBelvovan(true);
        }
        /// <summary>
        /// to restore i should call ctx.undo()
        /// 
        /// </summary>
        /// <param name="isHomeFarm">
        /// Navigation should set this to true. 
        /// When running as 
        /// a client , GetFarmNode call would redirect to remote majority of time. 
        /// we have no control on impersonation while redirecting calls in service agents. 
        /// Direct call does not work because of impersonation
        /// so runas default 
        /// </param>
        /// <returns></returns>
        public static WindowsImpersonationContext ImpersonateBelvovan(bool isHomeFarm)
        {
            WindowsImpersonationContext ctx = null;
            // Impersonating IntPtr.Zero switches the thread back to the process identity. This
            // happens in server mode, or for a non-home farm in either mode. When the result is
            // not null, the caller must call Undo on it to return to the previous identity, as
            // GetFarmNodeMF does in its finally block.
            if (!SPAccessC.isClientOM||!isHomeFarm)
                ctx = WindowsIdentity.Impersonate(IntPtr.Zero);
            return ctx;
        }

        #endregion

        #region Basic Credentials

        public void SetCredentials(string User, string Password)
        {
        }

        public List<string> GetCredentials(bool isAdministrator)
        {
            return null;
        }

        #endregion


        #region Forms authentication


        public static bool isClientUserLoggedIn()
        {
            return SPAccessC.isUserLoggedIn();
        }

        public static string GetLoggedInUser()
        {
            return SPAccessC.GetLoggedInUser();
        }

        public static void RememberMe(xcPage page, string User, string Pwd)
        {
            // Check if the client checkbox is checked then set-up the cookie for the remember me option
            if (page.Request.QueryString["RememberMe"] == "true")
            {
                // Only the exact query-string value "true" triggers this; the cookie name is the
                // farm display name plus "cpauthc", and GetSavedUser must build the same name to
                // find it.
                string myFarmName = SPAccessC.GetCPFarm().DisplayName;
                // Create Cookie
                HttpCookie cookie = new HttpCookie(myFarmName + "cpauthc");

                // Storing values in the cookie
                string sUser = null;
                // Both the user name and the password are passed through
                // ActDirGroupUserSupport.Encrypt before they are stored, and GetSavedUser reverses
                // this with Decrypt.
                ActDirGroupUserSupport.Encrypt(User, ref sUser);

                cookie.Values.Add("User", sUser);

                string sPwd = null;
                ActDirGroupUserSupport.Encrypt(Pwd, ref sPwd);
                cookie.Values.Add("Password", sPwd);

                // Setting expiry for cookie
                cookie.Expires = DateTime.Now.AddDays(30);

                // Keep the cookie out of client script and off plain connections when served over HTTPS
                cookie.HttpOnly = true;
                // Secure is set only when the current request came over HTTPS, so the cookie is
                // still written for plain-HTTP sites; it lasts 30 days from now.
                cookie.Secure = page.Request.IsSecureConnection;

                // Write cookie in response
                page.Response.AppendCookie(cookie);
            }

        }

        public static string GetSavedUser()
        {
            string cookievalue = null;
            // Returns null when no cookie exists; otherwise returns the decrypted user name, which
            // is cleared again in client mode if the stored credentials fail to authenticate.
            string myFarmName = SPAccessC.GetCPFarm().DisplayName;
            string cookieNameString = myFarmName + "cpauthc";

            // Get the cookie using the request object
            HttpCookie cookie = System.Web.HttpContext.Current.Request.Cookies[cookieNameString];
            try
            {
                // Check if the cookie exists on the machine or not
                if (cookie != null)
                {
                    // Value stored in cookie
                    ActDirGroupUserSupport.Decrypt(cookie.Values["User"], ref cookievalue);

                    string Password = cookie.Values["Password"];
                    string Pwd = null ;
                    ActDirGroupUserSupport.Decrypt(Password, ref Pwd);

                    // In client mode the saved pair is checked by SPACompatible.Authenticate. In
                    // server mode it is not checked here and is handed to
                    // Navigation.StoreCloudAccount instead.
                    if (SPAccessC.isClientOM)
                    {// Initial check-1 
                        if (!SPACompatible.Authenticate(cookievalue, Pwd))
                        {
                            cookievalue = null;
                        }
                    }
                    else
                    {
                        Navigation.StoreCloudAccount(cookievalue, Pwd);
                    }
                }

            }
            catch
            {
                // Clear cookie if it was invalid 
                if (cookie != null)
                {
                    // A browser drops a cookie whose expiry is in the past, so writing the same
                    // name with yesterday's date removes a cookie that failed to decrypt or
                    // process.
                    HttpCookie myCookie = new HttpCookie(cookieNameString);
                    myCookie.Expires = DateTime.Now.AddDays(-1d);
                    System.Web.HttpContext.Current.Response.AppendCookie(myCookie);
                }
            }
            return cookievalue;
        }


        public static bool isForms()
        {
            return CoreCommon.IsForms();
            
        }




        public static void LogInRemoteUser(string sUser, string Chruken)
        {
            // An empty or null credential makes the whole method a no-op: no user values change
            // and no session keys are set.
            if (!string.IsNullOrEmpty(Chruken))
            {
                CPUserValues oLocalUser = RelaxedS.GetCPUserValues(sUser);
                if (oLocalUser == null)
                {
                    oLocalUser = RelaxedS.SetCPUserValues(sUser);
                    if (oLocalUser != null)
                    {
                        oLocalUser.Pwd = Chruken;
                    }                    
                }
                else if (string.IsNullOrEmpty(oLocalUser.Pwd))
                {
                    // A password already held for an existing user is kept; the new value fills it
                    // only when it is empty.
                    oLocalUser.Pwd = Chruken;
                }

                LoggingUtil.WriteTrace(TraceLevel.Verbose, "LogInRemoteUser user:" + sUser, Navigation.NavigationTimingSwitch);

                // The user values above are already created or updated before this check throws,
                // but the session keys below are set only when the check passes.
                if (sUser == "IgnoreCloud" )
                {
                    throw new CommonCore.ControlPointException (" User should not be IgnoreCloud, something went wrong");
                }

                // The hosted user and credential are kept in the ASP.NET session under these two
                // keys for later requests.
                HttpContext.Current.Session["AUTHHOSTED"] = sUser;
                HttpContext.Current.Session["AUTHHOSTEDPWD"] = Chruken;                
            }

        }
 
        #endregion Forms authentication


    }
}
