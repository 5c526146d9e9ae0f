/*
 * Code-behind for a license management page: it shows license and farm details and lets an
 * administrator change the license key, either online or offline through a request/response
 * exchange. In OnInit a presenter (xcLicenseCtrl) is built with this page as its view. Page and
 * presenter are linked through the ILicenseView events LoadLicense, RefreshLicenseInfo and
 * Activate, and through the LicenseInfo and FarmInfo properties, which are held in ViewState so
 * they survive postbacks. Page_Load raises LoadLicense on the first request, and the Configure
 * methods later read both properties without null checks, so both must be set by then. Each
 * key-change handler checks the key's prefix, validates it through the LicenseManager singleton,
 * acts on it, and reports the result through JavaScript alerts registered with the ScriptManager.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Belvovan.Lib; // for xcPage
using cpPresenter.Presenter;
using cpPresenter.IView;
using cpLicensing.UtilityClasses;
using galsaRio.Logic;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Operations.Actions;
namespace velsaRa
{
    /// <summary>
    /// ASP.NET Controls are defined Here and Code Behind for this case.
    /// AND Anything Related as Sending Data Here will Be make Clear.
    /// Buttons Events, Others.
    /// </summary>   
    public partial class cpLicenseInfo : xcPage, ILicenseView, xcIView
    {
        /// <summary>
        /// Only assigned in OnInit, where the presenter receives this page as its view; the
        /// handlers below reach the licensing layer through LicenseManager.Instance rather than
        /// through this field.
        /// </summary>
        private cpPresenter.Presenter.xcLicenseCtrl licenseCtrl;
        /// <summary>
        /// Matches a string of one or more ASCII digits and nothing else. The key handlers apply it
        /// to the first three characters before calling Convert.ToInt32, so a prefix such as "7A3"
        /// is rejected here instead of throwing a FormatException.
        /// </summary>
        Regex isDigitOnlyRegex = new Regex(@"^[0-9]+$");

        #region ILicenseView Members

        /// <summary>
        /// Required by ILicenseView; calling it has no effect on this page.
        /// </summary>
        public void EnableFarmActivation(bool enabled)
        {
        }

        /// <summary>
        /// On the first request it fills both the license and farm labels and clears the message
        /// label. On a postback it refills only the license labels; the farm labels keep whatever
        /// the page state restored.
        /// </summary>
        public void RefreshData()
        {
            if (!this.IsPostBack)
            {
                InitUIControls();


                lblMessages.Text = "";
            }
            else
            {
                ConfigureLicenseInfo();
            }
        }

        /// <summary>
        /// Plain auto-property with no backing logic; nothing in this class reads or writes it.
        /// </summary>
        public string ResponseMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Writes straight into the message label; passing String.Empty, as the activation handlers
        /// do, clears it.
        /// </summary>
        public void ShowMessage(string message)
        {
            lblMessages.Text = message;
        }


        #endregion

        #region ILicenseView Events

        /// <summary>
        /// Of these events, this class raises LoadLicense, RefreshLicenseInfo and Activate; each
        /// has its own raising method or handler below.
        /// </summary>
        public event EventHandler LoadLicense;
        public event EventHandler Activate;
        public event EventHandler RefreshLicenseInfo;
        public event EventHandler ActiveLicenseKeyinfo;
        public event EventHandler btnSaveActivationDataToClipboard;
        /// <summary>
        /// Forwards the clicked control and its arguments unchanged; the null check skips the call
        /// when nothing has subscribed.
        /// </summary>
        protected void RefreshLicenseInfoClickEvt(object obj, EventArgs evt)
        {
            if (RefreshLicenseInfo != null) RefreshLicenseInfo(obj, evt);
        }

        /// <summary>
        /// Raised with the page itself as sender, not a control, and only from Page_Load on the
        /// first request.
        /// </summary>
        private void OnLoadLicense(EventArgs evt)
        {
            if (LoadLicense != null) LoadLicense(this, evt);
        }



        #endregion

        #region ILicenseView Properties

        /// <summary>
        /// Stored under the ViewState key "LicenseInfo", so the object travels with every postback
        /// and must be serializable for ViewState. The getter returns null when nothing was stored,
        /// and the cast throws if an object of another type sits under that key.
        /// </summary>
        public CPLicensingCommon.ILicenseInfo LicenseInfo
        {
            get
            {
                if (ViewState["LicenseInfo"] == null) return null;
                return (CPLicensingCommon.ILicenseInfo)ViewState["LicenseInfo"];
            }
            set
            {
                ViewState["LicenseInfo"] = value;
            }
        }

        /// <summary>
        /// Same ViewState pattern as LicenseInfo, under the key "FarmInfo"; ConfigureFarmInfo and
        /// ConfigureLicenseInfo both dereference it.
        /// </summary>
        public cpLicensing.UtilityClasses.LicenseFarmInfo FarmInfo
        {
            get
            {
                if (ViewState["FarmInfo"] == null) return null;
                return (cpLicensing.UtilityClasses.LicenseFarmInfo)ViewState["FarmInfo"];
            }
            set
            {
                ViewState["FarmInfo"] = value;
            }
        }

        /// <summary>
        /// Read-only and derived: false when no farm info is stored, otherwise the stored object's
        /// IsActive flag. It reads the same ViewState key as FarmInfo.
        /// </summary>
        public bool IsFarmActive
        {
            get
            {
                return ViewState["FarmInfo"] == null ? false : ((cpLicensing.UtilityClasses.LicenseFarmInfo)ViewState["FarmInfo"]).IsActive;
            }

        }


        #endregion

        #region Events


        /// <summary>
        /// Runs after OnInit, so the presenter already exists when LoadLicense is raised here.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers the tab link for a full postback, so clicking it reloads the whole page
            // instead of doing a partial async update.
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(lnkTab1);
            if (!IsPostBack)
            {
                // Must come before the LastSync check below, because that check reads LicenseInfo,
                // which is null until it has been set.
                OnLoadLicense(EventArgs.Empty);
                SetDefaultView();
                // A LastSync equal to DateTime.MinValue, the default DateTime, is treated as never
                // synchronized, so a refresh is requested straight away. Example: a freshly
                // created license info whose LastSync was never assigned triggers the refresh.
                if (LicenseInfo != null && LicenseInfo.LastSync == DateTime.MinValue)
                {
                    RefreshLicenseInfo(sender, e);
                }
                // The loading panel is set up only on the first request, centred and with skin
                // transparency.
                this.RadAjaxLoadingPanel1.EnableSkinTransparency = true;
                this.RadAjaxLoadingPanel1.BackgroundPosition = Telerik.Web.UI.AjaxLoadingPanelBackgroundPosition.Center;
                
            }
        }

      
        
        /// <summary>
        /// Init runs before Load in the page lifecycle, so creating the presenter here makes it
        /// available to Page_Load. base.OnInit is called first so the standard initialisation runs
        /// before it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            licenseCtrl = new xcLicenseCtrl(this);
        }

        /// <summary>
        /// Fills the license section first, then the farm section; both read FarmInfo, so it must
        /// already be set.
        /// </summary>
        private void InitUIControls()
        {
            ConfigureLicenseInfo();
            ConfigureFarmInfo();
        }

        /// <summary>
        /// FarmInfo must be non-null here. Example: CountUsers 25 shows "25" followed by the
        /// localized users suffix.
        /// </summary>
        private void ConfigureFarmInfo()
        {
            lblLicUsedUsersLocal.Text = FarmInfo.CountUsers + velsaRaResources.UsersS;
            // Produces the farm name followed by its GUID in italics inside brackets, so the label
            // text carries inline HTML markup.
            lblFarmNameVal.Text = FarmInfo.FarmName + "<i> (" + FarmInfo.FarmGuid + ") </i>";
            lblUpdatedDateVal.Text = FarmInfo.CountUsersDate.ToShortDateString();
            // Always set to the localized Active text, whatever IsActive holds.
            lblValFarmStatus.Text = velsaRaResources.Active;
            lblValLastUserCount.Text = FarmInfo.LastUserCount.ToString();
            lblValUserCountChanged.Text = FarmInfo.UserCountChanged.ToString();
            lblValUpdatedToLicensingServer.Text = FarmInfo.UpdatedToLicensingServer.ToString();
            lblValLastSyncedFarmUserCountInfo.Text = FarmInfo.LastSyncedFarmUserCountInfo.ToString();
            // The four extra rows share the one setting "ShowExtraFieldsOfFarmUserCount", which is
            // looked up once per row; all four are shown or hidden together.
            trLastUserCount.Visible = galsaRio.Logic.SNames.IsTrue("ShowExtraFieldsOfFarmUserCount");
            trUserCountChanged.Visible = galsaRio.Logic.SNames.IsTrue("ShowExtraFieldsOfFarmUserCount");
            trUpdatedToLicensing.Visible = galsaRio.Logic.SNames.IsTrue("ShowExtraFieldsOfFarmUserCount");
            trLastSyncedFarmUserCountInfo.Visible = galsaRio.Logic.SNames.IsTrue("ShowExtraFieldsOfFarmUserCount");

        }


        /// <summary>
        /// Runs on the first load and on every postback via RefreshData. Besides LicenseInfo it
        /// reads FarmInfo.CountUsers, so both properties must be set on the postback path too.
        /// </summary>
        private void ConfigureLicenseInfo()
        {

            lblValCompanyName.Text = LicenseInfo.CustomerName;
            // Known type strings are mapped to localized text. Any other string is shown as it
            // stands, so a type added to the licensing layer still appears, just untranslated.
            switch (LicenseInfo.TypeAsString)
            {
                case "Perpetual":
                    lblValLicType.Text = velsaRaResources.LicType_Perpetual;
                    break;
                case "Trial":
                    lblValLicType.Text = velsaRaResources.LicType_Trial;
                    break;
                case "Term":
                    lblValLicType.Text = velsaRaResources.LicType_Term;
                    break;
                default:
                    lblValLicType.Text = LicenseInfo.TypeAsString;
                    break;
            }
            // Same mapping pattern for the status: Valid, Expired and Disabled are localized, and
            // any other value is displayed unchanged.
            switch (LicenseInfo.StatusAsString)
            {
                case "Valid":
                    lblValLicStatus.Text = velsaRaResources.LicStatus_Valid;
                    break;
                case "Expired":
                    lblValLicStatus.Text = velsaRaResources.LicStatus_Expired;
                    break;
                case "Disabled":
                    lblValLicStatus.Text = velsaRaResources.LicStatus_Disabled;
                    break;
                default:
                    lblValLicStatus.Text = LicenseInfo.StatusAsString;
                    break;
            }
            // Lists only the enabled, recognised features, separated by ", ".
            lblValFeaturesLic.Text = GetFeatures(LicenseInfo.SupportedFeatures, ", ");
            lblValExpirationDate.Text = LicenseInfo.ExpirationDate.ToShortDateString();
            // Despite the label's name, this shows the maintenance expiration date.
            lblValRemainingReactDays.Text = LicenseInfo.MaintenanceExpiration.ToShortDateString();
            lblLicenseKey.Text = LicenseInfo.LicenseKey.ToString();
            // Both -1 and Int32.MaxValue are treated as "no limit". Example: LimitedFarms 5
            // displays "5", while -1 displays the localized UNLIMITED text.
            if (LicenseInfo.LimitedFarms.Equals(-1) || LicenseInfo.LimitedFarms == Int32.MaxValue)
            {
                lblLicenseFarmCount.Text = velsaRaResources.UNLIMITED;
            }
            else
            {
                lblLicenseFarmCount.Text = LicenseInfo.LimitedFarms.ToString();
            }
            lblUsedFarmCount.Text = LicenseInfo.UsedFarms.ToString();
            // Same two "no limit" values as for farms, applied to the user limit.
            if (LicenseInfo.LimitedUsers.Equals(-1d) || LicenseInfo.LimitedUsers == Int32.MaxValue)
            {

                lblLicenseUserCount.Text = velsaRaResources.UNLIMITED;
            }
            else
            {
                lblLicenseUserCount.Text = LicenseInfo.LimitedUsers.ToString();
            }
            lblLastSyncDate.Text = LicenseInfo.LastSync.ToShortDateString() ;
            // Both labels start as "<count><Active text>". The two blocks below append " /
            // <limit>" only when the limit is finite. Example: CountUsers 40 and LimitedUsers 100
            // give "40" + Active + " / 100" + Farm_users, while an unlimited license leaves "40" +
            // Active.
            lblLicLimitedUsers.Text = FarmInfo.CountUsers + velsaRaResources.Active;
            lblLimitedFarms.Text = LicenseInfo.UsedFarms + velsaRaResources.Active;
            if (LicenseInfo.LimitedUsers != -1.0 && LicenseInfo.LimitedUsers != Int32.MaxValue)
            {
                // Set only when the user limit is finite; otherwise the label keeps whatever text
                // it already had.
                lblLicenseInfo.Text = velsaRaResources.TotalActive;
                lblLicLimitedUsers.Text += " / " + LicenseInfo.LimitedUsers + velsaRaResources.Farm_users;
            }
            if (LicenseInfo.LimitedFarms != -1 && LicenseInfo.LimitedFarms != Int32.MaxValue)
            {
                lblLimitedFarms.Text += " / " + LicenseInfo.LimitedFarms + velsaRaResources.Farms;
            }

            
         }

        /// <summary>
        /// Opens the change-key dialog: it switches to view index 1 and sets display:block inline
        /// on the modal. Online mode is the default each time it opens, and the key box is emptied.
        /// </summary>
        protected void lnkTab1_Click(object sender, EventArgs e)
        {
            //Assigning active view to Change License Key
            MultiViewLicenseManagement.ActiveViewIndex = 1;
            changeLicenseModal.Style.Add(HtmlTextWriterStyle.Display, "block");
            btnOnlineActiavtion.Visible = true;
            RdoBtnActiveOnline.Checked = true;
            //Initially make the textbox empty
            txtLicenseKey.Text = "";
            
        }
        /// <summary>
        /// Reverses what lnkTab1_Click and the offline toggle set up: both containers are hidden,
        /// the offline choice and pasted response are cleared, and view 0 is shown again. The
        /// online radio is not touched here because lnkTab1_Click re-checks it each time the dialog
        /// opens.
        /// </summary>
        public void closeLicenseChangeModal(object sender, EventArgs e)
        {
            //Display false | Clearing all the properties if any
            changeLicenseModal.Style.Add(HtmlTextWriterStyle.Display, "none");
            // The offline section starts hidden so the next opening begins in online mode.
            spnOfflineContainsID.Style.Add(HtmlTextWriterStyle.Display, "none");
            RdoBtnActiveOffline.Checked = false;
            txtResponse.Text = "";

            //Move back to Main View
            SetDefaultView();
        }

        /// <summary>
        /// Offline mode: the offline section is shown and the online activation button is hidden;
        /// OnLineClicked does the reverse.
        /// </summary>
        public void OffLineClicked(object sender, EventArgs e)
        {
            spnOfflineContainsID.Style.Add(HtmlTextWriterStyle.Display, "block");
            btnOnlineActiavtion.Visible = false;
        }
        /// <summary>
        /// Puts back the online state that lnkTab1_Click sets.
        /// </summary>
        public void OnLineClicked(object sender, EventArgs e)
        {
            spnOfflineContainsID.Style.Add(HtmlTextWriterStyle.Display, "none");
            btnOnlineActiavtion.Visible = true;
        }

        /// <summary>
        /// A feature is included only when its value is "true" in any letter case. A key with no
        /// case below leaves currentFeature empty and is dropped. Order follows the dictionary's
        /// enumeration. Example: {"CPAudit":"True", "Migration":"false", "Other":"true"} yields
        /// just the localized Audit text. An empty dictionary yields an empty string.
        /// </summary>
        private string GetFeatures(Dictionary<string, string> supportedFeatures, string separator)
        {

            List<string> features = new List<string>();
            foreach (KeyValuePair<string, string> feature in supportedFeatures)
            {
                // ToLower makes "True", "TRUE" and "true" all count as enabled.
                if (feature.Value.ToLower().Equals("true"))
                {
                    string currentFeature = "";
                    switch (feature.Key)
                    {
                        case "AuditOnly":
                            currentFeature = velsaRaResources.AuditOnly;
                            break;
                        case "CPMove":
                            currentFeature = velsaRaResources.CopyMove;
                            break;
                        case "CPAudit":
                            currentFeature = velsaRaResources.Audit;
                            break;
                        case "CPAlerts":
                            currentFeature = velsaRaResources.Alerts;
                            break;
                        case "Policies":
                            currentFeature = velsaRaResources.Policies;
                            break;
                        case "Metadata":
                            currentFeature = velsaRaResources.MetaData;
                            break;
                        case "ChangeManager":
                            currentFeature = velsaRaResources.ChangeManager;
                            break;
                        case "CMReports":
                            currentFeature = velsaRaResources.CMReports;
                            break;
                        case "Migration":
                            currentFeature = velsaRaResources.Migration;
                            break;
                        case "Provisioning":
                            currentFeature = velsaRaResources.Provisioning;
                            break;
                        case "PII":
                            currentFeature = velsaRaResources.SensitiveContentManager;
                            break;
                    }
                    if (!string.IsNullOrEmpty(currentFeature))
                    {
                        features.Add(currentFeature);
                    }
                }
            }
            // string.Join over an empty array returns an empty string, so a license with no
            // enabled features shows a blank label.
            string[] f = features.ToArray();
            return (string.Join(separator, f));

        }
        /// <summary>
        /// Forwards the click to the Activate subscribers with the original sender and arguments.
        /// </summary>
        protected void ActivateFarmClickEvt(object obj, EventArgs evt)
        {
            if (Activate != null) Activate(obj, evt);
        }

        /// <summary>
        /// Online key change. Gate checks run in order: key present, online mode chosen, length at
        /// least 3, three-digit prefix, prefix value, then product validation. Only when all of
        /// them pass does it activate, sync the farm user count and refresh.
        /// </summary>
        protected void ActiveLicenseKeyinfoEvt(object obj, EventArgs evt)
        {
            
            // A fresh list for this request; the success text is added to it once activation
            // completes.
            AlertMsgs = new List<string>();
            string licenseKey = txtLicenseKey.Text.Trim();

            //Checking License Key and Activating the License Key - Online
            if (!string.IsNullOrEmpty(licenseKey) && RdoBtnActiveOnline.Checked && licenseKey.Length >= 3)
            {
                // The length check at least 3 makes Substring(0, 3) safe, and the digit test makes
                // the conversion safe. The prefix must then equal 723 as a number. Example:
                // "723-XYZ" passes, "724-XYZ" fails the value test, and "72A-XYZ" fails the digit
                // test.
                if (isDigitOnlyRegex.IsMatch(licenseKey.Substring(0, 3)))
                {
                    if (Convert.ToInt32(licenseKey.Substring(0, 3)).Equals(723))
                    {
                        // The licensing singleton performs both the product check and the
                        // activation.
                        ILicenseManager licenseManager = LicenseManager.Instance;
                        bool isValidLicense = licenseManager.ValidateLicenseAgainstProduct(licenseKey);
                        if (isValidLicense == true)
                        {
                            // Failures from the online activation are caught by exact message
                            // text. Only the two messages below produce an alert; any other
                            // exception raises no alert here.
                            try
                            {
                                //Activating the License Key
                                
                                licenseManager.ActivateLicenseOnline(licenseKey);
                                    
                            }
                            catch (Exception liceChangeExp)
                            {
                                if (liceChangeExp.Message.Equals("Your license is disabled."))
                                {
                                    // Every alert in this handler uses the same type and key,
                                    // "LicenseOnlineScript". The ScriptManager keeps only the
                                    // first startup script registered under a given type and key
                                    // in a request, so an error alert here takes the place of the
                                    // later success alert.
                                    ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0}", velsaRaResources.TheKeyEnteredIsDisabled) + "');", true);
                                }
                                if (liceChangeExp.Message.Equals("License key not found in the license database."))
                                {
                                    ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0}", velsaRaResources.TheKeyEnteredExpired) + "');", true);
                                }
                            }
                            //After Online License mofification please need to update new count with licensing server
                            try
                            {
                                // After activation the farm's user count is re-read. If it
                                // changed, the new count goes to the licensing server and the
                                // updated info is stamped back into the farm record. Any error in
                                // this block is only logged, so the refresh and dialog reset below
                                // still run.
                                Guid farmGuid = SPAccess.GetCPFarmId();
                                FarmUserCountInfo info = new FarmUserCountInfo();
                                info = licenseManager.GetFarmUserCountInfo(farmGuid);
                                if (info.UserCountChanged)
                                {
                                    licenseManager.SyncFarmUserCountInfo(info.UserCount);

                                    // These fields record that the current count was pushed, and
                                    // when, before the info is serialized.
                                    info.FarmGuid = farmGuid;
                                    info.LastUserCount = info.UserCount;
                                    info.UpdatedToLicensingServer = true;
                                    info.LastUpdatedFarmUserCountInfoToLicensingServer = DateTime.Now;

                                    // The info object is serialized to bytes by LicenseHelper and
                                    // stored against the farm GUID.
                                    licenseManager.UpdateStampInXcFarm(farmGuid, LicenseHelper.ObjectToByteArray(info));
                                }
                            }
                            catch (Exception exp)
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Error, exp.Message.ToString(), LicenseHelper.LicenseSwitch);
                            }
                            // Asks subscribers to reload the license data, then closes the dialog
                            // and clears the offline choice.
                            RefreshLicenseInfo(obj, evt);
                            changeLicenseModal.Style.Add(HtmlTextWriterStyle.Display, "none");
                            spnOfflineContainsID.Style.Add(HtmlTextWriterStyle.Display, "none");
                            RdoBtnActiveOffline.Checked = false;
                            AlertMsgs.Add(velsaRaResources.LicenseKeyHasBeenChangedSuccessfully);
                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0}", velsaRaResources.LicenseKeyHasBeenChangedSuccessfully) + "');", true);
                            // Returns to the main info view and clears any earlier message.
                            SetDefaultView();
                            ShowMessage(String.Empty);
                        }
                        else
                        {
                            // The key passed the prefix checks but was rejected by the product
                            // validation.
                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0} {1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                        }
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0} {1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                    }
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0} {1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                }

            }
            else
            {
                // Reached when the key is empty, shorter than 3 characters, or the online option
                // is not selected.
                ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0} {1}", velsaRaResources.PleaseEnterValidLicenseKeyFirst, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
            }
        }

        /// <summary>
        /// Offline step one: it runs the same key checks as the online handler but requires the
        /// offline option. It then builds the activation request text and passes it to the
        /// client-side copyToClipboard function. Any failure while building the request shows the
        /// clipboard-problem alert.
        /// </summary>
        protected void btnSaveActivationDataToClipboardEvt(object obj, EventArgs evt)
        {
            //Getting License Key from the text box
            string licenseKey = txtLicenseKey.Text.Trim();
            //Checking License Key and Activating the License Key - Offline
            if (!string.IsNullOrEmpty(licenseKey) && RdoBtnActiveOffline.Checked && licenseKey.Length >= 3)
            {
                // Same prefix rule as the online handler: three leading digits whose value is 723.
                if (isDigitOnlyRegex.IsMatch(licenseKey.Substring(0, 3)))
                {
                    if (Convert.ToInt32(licenseKey.Substring(0, 3)).Equals(723))
                    {
                        ILicenseManager licenseManager = LicenseManager.Instance;
                        bool isValidLicense = licenseManager.ValidateLicenseAgainstProduct(licenseKey);
                        if (isValidLicense == true)
                        {
                            try
                            {
                                // The request text comes from a static member of LicenseManager,
                                // not from the singleton instance.
                                string activationRequestData = LicenseManager.GetOfflineActivationRequestData(licenseKey);

                                // The script is registered under a different key from the alerts
                                // in this handler, which use "LicenseOffScript".
                                ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "copyToClipboard('" + activationRequestData + "');", true);

                            }
                            catch (Exception)
                            {
                                ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}", velsaRaResources.ThereWasSomeProblemCopyingTheDataToTheClipboardPleaseTryAgain) + "');", true);
                            }
                        }
                        else
                        {
                            // Offline alerts join the two messages with "{0}{1}", with no space
                            // between them, unlike the online handler's "{0} {1}".
                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                            return;
                        }
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                        return;
                    }
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                    return;
                }

            }
            else
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.PleaseEnterValidLicenseKeyFirst, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                return;
            }
        }

        /// <summary>
        /// Offline alternative to the clipboard: after the same key checks, the request text is
        /// sent to the browser as a download named ActivationRequestData.txt rather than rendered
        /// into the page.
        /// </summary>
        protected void btnSaveActivationDataToFileEvt(object obj, EventArgs evt)
        {
            string licenseKey = txtLicenseKey.Text.Trim();
            if (!string.IsNullOrEmpty(licenseKey) && RdoBtnActiveOffline.Checked && licenseKey.Length >= 3)
            {
                if (isDigitOnlyRegex.IsMatch(licenseKey.Substring(0, 3)))
                {
                    if (Convert.ToInt32(licenseKey.Substring(0, 3)).Equals(723))
                    {
                        ILicenseManager licenseManager = LicenseManager.Instance;
                        bool isValidLicense = licenseManager.ValidateLicenseAgainstProduct(licenseKey);
                        if (isValidLicense == true)
                        {
                            try
                            {
                                // The dialog and offline section are set to stay visible before
                                // the response is taken over for the download.
                                changeLicenseModal.Style.Add(HtmlTextWriterStyle.Display, "block");
                                spnOfflineContainsID.Style.Add(HtmlTextWriterStyle.Display, "block");
                                string activationRequestData = LicenseManager.GetOfflineActivationRequestData(licenseKey);
                                string strFileName = "ActivationRequestData.txt";
                                // This local variable takes the response from the current HTTP
                                // context and hides the page's own Response property inside this
                                // block.
                                HttpResponse Response = HttpContext.Current.Response;
                                // Clear discards anything already buffered, so the downloaded file
                                // contains only the request text.
                                Response.Clear();
                                // The octet-stream type and attachment disposition make the
                                // browser save the text as a file instead of showing it.
                                Response.AppendHeader("Content-Type", "APPLICATION/OCTET-STREAM");
                                Response.AppendHeader("Content-disposition", "attachment; filename=" + strFileName);
                                Response.Write(activationRequestData);
                                Response.Flush();
                                // Once flushed, SuppressContent stops the page's rendered HTML
                                // from being appended to the downloaded file.
                                Response.SuppressContent = true;
                                // Ends the request pipeline without the ThreadAbortException that
                                // Response.End would raise.
                                HttpContext.Current.ApplicationInstance.CompleteRequest();
                            }
                            catch (Exception)
                            {
                                // A failure while building or writing the request shows the
                                // invalid-key alert, not a file error.
                                ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                            }
                        }
                        else
                        {
                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                            return;
                        }
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                        return;
                    }
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                    return;
                }

            }
            else
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.PleaseEnterValidLicenseKeyFirst, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                return;
            }
        }
        /// <summary>
        /// Offline step two: applies the activation response, either from an uploaded file or from
        /// text pasted into the response box. When both are given, the file is applied first; if
        /// that succeeds, the pasted text is then applied as well. A failed file activation returns
        /// before the text is used.
        /// </summary>
        protected void btnOfflineActivateDataEvt(object obj, EventArgs evt)
        {

            string licenseKey = txtLicenseKey.Text.Trim();
            if (!string.IsNullOrEmpty(licenseKey) && RdoBtnActiveOffline.Checked && licenseKey.Length >= 3)
            {
                if (isDigitOnlyRegex.IsMatch(licenseKey.Substring(0, 3)))
                {
                    if (Convert.ToInt32(licenseKey.Substring(0, 3)).Equals(723))
                    {
                        ILicenseManager licenseManager = LicenseManager.Instance;
                        bool isValidLicense = licenseManager.ValidateLicenseAgainstProduct(licenseKey);

                        if (isValidLicense == true)
                        {

                            // At least one response source is required; otherwise the alert at the
                            // end of this block asks for one.
                            if (_fileUpload.HasFile || !string.IsNullOrEmpty(txtResponse.Text))
                            {
                                if (_fileUpload.HasFile)
                                {
                                    try
                                    {
                                        string fileName = _fileUpload.PostedFile.FileName;

                                        // The upload's content stream is handed directly to the
                                        // licensing layer.
                                        licenseManager.ActivateOffline(_fileUpload.FileContent);

                                        // On success the license data is reloaded, the dialog is
                                        // closed and the main view is restored, the same steps the
                                        // online handler takes.
                                        RefreshLicenseInfo(obj, evt);
                                        changeLicenseModal.Style.Add(HtmlTextWriterStyle.Display, "none");
                                        spnOfflineContainsID.Style.Add(HtmlTextWriterStyle.Display, "none");
                                        RdoBtnActiveOffline.Checked = false;
                                        ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0}", velsaRaResources.LicenseKeyHasBeenChangedSuccessfully) + "');", true);
                                        SetDefaultView();
                                        ShowMessage(String.Empty);
                                    }
                                    catch (Exception exp)
                                    {
                                        // The error is logged, then mapped by the inner
                                        // exception's exact message. "Expired" and "disabled" get
                                        // their own alerts; anything else is reported as an
                                        // invalid response file. Each branch returns, so the
                                        // pasted-text path is not tried after a file failure.
                                        LoggingUtil.WriteTrace(TraceLevel.Error, exp.Message.ToString(), LicenseHelper.LicenseSwitch);
                                        if (exp.InnerException != null && exp.InnerException.Message.Equals("Your license is expired."))
                                        {
                                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}", velsaRaResources.TheKeyEnteredExpired) + "');", true);
                                            return;
                                        }

                                        if (exp.InnerException != null && exp.InnerException.Message.Equals("Your license is disabled."))
                                        {
                                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}", velsaRaResources.TheKeyEnteredIsDisabled) + "');", true);
                                            return;
                                        }
                                        ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0}", velsaRaResources.LicenseActivationResponseFileIsInvalidPleaseTryAgain) + "');", true);
                                        return;
                                    }
                                }
                                if (!string.IsNullOrEmpty(txtResponse.Text))
                                {
                                    // The pasted response is passed through exactly as typed; it
                                    // is not trimmed, unlike the key.
                                    string responseText = txtResponse.Text;
                                    try
                                    {
                                        licenseManager.ActivateLicenseOffline(responseText);
                                        RefreshLicenseInfo(obj, evt);
                                        changeLicenseModal.Style.Add(HtmlTextWriterStyle.Display, "none");
                                        spnOfflineContainsID.Style.Add(HtmlTextWriterStyle.Display, "none");
                                        RdoBtnActiveOffline.Checked = false;
                                        ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0}", velsaRaResources.LicenseKeyHasBeenChangedSuccessfully) + "');", true);
                                        SetDefaultView();
                                        ShowMessage(String.Empty);
                                    }
                                    catch (Exception exp)
                                    {
                                        // Only the "disabled" and "expired" inner messages produce
                                        // an alert; any other failure is only logged.
                                        LoggingUtil.WriteTrace(TraceLevel.Error, exp.Message.ToString(), LicenseHelper.LicenseSwitch);
                                        if (exp.InnerException != null && exp.InnerException.Message.Equals("Your license is disabled."))
                                        {
                                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}", velsaRaResources.TheKeyEnteredIsDisabled) + "');", true);

                                        }
                                        if (exp.InnerException != null && exp.InnerException.Message.Equals("Your license is expired."))
                                        {
                                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}", velsaRaResources.TheKeyEnteredExpired) + "');", true);
                                        }
                                    }

                                }
                            }
                            else
                            {
                                // Neither a file nor pasted text was supplied.
                                ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}", velsaRaResources.PleaseSelectALicenseActivationResponseFileOrPasteActivationResponseIntoTextbox) + "');", true);
                                return;
                            }
                        }
                        else
                        {
                            ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                            return;
                        }


                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                        return;
                    }
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOffScript", "alert('" + string.Format("{0}{1}", velsaRaResources.TheKeyEnteredIsInvalid, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                    return;
                }
            }
            else
            {
                // This final alert is registered under "LicenseOnlineScript", while the other
                // alerts in this handler use "LicenseOffScript".
                ScriptManager.RegisterStartupScript(this, GetType(), "LicenseOnlineScript", "alert('" + string.Format("{0}{1}", velsaRaResources.PleaseEnterValidLicenseKeyFirst, velsaRaResources.PleaseEnsureYouHaveEnteredTheKeyCorrectlyAndTryAgain) + "');", true);
                return;
            }
        }

        /// <summary>
        /// View 0 is the main information view; lnkTab1_Click switches to view 1 for the key
        /// change.
        /// </summary>
        private void SetDefaultView()
        {
            MultiViewLicenseManagement.ActiveViewIndex = 0;
        }

        #endregion


    }
}
