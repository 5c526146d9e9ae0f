/*
 * Decides whether a site or its administrators pass an operation's filters, building on
 * OperationBase. IncludeSite walks a site's features of one scope, resolves each title through
 * GetFeatureTitleDesc and compares it with lstSelectFeatures. The value of limitFeatures chooses
 * between include and exclude modes. IsAdministratorIncluded compares a semicolon-separated
 * administrator string with trv.lstAux. Two DataTable fields are released through the standard
 * Dispose pattern.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;


using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    public class SummaryOperationBase : OperationBase, IDisposable
    {
        /// <summary>
        /// IncludeSite compares these names with resolved feature titles, after trimming and
        /// ignoring case. In "deact" mode, the list's Count is the number of matches that excludes
        /// a site.
        /// </summary>
        internal List<string> lstSelectFeatures = new List<string>();
        internal bool bAuditOnlyOn;

        /// <summary>
        /// IncludeSite only tests this for the substring "deact", with a case-sensitive check, so
        /// it must not be null there.
        /// </summary>
        internal string limitFeatures = "";
        internal string selectFeatures = "";
        internal bool bShowActiveFeaturesOnly = false;
        internal bool bShowHiddenFeatures = false;
        internal DataTable dtFeatureDefs;
        internal DataTable dtWorkflows;

        #region IDisposable Members
        //Implement IDisposable
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The tables are disposed only on the disposing path, and derived classes can override
            // this to release more.
            if (disposing)
            {
                if (dtWorkflows != null) dtWorkflows.Dispose();
                if (dtFeatureDefs != null) dtFeatureDefs.Dispose();
            }
        }
        #endregion

        #region isSPIncluded
        /// <summary>
        /// Decides whether a site is included, based on its features of the given scope. Without
        /// "deact" in limitFeatures, the site is included as soon as one feature title equals a
        /// selected feature name (ignoring case). With "deact", it is excluded only when the
        /// matches reach the list size.
        /// Example: with 2 selected features and both found, the result is false; with only 1
        /// found, it is true.
        /// </summary>
        public bool IncludeSite(SPFeatureCollection features, SPFeatureScope scope)
        {
            // The flag is true when "deact" is absent, which is include mode: any match includes
            // the site. When "deact" is present the flag is false and matches are counted instead.
            bool featuresDeactivated = limitFeatures.Contains("deact") ? false : true;
            string sFeature = "";
            string sFeatureDesc = "";
            int featuresFound = 0;

            // An empty collection gives false in include mode, since nothing can match, and true
            // in "deact" mode.
            if (features.Count > 0)
            {

                foreach (SPFeature feature in features)
                {
                    // If reading one feature fails, the error is logged at Info level, that
                    // feature is skipped and the loop goes on.
                    try
                    {
                        if (feature.Definition != null && feature.Definition.Scope == scope)
                        {
                            GetFeatureTitleDesc(ref sFeature, ref sFeatureDesc, feature.Definition, trv.resourceCulture);
                            // The whole title is compared, ignoring case, with each selected
                            // feature name. An empty title never matches.
                            bool isSelected = !string.IsNullOrEmpty(sFeature) && lstSelectFeatures.Exists(f => f != null && string.Equals(f.Trim(), sFeature.Trim(), StringComparison.OrdinalIgnoreCase));
                            if (featuresDeactivated && isSelected)
                                return true;
                            else if (!featuresDeactivated && isSelected)
                                featuresFound++;
                        }

                    }
                    catch (Exception exl)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "SummaryOperationBase IncludeSite:" + exl.ToString(), Traverse.TraverseTimingSwitch);
                    }
                }

                // featuresFound counts matching features, not distinct names, so two features with
                // the same title can reach the Count of a two-name list. The featuresFound > 0
                // check keeps a site included when lstSelectFeatures is empty.
                if (featuresDeactivated)
                    return false;
                else if (featuresFound > 0 && featuresFound >= lstSelectFeatures.Count)
                    return false;
                else
                    return true;
            }
            else if (featuresDeactivated)
                return false;
            else
                return true;
        }

        public void GetFeatureTitleDesc(ref string title, ref string Description, SPFeatureDefinition featureDef,
                            CultureInfo culture)
        {

            title = featureDef.GetTitle(culture);
            // A title starting with "$Resources" is an unresolved resource token, so the title is
            // retried in en-us.
            if (title.Length >= 10 && title.Substring(0, 10) == "$Resources")
            {
                //SP could not resolve title, try default language, for now assume its en-us
                CultureInfo ci = new CultureInfo("en-us");
                string sTemp = featureDef.GetTitle(ci);

                // If the en-us title also begins with "$", the title keeps the token from the
                // first call and the description comes from the original culture.
                if (sTemp.Substring(0, 1) == "$")
                {
                    //bad --> title could notbe resolved
                    Description = featureDef.GetDescription(culture);
                }
                else
                {
                    // Otherwise the title and description both come from en-us, so they are in the
                    // same language.
                    title = sTemp;
                    Description = featureDef.GetDescription(ci);
                }
            }
            else
                Description = featureDef.GetDescription(culture);
        }

        #endregion

        #region IsSPSiteAdministratorIncluded
        /// <summary>
        /// Returns true when trv.lstAux is null. Otherwise it returns true as soon as any
        /// administrator entry ends with a trimmed, lower-cased entry of trv.lstAux. For example,
        /// admins "corp\alpha;corp\beta" and the entry "beta" match. Because the match is on the
        /// suffix, "ta" would match too. An empty list, no match, or an exception (including a null
        /// admins string, from ToLower) gives false.
        /// </summary>
        public bool IsAdministratorIncluded(ref string admins)
        {
            try {
                if (trv.lstAux != null)
                {   
                    List<string> lstAdmin = null;
                    string adminuser = "";
                    lstAdmin = new List<string>();
                    lstAdmin.AddRange(admins.ToLower().Split(';'));
                    foreach (string u in trv.lstAux)
                    {
                        string uname = u.ToLower().Trim();
                        for (int c = 0; c < lstAdmin.Count; c++)
                        {
                            adminuser = lstAdmin[c].ToLower().Trim();
                            // Empty administrator entries, such as one left by a trailing ";", are
                            // skipped. An empty aux entry matches any non-empty administrator,
                            // because every string ends with "".
                            if (adminuser != "" && adminuser.EndsWith(uname))
                                return true;
                        }
                    }
                }
                else
                {
                    return true;                    
                }
                
            }
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "IsAdministratorIncluded: admins - " + admins + ";  + exception - " + ex.ToString(), Traverse.TraverseTimingSwitch);
            }
            return false;
        }
        #endregion
    }
}
