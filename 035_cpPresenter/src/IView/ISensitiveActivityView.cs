using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.Logic.SensitiveActivity.Entities;
using cpPresenter.Events;
using Belvovan.CommonCore;
using galsaRio.Logic;
using Belvovan.Core.Logic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Contract for the sensitive-document activity report. Three grids (files, users, activity)
    /// each have their own item total, paging event and sort event, so a presenter must keep them
    /// paired per grid. The Load methods take a dataBind flag, letting the presenter fill a grid's
    /// source without binding when the grid itself asked for data.
    /// </summary>
    public interface ISensitiveActivityView : xcIView
    {
        /// <summary>
        /// Gets or sets Total sensitive documents got from DB.
        /// </summary>
        int TotalSensitiveDocs { get; set; }

        /// <summary>
        /// Gets or sets Total sensitive documents that have been accessed .
        /// </summary>
        int TotalSensitiveDocsAcceced { get; set; }

        /// <summary>
        /// Gets or sets Total users that accessed sensitive documents.
        /// </summary>
        int TotalUsersForSensitiveDocs { get; set; }

        /// <summary>
        /// Gets or sets Days from last scan.
        /// </summary>
        int NumberDaysLastScan { get; set; }

        /// <summary>
        /// Gets or sets Total count of Items in the files grid.
        /// </summary>
        int TotalItemsFiles { get; set; }

        /// <summary>
        /// Gets or sets Total count of Items in the users grid.
        /// </summary>
        int TotalItemsUsers{ get; set; }

        /// <summary>
        /// Gets or sets Total count of Items in the sensitive activity grid.
        /// </summary>
        int TotalItemsSensitiveActivity{ get; set; }
        
        /// <summary>
        /// Gets or sets the Level of severity selected by the user.
        /// </summary>
        SeverityLevel SelectedSeverityLevel { get; set; }

        /// <summary>
        /// Gets sites selected in the left tree.
        /// </summary>
        List<PTTreeNode> Selection { get; }

        /// <summary>
        /// Gets or sets start date for filtering the results according to dates.
        /// </summary>
        DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets end date for filtering the results according to dates.
        /// </summary>
        DateTime EndDate { get; set; }

        /// <summary>
        /// Loads the data to be displayed in grid.
        /// </summary>
        void LoadActivityBySeverity(List<SensitiveActivityBySeverity> sensitiveActivityBySeverities, bool dataBind, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Loads users to be displayed in grid.
        /// </summary>
        void LoadActivityByUser(List<SensitiveActivityByUser> sensitiveActivityByUsers, bool dataBind);

        /// <summary>
        /// Load the list of sensitve documents to show in the grid.
        /// </summary>
        /// <param name="sensitiveDocuments">List of sensitive documents details.</param>
        /// <param name="dataBind">True if the data has to be bound to the grid.</param>
        void LoadSensitiveDocuments(List<SensitiveDocument> sensitiveDocuments, bool dataBind);
  
        /// <summary>
        /// Load the list of sensitive Activities for a file.
        /// </summary>
        void LoadSensitiveAuditActivities(List<SensitiveAuditActivity> sensitiveAuditActivities, bool dataBind);

        /// <summary>
        /// Event to load sensitive activity.
        /// </summary>
        event EventHandler<SensitiveAuditActivityEventArgs> LoadSensitiveAuditActivitiesEvent;

        /// <summary>
        /// Occurs when data should be loaded from DB.
        /// </summary>
        event EventHandler LoadLastScanDataEvent;

        /// <summary>
        /// Events for paging the grids.
        /// </summary>
        event EventHandler<NeedDataSourceEventArgs> OnFilesNeedDataSource;
        /// <summary>
        /// The misspelled name is part of the contract. Renaming it breaks every view and presenter
        /// that subscribes to it.
        /// </summary>
        event EventHandler<NeedDataSourceEventArgs> OnUsersNeddDataSource;
        /// <summary>
        /// Raised when the activity grid needs rows for paging. The handler should supply data
        /// through LoadSensitiveAuditActivities.
        /// </summary>
        event EventHandler<NeedDataSourceEventArgs> OnSensitiveActivityNeedDataSource;

        /// <summary>
        /// Event for sorting the grids.
        /// </summary>
        event EventHandler<SortEventArgs> OnFilesSortCommand;
        /// <summary>
        /// Each grid raises its own sort event, so a handler only re-sorts that one grid and leaves
        /// the other two as they are.
        /// </summary>
        event EventHandler<SortEventArgs> OnUsersSortCommand;
        /// <summary>
        /// Sorting applies to the activity grid only, and the handler is expected to reload it with
        /// its current total kept.
        /// </summary>
        event EventHandler<SortEventArgs> OnSensitiveActivitySortCommand;
    }
}
