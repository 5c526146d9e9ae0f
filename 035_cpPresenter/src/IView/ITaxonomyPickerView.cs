using System;
using System.Collections.Generic;

namespace cpPresenter.IView
{
    /// <summary>
    /// Contract for the taxonomy picker. TermStoreId, TermSetId and TermId together point at where
    /// the picker looks. IsMulti decides whether SelectedGuids may hold more than one entry, and
    /// AllowFillIn whether typed text is accepted. Validate reports the failure reason through its
    /// out parameter. TreeView exposes the nested tree so the presenter can drive it directly.
    /// LoadTree is the signal to rebuild that tree.
    /// </summary>
    public interface ITaxonomyPickerView : Belvovan.CommonCore.xcIView
    {
        #region Events
        /// <summary>
        /// Event that fires when the user want to reload the Taxonomy Tree.
        /// </summary>
        event EventHandler LoadTree;
        #endregion

        /// <summary>
        /// Get or set a term set identifier.
        /// </summary>
        Guid TermSetId { get; set; }

        /// <summary>
        /// Get or set a term identifier.
        /// </summary>
        Guid TermId { get; set; }

        /// <summary>
        /// Get or set a term store identifier.
        /// </summary>
        Guid TermStoreId { get; set; }

        /// <summary>
        /// Enable or disable the allow fill in.
        /// </summary>
        bool AllowFillIn { get; set; }

        /// <summary>
        /// True if we are allowing multi selection on the tree.
        /// </summary>
        bool IsMulti { get; set; }

        /// <summary>
        /// Text in the Taxonomy Picker display.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// True if the Control is visible, otherwise false.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Return if we are loading all the term sets in the Term Store.
        /// </summary>
        bool LoadAllTermSets { get; set; }

        /// <summary>
        /// True if we are populating the term stores automatically in the picker control.
        /// </summary>
        bool AutoPopulateTermStores { get; set; }

        /// <summary>
        /// Validate the control state and get the reason why it can't be validated.
        /// </summary>
        /// <param name="reason">Reason if validation is false.</param>
        /// <returns>True if the validation is ok or false if we found any error.</returns>
        bool Validate(out string reason);

        /// <summary>
        /// Get or set the list of selected items on the control.
        /// </summary>
        List<Guid> SelectedGuids { get; set; }

        /// <summary>
        /// Get the Taxonomy Tree View User Control.
        /// </summary>
        ITaxonomyTreeView TreeView { get; }

        /// <summary>
        /// Reset all the available in the control, as an initialization.
        /// </summary>
        void Reset();
    }
}
