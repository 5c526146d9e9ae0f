namespace cpPresenter.Events
{
    using Belvovan.Core.Logic.SensitiveActivity.Entities;
    using System;
    using System.Collections.Generic;
    using galsaRio.Logic;

    /// <summary>
    /// Filter for the sensitive audit activity view. It is immutable after construction. The date
    /// range, the scope and three independent page sizes, one each for files, users and activities,
    /// are passed in together. SelectedScope holds the caller's list as given, so later changes to
    /// that list show through.
    /// </summary>
    public class SensitiveAuditActivityEventArgs: EventArgs
    {
        /// <summary>
        /// Severity level.
        /// </summary>
        public SeverityLevel SeverityLevel { get; private set;}

        /// <summary>
        /// Start date.
        /// </summary>
        public DateTime StartDate { get; private set;}

        /// <summary>
        /// End date.
        /// </summary>
        public DateTime EndDate { get; private set;}

        /// <summary>
        /// Selected scope.
        /// </summary>
        public List<PTTreeNode> SelectedScope { get; private set;}

        /// <summary>
        /// Maximus page size for set of files.
        /// </summary>
        public int PageSizeFiles { get; private set; }

        /// <summary>
        /// Maximus page size for set of users.
        /// </summary>
        public int PageSizeUsers { get; private set; }

        /// <summary>
        /// Maximus page size for list of user activities.
        /// </summary>
        public int PageSizeActivities { get; private set; }

        public SensitiveAuditActivityEventArgs(SeverityLevel severityLevel, DateTime startDate, DateTime endDate
                                                , List<PTTreeNode> selectedScope, int pageSizeFiles, int pageSizeUsers, int pageSizeActivities)                                            
        {
            SeverityLevel = severityLevel;
            StartDate = startDate;
            EndDate = endDate;
            SelectedScope = selectedScope;
            PageSizeFiles = pageSizeFiles;
            PageSizeUsers = pageSizeUsers;
            PageSizeActivities = pageSizeActivities;
        }
    }
}
