using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;

//Used By DataRow
using System.Data;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.TaskWriter;
using galsaRio.Logic;

using Belvovan.Core.Logic.Scheduling;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Base for every traverse operation. Each hook does nothing or gives a default, and the
    /// overloads that take a wrapper unwrap it and call the SharePoint overload.
    /// </summary>
    public abstract class OperationBase
    {
        internal static string CustomPropertiesPropertyName = "belvovan_custom_properties";
        #region Processing Modes
        /// <summary>
        /// Can be used to indicate whether storage delivery should be applied.
        /// </summary>
        public bool ProcessStorage;
        /// <summary>
        /// Can be used to indicate whether site storage delivery should be applied.
        /// </summary>
        public bool ProcessSiteStorage;
        /// <summary>
        /// Can be used to indicate whether Activity delivery should be applied.
        /// </summary>
        public bool ProcessActivity;
        /// <summary>
        /// Can be used to indicate whether selected content delivery should be applied.
        /// </summary>
        public bool ProcessSelectedContent;
        /// <summary>
        /// Can be used to indicate whether processing should be done on lists when going over the content.
        /// </summary>
        public bool ProcessLists;
        /// <summary>
        /// The Site collection report is fetched.
        /// </summary>
        public bool SCLevelReport;
        /// <summary>
        /// The Site report is fetched.
        /// </summary>
        public bool SiteLevelReport;
        /// <summary>
        /// Whether common auxiliary query should be used in addition to the report specific auxiliary query.
        /// </summary>
        public bool ProcessCommonAux;
        /// <summary>
        /// Can be used to indicate whether dates should be trated as additional params to the report.
        /// </summary>
        public bool ProcessDatesParm;
        /// <summary>
        /// Can be used to indicate whether dates should be trated as additional params to the report.
        /// </summary>
        public bool ProcessDatesParmRange;
        /// <summary>
        /// Should the site objects (sites, lists, libraries, items, folders) be refreshed.
        /// </summary>
        public bool InitUsersGroups;
        /// <summary>
        /// Should Discovery RWE Web Service calculate report offset, in case there are multiple data chunks and it is not the first once.
        /// </summary>
        public bool CalculateDiscoveryOffset;
        /// <summary>
        /// Should Row renew happen in at Site level in AddChildSites
        /// </summary>
        public bool RenewRowInAddChildSites;
        /// <summary>
        /// Should the list items permissions be retrieved.
        /// </summary>
        public bool ProcessItemsPermissions;
        /// <summary>
        /// Should the list items permissions be retrieved.
        /// </summary>
        public bool AddChildSites4Processing;
        /// <summary>
        /// This property is used to update webapplication "Allow Unsafe Updates" setting
        /// If it is true, "Allow Unsafe Updates" setting needs to be enabled before the process and 
        /// then restored at the end of the process
        /// </summary>
        public bool ReqAllowUnsafeUpdates;

        /// <summary>
        /// This property is used to update webapplication "Change Form Digest" setting
        /// </summary>
        public bool ChangeWebApplicationFormDigestSettings;

        /// <summary>
        /// This property decides whether the Preprocessing of webapplication should be done on
        /// Site or against site collection. Should be true if the WebApplication related modifications
        /// should be applied against all site collection under it and not only for the visited one.
        /// </summary>
        public bool PreProcessOnSiteCollection;
        /// <summary>
        /// This property determines whether when going over the sites collection, only the items that
        /// met the protagonist's PropertyName criteria are indeed processed.
        /// </summary>
        public bool ProcessOnlyItemsWithUniquePermissions;
        #endregion
        #region Operation Name
        public String OpName
        {
            get;
            set;
        }
        #endregion

        #region Traverse
        public Traverse trv
        {
            get;
            set;
        }
        #endregion

        public Dictionary<string, string> NamesDict = new Dictionary<string, string>();
        protected List<string> UserColumNames = new List<string>();
        internal string userProfilePropertyName = string.Empty;
        internal string userProfilePropertyValue = string.Empty;

        public bool AlwaysProcessSiteCollectionLive = true;
        public bool ProcessItems = true;
        public bool ReportIsMultiFarmEnabled = true;
        public bool AllowParallelProcessing = true;
        public bool AllwaysPopulateReportColumns = true;

        /// <summary>
        /// InitProps is virtual and is called from the constructor, so an override runs before the
        /// subclass's own constructor body.
        /// </summary>
        public OperationBase()
        {
            InitProps();
        }

        protected virtual void InitProps()
        {
        }

        /// <summary>
        /// Items secured at the collection level are shown only to site collection admins.
        /// </summary>
        public static bool AllowUserToViewItems(String ItemSecurityLevel, bool isUserSCAdmin)
        {
            if (ItemSecurityLevel == "COLLECTION" && !isUserSCAdmin)
                return false;
            return true;
        }

        public virtual bool CheckForLogging(string sLoggingConnString)
        {
            return false;
        }

        #region ITaskWriter to write task/log to xcAdminUserTasks
        // writing to the xcAdminUserTasks...
        public static ITaskWriter TaskWriter
        {
            // Picks the task writer for hosted or classic mode each time it is read.
            get
            {
                if (SPAccessC.isHosted)
                {
                    return HostedTaskWriter.Instance;
                }
                return ClassicTaskWriter.Instance;
            }
        }
        #endregion

        internal virtual bool isRowValuable(DataRow workRow)
        {
            return true;
        }

        internal virtual bool WriteCustomAuditRecord(SPAudit audit)
        {
            // The custom audit record is written only when the security-change flag is set.
            return ((audit.AuditFlags & SPAuditMaskType.SecurityChange) != 0);
        }
        public virtual void ProcessListItemAction(SPListItem item, SPUser spuser, Traverse trv, List<object> Additions)
        {
        }

        public virtual void ProcessListItemAction(IxcCPListItem item, IxcCPUser ixcpUser, Traverse traverse, List<object> additions)
        {
            CPListItem listItem = item as CPListItem;
            if (listItem == null)
                return;

            CPUser cpUser = ixcpUser as CPUser;
            if (cpUser != null)
                ProcessListItemAction(listItem.GetItem(), cpUser.GetUser(), trv, additions);
            else
                ProcessListItemAction(listItem.GetItem(), null, trv, additions);
        }

        public virtual void ProcessListItemsPermissions(Microsoft.SharePoint.SPListItemCollection splistItems, ref DataRow workRow)
        {
        }

        public virtual void ProcessListAction(SPList list)
        {
        }

        public virtual void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
        }

        public virtual bool ProcessSiteCollectionAction(SPSite spSiteColl, bool blnIncludeChanged)
        {
            return false;
        }

        public virtual bool ProcessSiteCollectionAction(IxcCPSite iSiteColl, bool blnIncludeChanged)
        {
            CPSite cpSite = iSiteColl as CPSite;
            // A site that is not a CPSite counts as false and is never processed.
            return cpSite != null && ProcessSiteCollectionAction(cpSite.GetSPSite(), blnIncludeChanged);
        }

        public virtual bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            return false;
        }

        public virtual bool ProcessSiteCollectionReport(IxcCPSite iSite, ref DataRow workRow, SPLevel level)
        {
            CPSite cpSite = iSite as CPSite;
            // A site that is not a CPSite counts as false.
            return cpSite != null && ProcessSiteCollectionReport(cpSite.GetSPSite(), ref workRow, level);
        }

        public virtual List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            return null;
        }

        public virtual bool ProcessFarmOperation(System.Data.DataTable traverseTable, string type, string guid)
        {
            return true;
        }

        public virtual void GetSQL4Cached(StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
        }

        public virtual void ProcessCachedReportData(ref DataTable dt)
        {
        }

        public virtual void ProcessWebReports(ref DataRow workRow, IxcCPWeb iWeb, bool include, ref bool blnContinue)
        {
            CPWeb cpWeb = iWeb as CPWeb;
            if (cpWeb != null)
                ProcessWebReports(ref workRow, cpWeb.GetWeb(), include, ref blnContinue);
        }

        public virtual void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
        }

        public virtual void ProcessListReport(SPList list, ref DataRow workRow)
        {
        }

        /// <summary>
        /// Decides whether a site collection is processed. An inaccessible one is processed only
        /// for SETCOLLECTION, and only when the first user of the action matches the current user.
        /// </summary>
        public bool proceedWithProcessing(SPSite spSiteColl)
        {
            string sTmp;
            if (!Details1.isSiteCollectionAccessible(spSiteColl, trv.sCurrentUser, out sTmp, trv.DBManager.context, trv.isAction, false))
            {
                if (this.trv.sGOperationCode == "SETCOLLECTION")
                {
                    // With no users in the collection data, the inaccessible site is skipped.
                    if (((CollectionData)trv.ActionData).users.Count > 0)
                    {
                        if (Belvovan.Core.Logic.CommonProcessing.VersionCompatible.AreUsersEqual(((CollectionData)trv.ActionData).users[0].Login, this.trv.sCurrentUser))
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            return true;
        }

        public virtual bool ProcessWebApplicationOperation(SPWebApplication spWA, ref DataRow workRow, galsaRio.Logic.SPLevel level)
        {
            return true;
        }

        public bool ProcessWebApplicationOperation(IxcCPSite iSite, ref DataRow workRow, galsaRio.Logic.SPLevel level)
        {
            CPSite cpSite = iSite as CPSite;
            // A site that is not a CPSite counts as true, so processing goes on, unlike the other
            // wrapper overloads.
            return cpSite == null || ProcessWebApplicationOperation(cpSite.GetSPSite().WebApplication, ref workRow, level);
        }

        public virtual void PostProcessReportData(ref DataTable dt)
        {
            // Cleans login names in the columns that subclasses registered as user columns.
            if (UserColumNames != null && UserColumNames.Count > 0)
                UserNameCleaner.CleanLoginNames(ref dt, UserColumNames, false);
        }

        public virtual void PostProcessAction(string sOperationCode,
            string[] sAttributes, string[] sAxulliary, string guid, string type, bool isCached, ref DataTable dt)
        {
        }

        public virtual void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
        }

        public virtual bool ApplyProfilePropertiesFilter(SPWebApplication wap)
        {
            return false;
        }

        public virtual void ProcessWebAction(IxcCPWeb iWeb, ref bool blnContinue)
        {
            CPWeb cpWeb = iWeb as CPWeb;
            if (cpWeb != null)
                ProcessWebAction(cpWeb.GetWeb(), ref blnContinue);
        }

        public virtual void PostProcessWeb(IxcCPWeb iWeb)
        {
        }

        public virtual void ProcessListAction(IxcCPList iList)
        {
            CPList cpList = iList as CPList;
            if (cpList != null)
                ProcessListAction(cpList.GetList());
        }

        public virtual void ProcessListReport(IxcCPList iList, ref DataRow workRow)
        {
            CPList cpList = iList as CPList;
            if (cpList != null)
                ProcessListReport(cpList.GetList(), ref workRow);
        }

        public virtual void ProcessListItemsPermissions(IxcCPListItemCollection iListItemsColl, ref DataRow wrkRow)
        {
            CPListItemCollection cpListItems = iListItemsColl as CPListItemCollection;
            if (cpListItems != null)
                ProcessListItemsPermissions(cpListItems.GetListItems(), ref wrkRow);
        }
    }


}
