/*
 * For each site collection, reads the client-side owner's login and display name and, when a login
 * exists, calls HelperOnline.ExecuteQuery on the site's client context with query text built from
 * that login and a fixed set of field names. The helper also receives the row by reference, the
 * owner's login and display name, and a callback that calls trv.RenewRowSimple at SITE level.
 */
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.Datalayer;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System;
using System.Data;
using System.Web;
using galsaRio.Logic;
using ControlPoint.ThirdPartyWrapper;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.CPCommon;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Administration;
using System.Diagnostics;

namespace Belvovan.Core.Logic.Operations.Analysis
{
        public class SharedWithMeDocumentsOperation : OperationBase
        { 
            string loginName;
            string userName;
 
            public SharedWithMeDocumentsOperation() : base()
            {                       
                this.ProcessCommonAux = true;

                loginName = "";
                userName = "";
            }
                      

            /// <summary>
            /// Always returns true; any exception, from the context, the field list or the query
            /// call, is logged and swallowed.
            /// </summary>
            public override bool ProcessSiteCollectionReport(IxcCPSite iSite, ref DataRow workrow, SPLevel level)
            {
                try
                {
                    this.SetUserInfo(iSite);
                    // Without a client-side owner there is no user to search for.
                    if (string.IsNullOrEmpty(loginName))
                        return true;
                     ClientContext ctx = (iSite as CPSiteClient).GetContext();


                string[] viewFields = new string[] { "Title", "Path", "DisplayAuthor" ,"Author", "EditorOWSUser","AuthorOWSUser" };


                    HelperOnline.ExecuteQuery(ref ctx, string.Format("SharedWithUsersOWSUser:{0}", loginName), viewFields,w=>trv.RenewRowSimple(w,SPLevel.SITE),loginName,userName, ref workrow);

                  
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Error at to proccess SiteCollection" + ex.ToString(), Traverse.TraverseTimingSwitch);
                }

                return true;
            }


            /// <summary>
            /// Clears both fields before reading the owner so a previous site's values never carry
            /// over; only a CPUserClient owner sets them.
            /// </summary>
            private void SetUserInfo(IxcCPSite iSite)
            {
                loginName = "";
                userName = "";
                CPUserClient cpProp = iSite.Owner as CPUserClient;
                if (cpProp != null)
                {
                    loginName = CoreSPCompatible.DeClaimName(iSite.RootWeb, cpProp.Login);
                    userName = cpProp.DisplayName;
                 }

          }


    }
}
