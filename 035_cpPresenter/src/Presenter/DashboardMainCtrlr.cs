/*
 * Builds the numbers and tables behind a dashboard view of a farm's site collections. For each
 * site it tracks whether files have been scanned for personal data, whether policies or scheduled
 * SubmitPII jobs cover it, and whether full SharePoint auditing is on. InitializeView loads a map
 * of WAP guids to site guids first, then rebuilds a per-site flag list from several queries merged
 * by SiteGuid, then lets the view set up its controls. The public counting methods only read that
 * list, so their results reflect the last InitializeView call. Both collections live in the base
 * class's Properties store. Several queries catch every exception and fall back to zero, false or
 * an empty result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Web;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using cpPresenter.IView;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.SPAccessCore;
using System.Security.Policy;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.Operations.Support;
using Belvovan.SPAccessAdmin;

namespace cpPresenter.Presenter
{
    public class  DashboardMainCtrlr:xcBaseController
    {
        /// <summary>
        /// Typed reference to the same view handed to the base constructor, kept so InitializeView
        /// can call InitControls on it.
        /// </summary>
        IDashboardMainView view;

        const string xcAdminConn = "xcAdmin";
      
        public DashboardMainCtrlr(IDashboardMainView iview): base(iview)
        {
            this.view = iview;
        }

        /// <summary>
        /// The order matters. The WAP-to-site map must exist before PopulateSiteData, because WAP-
        /// and FARM-scoped policies and jobs are expanded into sites through it. Controls are
        /// initialised last, so the view sees populated data.
        /// </summary>
        public void InitializeView(bool isPostBack)
        {
            GetWapSites();
            PopulateSiteData();
            view.InitControls(isPostBack);
        }
    
        /// <summary>
        /// Read from SNames for the TESTDASHBOARD key each time it is accessed; nothing is cached
        /// here.
        /// </summary>
        public bool TestMode
        {
            get { return galsaRio.Logic.SNames.IsTrue("TESTDASHBOARD"); }
        }

        /// <summary>
        /// Returns the same isClientOM flag that decides, in GetAudits, whether seven or eight
        /// audit flags are needed, and whether the farm selection is split per user.
        /// </summary>
        public bool IsO365
        {
            get
            {
                return SPAccessC.isClientOM;
            }      
        }

        /// <summary>
        /// Stored in Properties under its own name. The first read of an unset value stores and
        /// returns 0, so GetPercentofSiteWithAuditing sees 0 until PopulateSiteData has run.
        /// </summary>
        public int NumberOfSiteCollections
        { 
            get  {
                
                if (!Properties.ContainsKey("NumberOfSiteCollections"))
                {
                    Properties["NumberOfSiteCollections"] = 0;
                }

                return (int)Properties["NumberOfSiteCollections"];
            }
            set
            {
                Properties["NumberOfSiteCollections"] = value;
            }
        }

        /// <summary>
        /// Per-site flag records, one per SiteGuid as built by PopulateSiteData. Created empty on
        /// first read so the counting methods never see null.
        /// </summary>
        List<GDPRDashBoardData> sitesdata
        {
            get
            {

                if (!Properties.ContainsKey("sitesdata"))
                {
                    Properties["sitesdata"] = new List<GDPRDashBoardData>();

                }

                return (List<GDPRDashBoardData>)Properties["sitesdata"];
            }
            set
            {
                Properties["sitesdata"] = value;
            }
        }

        /// <summary>
        /// Maps each WAP guid string to the guid strings of its sites, from xcTopHierarchy. Created
        /// empty on first read, so a lookup before GetWapSites finds no sites.
        /// </summary>
        Dictionary<string, List<string>> WAPSites
        {
            get
            {

                if (!Properties.ContainsKey("WAPSites"))
                {
                    Properties["WAPSites"] = new Dictionary<string, List<string>>();

                }

                return (Dictionary<string, List<string>>)Properties["WAPSites"];
            }
            set
            {
                Properties["WAPSites"] = value;
            }
        }

        /// <summary>
        /// Eight months of per-month counts of sensitive and scanned files, with empty months
        /// filled with zeros by ScannedFilesByMonth.
        /// </summary>
        public DataTable GetScannedData()
        {
            return ScannedFilesByMonth();
        }

        /// <summary>
        /// Adds the number of distinct active policies with rule 23 or 24 attached to any node in
        /// this farm to the number of active SubmitPII scheduled jobs in this farm. Any exception
        /// is swallowed, and the result stays 0.
        /// </summary>
        public int GetNumberOfPIIAudit()
        {
            int numberaudits = 0;

            // Each half of the UNION yields one row with one of the two counts and 0 in the other
            // column, and the outer SUM adds them. For example, policy row (5,0) plus job row
            // (0,2) gives 7. If both rows are (0,0), UNION collapses them into one and the sum is
            // still 0.
            string sqlpolicies = @"select Sum(TotalPIIPolicies + TotalPIIJobs) as TotalPIIAuditJobs 
                            from (Select IsNull(COUNT(DISTINCT p.PolicyId),0) as TotalPIIPolicies, 0 as TotalPIIJobs 
                                    from xcPolicy p, xcPolicyNodes pn, xcNodes n
	                                where n.NodeId = pn.NodeId and pn.PolicyId = p.PolicyId
	                                    and p.RuleId in (23,24) and p.active = 1
	                                    and n.FarmGuid = @FarmGuid
                                    Union
                                    Select 0 as TotalPIIPolicies, IsNull(count(*),0) as TotalPIIJobs 
                                    from xcScheduledJob 
                                    where active = 1 and JobCode = 'SubmitPII' and FarmGuid = @FarmGuid) as pii";

            WebDataManager dmc = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN");
            CPSqlDataReader dr = null;

            try
            {
                // @FarmGuid is GetFarmId, the current farm's id as a string, read fresh from
                // SPAccessC on every call.
                dr = dmc.GetDatareaderWParms("DBCONN", sqlpolicies, 
                                            new Dictionary<string, object>() { { "@FarmGuid", GetFarmId } });

                // The query returns a single summed row; the loop keeps whatever value the last
                // row holds.
                while (dr.Read())
                {
                    numberaudits = CoreCommon.xc2Int( dr["TotalPIIAuditJobs"]);
                }

            }
            catch (Exception ) {
            }
            finally
            {
                // The reader and the connection are closed in finally, so they are released even
                // when the read throws and the exception is swallowed.
                if (dr != null)
                {
                    dr.Close();
                }
                if (dmc != null)
                {
                    dmc.CloseConnection("DBCONN");
                }
            }

            return numberaudits;
        }

        /// <summary>
        /// Counts unscanned sites that have at least one kind of coverage, as three disjoint cases
        /// added together. For example, 2 sites with both policies and jobs, 1 with jobs only and 4
        /// with policies only give 7. Sites with neither are excluded.
        /// </summary>
        public int GetNumberOfSitePoliciesandJobsWithoutScan()
        {
            int withPoliciesAndJobs = sitesdata.Where(item => item.hasCAScanDone == false && item.hasCAPolicies == true 
                                              && item.hasCASchedJobs == true).Count();
            
            int withJobsOnly = sitesdata.Where(item => item.hasCAScanDone == false && item.hasCAPolicies == false 
                                              && item.hasCASchedJobs == true).Count();
            
            int withPoliciesOnly = sitesdata.Where(item => item.hasCAScanDone == false && item.hasCAPolicies == true 
                                              && item.hasCASchedJobs == false).Count();
            
            return withPoliciesAndJobs + withJobsOnly + withPoliciesOnly;
        }

        /// <summary>
        /// Mirrors the method above for sites whose scan flag is set, again excluding sites with no
        /// policy or job coverage.
        /// </summary>
        public int GetNumberOfSitePoliciesandJobsWithScan()
        {
            int withPoliciesAndJobs = sitesdata.Where(item => item.hasCAScanDone == true && item.hasCAPolicies == true
                                              && item.hasCASchedJobs == true).Count();

            int withJobsOnly = sitesdata.Where(item => item.hasCAScanDone == true && item.hasCAPolicies == false
                                              && item.hasCASchedJobs == true).Count();

            int withPoliciesOnly = sitesdata.Where(item => item.hasCAScanDone == true && item.hasCAPolicies == true
                                              && item.hasCASchedJobs == false).Count();

            return withPoliciesAndJobs + withJobsOnly + withPoliciesOnly;
        }

        /// <summary>
        /// Percentage of site records flagged with full auditing, rounded up.
        /// </summary>
        public int GetPercentofSiteWithAuditing()
        {

            int hasfullaudit = sitesdata.Where(item => item.hasFullSPAudit == true).Count();

            if (NumberOfSiteCollections != 0)
            {
                // hasfullaudit * 100 is integer arithmetic, and dividing by a double keeps the
                // fraction for Ceiling. For example, 3 audited out of 7 gives 300 / 7.0 ≈ 42.86,
                // which is returned as 43.
                return (int)Math.Ceiling(hasfullaudit * 100 / (double)NumberOfSiteCollections);
            }

            return 0;
        }

        /// <summary>
        /// Counts rows in the anomalous activity audit table; an empty row collection yields 0.
        /// </summary>
        public int GetNumberofAnomalousEvents()
        {
            int NumberOfAnomalousEvents = 0;
            DataTable dtAnomolous = AnomalousActivityActions.GetAnomalousActivityAudits();

            if (dtAnomolous.Rows != null && dtAnomolous.Rows.Count > 0)
            {
                NumberOfAnomalousEvents = dtAnomolous.Rows.Count;
            }

            return NumberOfAnomalousEvents; 
        }

        /// <summary>
        /// Counts sites with the scan flag set, whatever their policy or job flags are.
        /// </summary>
        public int SitesWithCAScans()
        {
            return sitesdata.Where(item => item.hasCAScanDone == true).Count();
        }

        /// <summary>
        /// Counts scanned sites that have neither a policy nor a scheduled job. Together with
        /// GetNumberOfSitePoliciesandJobsWithScan this accounts for every scanned site.
        /// </summary>
        public int SitesWithCAScansOnly()
        {
            return sitesdata.Where(item => item.hasCAScanDone == true && item.hasCAPolicies == false && item.hasCASchedJobs == false).Count();
        }

        /// <summary>
        /// Rebuilds the per-site list from scratch on every call, so flags never carry over from an
        /// earlier run.
        /// </summary>
        void PopulateSiteData()
        {
            sitesdata = new List<GDPRDashBoardData>();

            // Runs first and seeds one record per site known to xcTopHierarchy for this farm. The
            // later steps mostly flip flags on existing records, and they append a new record only
            // for a SiteGuid not seen before.
            GetNumberOfSitesWithScans();
            GetNumberOfCAPoliciesWithSCScope();
            GetNumberOfCASchedJobWithSCScope();
                
            // Runs after the policy and job steps. It can only overwrite hasFullSPAudit, or add
            // sites that no earlier step produced.
            GetNumberOfSitesWithFullSPAudit();

            // Derived from the list length after all merges. Because every step checks for an
            // existing SiteGuid before adding, each site is counted once.
            NumberOfSiteCollections = sitesdata.Count;
        }

        /// <summary>
        /// Loads site-collection audit settings for the whole farm and records, per site, whether
        /// GetAudits finds every required flag set. Any exception inside is swallowed, leaving
        /// sitesdata as the earlier steps left it.
        /// </summary>
        void GetNumberOfSitesWithFullSPAudit()
        {
            DataSet Ds = new DataSet();
         
              // The whole lookup runs inside xcSecurity.RunWithElevatedPrivileges. The lambda
              // writes to sitesdata directly, so its results are visible once the call returns.
              xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                      try
                      {
                         // The user name is read inside the elevated block; it is passed to the
                         // selection split and the report.
                         string User = SPAccessC.GetUserName();

                         PTTreeNode objnode = CommonC.getFarmNode();
                         // AllChildren on the farm node asks for everything beneath the farm
                         // rather than the farm node alone.
                         objnode.AllChildren = true;

                         List<PTTreeNode> objPth = new List<PTTreeNode>() { objnode };

                         // In client object model mode the farm selection is replaced by whatever
                         // SplitFarmSelection returns for this user; only its first node is passed
                         // to the audit query.
                         if (SPAccessC.isClientOM)
                         {
                            objPth = SPACompatible.SplitFarmSelection(objPth, User);
                         }
                 
                         ReportManager objReport = new ReportManager(objPth, true,
                               Guid.NewGuid().ToString(), User);

                         // Only the first selection node's guid and type are used, with culture
                         // en-US and an empty final argument.
                         Ds = objReport.GetSiteCollectionAudits("en-US", objPth[0].guid.ToString(),
                                                                objPth[0].type, "");

                         List<string> SiteIds = new List<string>();

                         if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0)
                         {
                               // The audit table can hold several rows per site, so the ids are
                               // deduplicated before each site is checked once.
                               SiteIds = Ds.Tables[0].Rows.Cast<DataRow>()
                                          .Select(row => row["SiteGuid"].ToString())
                                          .Distinct().ToList();

                            if (SiteIds.Count > 0)
                            {
                                foreach (string id in SiteIds)
                                {

                                    // GetAudits rescans the whole table for this site, so the cost
                                    // grows with sites × rows.
                                    bool hasAudit = GetAudits(Ds.Tables[0], id);

                                    if (sitesdata.Any(x => x.SiteGuid == id))
                                    {
                                        // Updates every existing record with this SiteGuid,
                                        // setting hasFullSPAudit to the computed value even when
                                        // it is false.
                                        sitesdata.Where(w => w.SiteGuid == id).ToList().ForEach(f => f.hasFullSPAudit = hasAudit);
                                    }
                                    else
                                    {
                                        // A site that appears only in the audit results is added
                                        // with its audit flag and every other flag false.
                                        sitesdata.Add(new GDPRDashBoardData() { SiteGuid = id, hasCAPolicies = false, hasCAScanDone = false, hasCASchedJobs = false, hasFullSPAudit = hasAudit });
                                    }
                                    
                                }
                               
                            }

                        }
                         
                      }
                      catch (Exception ) {}

                   
                   });
         
        }

        /// <summary>
        /// For one site, takes the Max of each AUDITFLAG column over that site's rows, as text, and
        /// requires "+" for flags 1–7 in client object model mode or flags 1–8 otherwise. Any
        /// exception, such as a missing column, returns false.
        /// </summary>
        bool GetAudits(DataTable dt, string siteid)
        {

           bool hasAudit = false;

           try
           {

            // Max compares the raw column values across the site's rows, so a single row with "+"
            // can decide the value when the others hold a value that sorts lower.
            string af1 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG1"]).ToString();
            string af2 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG2"]).ToString();
            string af3 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG3"]).ToString();
            string af4 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG4"]).ToString();
            string af5 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG5"]).ToString();
            string af6 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG6"]).ToString();
            string af7 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG7"]).ToString();
            string af8 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG8"]).ToString();
            string af9 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG9"]).ToString();
            string af10 = dt.AsEnumerable().Where(row => row["SiteGuid"].ToString() == siteid).Max(row => row["AUDITFLAG10"]).ToString();

            if (SPAccessC.isClientOM)
            {
               hasAudit = (af1 == "+" && af2 == "+" && af3 == "+" && af4 == "+"
                              && af5 == "+" && af6 == "+" && af7 == "+");

            }
            else
            {
               hasAudit = (af1 == "+" && af2 == "+" && af3 == "+" && af4 == "+"
                              && af5 == "+" && af6 == "+" && af7 == "+" && af8 == "+");
            }
            }
             catch (Exception ) { }

           // Stays false when the flags do not all match or when anything above throws.
           return hasAudit;
        }

        /// <summary>
        /// Seeds sitesdata with one record per site in this farm, with the scan flag set when
        /// cpDocPii holds at least one row for that SiteGuid.
        /// </summary>
        void GetNumberOfSitesWithScans()
        {
            // The LEFT OUTER JOIN keeps sites with no cpDocPii rows, and COUNT over the nullable
            // key gives them 0. GROUP BY SiteGuid yields one row per site.
            string sqlSites  = @"SELECT h.SiteGuid, IsNull(COUNT(d.cpDocPiiId),0) AS numscans
                                           from xcTopHierarchy h Left outer JOIN cpDocPii AS d ON d.SiteGuid = h.SiteGuid
                                          where h.IsSite = 1 and h.FarmGuid = @FarmGuid 
                                           GROUP BY h.SiteGuid"; 

            WebDataManager dmc = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN");
           
             // GetDataTable takes the table name, the connection key, the SQL and its parameters;
             // CloseAll follows right away because the table holds all the rows.
             DataTable scansites = dmc.GetDataTable("ScannedSites", "DBCONN", sqlSites, 
                                                     new Dictionary<string, object>() { { "@FarmGuid", GetFarmId } });

            dmc.CloseAll();

            // With no sites in the hierarchy, sitesdata stays empty and the later steps create
            // records only from policy, job and audit results.
            if (scansites.Rows.Count == 0) { return; }

            // The (int) casts require numscans to come back as an int; the rows are split into the
            // zero and non-zero groups.
            List<string> noscans = scansites.Rows.Cast<DataRow>()
                                            .Where(row => (int)row["numscans"] == 0)
                                            .Select(row => row["SiteGuid"].ToString())
                                            .ToList();

            List<string> hasscans = scansites.Rows.Cast<DataRow>()
                                            .Where(row => (int)row["numscans"] > 0)
                                            .Select(row => row["SiteGuid"].ToString())
                                            .ToList();

            // The list was just reset and each SiteGuid appears once in the grouped result, so the
            // records are added without a duplicate check.
            if (noscans.Count > 0)
            {
                foreach (string siteid in noscans)
                {
                    sitesdata.Add(new GDPRDashBoardData() {
                         SiteGuid = siteid, hasCAScanDone = false, hasCAPolicies = false, 
                         hasCASchedJobs = false, hasFullSPAudit = false
                    });
                }
            }

            if (hasscans.Count > 0)
            {
               foreach (string siteid in hasscans)
               {
                    sitesdata.Add(new GDPRDashBoardData()
                          {
                            SiteGuid = siteid, hasCAScanDone = true, hasCAPolicies = false, hasCASchedJobs = false,
                            hasFullSPAudit = false
                          });
                } 
            }
           
         }

        /// <summary>
        /// Sets hasCAPolicies on every site covered by an active rule 23 or 24 policy in this farm.
        /// The policy node's type decides whether it covers one site, the sites of one WAP, or
        /// every site in WAPSites.
        /// </summary>
        protected void GetNumberOfCAPoliciesWithSCScope()
        {
            
             // Grouping by node type, WAP and site gives one row per distinct scope, with the
             // count of policies bound there.
             string sqlCovdata = @"Select Type, wapguid, siteguid, IsNull(count(*),0) as TotalPIIPolicies
                                          from xcPolicy p, xcPolicyNodes pn, xcNodes n
                                         where n.NodeId = pn.NodeId 
                                           and pn.PolicyId = p.PolicyId
                                           and p.RuleId in (23,24) 
                                           and p.active = 1
                                           and n.FarmGuid = @FarmGuid
                                           Group by Type, wapguid, siteguid";

            WebDataManager dmc = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN");

            DataTable covpolicies =  dmc.GetDataTable("CAPoliciesWithScope", "DBCONN", sqlCovdata, 
                                                     new Dictionary<string, object>() { { "@FarmGuid", GetFarmId } });

            dmc.CloseAll();

            if (covpolicies.Rows.Count > 0)
            {
                foreach (DataRow dr in covpolicies.Rows)
                {
                    // Rows with a zero count are skipped; with the grouping above this is a guard
                    // rather than a filter.
                    if (CoreCommon.xc2Int(dr["TotalPIIPolicies"]) > 0)
                    {

                        // Node types other than the seven listed fall through the switch and mark
                        // nothing.
                        switch (CoreCommon.xc2string(dr["Type"]))
                        {
                            case "LIB":
                            case "LIST":
                            case "LISTITEM":
                            case "WEB":
                            case "SITE":
                                // Every type at site level or below maps to its own siteguid
                                // column, so one site is marked.
                                if (sitesdata.Any(x => x.SiteGuid == dr["siteguid"].ToString()))
                                {
                                    sitesdata.Where(w => w.SiteGuid == dr["siteguid"].ToString()).ToList()
                                             .ForEach(f => f.hasCAPolicies = true);
                                }
                                else
                                {
                                    sitesdata.Add(new GDPRDashBoardData()
                                    {
                                        SiteGuid = dr["siteguid"].ToString(), hasCAPolicies = true,
                                        hasCAScanDone = false, hasCASchedJobs = false, hasFullSPAudit = false
                                    });
                                }
                                break;

                            case "WAP":
                            case "FARM":

                                // A WAP guid absent from WAPSites marks no sites. FARM
                                // scope marks every site of every WAP.
                                List<string> siteids = (CoreCommon.xc2string(dr["Type"]) == "WAP") ?
                                                            (WAPSites.ContainsKey(dr["WAPGuid"].ToString()) ? WAPSites[dr["WAPGuid"].ToString()] : new List<string>()) :
                                                            WAPSites.Values.SelectMany(x => x).ToList();

                                // For FARM, sites are taken only from WAPSites, so a site missing
                                // from xcTopHierarchy's WAP map is not marked.
                                foreach (string site in siteids)
                                {
                                    if (sitesdata.Any(x => x.SiteGuid == site))
                                    {
                                        sitesdata.Where(w => w.SiteGuid == site).ToList()
                                                 .ForEach(f => f.hasCAPolicies = true);
                                    }
                                    else
                                    {
                                        sitesdata.Add(new GDPRDashBoardData()
                                        {
                                            SiteGuid = site, hasCAPolicies = true, hasCAScanDone = false,
                                            hasCASchedJobs = false, hasFullSPAudit = false
                                        });
                                    }
                                }
                                break;

                        }
                    }
                  }
                }
         }

        /// <summary>
        /// Sets hasCASchedJobs from the stored scopes of active SubmitPII jobs in this farm, using
        /// the same type rules as the policy step.
        /// </summary>
        void GetNumberOfCASchedJobWithSCScope()
        {
            // Only JobScope is read; it holds a serialized selection that
            // SelectionCommon.DeserializeSelection turns into tree nodes.
            string sqlPii = @"select JobScope from xcScheduledJob where active = 1 and JobCode = 'SubmitPII' and FarmGuid = @FarmGuid";

            WebDataManager dmc = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN");

            DataTable scheduledjobs = dmc.GetDataTable("ScheduleJobs", "DBCONN", sqlPii,
                                                     new Dictionary<string, object>() { { "@FarmGuid", GetFarmId } });

            dmc.CloseAll();

            if (scheduledjobs.Rows.Count > 0)
            {
                foreach (DataRow pii in scheduledjobs.Rows)
                {
                    // A single job can cover several nodes, and each node is handled on its own,
                    // so one job may mark sites across several WAPs.
                    foreach (PTTreeNode node in SelectionCommon.DeserializeSelection(CoreCommon.xc2string(pii["JobScope"])))
                    {
                       switch (node.type)
                       {
                            case "LIB":
                            case "LIST":
                            case "LISTITEM":
                            case "WEB":
                            case "SITE":
                                // The site guid comes from the node's SITEGUID property, not from
                                // a query column.
                                if (sitesdata.Any(x => x.SiteGuid == node.SITEGUID.ToString()))
                                {
                                    sitesdata.Where(w => w.SiteGuid == node.SITEGUID.ToString()).ToList()
                                             .ForEach(f => f.hasCASchedJobs = true);
                                }
                                else
                                {
                                    sitesdata.Add(new GDPRDashBoardData()
                                        {
                                            SiteGuid = node.SITEGUID.ToString(), hasCAScanDone = false,
                                            hasCAPolicies = false, hasCASchedJobs = true, hasFullSPAudit = false
                                        });
                                }
                                break;

                            case "FARM":
                            case "WAP":

                                // A WAP guid not in WAPSites likewise marks no sites.
                                List<string> siteids = (node.type == "WAP") ?
                                                            (WAPSites.ContainsKey(node.WAPGUID.ToString()) ? WAPSites[node.WAPGUID.ToString()] : new List<string>()) :
                                                            WAPSites.Values.SelectMany(x => x).ToList();

                                foreach (string site in siteids)
                                {
                                    if (sitesdata.Any(x => x.SiteGuid == site))
                                    {
                                        sitesdata.Where(w => w.SiteGuid == site).ToList()
                                                 .ForEach(f => f.hasCASchedJobs = true);
                                    }
                                    else
                                    {
                                        sitesdata.Add(new GDPRDashBoardData()
                                        {
                                            SiteGuid = site, hasCAScanDone = false, hasCAPolicies = false,
                                            hasCASchedJobs = true, hasFullSPAudit = false
                                        });
                                    }
                                }
                                break;
                       }
                    }
                }

             }

        }

        /// <summary>
        /// Builds 300 generated rows with the same four columns that CombinePolicyAndScope
        /// produces. Ids run from 1 to 300, names are numbered to match, and scope strings are
        /// formatted from the row number.
        /// </summary>
        public DataTable LoadGovernancePolicyTable()
        {
            DataTable dt = new DataTable("xcGovernancePolicy");
            dt.Columns.Add("xcGovernancePolicyID", typeof(int));
            dt.Columns.Add("PolicyName", typeof(string));
            dt.Columns.Add("PolicyStatus", typeof(string));
            dt.Columns.Add("PolicyScope", typeof(string));

            for (int row = 1; row< 301; row++)
            {
                DataRow newRow = dt.NewRow();
                newRow["xcGovernancePolicyID"] = row;
                newRow["PolicyName"] = string.Format("Gov Policy {0}", row);
                newRow["PolicyScope"] = string.Format("http:\\\\localhost:1818\\sites\\site{0}", row);
                // Odd ids are ACTIVE and even ids are INACTIVE; for example, row 7 is ACTIVE and
                // row 8 is INACTIVE.
                newRow["PolicyStatus"] = (row %2 != 0) ? "ACTIVE" : "INACTIVE";
                
                dt.Rows.Add(newRow);
            }
            return dt;
        }

        /// <summary>
        /// Flattens governance policies into one row per scope node. A policy with PolicyInstances
        /// &gt; 0 gets a row for each node in each of its instance scopes, showing node.url. A
        /// policy with a count of 0 or less gets one row with an empty scope.
        /// </summary>
        DataTable CombinePolicyAndScope (DataTable dtPolicies, DataTable dtPolicyInstances)
        {
            DataTable dtmain = new DataTable("xcGovernancePolicy");
            dtmain.Columns.Add("xcGovernancePolicyID", typeof(int));
            dtmain.Columns.Add("PolicyName", typeof(string));
            dtmain.Columns.Add("PolicyStatus", typeof(string));
            dtmain.Columns.Add("PolicyScope", typeof(string));

            if  (  dtPolicies.Rows.Count >0)
            {
                //xcGovernancePolicyId, PolicyName, Status, PolicyInstances
                foreach (DataRow dr in dtPolicies.Rows)
                {
                    // The input columns are xcGovernancePolicyID, PolicyName, Status and
                    // PolicyInstances. Status is copied into the PolicyStatus column of the
                    // result.
                    int GovPolicyId = CoreCommon.xc2Int(dr["xcGovernancePolicyID"]);
                    string PolicyName = CoreCommon.xc2string(dr["PolicyName"]);
                    string PolicyStatus = CoreCommon.xc2string(dr["Status"]);
                    int instances = CoreCommon.xc2Int(dr["PolicyInstances"]);

                    
                    DataRow rowm = dtmain.NewRow();

                    // The decision uses the count column on the policy row, not the number of
                    // instance rows actually found.
                    if (instances > 0)
                    {
                        // Field<int> requires xcGovernancePolicyID in the instance table to hold
                        // int values.
                        var results = dtPolicyInstances.AsEnumerable()
                                                .Where(row => row.Field<int>("xcGovernancePolicyID") == GovPolicyId);
                        
                        // A positive count with no matching instance rows adds nothing, so that
                        // policy gets no row in the result.
                        if (results.Any())
                        {
                            foreach (DataRow drc in results.AsEnumerable())
                            {
                                // Each instance's PolicyScope is a serialized selection. For
                                // example, a scope of three nodes yields three rows with the same
                                // id, name and status.
                                List<PTTreeNode> pth =  SelectionCommon.DeserializeSelection( CoreCommon.xc2string( drc["PolicyScope"]));

                                foreach (PTTreeNode node in pth)
                                {
                                    rowm = dtmain.NewRow();
                                    rowm["xcGovernancePolicyID"] = GovPolicyId;
                                    rowm["PolicyName"] = PolicyName;
                                    rowm["PolicyStatus"] = PolicyStatus;
                                    rowm["PolicyScope"] = node.url;
                                    dtmain.Rows.Add(rowm);
                                }
                               
                            }

                        }

                    }
                    else
                    {
                        rowm = dtmain.NewRow();
                        rowm["xcGovernancePolicyID"] = GovPolicyId;
                        rowm["PolicyName"] = PolicyName;
                        rowm["PolicyStatus"] = PolicyStatus;
                        rowm["PolicyScope"] = string.Empty;
                        
                        dtmain.Rows.Add(rowm);
                    }
                    
                }
            }
            return dtmain;
        }

        /// <summary>
        /// Loads the policies and their instances from GovernancePolicy, then merges them through
        /// CombinePolicyAndScope.
        /// </summary>
        public DataTable LoadGovernancePoliciesGrid()
        {

            DataTable dtGovPolicy = GovernancePolicy.LoadGovernancePolicies();

            DataTable dtPolicyInstances = GovernancePolicy.LoadPolicyInstances();
                        
            return CombinePolicyAndScope(dtGovPolicy, dtPolicyInstances) ;
        }

        /// <summary>
        /// Queries per-month counts for an eight-month window, from the first day of the month
        /// seven months ago through the last day of the current month. Missing months are then
        /// padded by FillInMonthGaps.
        /// </summary>
        DataTable ScannedFilesByMonth()
        {
            DataTable dt = new DataTable("ScannedFilesByMonth");
           
            // The start is snapped to day 1. If the current month is the tenth month of the year,
            // the window runs from day 1 of the third month to the end of the tenth: eight months.
            DateTime monthstart = DateTime.Now.AddMonths(-7);
            monthstart = new DateTime(monthstart.Year, monthstart.Month, 1);
            
            // The end is a date with no time part, so rows inserted later on the last day may fall
            // outside the <= comparison in the query.
            DateTime monthend = new DateTime(DateTime.Now.Year, DateTime.Now.Month,
                                            DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

          // Each inner query counts distinct (month, year, FileName) triples, so a file returned
          // several times in a month counts once. The first counts files with Mild, Moderate or
          // Severe findings, and the second counts all files. The outer query sums both halves per
          // month and rebuilds the month as its first day.
          string sqlScanned = @"select Dateadd(year, yy - 2000, Dateadd(month, mm -1, '20000101')) as YearMonth, sum(TotSensitive) as TotSensitive, sum(TotScanned) as TotScanned
                                    from (
                                    select distinct mm, yy, count(*) as TotSensitive, 0 as TotScanned from ( 
                                    SELECT distinct Month(r.INSERTED) as mm, Year(r.Inserted) as yy, d.FileName
                                      FROM cpDocPiiReturn r, cpDocPii d 
                                     where d.cpDocPiiID = r.cpDocPiiID 
                                       and r.SeverityLevel in ('Mild', 'Moderate', 'Severe')
                                       and r.Inserted >= CONVERT(datetime, @STARTDATE,120)
                                       and r.Inserted <= CONVERT(datetime, @ENDDATE,120) ) ps
                                     group by yy, mm
                                    union all
                                    select distinct mm, yy, 0 as TotSensitive, count(*) as TotScanned from ( 
                                    SELECT distinct Month(r.INSERTED) as mm, Year(r.Inserted) as yy, d.FileName
                                      FROM cpDocPiiReturn r, cpDocPii d 
                                     where d.cpDocPiiID = r.cpDocPiiID
                                       and r.Inserted >= CONVERT(datetime, @STARTDATE,120)
                                       and r.Inserted <= CONVERT(datetime, @ENDDATE,120) ) ps
                                     group by yy, mm
                                    ) s
                                    group by mm, yy
                                    order by mm, yy";

            // Dates are sent as strings from xcDate2String and parsed by CONVERT style 120 in the
            // query.
            Dictionary<string, object> sqlParms = new Dictionary<string, object>()
            {
                { "@STARTDATE", galsaRio.Logic.Common.xcDate2String(monthstart) },
                { "@ENDDATE", galsaRio.Logic.Common.xcDate2String(monthend) }
            };

            WebDataManager dmc = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN");

            dt = dmc.GetDataTable("ScannedFilesByMonth", "DBCONN", sqlScanned, sqlParms);

            dmc.CloseAll();

            dt = FillInMonthGaps(dt, monthstart, monthend);

            return dt;
            
        }

        /// <summary>
        /// Pads the table to the months from the end month backwards while dates has fewer than 8
        /// entries and the month is not before dtstart. Each missing month gets a row with zero
        /// counts, then the rows are sorted by YearMonth.
        /// </summary>
        DataTable FillInMonthGaps(DataTable dt, DateTime dtstart, DateTime dtend)
        {

            // A full eight-row result is returned unchanged, keeping the query's row order instead
            // of the sort below.
            if (dt.Rows.Count == 8) { return dt; }
            
            // YearMonth must hold DateTime values at day 1 with no time part; otherwise Contains
            // and Except would treat a month that is present as missing.
            List<DateTime> dates = dt.Rows.Cast<DataRow>().Select(row => (DateTime)row["YearMonth"]).ToList();

           
            // Add missing
            for (DateTime date = new DateTime(dtend.Year, dtend.Month, 1); date >= dtstart && dates.Count < 8; date = date.AddMonths(-1))
            {
                // The walk starts at day 1 of the end month and steps back one month at a time.
                // For example, with months 5 and 7 present, it adds 10, 9, 8, 6, 4 and 3 until
                // eight entries exist.
                if (!dates.Contains(date))
                {
                    dates.Add(date);
                }
            }

            // Except leaves only the months that were added above, since every existing month is
            // removed.
            IEnumerable<DateTime> missing = dates.Except(
                                       dt.Rows.Cast<DataRow>().Select(row => (DateTime)row["YearMonth"]));

            foreach (DateTime miss in missing)
            {
                // The positional Add relies on the column order YearMonth, TotSensitive,
                // TotScanned produced by the query.
                dt.Rows.Add(miss, 0, 0);
            }

           // CopyToDataTable returns a new table in date order. If no rows ever existed it would
           // throw, but the padding above always adds rows when the query returns fewer than
           // eight.
           return dt.Rows.Cast<DataRow>().OrderBy(row => (DateTime)row["YearMonth"]).CopyToDataTable();
           
        }

       /// <summary>
       /// Rebuilds WAPSites from scratch, grouping every site of this farm under its WAP guid. An
       /// exception stops the read and keeps whatever groups were built so far.
       /// </summary>
       protected void GetWapSites()
        {
            WAPSites = new Dictionary<string, List<string>>();

            string sqlwaps = "select wapguid, siteguid from xcTopHierarchy h Where IsSite = 1 and FarmGuid = @FarmGuid";

            WebDataManager dmc = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("DBCONN");
            CPSqlDataReader dr = null;

               try
                {
                    List<string> sitesandwaps = new List<string>();
                    
                    // The columns are read as WAPGUID and SiteGuid although the SQL writes wapguid
                    // and siteguid; the reader is expected to match them by name.
                    dr = dmc.GetDatareaderWParms("DBCONN", sqlwaps, new Dictionary<string, object>() { { "@FarmGuid", GetFarmId } });

                    while (dr.Read())
                    {
                        // The first site seen for a WAP creates its list, and later sites for the
                        // same WAP are appended to that same list.
                        if (!WAPSites.ContainsKey(dr["WAPGUID"].ToString()))
                        {
                            WAPSites.Add(dr["WAPGUID"].ToString(), new List<string>());
                        }

                        sitesandwaps = WAPSites[dr["WAPGUID"].ToString()];
                        
                        sitesandwaps.Add(dr["SiteGuid"].ToString());
                        WAPSites[dr["WAPGUID"].ToString()] = sitesandwaps;
                    }
                }
               catch (Exception ) { }
               finally
                {
                    if (dr != null)
                    {
                        dr.Close();
                    }
                    if (dmc != null)
                    {
                        dmc.CloseConnection("DBCONN");
                    }
                }
        }

        public string GetFarmId
        {
            get { return SPAccessC.GetFarmId().ToString(); }
        }
    }
}
