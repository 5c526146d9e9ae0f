using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;
using System.Web;
using Belvovan.Core.Logic.SensitiveActivity;
using Belvovan.Core.Logic.SensitiveActivity.Entities;
using cpPresenter.Events;
using cpPresenter.IView;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using System.Data;
using Belvovan.CPCommon;

using Belvovan.SPObjects;
using System.Diagnostics;
using galsaRio.Logic;

namespace cpPresenter.Presenter
{
    public class xcSensitiveActivityCtrl : xcBaseController
    {
        public static TraceSwitch SDARSwitch = new TraceSwitch("SensitiveDocumentActivitySwitch", "SDAR");
        /// <summary>
        /// Gets or sets the SensitiveAuditActivities used on Sensitive Activity.
        /// </summary>
        public List<SensitiveAuditActivity> SensitiveAuditActivities
        {
            get
            {
                // An empty list is returned but not stored, so changes made to it are lost.
                if (Properties["SensitiveAuditActivity"] == null)
                {
                    return new List<SensitiveAuditActivity>();
                }
                return (List<SensitiveAuditActivity>)Properties["SensitiveAuditActivity"];
            }
            private set
            {
                Properties["SensitiveAuditActivity"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the FilteredSensitiveAuditActivities used on Sensitive Activity.
        /// </summary>
        public List<SensitiveAuditActivity> FilteredSensitiveAuditActivities
        {
            get
            {
                if (Properties["FilteredSensitiveAuditActivities"] == null)
                {
                    return new List<SensitiveAuditActivity>();
                }
                return (List<SensitiveAuditActivity>)Properties["FilteredSensitiveAuditActivities"];
            }
            private set
            {
                Properties["FilteredSensitiveAuditActivities"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the FilteredSensitiveAuditActivitiesByUser used on Sensitive Activity By User Grid.
        /// </summary>
        public List<SensitiveActivityByUser> FilteredSensitiveAuditActivitiesByUser
        {
            get
            {
                if (Properties["FilteredSensitiveAuditActivitiesByUser"] == null)
                {
                    return new List<SensitiveActivityByUser>();
                }
                return (List<SensitiveActivityByUser>)Properties["FilteredSensitiveAuditActivitiesByUser"];
            }
            private set
            {
                Properties["FilteredSensitiveAuditActivitiesByUser"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the SentivityDocuments used on Sensitive Documents Tab, and the information came from another modules are also used on Sensitive Activity.
        /// </summary>
        public List<SensitiveDocument> SentivityDocuments
        {
            get
            {
                if (Properties["SentivityDocuments"] == null)
                {
                    return new List<SensitiveDocument>();
                }
                return (List<SensitiveDocument>)Properties["SentivityDocuments"];
            }
            private set
            {
                Properties["SentivityDocuments"] = value;
            }
        }
        /// <summary>
        /// Gets or sets the FilteredSentivityDocuments used on Sensitive Documents Tab and the information that came from another modules are also used on Sensitive Activity.
        /// </summary>
        public List<SensitiveDocument> FilteredSentivityDocuments
        {
            get
            {
                if (Properties["FilteredSentivityDocuments"] == null)
                {
                    return new List<SensitiveDocument>();
                }
                return (List<SensitiveDocument>)Properties["FilteredSentivityDocuments"];
            }
            private set
            {
                Properties["FilteredSentivityDocuments"] = value;
            }
        }
        /// <summary>
        /// Last Scan Data used on Sensitive documents, but needs to show it on Sensitive Activity too.
        /// </summary>
        public ScanData LastScanData
        {
            get
            {
                // Returns null until LoadLastScanData has set a value.
                return (ScanData)Properties["LastScanData"];
            }
            private set
            {
                Properties["LastScanData"] = value;
            }
        }

        private ISensitiveActivityView iView;
        private ISensitiveActivityOperation sensitiveActivityOperation;
        /// <summary>
        /// Initializes a new instance of the xcSensitiveActivityCtrl class.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="sensitiveActivityOperation"></param>
        public xcSensitiveActivityCtrl(ISensitiveActivityView view, ISensitiveActivityOperation sensitiveActivityOperation)
            : base(view)
        {
            // The view is kept typed as ISensitiveActivityView to reach the events and properties
            // the base class does not expose.
            this.iView = view;
            this.sensitiveActivityOperation = sensitiveActivityOperation;
            // Binding the event raised by the View.
            // Binding of events of the View
            iView.LoadSensitiveAuditActivitiesEvent += LoadSensitiveAuditActivities;
            iView.LoadLastScanDataEvent += LoadLastScanData;
            iView.OnFilesNeedDataSource += iView_OnFilesNeedDataSource;
            iView.OnUsersNeddDataSource += iView_OnUsersNeedDataSource;
            iView.OnSensitiveActivityNeedDataSource += iView_OnSensitiveActivityNeedDataSource;
            iView.OnFilesSortCommand += iView_OnFilesSortCommand;
            iView.OnUsersSortCommand += iView_OnUsersSortCommand;
            iView.OnSensitiveActivitySortCommand += iView_OnSensitiveActivitySortCommand;
        }
        /// <summary>
        /// Boudn DataSource of SensiitiveActivityGrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void iView_OnSensitiveActivityNeedDataSource(object sender, NeedDataSourceEventArgs e)
        {
            // Pages over the current filtered order, so a page request after a sort shows the
            // sorted rows.
            iView.LoadSensitiveAuditActivities(FilteredSensitiveAuditActivities.AsEnumerable().Page(e.CurrentPageIndex, e.PageSize).ToList(), false);
        }
        /// <summary>
        /// Bound DataSource of Users Grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void iView_OnUsersNeedDataSource(object sender, NeedDataSourceEventArgs e)
        {
            iView.LoadActivityByUser(FilteredSensitiveAuditActivitiesByUser.Page(e.CurrentPageIndex, e.PageSize).ToList(), false);
        }
        /// <summary>
        /// Bound of Datasource of Files Grids
        /// </summary>
        /// <param name="sender">View of the action.</param>
        /// <param name="e"> Event information.</param>
        void iView_OnFilesNeedDataSource(object sender, NeedDataSourceEventArgs e)
        {
            iView.LoadSensitiveDocuments(FilteredSentivityDocuments.Page(e.CurrentPageIndex, e.PageSize).ToList(), false);
        }

        void iView_OnFilesSortCommand(object sender, SortEventArgs e)
        {
            var column = string.Empty;
            if (string.IsNullOrEmpty(e.Column)) { return; }
            // Spaces are removed so a header such as "User Name" matches the property UserName.
            column = e.Column.Replace(" ", string.Empty);
            if (string.IsNullOrEmpty(e.Column)) { return; }
            var prop = typeof(SensitiveDocument).GetProperty(column);
            // "None" is treated as ascending, so clearing a sort still yields an ordered list.
            if (e.SortOrder.Equals("Ascending") || e.SortOrder.Equals("None"))
            {
                // The sorted list is stored back, so later paging events keep this order until the
                // next sort or refilter.
                this.FilteredSentivityDocuments = FilteredSentivityDocuments.OrderBy(x => prop.GetValue(x, null)).ToList();
            }
            else
            {
                this.FilteredSentivityDocuments = FilteredSentivityDocuments.OrderByDescending(x => prop.GetValue(x, null)).ToList();
            }

            iView.LoadSensitiveDocuments(this.FilteredSentivityDocuments.Page(e.CurrentPageIndex, e.PageSize).ToList(), false);
        }

        void iView_OnUsersSortCommand(object sender, SortEventArgs e)
        {
            var column = string.Empty;
            if (string.IsNullOrEmpty(e.Column)) { return; }
            column = e.Column.Replace(" ", string.Empty);
            if (string.IsNullOrEmpty(e.Column)) { return; }
            var prop = typeof(SensitiveActivityByUser).GetProperty(column);
            if (e.SortOrder.Equals("Ascending") || e.SortOrder.Equals("None"))
            {
                // The stored by-user list is replaced, so paging and the totals keep reading this
                // sorted copy.
                this.FilteredSensitiveAuditActivitiesByUser = FilteredSensitiveAuditActivitiesByUser.OrderBy(x => prop.GetValue(x, null)).ToList();
            }
            else
            {
                this.FilteredSensitiveAuditActivitiesByUser = FilteredSensitiveAuditActivitiesByUser.OrderByDescending(x => prop.GetValue(x, null)).ToList();
            }
            iView.LoadActivityByUser(this.FilteredSensitiveAuditActivitiesByUser.Page(e.CurrentPageIndex, e.PageSize).ToList(), false);
        }

        void iView_OnSensitiveActivitySortCommand(object sender, SortEventArgs e)
        {
            var column = string.Empty;
            if (string.IsNullOrEmpty(e.Column)) { return; }
            column = e.Column.Replace(" ", string.Empty);
            if (string.IsNullOrEmpty(e.Column)) { return; }
            var prop = typeof(SensitiveAuditActivity).GetProperty(column);
            if (e.SortOrder.Equals("Ascending") || e.SortOrder.Equals("None"))
            {
                // The stored activity list is replaced, so the activity grid keeps this order on
                // later paging.
                this.FilteredSensitiveAuditActivities = FilteredSensitiveAuditActivities.OrderBy(x => prop.GetValue(x, null)).ToList();
            }
            else
            {
                this.FilteredSensitiveAuditActivities = FilteredSensitiveAuditActivities.OrderByDescending(x => prop.GetValue(x, null)).ToList();
            }
            iView.LoadSensitiveAuditActivities(this.FilteredSensitiveAuditActivities.AsEnumerable().Page(e.CurrentPageIndex, e.PageSize).ToList(), false);
        }

        /// <summary>
        /// Generating the initial load of information.
        /// </summary>
        /// <param name="sensitiveAuditActivityEventArgs"></param>
        private void InitView(SensitiveAuditActivityEventArgs sensitiveAuditActivityEventArgs)
        {
            // Sensitive Audit Activity
            var activitiesGrouped = GroupActivityBySeverity(this.SensitiveAuditActivities, sensitiveAuditActivityEventArgs.StartDate, sensitiveAuditActivityEventArgs.EndDate);
            // The severity chart uses the unfiltered activities and the requested dates, not the
            // severity-filtered list.
            iView.LoadActivityBySeverity(activitiesGrouped, true, sensitiveAuditActivityEventArgs.StartDate, sensitiveAuditActivityEventArgs.EndDate);
            // Filling Grid with Sensitive Docuements
            var filesSubset = FilteredSentivityDocuments.Page(0, sensitiveAuditActivityEventArgs.PageSizeFiles).ToList();
            iView.LoadSensitiveDocuments(filesSubset, true);
            // Filling Grid with Activity By User
            var usersSubset = FilteredSensitiveAuditActivitiesByUser.Page(0, sensitiveAuditActivityEventArgs.PageSizeUsers).ToList();
            iView.LoadActivityByUser(usersSubset, true);
            // Filling Grid with Activity info
            var subSet = FilteredSensitiveAuditActivities.AsEnumerable().Page(0, sensitiveAuditActivityEventArgs.PageSizeActivities).ToList();
            iView.LoadSensitiveAuditActivities(subSet, true);
        }
        /// <summary>
        /// Load SensitiveAudit Information.
        /// </summary>
        /// <param name="sender"> sender</param>
        /// <param name="sensitiveAuditActivityEventArgs">Date Range Information.</param>
        private void LoadSensitiveAuditActivities(object sender, SensitiveAuditActivityEventArgs sensitiveAuditActivityEventArgs)
        {
            // True when the requested start date differs by calendar day from the one the view
            // holds, so a change of time of day alone never triggers a reload.
            bool startDateIsEqual = sensitiveAuditActivityEventArgs.StartDate.Date != iView.StartDate.Date;
            bool endDateIsEqual = sensitiveAuditActivityEventArgs.EndDate.Date != iView.EndDate.Date;
            // A reload from the data source happens only when either end of the range moved to
            // another day; otherwise the cached lists in Properties are reused.
            bool constraintDates = startDateIsEqual || endDateIsEqual;
            if (constraintDates)
            {
                // Documents are loaded first because the activity request below receives them as
                // an argument.
                this.SentivityDocuments = LoadSensitiveDocuments(sensitiveAuditActivityEventArgs.StartDate, sensitiveAuditActivityEventArgs.EndDate, sensitiveAuditActivityEventArgs.SelectedScope);
                this.SensitiveAuditActivities = RequestSensitiveAuditActivities(sensitiveAuditActivityEventArgs.StartDate, sensitiveAuditActivityEventArgs.EndDate, sensitiveAuditActivityEventArgs.SelectedScope, this.SentivityDocuments);
                // The view dates are updated only after both loads return, so if a load throws,
                // the view keeps the old range and the next request with the same range tries
                // again.
                iView.StartDate = sensitiveAuditActivityEventArgs.StartDate;
                iView.EndDate = sensitiveAuditActivityEventArgs.EndDate;
            }
            var selectedItem = sensitiveAuditActivityEventArgs.SeverityLevel;
            // Refiltering runs when the severity choice changed and there is activity to filter,
            // or whenever the range changed. A new severity with no activity at all leaves the
            // filtered lists and the view's selected level as they were.
            bool constraintLoadInformationByChangeRange = (this.SensitiveAuditActivities != null && this.SensitiveAuditActivities.Count > 0 &&
                                                          selectedItem != iView.SelectedSeverityLevel) || constraintDates;
            if (constraintLoadInformationByChangeRange)
            {
                // Both filtered lists are ordered by ListURL, which is the order the grids show
                // until a sort command reorders them.
                this.FilteredSensitiveAuditActivities = FilterSensitiveAuditActivitiesBySeverityLevel(selectedItem, this.SensitiveAuditActivities).OrderBy(x => x.ListURL).ToList();
                this.FilteredSentivityDocuments = FilterSensitiveDocumentsBySeverityLevel(selectedItem, this.SentivityDocuments).OrderBy(x => x.ListURL).ToList();
                // The by-user list is built from FilteredSensitiveAuditActivities, so it must come
                // after the line that sets that list.
                this.FilteredSensitiveAuditActivitiesByUser = new List<SensitiveActivityByUser>(GroupActivityByUser());
                // Storing the level here is what lets the comparison above detect the next change.
                iView.SelectedSeverityLevel = selectedItem;
            }
            //Catching Info for Activity tab
            iView.TotalSensitiveDocs = this.GetTotalSensitiveDocs();
            iView.TotalSensitiveDocsAcceced = this.GetTotalSensitiveAccecedDocs();
            iView.TotalUsersForSensitiveDocs = this.GetTotalUsers();

            //Catching Info for Files Tab
            iView.TotalItemsFiles = this.GetTotalSensitiveDocs();

            //Catching Info for Sensitive Activity Tab
            iView.TotalItemsSensitiveActivity = this.FilteredSensitiveAuditActivities.Count();

            //Catching Info for Activity by User Tab
            iView.TotalItemsUsers = this.GetTotalUsers();
            // InitView reads the filtered lists set above and always shows the first page of each
            // grid.
            this.InitView(sensitiveAuditActivityEventArgs);
        }

        /// <summary>
        /// Catching Last Scan Result Date information for showing and controlling the enablement of Sensitive Activity tab.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadLastScanData(object sender, EventArgs e)
        {
            try
            {
                LastScanData = sensitiveActivityOperation.GetLatestScan(iView.Selection);
                if (this.LastScanData != null)
                {
                    // Days holds whole days only, so a scan 47 hours old reports 1.
                    int numberDaysLastScan = (DateTime.Now - this.LastScanData.ScanDate).Days;
                    iView.NumberDaysLastScan = numberDaysLastScan;
                }
                else
                {
                    // -1 tells the view that no scan exists.
                    iView.NumberDaysLastScan = -1;
                }
            }
            catch (Exception ex)
            {
                string msg = "The LastScanData not have values. " + ex.Message;
                LoggingUtil.WriteTrace(TraceLevel.Info, msg, SDARSwitch);
            }
        }

        /// <summary>
        /// Request the Sensitive Audit Activities for Sensitive Activities
        /// </summary>
        /// <param name="startDate"> range Date from. </param>
        /// <param name="endDate"> range Date to. </param>
        /// <param name="selectedScope"> scope  node of the selection. </param>
        /// <param name="sentivityDocuments"> documents with sensitive information </param>
        /// <returns> List of SeverityAuditActivities.</returns>
        private List<SensitiveAuditActivity> RequestSensitiveAuditActivities(DateTime startDate, DateTime endDate, List<PTTreeNode> selectedScope, List<SensitiveDocument> sentivityDocuments)
        {
            List<SensitiveAuditActivity> sensitiveAuditActivities = new List<SensitiveAuditActivity>();
            try
            {
                // With the client object model, each scope node is queried on its own and the
                // results are appended.
                if (SPAccessC.isClientOM)
                {
                    //Looking for a Farm node
                    foreach (var node in selectedScope)
                    {
                        // A FARM node replaces anything gathered from earlier nodes with a query
                        // over the split farm selection, and later nodes are not visited.
                        if (node != null && node.type == "FARM")
                        {
                            List<PTTreeNode> nodeList = Belvovan.AdminBridge.Logic.CommonProcessing.CommonClient.SplitFarmSelection();
                            sensitiveAuditActivities = sensitiveActivityOperation.GetSensitiveAuditActivities(startDate, endDate, nodeList, sentivityDocuments);
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Only a Farm is processed if there is multi selection.", SDARSwitch);
                            break;
                        }
                        else
                        {
                            List<PTTreeNode> list = new List<PTTreeNode>{node};
                            sensitiveAuditActivities.AddRange(sensitiveActivityOperation.GetSensitiveAuditActivities(startDate, endDate, list, sentivityDocuments));
                        }
                    }
                }
                else
                {
                    // A null scope is logged and an empty list is returned instead of querying.
                    if (selectedScope != null)
                    {
                        sensitiveAuditActivities = sensitiveActivityOperation.GetSensitiveAuditActivities(startDate, endDate, selectedScope, sentivityDocuments);
                    }
                    else
                    {
                        var msg = string.Format("The selection Node is Null, getting sensitive audit info");
                        LoggingUtil.WriteTrace(TraceLevel.Error, msg, SDARSwitch);
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("There is an error getting Sensitive Document Activities. '{0}'. '{1}'", ex.Message, ex.StackTrace);
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, SDARSwitch);
                // Any failure is logged and rethrown as a plain Exception whose message holds the
                // original message and stack trace.
                throw new Exception(msg);
            }
            return sensitiveAuditActivities;
        }

        /// <summary>
        /// Filtering by SeverityLevel the sensitiveAuditActivities.
        /// </summary>
        /// <param name="severityLevel">Specific SeverityLevel.</param>
        /// <param name="sensitiveAuditActivities">SensitiveAuditActivities to filter.</param>
        /// <returns>Filtered SensitiveAuditActivities.</returns>
        private List<SensitiveAuditActivity> FilterSensitiveAuditActivitiesBySeverityLevel(SeverityLevel severityLevel, IEnumerable<SensitiveAuditActivity> sensitiveAuditActivities)
        {
            // Keeps every activity whose level is at or below the chosen one in the enum order, so
            // a choice includes all lower levels too.
            return sensitiveAuditActivities.Where(sensitiveAudit => sensitiveAudit.SeverityLevel <= severityLevel).ToList();
        }

        /// <summary>
        /// Filtering by SeverityLevel the Sensitive Documents.
        /// </summary>
        /// <param name="severityLevel">Specific SeverityLevel.</param>
        /// <param name="sensitiveDocuments"> List of Sensitive Documents to filter.</param>
        /// <returns>Filtered Sensitive Documents.</returns>
        private List<SensitiveDocument> FilterSensitiveDocumentsBySeverityLevel(SeverityLevel severityLevel, IEnumerable<SensitiveDocument> sensitiveDocuments)
        {
            // Same at-or-below rule as for activities, so the document and activity grids stay
            // consistent for one choice.
            return sensitiveDocuments.Where(sensitiveAudit => sensitiveAudit.SeverityLevel <= severityLevel).ToList();
        }

        /// <summary>
        /// Request the Sensitive Documents. 
        /// </summary>
        /// <param name="startDate">Start Date.</param>
        /// <param name="endDate">End Date.</param>
        /// <param name="selectedScope">Selection Information.</param>
        /// <returns>The list of Sensitive Documents with the severity Level info.</returns>
        public List<SensitiveDocument> LoadSensitiveDocuments(DateTime startDate, DateTime endDate, List<PTTreeNode> selectedScope)
        {
            List<SensitiveDocument> sentivityDocuments = new List<SensitiveDocument>();
            try
            {
                // The check is on the view's Selection, while the query uses selectedScope. A null
                // Selection yields an empty list.
                if ((iView.Selection) != null)
                {
                    sentivityDocuments = sensitiveActivityOperation.GetSensitiveDocuments(startDate, endDate, selectedScope);
                }
                else
                {
                    var msg = string.Format("The selection Node is Null, on Load sensitive Documents");
                    LoggingUtil.WriteTrace(TraceLevel.Error, msg, SDARSwitch);
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("There is an error getting Sensitive Documents with last Severity info associated. '{0}'. '{1}'", ex.Message, ex.StackTrace);
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, SDARSwitch);
                // Rethrown after logging, so LoadSensitiveAuditActivities stops before the view
                // dates are updated.
                throw new Exception(msg);
            }
            return sentivityDocuments;
        }

        /// <summary>
        /// Grouping information of the activity by User. 
        /// </summary>
        /// <returns> Info grouped by user.</returns>
        public IEnumerable<SensitiveActivityByUser> GroupActivityByUser()
        {
            // One row per distinct UserName. NumberDocsAccesed counts distinct documents, keyed by
            // site, web, list and document id, so three reads of one document by one user count as
            // 1.
            return FilteredSensitiveAuditActivities.GroupBy(sensitityData => sensitityData.UserName).Select(sensitiveActivityGroup =>
                                                           new SensitiveActivityByUser
                                                           {
                                                               UserName = sensitiveActivityGroup.Key,
                                                               NumberDocsAccesed =
                                                                   sensitiveActivityGroup.GroupBy(x=>new {x.SiteGuid, x.WebGuid,x.ListGuid,x.DocId}).Count()
                                                           });
        }

        /// <summary>
        /// Grouping the SensitiveActivityBySeverity by UniqueFile - Date - TotalDocAcceced.
        /// When the amount of days is greater than 200, the information will be grouped by month.
        /// When the amount of days is greater than 1500, the info will be grouped by year.
        /// </summary>
        /// <param name="filteredSensitiveAuditActivities"> Stored SensitiveAuditActivities filtered by severeLevel.</param>
        /// <param name="startDate"> Range of Date from.</param>
        /// <param name="endDate"> Range of Date to.</param>
        /// <returns> List of info grouped by Date.</returns>
        public List<SensitiveActivityBySeverity> GroupActivityBySeverity(List<SensitiveAuditActivity> filteredSensitiveAuditActivities, DateTime startDate, DateTime endDate)
        {
            // The bucket size comes from the whole days in the requested range, not from the dates
            // of the activities.
            var daysBetween = endDate.Subtract(startDate);
            int amountDays = (int)daysBetween.TotalDays;

            // Daily buckets are built first. Month and year grouping then sum these daily rows
            // instead of the raw activities.
            var sensitiveGrouped = filteredSensitiveAuditActivities.GroupBy(sensitiveData => sensitiveData.ActivityDate.Date);
            var sensitiveActivityBySeverity = new List<SensitiveActivityBySeverity>();
            foreach (var dataByDateHour in sensitiveGrouped)
            {
                SensitiveActivityBySeverity item = new SensitiveActivityBySeverity();
                item.DateAcceced = dataByDateHour.Key;
                // The total counts activity records for the day, not distinct documents.
                item.TotalDocsAcceced = dataByDateHour.Count();
                var groupBySeverity = dataByDateHour.GroupBy(dataBySeverity => dataBySeverity.SeverityLevel);
                foreach (var severeLevel in groupBySeverity)
                {
                    // Levels other than these three are counted in the total but not in any level
                    // column, so the three columns can add up to less than TotalDocsAcceced.
                    switch (severeLevel.Key)
                    {
                        case SeverityLevel.Severe:
                            item.Severe = severeLevel.Count();
                            break;
                        case SeverityLevel.Moderate:
                            item.Moderate = severeLevel.Count();
                            break;
                        case SeverityLevel.Mild:
                            item.Mild = severeLevel.Count();
                            break;
                    }
                }
                sensitiveActivityBySeverity.Add(item);
            }

            // For 201 to 1500 days the daily rows are merged by a month key; at exactly 200 days
            // they stay daily.
            if (amountDays > 200 && amountDays <= 1500)
            {
                IEnumerable<DateTime> monthsRange = MonthsBetween(startDate, endDate);
                var sensitiveActivityByMonth = new List<SensitiveActivityBySeverity>();
                // When no month in the range matches, the key falls back to the row's own date,
                // and rows with distinct fallback dates stay in separate groups.
                foreach (var grouping in sensitiveActivityBySeverity.GroupBy(sensitiveActivity => monthsRange.Where(x => (x.Year == sensitiveActivity.DateAcceced.Date.Year && x.Month == sensitiveActivity.DateAcceced.Date.Month)).Select(x => x.Date).DefaultIfEmpty(sensitiveActivity.DateAcceced.Date).First()))
                {
                    var itemMonth = new SensitiveActivityBySeverity();
                    itemMonth.DateAcceced = grouping.Key;
                    foreach (var dailyActivity in grouping)
                    {
                        itemMonth.Mild += dailyActivity.Mild;
                        itemMonth.Moderate += dailyActivity.Moderate;
                        itemMonth.Severe += dailyActivity.Severe;
                        itemMonth.TotalDocsAcceced += dailyActivity.TotalDocsAcceced;
                    }
                    sensitiveActivityByMonth.Add(itemMonth);
                }
                return sensitiveActivityByMonth;
            }
            // Above 1500 days the daily rows are merged by a year key, falling back to January 1
            // of the row's own year.
            if (amountDays > 1500) //Grouped by Year)
            {
                IEnumerable<DateTime> yearsRange = YearsBetween(startDate, endDate);
                var sensitiveActivityByYear = new List<SensitiveActivityBySeverity>();
                foreach (var grouping in sensitiveActivityBySeverity.GroupBy(sensitiveActivity => yearsRange.Where(x => (x.Year == sensitiveActivity.DateAcceced.Date.Year)).Select(x => x.Date).DefaultIfEmpty(new DateTime(sensitiveActivity.DateAcceced.Date.Year, 1, 1)).First()))
                {
                    var itemYear = new SensitiveActivityBySeverity();
                    itemYear.DateAcceced = grouping.Key;
                    foreach (var dailyActivity in grouping)
                    {
                        itemYear.Mild += dailyActivity.Mild;
                        itemYear.Moderate += dailyActivity.Moderate;
                        itemYear.Severe += dailyActivity.Severe;
                        itemYear.TotalDocsAcceced += dailyActivity.TotalDocsAcceced;
                    }
                    sensitiveActivityByYear.Add(itemYear);
                }
                return sensitiveActivityByYear;
            }

            return sensitiveActivityBySeverity;
        }

        /// <summary>
        /// Generate a range of Dates grouped by months.
        /// </summary>
        /// <param name="startDateTime">Start Date Range.</param>
        /// <param name="endDateTime">End Date Range.</param>
        /// <returns> List of DateTime Grouped by months. </returns>
        private IEnumerable<DateTime> MonthsBetween(DateTime startDateTime, DateTime endDateTime)
        {
            // Returns the first day of every month from the start month through the end month
            // inclusive. A start in month 11 and an end in month 2 of the next year gives 12 - 11
            // + 2 + 1 = 4 dates.
            return Enumerable.Range(0, ((endDateTime.Year - startDateTime.Year) * 12) + endDateTime.Month - startDateTime.Month + 1).Select(m => new DateTime(startDateTime.Year, startDateTime.Month, 1).AddMonths(m));
        }

        /// <summary>
        /// Generate a range of Dates grouped by Years.
        /// </summary>
        /// <param name="startDateTime">Start Date Range.</param>
        /// <param name="endDateTime">End Date Range.</param>
        /// <returns> List of DateTime Grouped by years. </returns>
        private IEnumerable<DateTime> YearsBetween(DateTime startDateTime, DateTime endDateTime)
        {
            // Returns January 1 of each year from the start year up to but not including the end
            // year. A start year Y and an end year Y+2 give Y and Y+1, and equal years give none.
            return Enumerable.Range(0, endDateTime.Year - startDateTime.Year).Select(y => new DateTime(startDateTime.Year, 1, 1).AddYears(y));
        }

        /// <summary>
        /// Get Total of Sensitive Documents
        /// </summary>
        /// <returns> Amount of Sensitive Documents. </returns>
        private int GetTotalSensitiveDocs()
        {
            
            return FilteredSentivityDocuments.Count();
        }
        /// <summary>
        /// Get Total of accesed Sensitive Documents
        /// </summary>
        /// <returns> Amount of accesed sensitive Documents. </returns>
        private int GetTotalSensitiveAccecedDocs()
        {
            // Counts distinct documents across all users with the same four-part key as the
            // by-user grouping. Two users reading one document give 1 here but 1 in each of their
            // user rows.
            return FilteredSensitiveAuditActivities.GroupBy(item => new {item.SiteGuid,item.WebGuid,item.ListGuid,item.DocId}).Select(groupItem1 => groupItem1).Count();
        }
        /// <summary>
        /// Get Total of Users for Sensitive documents.
        /// </summary>
        /// <returns> Amount of Users (who accessed a sensitive document).</returns>
        private int GetTotalUsers()
        {
            // This equals the number of distinct user names in the filtered activities, because
            // the by-user list has one row per user.
            return FilteredSensitiveAuditActivitiesByUser.Count();
        }
    }
}
