using System;
using System.Collections.Generic;


namespace cpPresenter.IView
{
    /// <summary>
    /// Contract for the storage maintenance screen. SetFarms takes a dictionary, so each farm key
    /// must be unique. InitControls gets the postback flag to tell first load from postback, and
    /// ResetControls is meant for use after a successful submission.
    /// </summary>
    public interface IStorageMaintenanceView : Belvovan.CommonCore.xcIView
    {
        /// <summary>
        /// Set the array of farms to the dropdownlist.
        /// </summary>
        /// <param name="Farms">Array of farms.</param>
        void SetFarms(Dictionary<String, String> Farms);

        /// <summary>
        /// Initialize the Storage Maintenance view control.
        /// </summary>
        void InitControls(bool isPostBack);

        /// <summary>
        /// Reset the controls after a successful submission.
        /// </summary>
        void ResetControls();

        /// <summary>
        /// Set the controls with the values.
        /// </summary>
        /// <param name="data">Values to set the controls with.</param>
        void SetControls(galsaRio.Logic.StorageMaintenanceData data);
    }
}
