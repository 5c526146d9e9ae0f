using System;
using System.Windows.Forms;

using Slps.Licensing.API;
using Slps.Licensing.API.LicenseStorage;
using Slps.Licensing.API.Activation;  // For activation dialog
using Slps.Licensing.Core;            // For identification policy name
using Slps.Licensing.Utilities;
using Slps.Licensing.SPD;
using Belvovan.CPCommon;
using Microsoft.Licensing;              // Provides UsageMonitor
using System.Diagnostics;

namespace xcActivation
{
    public class LicenseServices
    {
        const string _permutationID = "1a6d8";      // SPP permutation ID
        const string _productName = "Belvovan ControlPoint";           // Product name for Activation and Retail policies
        const string _productVersion = "ALL";      // Product version for Activation and Retail policies

        /// <summary>
        /// Opened lazily on first use and kept for the life of the process; this is not
        /// thread-safe.
        /// </summary>
        private static SLMRuntime _SLM;
        public static SLMRuntime SLM
        {
            get
            {
                if (_SLM == null)
                {
                    _SLM = new SLMRuntime(_permutationID);
                    _SLM.OpenSession(_productName, _productVersion);
                }
                return _SLM;
            }
        }

        /// <summary>
        /// Returns the last valid (Active)
        /// license found on the machine for the specified productName and productVersion.
        /// </summary>
        public static ILicense GetValidLicense()
        {
            return GetValidLicense(_productVersion, false);
        }

        public static bool VerifySLPSInstalled()
        {
            try
            {
                using (Installer slpsInstaller = new Installer())
                {
                    slpsInstaller.VerifyInstalled();
                }
                return true;
            }
            catch (StorageInaccessibleException)
            {
                return false;
            }
        }

        public static void runSlpsRuntimeConfiguration()
        {
            // Fixes a missing SLP runtime by running its configuration tool and waiting for it to
            // exit.
            ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("Slps.Runtime.Configuration.exe", "/Install");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process slpConfigExe = new Process() { StartInfo = psi };
            slpConfigExe.Start();
            slpConfigExe.WaitForExit();
            // The extra pause gives the runtime time to finish setting up after the tool exits.
            System.Threading.Thread.Sleep(2500);
        }

        /// <summary>
        /// Returns the last valid (Active) or 
        /// (non-expired if nonExpired=true) 
        /// license found on the machine for the specified productName and productVersion.
        /// </summary>
        public static ILicense GetValidLicense(string productVersion, bool nonExpired)
        {
            try
            {
                if (!VerifySLPSInstalled())
                    runSlpsRuntimeConfiguration();
                // Get all non-expired licenses for the specified product
                ILicenseCollection lics = SLM.Licenses.GetLicenses(_productName, productVersion, true);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Licenses are here", LoggingUtil.GeneralTraceSwitch);
                foreach (ILicense lic in lics)
                {
                    var key = lic.ActivationKey;
                    DateTime expire = lic.Limitations.ExpireDate;

                    DateTime now = DateTime.Now;
                    // With nonExpired false, expire is set to now so the date test always passes
                    // and only the Active state matters.
                    if (!nonExpired)
                        expire = now;

                    if ((lic.Limitations.IsUnlimited(expire) || (expire >= now)) && lic.State == LicenseState.Active)
                    {
                        return lic;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors show a message box and then return null, so this blocks when run without
                // a UI.
                MessageBox.Show(ex.Message);
            }

            return null;
        }



        /// <summary>
        /// Returns the count of valid (Active)
        /// licenses found on the machine for the specified productName
        /// and productVersion.
        /// </summary>
        public static int ValidLicenseCount
        {
            get
            {
                int count = 0;
                try
                {
                    // Get all non-expired licenses for the specified product
                    ILicenseCollection lics = SLM.Licenses.GetLicenses(_productName, _productVersion, true);
                    foreach (ILicense lic in lics)
                    {
                        if (lic.State == LicenseState.Active)
                            ++count;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                return count;
            }
        }


        public static string LicenseType
        {
            get
            {
                // Checked first, so with two or more active licenses the package name is never
                // reported.
                if (ValidLicenseCount > 1)
                    return "Multiple Licenses";

                ILicense lic = GetValidLicense();
                if (lic != null)
                {
                    return lic.PackageName.ToString() + " " + lic.LicenseLevel.ToString();
                }

                return "Not Licensed";
            }
        }

        public static string TimeLeft
        {
            get
            {
                ILicense lic = GetValidLicense();
                if (lic != null)
                {
                    DateTime Expires = lic.Limitations.ExpireDate;
                    DateTime Now = DateTime.Now;
                    if (lic.Limitations.IsUnlimited(Expires))
                        return "Unlimited";
                    else if (Expires > Now)
                    {
                        // Whole days are truncated; 1.9 days left shows "1 days".
                        return (Expires - Now).Days.ToString() + " days";
                    }
                    else
                        return "0 days";
                }
                // Null means no valid license; an expired one shows "0 days".
                return null;
            }
        }

        public static void RenewLicense(IWin32Window parentWindow)
        {
            try
            {

                using (IActivationWizard wiz = SLM.Activation.CreateActivationDialog(_productName, _productVersion))
                {
                    ILicense lic = GetValidLicense();
                    wiz.SelectedOperation = ActivationWizardOperation.ConnectManualMeans;
                    if (lic != null)
                    {
                        // This ensures that the default View/Edit/Retrieve uses
                        // the license key of the License Manager being displayed, which is
                        // found on the About Dialog.
                        wiz.LicenseKey = lic.ActivationKey;
                    }

                    // The wizard opens on the select page with manual activation preselected.
                    wiz.NavigateToPage(ActivationWizardPage.SelectPage, true);

                    wiz.ShowDialog(parentWindow);

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
