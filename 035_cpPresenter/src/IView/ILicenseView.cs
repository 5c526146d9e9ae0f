/*
 * View contract for license display. The presenter pushes license and farm information in through
 * write-only properties and reads the farm-active flag. The view raises events for loading,
 * activating and refreshing, and shows messages and a response text.
 */
using Belvovan.CommonCore;
using CPLicensingCommon;
using cpLicensing.UtilityClasses;
using System;

namespace cpPresenter.IView
{
    public interface ILicenseView : xcIView
    {
        ILicenseInfo LicenseInfo { set; }
        LicenseFarmInfo FarmInfo { set; }
        bool IsFarmActive { get; }

        event EventHandler LoadLicense;
        event EventHandler Activate;
        event EventHandler RefreshLicenseInfo;

        string ResponseMessage { get; set; }
        void ShowMessage(string message);
        void EnableFarmActivation(bool enabled);
        void RefreshData();
    }
}
