/*
 * Wraps a licensing runtime session for one product name and version. SLM opens that session once,
 * on first use. GetValidLicense first makes sure the runtime is installed, running its
 * configuration tool if needed, and then returns the first acceptable license. The count, type and
 * time-left properties build display text from that lookup. RenewLicense opens the activation
 * wizard, prefilled with the current license key. Most errors are shown in a message box and then
 * swallowed, so callers see null, zero or no effect.
 */
using Microsoft.Licensing;
using System;
using System.Configuration;
using System.Windows.Forms;
using System.Diagnostics;
using Belvovan.CPCommon;
using System.Threading;

namespace xcActivation
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find this class; it passes the same permutation ID
    /// as _permutationID.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class Installer : Slps.Licensing.Installation.PermutationInstallerBase
    {
        public Installer() : base("1a6d8") { }
    }

    public class LicenseServices
    {
        const string _permutationID = "1a6d8";
        const string _productName = "Belvovan ControlPoint";
        const string _productVersion = "ALL";
        static SLMRuntime _SLM;
        public static SLMRuntime SLM
        {
            get
            {
                // The session is created and opened on first access only; later reads reuse the
                // same instance.
                if (_SLM == null)
                {
                    _SLM = new SLMRuntime(_permutationID);
                    _SLM.OpenSession(_productName, _productVersion);
                }
                return _SLM;
            }
        }

        /// <summary>
        /// Uses version "ALL" and nonExpired false, so any license in the Valid state is accepted
        /// regardless of its expiry date.
        /// </summary>
        public static ILicense GetValidLicense()
        {
            return GetValidLicense(_productVersion, false);
        }

        /// <summary>
        /// A StorageInaccessibleException from VerifyInstalled means false; any other exception
        /// propagates to the caller.
        /// </summary>
        public static bool VerifySLPSInstalled()
        {
            try
            {
                using (Installer slps = new Installer())
                {
                    slps.VerifyInstalled();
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
            // Runs the configuration tool with /Install, without a shell or window, waits for it
            // to exit and does not check its exit code.
            ProcessStartInfo psi = new ProcessStartInfo("Slps.Runtime.Configuration.exe", "/Install");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process slpsRuntime = new Process() { StartInfo = psi };
            slpsRuntime.Start();
            slpsRuntime.WaitForExit();
            // Adds another 2.5 seconds before the license store is queried.
            Thread.Sleep(2500);
        }

        public static ILicense GetValidLicense(string productVersion, bool nonExpired)
        {
            try
            {
                if (!VerifySLPSInstalled())
                {
                    runSlpsRuntimeConfiguration();
                }

                ILicenseCollection licenses = SLM.Licenses.GetLicenses(_productName, productVersion, true);
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Licenses are here", LoggingUtil.GeneralTraceSwitch);
                foreach (ILicense lic in licenses)
                {
                    String activationKey = lic.ActivationKey;
                    DateTime expireDate = lic.Limitations.ExpireDate;
                    DateTime now = DateTime.Now;
                    // When nonExpired is false, the expiry date is replaced by now, so the date
                    // test always passes. For example, a license that expired yesterday is
                    // accepted here but skipped when nonExpired is true, unless IsUnlimited
                    // reports it as unlimited.
                    if (!nonExpired)
                        expireDate = now;
                    if (lic.Limitations.IsUnlimited(expireDate) || expireDate >= now)
                    {
                        if (lic.State == LicenseState.Valid)
                        {
                            return lic;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors, including a failed runtime setup, are shown to the user, and null is
                // returned.
                MessageBox.Show(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Counts licenses in the Valid state without checking dates, and queries the store again
        /// on every read. After an error it returns the count reached so far.
        /// </summary>
        public static int ValidLicenseCount
        {
            get
            {
                int validLicenseCount = 0;
                try
                {
                    ILicenseCollection licenses = SLM.Licenses.GetLicenses(_productName, _productVersion, true);
                    foreach (ILicense lic in licenses)
                    {
                        if (lic.State == LicenseState.Valid)
                        {
                            validLicenseCount++;
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                return validLicenseCount;
            }
        }

        public static string LicenseType
        {
            get
            {
                // With two or more valid licenses this returns early, without fetching a license.
                if (ValidLicenseCount > 1)
                    return "Multiple Licenses";
                ILicense validLicense = GetValidLicense();
                if (validLicense != null)
                    return validLicense.PackageName.ToString() + " " + validLicense.LicenseLevel.ToString();
                return "Not Licensed";
            }
        }

        public static string TimeLeft
        {
            get
            {
                ILicense validLicense = GetValidLicense();
                if (validLicense != null)
                {
                    DateTime expireDate = validLicense.Limitations.ExpireDate;
                    DateTime now = DateTime.Now;
                    // Unlimited is checked first, so the expiry date is only compared for limited
                    // licenses.
                    if (validLicense.Limitations.IsUnlimited(expireDate))
                    {
                        return "Unlimited";
                    }
                    else if (expireDate > now)
                    {
                        // Days is truncated, so 36 hours left shows as "1 days".
                        return (expireDate - now).Days.ToString() + " days";
                    }
                    // Reached when the expiry date is now or already past; this can happen because
                    // GetValidLicense() does not filter by date.
                    return "0 days";
                }
                // Null, not text, when no valid license exists.
                return null;
            }
        }

        ///<summary>
        ///This function displays the activation dialog to guide user through the license renewal process.
        ///</summary>
        public static void RenewLicense(IWin32Window parentWindow)
        {
            try
            {
                // The dialog is disposed by the using block after it closes.
                using (var activation = SLM.Activation.CreateActivationDialog(_productName, _productVersion))
                {
                    ILicense lic = GetValidLicense();
                    // The Install operation is preselected, and the key field is prefilled only
                    // when a valid license already exists.
                    activation.SelectedOperation = Microsoft.Licensing.ActivationWizardOperation.Install;
                    if (lic != null)
                    {
                        activation.LicenseKey = lic.ActivationKey;
                    }

                    // Opens the wizard directly on the activation key page, and it is then shown
                    // modally over parentWindow.
                    activation.NavigateToPage(Microsoft.Licensing.ActivationWizardPage.ActivationKey, true);

                    // Show the Dialog
                    activation.ShowDialog(parentWindow);

                }
            }
            catch (Exception e)
            {
                // Errors are only shown to the user, so the caller cannot tell whether the renewal
                // happened.
                MessageBox.Show(e.Message);
            }
        }
    }
}
