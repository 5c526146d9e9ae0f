using System;
using System.Collections.Generic;
using System.Diagnostics;
using CPLicensingCommon;
using cpLicensing.UtilityClasses;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using galsaRio.Logic;
using cpPresenter.IView;
using Belvovan.Core.Logic.Details;
using ILicenseInfo = CPLicensingCommon.ILicenseInfo;

namespace cpPresenter.Presenter
{
    /// <summary>
    ///Controls the license activation co-ordination between the License Activation form and the 
    /// CPLicenseActivator component.
    /// </summary>
    public class xcLicenseCtrl : xcBaseController
    {
        /// <summary>
        /// License activation view for which this controller is instantiated.
        /// </summary>
        private ILicenseView view;

        /// <summary>
        /// Constructor
        /// Receive the reference to the License Activation form and initialize all event handlers
        /// </summary>
        /// <param name="aview">Reference to License Activation form</param>
        public xcLicenseCtrl(ILicenseView aview)
            : base((xcIView)aview)
        {
            // The three handlers are attached once per controller; creating a second controller
            // for the same view would run each handler twice.
            view = aview;
            view.LoadLicense += new EventHandler(LoadLicenseInfo);
            view.Activate += new EventHandler(ActivateFarm);
            view.RefreshLicenseInfo += new EventHandler(SyncLicenseServer);
        }

        /// <summary>
        /// Called when user request to refresh license from server
        /// </summary>
        /// <param name="sender"> The object raising the event.</param>
        /// <param name="e"> An <see cref="EventArgs"/> that contains the event data.</param> 
        private void SyncLicenseServer(object sender, EventArgs e)
        {
            // Starts empty because the stamp check below appends to it; when the refresh fails,
            // the method returns before that check runs.
            string msg = string.Empty;
            try
            {
                // The refresh must finish before the stamp is read, so the user-count check sees
                // the freshly synchronized license.
                LicenseManager lmanager = LicenseManager.Instance;
                ((ILicenseManager)lmanager).SyncServerLicenseInfo();
                KeyValuePair<ILicenseInfo, LicenseFarmInfo> result = ((ILicenseManager)lmanager).GetLicense();
                view.LicenseInfo = result.Key;
                view.RefreshData();
                msg = xcAdminResources.RefreshLicenseMessege;
            }
            catch (Exception ex)
            {
                msg = "Not able to refresh license info from server. Please review xcAdmin.log for more information.";
                string errMsg = String.Format("Problem at moment to syncronize with sever license. '{0}' - '{1}'", ex.Message, ex.StackTrace);
                LoggingUtil.WriteTrace(TraceLevel.Error, errMsg, LicenseHelper.LicenseSwitch);
                view.ShowMessage(msg);
                // Returning here skips the user-count check, because the stamp would be read from
                // license data that was not refreshed.
                return;
            }
            // A stamp that reads successfully leaves the refresh message unchanged; only a
            // user-count failure adds to it or replaces it.
            try
            {
                //Retrieve License information
                xcStandardLib.BelvovanValue lstamp = CPLicenseActivator.GetStamp(String.Empty, Common.GetCPCurrentVersion(false), true);
            }
            catch (LicenseException le)
            {
                // License exceptions of any other type are swallowed here, and the user sees only
                // the refresh message.
                if (le.LicenseExType == LicenseException.LicenseExInfo.ExceededUserCount)
                {
                    try
                    {
                        LicenseManager lmanager = LicenseManager.Instance;
                        Guid cpFarmId = SPAccess.GetCPFarmId();
                        Belvovan.Core.Logic.Operations.Actions.FarmUserCountInfo farmUsersInfo = lmanager.GetFarmUserCountInfo(cpFarmId);
                        farmUsersInfo.FarmGuid = cpFarmId;
                        // Moving the count date back one day makes it earlier than the current
                        // date, for example from the 10th to the 9th, which the appended message
                        // reports as scheduling the user count job.
                        farmUsersInfo.UserCountDate = farmUsersInfo.UserCountDate.AddDays(-1);
                        // The stamp is stored as a serialized byte array of the whole count info,
                        // so FarmGuid is set before saving.
                        lmanager.UpdateStampInXcFarm(cpFarmId, LicenseHelper.ObjectToByteArray(farmUsersInfo));
                        msg +=  " and License User Count Job has been scheduled";
                    }
                    catch (Exception ex)
                    {
                        // This replaces the refresh message, so a failed reset hides the fact that
                        // the refresh itself succeeded.
                        msg = "Not able to reset count date. Please review xcAdmin.log for more information.";
                        string errMsg = String.Format("Reset User Count Error. '{0}' - '{1}'", ex.Message, ex.StackTrace);
                        LoggingUtil.WriteTrace(TraceLevel.Error, errMsg, LicenseHelper.LicenseSwitch);
                    }
                }
            }
            view.ShowMessage(msg);
        }

