/*
 * Builds traversal objects that fill DataTable rows describing a SharePoint hierarchy, and
 * describes typed report columns. TraverseFactory checks SPAccessC.isHosted first, then
 * SPAccessC.isClientOM, and otherwise returns the base Traverse. Both subclasses fill farm and web
 * application columns only when populateRows is set, taking them from the local farm and the
 * hosted web application rather than from the site being processed. Traverse4Client also replaces
 * farm traversal: it opens each selected site collection of the local farm under elevated
 * privileges and turns it into rows. Traverse4Hosted supplies the shared column helpers, image
 * URLs and trace switch setup.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Belvovan;
using Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using quaveRex.Logic.CommonProcessing;

namespace galsaRio.Logic
{
    /// <summary>
    /// A named, typed column description that can add itself to a DataTable, with an optional
    /// default value.
    /// </summary>
    public class ReportColumn
    {
        public string Name;
        public Type Type;
        public string Default;

        public ReportColumn(string aName, string aType)
        {
            Name = aName;
            Type = GetTypeFromString(aType);
        }

        public ReportColumn(System.Xml.XmlNode node)
        {
            // Reads the NAME and TYPE attributes; a missing attribute makes the indexer return
            // null and the .Value access throw. Default is not read here, so it stays null until
            // set.
            Name = node.Attributes["NAME"].Value;
            Type = GetTypeFromString(node.Attributes["TYPE"].Value);
        }

        public Type GetTypeFromString(string sType)
        {
            string fullType = sType.ToLower();
            // Four short names are mapped first, ignoring case: "datetime" to DateTime, "bool" to
            // Boolean, "long" to Int32 and "int" to Int16.
            switch (fullType)
            {
                case "datetime":
                    return typeof(DateTime);
                case "bool":
                    return typeof(Boolean);
                case "long":
                    return typeof(int);
                case "int":
                    return typeof(Int16);
            }
            // Any other name becomes a System type name by upper-casing its first letter and
            // lower-casing the rest, e.g. "double" gives "System.Double" and "GUID" gives
            // "System.Guid"; an empty string throws in Substring.
            fullType = "System." + sType.Substring(0, 1).ToUpper() + fullType.Substring(1);
            Type type = Type.GetType(fullType, false);
            // Names that do not resolve, such as "text" giving "System.Text", fall back to string.
            if (type == null)
                return typeof(string);
            return type;
        }

        public void addColumn(DataTable dt)
        {
            // DataColumnCollection.Add throws if the table already has a column with this name.
            dt.Columns.Add(Name, Type);
            if (!String.IsNullOrEmpty(Default))
            {
                // Only two defaults are understood: "TODAY" on a DateTime column gives the date at
                // the moment the column is added, and "0" gives zero; any other Default text, or
                // "TODAY" on another type, is ignored.
                if (Type == typeof(DateTime) && Default == "TODAY")
                    dt.Columns[Name].DefaultValue = DateTime.Today;
                else if (Default == "0")
                    dt.Columns[Name].DefaultValue = 0;
            }
        }
    }


    class Traverse4Client: Traverse
    {
		public static IsSCAdminDelegate IsSCAdminMethod;


		/// <summary>
		/// A null or empty user leaves sCurrentUser as the base constructor set it.
		/// </summary>
		public Traverse4Client(bool aIsDiscovery, bool aIsAction, string aTaskID, string user) : base(aIsDiscovery,aIsAction,aTaskID)
        {
            if (!String.IsNullOrEmpty(user))
                sCurrentUser = user;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aUMData">Proxy Data</param>
        /// <param name="isFromScheduler">Is ran from scheduler</param>
        public Traverse4Client(ActionDataHolder aUMData, bool isFromScheduler, string sUser)
            : base(aUMData, isFromScheduler,sUser)
        {
           
        }

        public Traverse4Client(bool isFromScheduler, string sUser) : base(isFromScheduler,sUser)
        {
        }

        public Traverse4Client()
        {
        }

        /// <summary>
        /// Walks each distinct SITEGUID among selection entries whose FARMGUID equals the local
        /// farm id, opening that site and processing it into rows. workRow receives the last
        /// produced row, or stays unchanged when no entry matches; the method returns true in every
        /// case.
        /// </summary>
        protected override bool TraverseFarm(ref DataRow workRow, DataTable dt, string guid, string type, bool isCached, SPLevel level)
        {
            DataRow lastRow = workRow;
            // The loop runs inside xcSecurity.RunWithElevatedPrivileges; lastRow is captured by
            // the delegate and copied to workRow afterwards because a ref parameter cannot be used
            // inside an anonymous method.
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                Guid homeFarmId = SPAccessC.GetFarmId();
                var farms = selection.Where(x => x.FARMGUID == homeFarmId).Select(x => x.SITEGUID).Distinct();
                foreach (var farmId in farms)                          
                {
                    using (Belvovan.SPObjects.IxcCPSite site = SPAccessC.GetSite(farmId))
                    {
                        lastRow = ProcessSiteCollection(level, type, dt, site);
                        // Each site's final row is attached as soon as that site is done, before
                        // the next site is opened.
                        AttachLastRow(lastRow);
                    }
                }
            });
            workRow = lastRow;
            return true;
        }

        /// <summary>
        /// Process the SiteCollection, first time on load and create the worker rows. 
        /// </summary>
        /// <param name="level">Level.</param>
        /// <param name="type">Types.</param>
        /// <param name="dt">Datatable.</param>
        /// <param name="oSite">Site.</param>
        /// <returns>Returns datarow.</returns>
        private DataRow ProcessSiteCollection(SPLevel level, string type, DataTable dt, Belvovan.SPObjects.IxcCPSite oSite)
        {
            // Each site collection starts with a fresh row carrying the discovery task id and the
            // farm and web application columns, before ProcessWebApplicationOperation decides
            // whether to go deeper.
            isCachedR = false;
            DataRow workRow = dt.NewRow();
            InitializeDiscoveryTaskId(workRow);
            PopulateFarmColumns(workRow, oSite);
            PopulateWAPColumns(workRow, oSite);
            if (Operation.ProcessWebApplicationOperation(oSite, ref workRow, level))
            {
                bool bContinue = false;
                // For a WEB traversal with no web chosen yet, the root web of this site is used
                // when there is no selection, otherwise the first selection entry's WEBGUID; once
                // set, sWebGuid keeps that value for later site collections of this instance.
                if ((type == "WEB") && (String.IsNullOrEmpty(sWebGuid)))
                {
                    if (selection == null || selection.Count == 0)
                        sWebGuid = oSite.RootWeb.ID.ToString();
                    else
                        sWebGuid = selection[0].WEBGUID.ToString();
                }

                // Outside actions, children are included when selection is null whatever the type,
                // or when selection is empty or its first entry has Rank() of 3 or less and the
                // type is not WEB; e.g. a null selection with type WEB still sets
                // blnIncludeChildren. Nothing here sets it back to false.
                if (!isAction)
                    if (selection == null || ((selection.Count == 0 || selection[0].Rank() <= 3) && type != "WEB"))
                        blnIncludeChildren = true;

                // TraverseSiteCollection may replace workRow through ref, and that row is what the
                // caller attaches.
                TraverseSiteCollection(ref workRow, ref bContinue, oSite, level);
            }
            return workRow;
        }

        /// <summary>
        /// Populate Web Application Columns
        /// </summary>
        /// <param name="workRow">Data row.</param>
        /// <param name="site">Site.</param>
        protected override void PopulateWAPColumns(DataRow workRow, Belvovan.SPObjects.IxcCPSite site)
        {
            // The site argument is ignored; the values always come from the hosted web
            // application.
            if (populateRows)
            {
               Traverse4Hosted.PopulateWAPColumnsHosted(workRow);
            }
        }

        protected override void PopulateFarmColumns(DataRow workRow, Belvovan.SPObjects.IxcCPSite site)
        {
            if (populateRows)
            {
                Traverse4Hosted.PopulateFarmColumnsHosted(workRow);
            }
        }

        internal override string GetImage(string url)
        {
            // Trims trailing slashes from the HOSTEDCONFIGURL setting so exactly one slash
            // separates it from url, e.g. "base//" with "img.png" gives "base/img.png".
            return CoreCommon.getAppSettings("HOSTEDCONFIGURL").TrimEnd('/') + "/" + url;
        }
    }

    /// <summary>
    /// Provides functionality for traversing a Sharepoint structure.
    /// </summary>
    public class Traverse4Hosted : Traverse
    {
        /// <summary>
        /// Create Traverse with user context
        /// </summary>
        /// <param name="aIsDiscovery">bool</param>
        /// <param name="aIsAction">bool</param>
        /// <param name="aTaskID">string</param>
        /// <param name="user">string</param>
        public Traverse4Hosted(bool aIsDiscovery, bool aIsAction, string aTaskID, string user)
            : base(aIsDiscovery, aIsAction, aTaskID)
        {
            if (!String.IsNullOrEmpty(user))
                sCurrentUser = user;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aUMData">Proxy Data</param>
        /// <param name="isFromScheduler">Is ran from scheduler</param>
        public Traverse4Hosted(ActionDataHolder aUMData, bool isFromScheduler, string sUser)
            : base(aUMData, isFromScheduler,sUser)
        {
           
        }

        public Traverse4Hosted(bool isFromScheduler, string sUser) : base(isFromScheduler,sUser)
        {
        }

        public Traverse4Hosted()
        {
        }

        /// <summary>
        /// Populate Farm Columns
        /// </summary>
        /// <param name="workRow">Data row.</param>
        /// <param name="site">Site.</param>
        protected override void PopulateFarmColumns(DataRow workRow, Belvovan.SPObjects.IxcCPSite site)
        {
            if (populateRows)
            {
                PopulateFarmColumnsHosted(workRow);
            }
        }

        /// <summary>
        /// The farm's display name and id fill both the FARM and SERVER columns, so the server
        /// level mirrors the farm in this mode.
        /// </summary>
        public static void PopulateFarmColumnsHosted(DataRow workRow)
        {
            Belvovan.SPObjects.IxcCPFarm farm = SPAccessC.GetCPFarm();
            SetData(workRow, SPLevel.FARM.ToString(), farm.DisplayName);
            SetData(workRow, "FARMGUID", farm.Id.ToString());
            SetData(workRow, SPLevel.SERVER.ToString(), farm.DisplayName);
            SetData(workRow, "SERVERGUID", farm.Id.ToString());
        }

        /// <summary>
        /// Apply filters for profile properties
        /// </summary>
        /// <param name="site">Site.</param>
        /// <returns>Whether filter applies.</returns>
        protected override bool ApplyProfilePropertiesFilter(Belvovan.SPObjects.IxcCPSite site)
        {
            // Passing false to ignore filtering in Hosted mode.
            return false;
        }

        /// <summary>
        /// Populate Web Application Columns
        /// </summary>
        /// <param name="workRow">Data row.</param>
        /// <param name="site">Site.</param>
        protected override void PopulateWAPColumns(DataRow workRow, Belvovan.SPObjects.IxcCPSite iSite)
        {
            if (populateRows)
            {
                PopulateWAPColumnsHosted(workRow);
            }
        }

        public static void PopulateWAPColumnsHosted(DataRow workRow)
        {
            // Every row gets the same web application, the CPWapHosted instance.
            Belvovan.SPObjects.IxcCPWap oWAP = CPWapHosted.Instance;
            SetData(workRow, SPLevel.WAP.ToString(), oWAP.DisplayName);
            SetData(workRow, "WAPGUID", oWAP.Id.ToString());
        }

        internal override string GetImage(string url)
        {
            string sConfigURL = Belvovan.Lib.ConfigSetMethods.CPWeb.Url;
            // Keeps CPWeb.Url up to where "cpconfig" begins and appends url, e.g.
            // "root/cpconfig/app" with "img.png" gives "root/img.png"; if "cpconfig" is absent,
            // IndexOf returns -1 and Substring throws.
            return sConfigURL.Substring(0, sConfigURL.IndexOf("cpconfig")) + url;
        }

        protected override Belvovan.SPObjects.IxcCPSite GetSite(Guid siteId, Microsoft.SharePoint.Administration.SPUrlZone spZone)
        {
            // The zone argument is ignored; the site is opened by id and wrapped in a CPSite.
            return new Belvovan.SPAccessCore.CPSite(new Microsoft.SharePoint.SPSite(siteId));
        }

        public static void DesignateTraceSwitchLevels()
        {
            Dictionary<string, string> lSwitches = Belvovan.Lib.ConfigSetMethods.GetTraceSwitches();
            // Each configured name is compared with the DisplayName of four trace switches, and a
            // match replaces that switch with a new TraceSwitch whose level is the configured
            // value; names matching none are skipped.
            foreach (KeyValuePair<string, string> oSwitch in lSwitches)
            {
                if (oSwitch.Key == TraverseTimingSwitch.DisplayName)
                    TraverseTimingSwitch = new System.Diagnostics.TraceSwitch("TraverseTiming", "TraverseTiming", oSwitch.Value);
                else if (oSwitch.Key == TraverseDetailsSwitch.DisplayName)
                    TraverseDetailsSwitch = new System.Diagnostics.TraceSwitch("TraverseDetails", "TraverseDetails", oSwitch.Value);
                else if (oSwitch.Key == ListsProcessingSwitch.DisplayName)
                    ListsProcessingSwitch = new System.Diagnostics.TraceSwitch("ListsProcessing", "ListsProcessing", oSwitch.Value);
                else if (oSwitch.Key == LoggingUtil.GeneralTraceSwitch.DisplayName)
                    LoggingUtil.GeneralTraceSwitch = new System.Diagnostics.TraceSwitch("GeneralTrace", "GeneralTrace", oSwitch.Value);
            }
        }

        public override void GetUsersInfo()
        {
            // No user lookup is made here; the method only makes sure UserIds exists, as an empty
            // dictionary if it was null.
            if (UserIds == null)
                UserIds = new Dictionary<string, int>();
        }

        public override System.Data.DataTable InitializeDataTable(string TableName)
        {
            System.Data.DataTable dt = new System.Data.DataTable(TableName);
            string[] sRoleColumns = null;
            // The WAPRIGHTS table gets no role columns; any other table gets one column named
            // after it with "_M" appended, e.g. "SITES" gets "SITES_M".
            if (TableName == "WAPRIGHTS")
                sRoleColumns = new string[] { };
            else
                sRoleColumns = new string[] { TableName + "_M" };
            galsaRio.Reports.ReportsCommon.createColumns(sRoleColumns, dt);
            return dt;
        }
    }


    /// <summary>
    /// Factory Class to return Traverse object based on the environment
    /// </summary>
    public class TraverseFactory
    {
        /// <summary>
        /// Returns a new instance of the Traverse Object.
        /// </summary>
        /// <returns></returns>
        public static Traverse CreateTraverse()
        {
            // The hosted check comes before the client object model check, so when both flags are
            // set the hosted variant is returned.
            if (SPAccessC.isHosted)
            {
                return new Traverse4Hosted();
            }
            else if (SPAccessC.isClientOM)
            {
                // This overload constructs Traverse4Client directly, while the other overloads go
                // through VersionCompatible.CreateTraverse4Client.
                return new Traverse4Client();
            }
            return new Traverse();
        }

        /// <summary>
        /// Returns a new instance of the Traverse Object.
        /// </summary>
        /// <param name="isFromScheduler">bool</param>
        /// <returns></returns>
        public static Traverse CreateTraverse(bool isFromScheduler, string sUser)
        {
            if (SPAccessC.isHosted)
            {
                return new Traverse4Hosted(isFromScheduler, sUser);
            }
            else if (SPAccessC.isClientOM)
            {
                // The client object is created as neither discovery nor action with an empty task
                // id, then given the scheduler flag and, when non-empty, the user.
                Traverse oReturn = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.CreateTraverse4Client(false, false, "", sUser);
                oReturn.blnRunFromWebService = isFromScheduler;

                if (!String.IsNullOrEmpty(sUser))
                    oReturn.sCurrentUser = sUser;

                return oReturn;
            }

            return new Traverse(isFromScheduler, sUser);
        }

        /// <summary>
        /// Returns a new instance of the Traverse Object.
        /// </summary>
        /// <param name="aUMData">Proxy Data</param>
        /// <returns></returns>
        public static Traverse CreateTraverse(ActionDataHolder aUMData)
        {
            if (SPAccessC.isHosted)
            {
                // The hosted variant is built without aUMData; in every other environment, client
                // object model included, the base Traverse is built from it.
                return new Traverse4Hosted();
            }
            return new Traverse(aUMData); 
        }

        /// <summary>
        /// Returns a new instance of the Traverse Object.
        /// </summary>
        /// <param name="aUMData">Proxy Data</param>
        /// <param name="isFromScheduler">Is ran from scheduler</param>
        /// <returns></returns>
        public static Traverse CreateTraverse(ActionDataHolder aUMData, bool isFromScheduler, string sUser)
        {
            if (SPAccessC.isHosted)
            {
                return new Traverse4Hosted(aUMData, isFromScheduler,sUser);
            }
            else if (SPAccessC.isClientOM)
            {
                // isAction is true exactly when aUMData is non-null; the selection is copied only
                // when aUMData and its selection both exist, otherwise the object keeps the
                // selection it was created with.
                Traverse oReturn = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.CreateTraverse4Client(false, aUMData != null, "",sUser);
                oReturn.ActionData = aUMData;
                oReturn.blnRunFromWebService = isFromScheduler;
                if (aUMData != null && aUMData.selection != null)
                    oReturn.selection = aUMData.selection;

                if (!String.IsNullOrEmpty(sUser))
                    oReturn.sCurrentUser = sUser;

                return oReturn;
            }

            return new Traverse(aUMData, isFromScheduler, sUser);
        }

        /// <summary>
        /// Returns a new instance of the Traverse Object.
        /// </summary>
        /// <param name="aIsDiscovery">bool</param>
        /// <param name="aIsAction">bool</param>
        /// <param name="aTaskID">string</param>
        /// <returns>Traverse.</returns>
        public static Traverse CreateTraverse(bool aIsDiscovery, bool aIsAction, string aTaskID, string currentUser)
        {
            if (SPAccessC.isHosted)
            {
                return new Traverse4Hosted(aIsDiscovery, aIsAction, aTaskID, currentUser);
            }
            else if (SPAccessC.isClientOM)
            {
                return Belvovan.Core.Logic.CommonProcessing.VersionCompatible.CreateTraverse4Client(aIsDiscovery, aIsAction, aTaskID, currentUser);
            }

            // The base Traverse constructor used here takes no user, so currentUser reaches only
            // the hosted and client variants.
            return new Traverse(aIsDiscovery, aIsAction, aTaskID);
        }

    }
 }
