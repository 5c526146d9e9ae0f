using System;
using System.Collections.Generic;

using galsaRio.Logic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Contract for the column metadata screen. Columns and types are filled from the sites and
    /// libraries picked in SelectionList. ClearColumns and ClearTypes let the presenter empty the
    /// lists before refilling them, so entries from an earlier library selection are not kept.
    /// ResetControls is for use after a successful submission only. InitControls gets the postback
    /// flag so first-load setup is not repeated on postback.
    /// </summary>
    public interface ISetColumnMetadataView : Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// Gets the Selection List with the sites and libraries selected.
        /// </summary>
        List<PTTreeNode> SelectionList { get; }

        /// <summary>
        /// Set the controls with the values.
        /// </summary>
        /// <param name="data">Values to set the controls with.</param>
        void SetControls(SetMetadataDataHolder data);

        /// <summary>
        /// Set the types of unmanaged columns.
        /// </summary>
        /// <param name="types">Data types we want to set.</param>
        void SetTypes(List<string> types);

        /// <summary>
        /// Set the columns values that belong to the library.
        /// </summary>
        /// <param name="columns">List of columns available for the library selected.</param>
        void SetColumns(List<string> columns);

        /// <summary>
        /// Reset the controls after a successful submission.
        /// </summary>
         void ResetControls();

        /// <summary>
        /// Clear the columns.
        /// </summary>
         void ClearColumns();

        /// <summary>
        /// Clear the list of types associated to unmanaged columns.
        /// </summary>
         void ClearTypes();

        /// <summary>
        /// Get the column type selected.
        /// </summary>
        string GetColumnType();

        /// <summary>
        /// Get the Content Type selected.
        /// </summary>
        string GetContentType();

        /// <summary>
        /// Get the Column Name selected.
        /// </summary>
        string GetColumnName();

        /// <summary>
        /// Sets the attributes to the control.
        /// </summary>
        /// <param name="colSett">Attributes we want to set to the control.</param>
        void SetFieldAttributes(galsaRio.Logic.ManagedMetadataColumnValues colSett);

        /// <summary>
        /// Initialize the Set Column Metadata view control.
        /// </summary>
        void InitControls(bool isPostBack);
    }
}