        /// <summary>
        /// Called when user load the license form
        /// </summary>
        /// <param name="sender"> The object raising the event.</param>
        /// <param name="e"> An <see cref="EventArgs"/> that contains the event data.</param>
        private void LoadLicenseInfo(object sender, EventArgs e)
        {
            try
            {
                // Unlike the refresh and activate handlers, this passes true to GetLicense.
                KeyValuePair<ILicenseInfo, LicenseFarmInfo> result = LicenseManager.Instance.GetLicense(true);
                view.LicenseInfo = result.Key;
                view.FarmInfo = result.Value;
                view.RefreshData();
            }
            catch (LicenseException ex)
            {
                // The message of a license exception is shown as it stands and is not logged.
                view.ShowMessage(ex.Message);
            }
            catch (Exception ex)
            {
                view.ShowMessage("Not able to retrieve license info. Please review xcAdmin.log for more information");
                string msg = String.Format("Problem getting license for database. '{0}' - '{1}'",
                    ex.Message, ex.StackTrace);
                LoggingUtil.WriteTrace(TraceLevel.Error, msg, LicenseHelper.LicenseSwitch);
            }
        }

        /// <summary>
        /// Activate or Deactivate the Farm
        /// </summary>
        /// <param name="sender"> The object raising the event.</param>
        /// <param name="e"> An <see cref="EventArgs"/> that contains the event data.</param> 
        private void ActivateFarm(object sender, EventArgs e)
        {
            string msg = string.Empty;
            try
            {
                // The requested action is the opposite of the current state shown in the view.
                string ActDeAct = "Activated";
                bool isActive = true;
                if (view.IsFarmActive)
                {
                    isActive = false;
                    ActDeAct = "Deactivated";
                }
                LicenseManager lmanager = LicenseManager.Instance;
                // The license is read again after the change so the view shows the farm's new
                // status instead of the cached one.
                lmanager.ActivateDeactivateFarm(isActive);
                KeyValuePair<ILicenseInfo, LicenseFarmInfo> result = lmanager.GetLicense();

                view.LicenseInfo = result.Key;
                view.FarmInfo = result.Value;
                view.RefreshData();
                // The message is built only after the view has refreshed, so any failure before
                // this point reports an error instead of success.
                msg = "Your farm was " + ActDeAct + " successfully";                
            }
            catch (LicenseException ex)
            {
                //Display the license exception
                if ((ex.LicenseExType == LicenseException.LicenseExInfo.SaveDate) ||
                    (ex.LicenseExType == LicenseException.LicenseExInfo.Synchronize) ||
                    (ex.LicenseExType == LicenseException.LicenseExInfo.ExceededUserCount))
                {
                    // License exceptions of other types leave msg empty, so ShowMessage is still
                    // called, but with an empty string.
                    msg = ex.Message;
                }
            }
            catch (Exception ex)
            {
                msg = "Not able to change the Farm status. Please review xcAdmin.log for more information.";
                string errMsg = String.Format("Problem at moment to change the Farm status. '{0}' - '{1}'", ex.Message, ex.StackTrace);
                LoggingUtil.WriteTrace(TraceLevel.Error, errMsg, LicenseHelper.LicenseSwitch);
            }
            view.ShowMessage(msg);
        }
    }
}
