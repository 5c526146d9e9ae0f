/*
 * Copies a chosen set of site settings onto each web the operation visits and records what changed
 * in the task log. ProcessWebAction passes each SPWeb to UpdateSiteProperties, which takes its
 * values from the SiteData held in trv.ActionData. When that data is marked as a duplicate,
 * RefreshSiteProperties first re-reads the source web's current values into the same SiteData
 * object. Most settings are gated by a flag on SiteData, checked under the same name in the read
 * step and the write step. Publishing navigation and sorting are reached through reflection;
 * GetNavigState collects them into a string-keyed dictionary that GetValueFromNavigationSettings
 * reads. All writes are committed by one spWeb.Update call, and exceptions raised after the
 * refresh become warnings and task-detail entries instead of propagating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;
using galsaRio.Logic;
namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// This class is used for set the source site properties to the destination site
    /// </summary>
    public class SetSitePropertiesOperation : OperationBase
    {
        /// <summary>
        /// Appended after the exception text in the catch block of UpdateSiteProperties. A failure
        /// can happen midway, after some settings were assigned or already appended to the detail
        /// text, so the reader is warned that the listed values may not all have reached the web.
        /// </summary>
        const string FAILURE_NOTE = "Note: It is possible that some properties listed above failed to get updated.";

        /// <summary>
        /// Every instance sets ReqAllowUnsafeUpdates, inherited from OperationBase, to true.
        /// UpdateSiteProperties writes to the web and ends in spWeb.Update(), and this flag is set
        /// before any web is processed.
        /// </summary>
        public SetSitePropertiesOperation()
        {
            ReqAllowUnsafeUpdates = true;
        }

        /// <summary>
        /// Called once per web. All work is delegated to UpdateSiteProperties, and continueToNext
        /// is never changed here. An exception from the SiteData cast or from RefreshSiteProperties
        /// still leaves this method, because both run outside the try block in
        /// UpdateSiteProperties.
        /// </summary>
        public override void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
            UpdateSiteProperties(web);
        }

        /// <summary>
        /// Get updated Site Property value from the source site during the execution.
        /// </summary>
        private void RefreshSiteProperties(SiteData siteData)
        {
            // Opens the source site collection by SourceSiteGuid in the working zone, then the
            // source web by SourceWebGuid. The using blocks dispose both. A missing site or web
            // throws InvalidOperationException. UpdateSiteProperties calls this before its try
            // block, so such an exception is not caught there and no target setting is changed.
            using (SPSite curSite = SPAccess.GetSPSite(siteData.SourceSiteGuid, Common.getWorkingZone(false)))
            {
                if (curSite == null)
                    throw new InvalidOperationException(string.Format("Site collection with GUID {0} is not found", siteData.SourceSiteGuid));
                using (SPWeb sourceWeb = curSite.OpenWeb(new Guid(siteData.SourceWebGuid)))
                {
                    if (sourceWeb == null)
                        throw new InvalidOperationException(string.Format("Site with GUID {0} is not found", siteData.SourceWebGuid));
                    // cpWeb wraps sourceWeb. Title, theme, logo, navigation flags and similar
                    // values are read through the wrapper. Regional settings, anonymous state and
                    // property-bag entries are read from sourceWeb directly.
                    using (IxcCPWeb cpWeb = SPAccessC.GetWeb(sourceWeb))
                    {

                        #region <> Getting the new value from side sites.
                        // Each block below is guarded by the same flag UpdateSiteProperties
                        // checks, so only values that will actually be written are re-read. Fields
                        // whose flag is off keep whatever SiteData already held.
                        if (siteData.blnMdfTheme)
                        {
                            //Moss or WSS theme
                            if (!siteData.IsDuplicate || (VersionCompatible.VersionNumber < SPVersion.SPV14))
                            {
                                // The only caller runs this method when IsDuplicate is true, so
                                // the condition reduces to a version test. Before SPV14 the theme
                                // name is re-read here. On SPV14 and later it is not, because the
                                // theme is copied after spWeb.Update through
                                // VersionCompatible.SetSiteTheme.
                                siteData.Theme = cpWeb.Theme;
                                // Theme is the value passed to ApplyTheme. Themestr is the text
                                // shown in the task detail. Here both receive the same theme name.
                                siteData.Themestr = cpWeb.Theme;
                            }
                        }
                        if (siteData.blnSetSiteTitle)
                        {
                            siteData.SiteTitle = cpWeb.Title;
                        }
                        if (siteData.blnSetSiteDesc)
                        {
                            siteData.SiteDesc = cpWeb.Description;
                        }
                        if (siteData.blnMdfIcon)
                        {
                            siteData.IconDesc = cpWeb.SiteLogoDescription;
                            siteData.IconURL = cpWeb.SiteLogoUrl;
                        }
                        // Visual update settings exist only on SPV14 and later, and the write side
                        // has the same version guard.
                        if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                        {
                            if (siteData.blnMdfVisualUpdate)
                            {
                                // The stored number is turned into arguments by the switch in
                                // UpdateSiteProperties. Only 1, 2 and 3 lead to a change there.
                                siteData.intVisualUpdate = CoreSPCompatible.GetWebVisualUpdateSettings(sourceWeb);
                            }
                        }
                        if (siteData.blnAllowAccessRequest)
                        {
                            siteData.RequestEMail = cpWeb.RequestAccessEmail;
                        }
                        if (siteData.blnAllowAnnonymous)
                        {
                            // Anonymous state is read only when the web application's IIS settings
                            // allow anonymous access. Otherwise the three flags keep their
                            // previous values. AnonymousState holds a single value, so at most one
                            // of the three flags comes out true.
                            if (SPIisSettings.CreateFromExistingWebSite(sourceWeb.Site.WebApplication.Name).AllowAnonymous)
                            {
                                siteData.blnAAEntireWeb = sourceWeb.AnonymousState == SPWeb.WebAnonymousState.On;
                                siteData.blnAAListsLibraries = sourceWeb.AnonymousState == SPWeb.WebAnonymousState.Enabled;
                                siteData.blnAANothing = sourceWeb.AnonymousState == SPWeb.WebAnonymousState.Disabled;
                            }
                        }

                        // navSettings is built whatever the flags are. When GetNavigState cannot
                        // reach Publishing, it returns an empty dictionary, and every
                        // GetValueFromNavigationSettings lookup below then yields false.
                        var navSettings = GetNavigState(cpWeb);
                        // This is the same gate UpdateSiteProperties uses before writing
                        // navigation: MOSS installed and a non-empty PubhAssmPath. When it fails,
                        // none of the navigation or ribbon fields are refreshed. GetNavigState
                        // uses a different gate of its own.
                        if (SPAccess.isMossInstalled() && !string.IsNullOrEmpty(siteData.PubhAssmPath))
                        {
                            if (siteData.blnMdfNaviSubSitePages)
                            {
                                // GetNavigState fills rbShowSubSites and rbShowPages only before
                                // SPV14. On later versions both lookups return false, but the
                                // write side also ignores these fields there.
                                siteData.blnShowSubSites = GetValueFromNavigationSettings(navSettings, "rbShowSubSites");
                                siteData.blnShowPages = GetValueFromNavigationSettings(navSettings, "rbShowPages");
                            }
                            if (siteData.blnMdfGlobalNav)
                            {
                                siteData.blnInheritTopNavGlobal = GetValueFromNavigationSettings(navSettings, "inheritTopNavRadioButton");
                                siteData.blnShowSubsitesGlobal = GetValueFromNavigationSettings(navSettings, "rdShowSubsitesGlobal");
                                siteData.blnShowPagesGlobal = GetValueFromNavigationSettings(navSettings, "rdShowPagesGlobal");
                                // The child limit is stored as a string formatted with
                                // CurrentUICulture, and Convert.ToInt32 parses it back. For
                                // example, "20" becomes 20. The key is present only on SPV14 and
                                // later. When it is absent, intChildLimitGlobal keeps its previous
                                // value, and a null value later leaves the target's limit
                                // untouched.
                                if (navSettings.ContainsKey("txtMaxDynamicItemsGlobal"))
                                {
                                    siteData.intChildLimitGlobal
                                        =
                                        Convert.ToInt32(
                                            (string)
                                                navSettings["txtMaxDynamicItemsGlobal"]);
                                }
                            }
                            if (siteData.blnMdfCurrentNav)
                            {
                                // No separate "unique" flag is read. Unique current navigation is
                                // implied when both the inherit and the sibling flags are false,
                                // which is the same precedence the update uses to choose its log
                                // label.
                                siteData.blnInheritLeftNavCurrent = GetValueFromNavigationSettings(navSettings, "inheritLeftNavRadioButton");
                                siteData.blnSiblingLeftNavCurrent = GetValueFromNavigationSettings(navSettings, "showSiblingsLeftNavRadioButton");
                                siteData.blnShowSubsitesCurrent = GetValueFromNavigationSettings(navSettings, "rdShowSubsitesCurrent");
                                siteData.blnShowPagesCurrent = GetValueFromNavigationSettings(navSettings, "rdShowPagesCurrent");
                                // Same parsing as the global limit. A missing key leaves
                                // intChildLimitCurrent unchanged.
                                if (navSettings.ContainsKey("txtMaxDynamicItemsCurrent"))
                                {
                                    siteData.intChildLimitCurrent
                                        =
                                        Convert.ToInt32(
                                            (string)
                                                navSettings["txtMaxDynamicItemsCurrent"]);
                                }
                            }
                            if (siteData.blnMdfRibbon)
                            {
                                // rdShowRibbon comes from the __DisplayShowHideRibbonActionId
                                // property-bag entry of the source and is false when that entry is
                                // absent.
                                siteData.blnShowRibbon = GetValueFromNavigationSettings(navSettings, "rdShowRibbon");
                            }
                        }

                        if (siteData.blnMdfNaviSorting)
                        {
                            if (SPAccess.isMossInstalled() && !string.IsNullOrEmpty(siteData.PubhAssmPath))
                            {
                                // Trace of the three flags against the update order (auto, then
                                // start pages, then manual). Source method 0 sets rbSortA, so the
                                // target receives 0. Method 1 with pages shown sets rbSortM and
                                // cbSortStartPagesChecked, and 1 is written. Method 2 sets only
                                // rbSortM, and 2 is written. Method 1 without pages shown never
                                // inserts cbSortStartPagesChecked, so the target receives 2.
                                siteData.blnSortStrPages = GetValueFromNavigationSettings(navSettings, "cbSortStartPagesChecked");
                                siteData.blnSortAuto = GetValueFromNavigationSettings(navSettings, "rbSortA");
                                siteData.blnSortMnl = GetValueFromNavigationSettings(navSettings, "rbSortM");
                                if (siteData.UpdateNavSort)
                                {
                                    // oMtd2 is inserted only when the source ordering method is
                                    // not 2. Without it, SortBy keeps its earlier value. The boxed
                                    // int from GetNavigState unboxes directly with the int cast.
                                    if (navSettings.ContainsKey("oMtd2"))
                                    {
                                        siteData.SortBy = (int)navSettings["oMtd2"];
                                    }
                                    // Only 0, 1 and 2 have display text. Any other SortBy leaves
                                    // SortBystr as it was, and that old text is what the update
                                    // logs.
                                    switch (siteData.SortBy)
                                    {
                                        case 0:
                                            siteData.SortBystr = xcAdminResources.Title;
                                            break;
                                        case 1:
                                            siteData.SortBystr = xcAdminResources.CreatedDate;
                                            break;
                                        case 2:
                                            siteData.SortBystr = xcAdminResources.LastModifiedDate;
                                            break;
                                    }

                                    // Under ordering method 2, xcrbAsc is never inserted, so this
                                    // yields false. The update does not write direction in that
                                    // case anyway.
                                    siteData.blnSortOrderAsc = GetValueFromNavigationSettings(navSettings, "xcrbAsc");
                                }
                            }
                        }

                        // Quick launch and tree view are read through cpWeb and written back as
                        // plain booleans.
                        if (siteData.blnMdfTreeQuickLunch)
                        {
                            siteData.blnEnableQuickLunch = cpWeb.QuickLaunchEnabled;
                        }
                        if (siteData.blnMdfTreeView)
                        {
                            siteData.blnEnableTreeView = cpWeb.TreeViewEnabled;
                        }
                        if (siteData.blnMdfLocale)
                        {
                            // LocaleId is a uint. It is stored as int here and cast back to uint
                            // on write, so any id read from the source round-trips unchanged.
                            siteData.regionalLocalId = (int)sourceWeb.RegionalSettings.LocaleId;

                            //Get Local ID List
                            SortedList<string, string> _SortedLocaleIDList = PopLocaleList(cpWeb);
                            // The locale list maps display name to LCID string, so the name is
                            // found by a reverse search on the value. Both sides use
                            // LCID.ToString(), which makes them comparable. When no entry matches,
                            // regionalLocalIdstr keeps its previous text.
                            if (_SortedLocaleIDList.ContainsValue(sourceWeb.RegionalSettings.LocaleId.ToString()))
                            {
                                siteData.regionalLocalIdstr = _SortedLocaleIDList.Where(i => i.Value == sourceWeb.RegionalSettings.LocaleId.ToString()).FirstOrDefault().Key;
                            }
                        }
                        if (siteData.blnMdfSortOrder)
                        {
                            siteData.regionalSortOderId = sourceWeb.RegionalSettings.Collation;
                            // The numeric collation id is always stored. The switch only supplies
                            // display text for the ids listed. An id not listed leaves
                            // regionalSortOderIdstr with its previous text, which the update then
                            // logs.
                            switch (sourceWeb.RegionalSettings.Collation)
                            {
                                case 16: //xcAdminResources.Arabic
                                    siteData.regionalSortOderIdstr = xcAdminResources.Arabic;
                                    break;
                                case 49: //xcAdminResources.Arabic
                                    siteData.regionalSortOderIdstr = xcAdminResources.ArabicCollation;
                                    break;
                                case 2:  //xcAdminResources.Bulgarian
                                    siteData.regionalSortOderIdstr = xcAdminResources.BulgarianDefaultCollation;
                                    break;
                                case 34: //xcAdminResources.Catalan
                                    siteData.regionalSortOderIdstr = xcAdminResources.CatalanDefaultCollation;
                                    break;
                                case 17: //xcAdminResources.Chinese(PRC)
                                    siteData.regionalSortOderIdstr = xcAdminResources.ChinesePRCCaseAccent;
                                    break;
                                case 32:  //xcAdminResources.Chinese(PRC)
                                    siteData.regionalSortOderIdstr = xcAdminResources.ChinesePRCCaseInsensitiveAccentSensitive;
                                    break;
                                case 33:  //xcAdminResources.Chinese(PRC)
                                    siteData.regionalSortOderIdstr = xcAdminResources.ChinesePRCStroke;
                                    break;
                                case 30:  //xcAdminResources.Chinese(Taiwan)
                                    siteData.regionalSortOderIdstr = xcAdminResources.ChineseTaiwanStroke;
                                    break;
                                case 25:  //xcAdminResources.Croatian
                                    siteData.regionalSortOderIdstr = xcAdminResources.CroatianDefaultCollation;
                                    break;
                                case 26:  //xcAdminResources.CroatianModernAlphabet
                                    siteData.regionalSortOderIdstr = xcAdminResources.CroatianModernAlphabetDefaultCollation;
                                    break;
                                case 4: //xcAdminResources.Czech
                                    siteData.regionalSortOderIdstr = xcAdminResources.CzechDefaultCollation;
                                    break;
                                case 8: //xcAdminResources.Danish
                                    siteData.regionalSortOderIdstr = xcAdminResources.DanishDefaultCollation;
                                    break;
                                case 38: //xcAdminResources.Dutch(Belgium)
                                    siteData.regionalSortOderIdstr = xcAdminResources.DutchBelgiumDefaultCollation;
                                    break;
                                case 58: //xcAdminResources.English(United States)
                                    siteData.regionalSortOderIdstr = xcAdminResources.EnglishUSDefaultCollation;
                                    break;
                                case 50: //xcAdminResources.English(United Kingdom)
                                    siteData.regionalSortOderIdstr = xcAdminResources.EnglishUKDefaultCollation;
                                    break;
                                case 23: //xcAdminResources.Esperanto
                                    siteData.regionalSortOderIdstr = xcAdminResources.EsperantoDefaultCollation;
                                    break;
                                case 10: //xcAdminResources.Estonian
                                    siteData.regionalSortOderIdstr = xcAdminResources.EstonianDefaultCollation;
                                    break;
                                case 11: //xcAdminResources.Finnish
                                    siteData.regionalSortOderIdstr = xcAdminResources.FinnishDefaultCollation;
                                    break;
                                case 39: //xcAdminResources.French
                                    siteData.regionalSortOderIdstr = xcAdminResources.FrenchDefaultcollation;
                                    break;
                                case 65: //xcAdminResources.Georgian
                                    siteData.regionalSortOderIdstr = xcAdminResources.GeorgianTraditionalSort;
                                    break;
                                case 44: //xcAdminResources.Galician
                                    siteData.regionalSortOderIdstr = xcAdminResources.GalicianDefaultCollation;
                                    break;
                                case 45: //xcAdminResources.German
                                    siteData.regionalSortOderIdstr = xcAdminResources.GermanDefaultCollation;
                                    break;
                                case 28: //xcAdminResources.Greek
                                    siteData.regionalSortOderIdstr = xcAdminResources.GreekDefaultCollation;
                                    break;
                                case 46: //xcAdminResources.Hebrew
                                    siteData.regionalSortOderIdstr = xcAdminResources.HebrewComputerSort;
                                    break;
                                case 52: //xcAdminResources.Hindi
                                    siteData.regionalSortOderIdstr = xcAdminResources.HindiDefaultCollation;
                                    break;
                                case 19: //xcAdminResources.Hungarian
                                    siteData.regionalSortOderIdstr = xcAdminResources.HungarianDefaultCollation;
                                    break;
                                case 5: //xcAdminResources.Icelandic
                                    siteData.regionalSortOderIdstr = xcAdminResources.IcelandicDefaultCollation;
                                    break;
                                case 6: //xcAdminResources.Indonesian
                                    siteData.regionalSortOderIdstr = xcAdminResources.IndonesianDefaultCollation;
                                    break;
                                case 69: //xcAdminResources.Italian
                                    siteData.regionalSortOderIdstr = xcAdminResources.ItalianDefaultCollation;
                                    break;
                                case 7: //xcAdminResources.Japanese
                                    siteData.regionalSortOderIdstr = xcAdminResources.JapaneseDefaultCollation;
                                    break;
                                case 55: //xcAdminResources.Korean
                                    siteData.regionalSortOderIdstr = xcAdminResources.KoreanDefaultCollation;
                                    break;
                                case 31: //xcAdminResources.Kurdish
                                    siteData.regionalSortOderIdstr = xcAdminResources.KurdishDefaultCollation;
                                    break;
                                case 54: //xcAdminResources.Lao
                                    siteData.regionalSortOderIdstr = xcAdminResources.LaoDefaultCollation;
                                    break;
                                case 12: //xcAdminResources.Latvian
                                    siteData.regionalSortOderIdstr = xcAdminResources.LatvianDefaultCollation;
                                    break;
                                case 13: //xcAdminResources.Lithuanian
                                    siteData.regionalSortOderIdstr = xcAdminResources.LithuanianDefaultCollation;
                                    break;
                                case 14: //xcAdminResources.Macedonian
                                    siteData.regionalSortOderIdstr = xcAdminResources.MacedonianDefaultCollation;
                                    break;
                                case 15: //xcAdminResources.Malay
                                    siteData.regionalSortOderIdstr = xcAdminResources.MalayDefaultCollation;
                                    break;
                                case 63: //xcAdminResources.Maltese
                                    siteData.regionalSortOderIdstr = xcAdminResources.MalteseDefaultCollation;
                                    break;
                                case 35: //xcAdminResources.Norwegian
                                    siteData.regionalSortOderIdstr = xcAdminResources.NorwegianDefaultCollation;
                                    break;
                                case 18: //xcAdminResources.Persian
                                    siteData.regionalSortOderIdstr = xcAdminResources.PersianDefaultCollation;
                                    break;
                                case 47: //xcAdminResources.Polish
                                    siteData.regionalSortOderIdstr = xcAdminResources.PolishDefaultCollation;
                                    break;
                                case 43: //xcAdminResources.Portuguese
                                    siteData.regionalSortOderIdstr = xcAdminResources.PortugueseDefaultCollation;
                                    break;
                                case 59: //xcAdminResources.Portuguese(Brazil)
                                    siteData.regionalSortOderIdstr = xcAdminResources.PortugueseBrazilDefaultCollation;
                                    break;
                                case 40: //xcAdminResources.Romanian
                                    siteData.regionalSortOderIdstr = xcAdminResources.RomanianDefaultCollation;
                                    break;
                                case 48: //xcAdminResources.Russian
                                    siteData.regionalSortOderIdstr = xcAdminResources.RussianDefaultCollation;
                                    break;
                                case 21: //xcAdminResources.SerbianCyrillic
                                    siteData.regionalSortOderIdstr = xcAdminResources.SerbianCyrillicDefaultCollation;
                                    break;
                                case 24: //xcAdminResources.SerbianLatin
                                    siteData.regionalSortOderIdstr = xcAdminResources.SerbianLatinDefaultCollation;
                                    break;
                                case 22: //xcAdminResources.Sindhi
                                    siteData.regionalSortOderIdstr = xcAdminResources.SindhiDefaultCollation;
                                    break;
                                case 41: //xcAdminResources.Slovak
                                    siteData.regionalSortOderIdstr = xcAdminResources.SlovakDefaultCollation;
                                    break;
                                case 36: //xcAdminResources.Slovenian
                                    siteData.regionalSortOderIdstr = xcAdminResources.SlovenianDefaultCollation;
                                    break;
                                case 57: //xcAdminResources.Spanish
                                    siteData.regionalSortOderIdstr = xcAdminResources.SpanishDefaultCollation;
                                    break;
                                case 51: //xcAdminResources.Swedish
                                    siteData.regionalSortOderIdstr = xcAdminResources.SwedishDefaultCollation;
                                    break;
                                case 37: //xcAdminResources.Thai
                                    siteData.regionalSortOderIdstr = xcAdminResources.ThaiDefaultCollation;
                                    break;
                                case 60: //xcAdminResources.Turkish
                                    siteData.regionalSortOderIdstr = xcAdminResources.TurkishDefaultCollation;
                                    break;
                                case 27: //xcAdminResources.Ukrainian
                                    siteData.regionalSortOderIdstr = xcAdminResources.UkrainianComputerSort;
                                    break;
                                case 53: //xcAdminResources.Vietnamese
                                    siteData.regionalSortOderIdstr = xcAdminResources.VietnameseDefaultCollation;
                                    break;
                                case 105: //xcAdminResources.WelshUnitedKingdom
                                    siteData.regionalSortOderIdstr = xcAdminResources.WelshUnitedKingdomDefaultCollation;
                                    break;
                            }
                        }
                        if (siteData.blnMdfTimeZone)
                        {
                            // Only the raw values are refreshed in this method. The display
                            // strings the update logs, such as regionalTimeZonestr,
                            // regionalTime24str or regionalWorkDaysstr, are not set here and keep
                            // what SiteData already held.
                            siteData.regionalTimeZone = sourceWeb.RegionalSettings.TimeZone.ID;
                        }
                        if (siteData.blnMdfTimeFormat)
                        {
                            siteData.regionalTime24 = sourceWeb.RegionalSettings.Time24;
                        }
                        if (siteData.blnMdfCalendar)
                        {
                            // Calendar type and Hijri day adjustment are read together because the
                            // update writes them as a pair under one flag.
                            siteData.regionalCalendarType = sourceWeb.RegionalSettings.CalendarType;
                            siteData.regionalHijriDays = sourceWeb.RegionalSettings.AdjustHijriDays;
                        }
                        if (siteData.blnMdfAlternateCalendar)
                        {
                            siteData.regionalAlternateCalendarType = sourceWeb.RegionalSettings.AlternateCalendarType;
                        }
                        if (siteData.blnMdfWorkWeeks)
                        {
                            // All five work-week values travel under one flag. The update writes
                            // them back in the same block.
                            siteData.regionalWorkDays = sourceWeb.RegionalSettings.WorkDays;
                            siteData.regionalFirstDayOfWeek = sourceWeb.RegionalSettings.FirstDayOfWeek;
                            siteData.regionalFirstWeekOfYear = sourceWeb.RegionalSettings.FirstWeekOfYear;
                            siteData.regionalStartTime = sourceWeb.RegionalSettings.WorkDayStartHour;
                            siteData.regionalEndTime = sourceWeb.RegionalSettings.WorkDayEndHour;
                        }
                        if (siteData.blnMdfVisibSiteContent)
                        {
                            // blnVisSiteContentAllow receives the NoCrawl value directly, so true
                            // means the web is excluded from crawling. The update writes it
                            // straight back to NoCrawl and logs "Allowed" when it is false.
                            siteData.blnVisSiteContentAllow = cpWeb.NoCrawl;
                        }
                        if (siteData.blnMdfVisibPageContent)
                        {
                            // The cast relies on SiteData.ASPXPageContent sharing numeric values
                            // with WebASPXPageIndexMode. The update casts back the other way.
                            siteData.VisSiteAspxPageContent = (SiteData.ASPXPageContent)sourceWeb.ASPXPageIndexMode;
                        }
                        if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                        {
                            if (siteData.blnMdfOfflineClientAval)
                            {
                                siteData.blnOfflineClientAval = CoreSPCompatible.GetOfflineClientAvailability(sourceWeb);
                            }
                        }
                        if (siteData.blnMdfRSS)
                        {
                            siteData.blnAllowRSS = cpWeb.SyndicationEnabled;
                        }
                        if (siteData.blnMdfRSSAdv)
                        {
                            // The TTL entry is read as text. Positive numbers are kept. Zero, a
                            // negative number or an empty string becomes null, which the update
                            // writes as "-1". For example, "60" gives 60, while "0" gives null and
                            // the target then receives "-1". A non-numeric string makes int.Parse
                            // throw.
                            var str = sourceWeb.AllProperties["vti_rss_TimeToLive"].ToString();
                            if (!string.IsNullOrEmpty(str))
                            {
                                var num = int.Parse(str);
                                if (num > 0)
                                    siteData.RSSTimeToLive = num;
                                else
                                    siteData.RSSTimeToLive = null;
                            }
                            else
                            {
                                siteData.RSSTimeToLive = null;
                            }
                            siteData.RSSMngEditor = sourceWeb.AllProperties["vti_rss_ManagingEditor"].ToString();
                            siteData.RSSCopyright = sourceWeb.AllProperties["vti_rss_Copyright"].ToString();
                            siteData.RSSWebmaster = sourceWeb.AllProperties["vti_rss_WebMaster"].ToString();
                        }
                        if (siteData.blnMdfCustomProperties)
                        {
                            var farmGuid = SPAccess.getFarmGuid();

                            // Custom properties are looked up by farm id, web id and site
                            // collection id through VersionCompatible. The update passes the same
                            // collection to SetCustomProperties.
                            siteData.CustomProperties = VersionCompatible.GetCustomProperties(farmGuid, sourceWeb.ID, sourceWeb.Site.ID);
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Modifies the properties of a site if such case is configured
        /// Additionaly all modified properties are displayed in task Detail (if task is performed)
        /// </summary>
        /// <param name="spWeb">SPWeb to be modified</param>
        private void UpdateSiteProperties(SPWeb spWeb)
        {
            // Every logged setting is appended as a " // label:value" segment, and the whole
            // builder is written as one task-detail entry at the end. Top link bar changes and
            // errors are written immediately as separate entries instead.
            StringBuilder taskDetailString = new StringBuilder();
            // The cast throws InvalidCastException if ActionData is not SiteData. That cast and
            // RefreshSiteProperties both sit outside the try, so their failures are not turned
            // into warnings.
            SiteData siteData = (SiteData)trv.ActionData;
            // For duplicates, the values applied below come from the source web as it is at run
            // time, overwriting the copies prepared earlier in the same SiteData instance.
            if (siteData.IsDuplicate)
                RefreshSiteProperties(siteData);

            // From here on, any exception jumps to the catch and skips every later step, including
            // spWeb.Update. Assignments already made to spWeb in memory are then not committed by
            // this method, which is what FAILURE_NOTE warns about.
            try
            {
                #region <> Update
                if (siteData.blnMdfTheme)
                {
                    if (!siteData.IsDuplicate || (VersionCompatible.VersionNumber < SPVersion.SPV14))
                    {
                        // On SPV14 and later, a duplicate skips this call; its theme is applied
                        // after Update instead.
                        spWeb.ApplyTheme(siteData.Theme);
                        taskDetailString.Append(" // " + xcAdminResources.ModifySiteTheme + ":" + siteData.Themestr);
                    }
                }
                if (siteData.blnSetSiteTitle)
                {
                    spWeb.Title = siteData.SiteTitle;
                    // An empty title is still assigned, so the target is cleared. The log then
                    // shows the Cleared marker in place of the empty value. Description, logo,
                    // access-request email and RSS fields follow the same pattern.
                    if (!string.IsNullOrEmpty(siteData.SiteTitle))
                        taskDetailString.Append(" // " + xcAdminResources.ModifySiteTitle + ":" + siteData.SiteTitle);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.ModifySiteTitle + ":(" + xcAdminResources.Cleared + ")");
                }
                if (siteData.blnSetSiteDesc)
                {
                    spWeb.Description = siteData.SiteDesc;
                    if (!string.IsNullOrEmpty(siteData.SiteDesc))
                        taskDetailString.Append(" // " + xcAdminResources.ModifySiteDescription + ":" + siteData.SiteDesc);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.ModifySiteDescription + ":(" + xcAdminResources.Cleared + ")");
                }
                if (siteData.blnMdfIcon)
                {
                    // Logo description and URL are assigned together under one flag, and each gets
                    // its own log segment.
                    spWeb.SiteLogoDescription = siteData.IconDesc;
                    spWeb.SiteLogoUrl = siteData.IconURL;
                    if (!string.IsNullOrEmpty(siteData.IconDesc))
                        taskDetailString.Append(" // " + xcAdminResources.ModifyIconDescription + ":" + siteData.IconDesc);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.ModifyIconDescription + ":(" + xcAdminResources.Cleared + ")");

                    if (!string.IsNullOrEmpty(siteData.IconURL))
                        taskDetailString.Append(" // " + xcAdminResources.ModifyIconURL + ":" + siteData.IconURL);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.ModifyIconURL + ":(" + xcAdminResources.Cleared + ")");
                }
                if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                {
                    if (siteData.blnMdfVisualUpdate)
                    {
                        // Maps the stored choice to arguments for UpdateVisualUpdateSettings: 1
                        // becomes (3, true), 2 becomes (4, true) and 3 becomes (4, false). Any
                        // other value changes nothing and logs nothing.
                        switch (siteData.intVisualUpdate)
                        {
                            case 1:
                                VersionCompatible.UpdateVisualUpdateSettings(spWeb, 3, true);
                                taskDetailString.Append(" // " + xcAdminResources.VisualUpgrade + ":" + xcAdminResources.UsePreviousUserInterface);
                                break;
                            case 2:
                                VersionCompatible.UpdateVisualUpdateSettings(spWeb, 4, true);
                                taskDetailString.Append(" // " + xcAdminResources.VisualUpgrade + ":" + xcAdminResources.PreviewUpdatedUserInterface);
                                break;
                            case 3:
                                VersionCompatible.UpdateVisualUpdateSettings(spWeb, 4, false);
                                taskDetailString.Append(" // " + xcAdminResources.VisualUpgrade + ":" + xcAdminResources.UpdateUserInterface);
                                break;
                        }
                    }
                }
                if (siteData.blnAllowAccessRequest)
                {
                    // The access-request email is set only on webs with unique permissions. A web
                    // that inherits permissions keeps its email unchanged, and an
                    // inherited-permissions note is logged instead.
                    if (spWeb.HasUniqueRoleAssignments)
                    {
                        spWeb.RequestAccessEmail = siteData.RequestEMail;
                        if (!string.IsNullOrEmpty(siteData.RequestEMail))
                            taskDetailString.Append(" // " + xcAdminResources.ModifyRequestAccess + ":" + siteData.RequestEMail);
                        else
                            taskDetailString.Append(" // " + xcAdminResources.ModifyRequestAccess + ":(" + xcAdminResources.Cleared + ")");
                    }
                    else
                    {
                        taskDetailString.Append(" // " + xcAdminResources.ModifyAnonymousAccess + ":" + xcAdminResources.GrpMgr_InheritedSitePerm);
                    }
                }
                if (siteData.blnAllowAnnonymous)
                {
                    // Three conditions must hold: unique permissions, anonymous access allowed by
                    // the web application, and one true flag. Flags are tested in the order entire
                    // web, lists and libraries, nothing, and the first true one wins. If none is
                    // true, nothing is set or logged.
                    if (spWeb.HasUniqueRoleAssignments)
                    {
                        if (SPIisSettings.CreateFromExistingWebSite(spWeb.Site.WebApplication.Name).AllowAnonymous)
                        {
                            if (siteData.blnAAEntireWeb)
                            {
                                spWeb.AnonymousState = SPWeb.WebAnonymousState.On;
                                taskDetailString.Append(" // " + xcAdminResources.ModifyAnonymousAccess + ":" + xcAdminResources.ModifyAnonymousAccessOn);
                            }
                            else if (siteData.blnAAListsLibraries)
                            {
                                spWeb.AnonymousState = SPWeb.WebAnonymousState.Enabled;
                                taskDetailString.Append(" // " + xcAdminResources.ModifyAnonymousAccess + ":" + xcAdminResources.ModifyAnonymousAccessEnabled);
                            }
                            else if (siteData.blnAANothing)
                            {
                                spWeb.AnonymousState = SPWeb.WebAnonymousState.Disabled;
                                taskDetailString.Append(" // " + xcAdminResources.ModifyAnonymousAccess + ":" + xcAdminResources.ModifyAnonymousAccessDisabled);
                            }
                        }
                        else
                        {
                            taskDetailString.Append(" // " + xcAdminResources.ModifyAnonymousAccess + ":" + xcAdminResources.NoAnonymousAccessAllowed);
                        }
                    }
                    else
                    {
                        taskDetailString.Append(" // " + xcAdminResources.ModifyAnonymousAccess + ":" + xcAdminResources.GrpMgr_InheritedSitePerm);
                    }
                }
                // Publishing navigation is changed through reflection, loading
                // Microsoft.SharePoint.Publishing.dll from the path CoreCommon returns. If the
                // file, the PublishingWeb type or GetPublishingWeb is missing, the whole
                // navigation block is skipped without any log entry.
                if (SPAccess.isMossInstalled() && !string.IsNullOrEmpty(siteData.PubhAssmPath))
                {
                    string pubAssmPath = CoreCommon.GetDLLFullPath("Microsoft.SharePoint.Publishing.dll");
                    if (File.Exists(pubAssmPath))
                    {
                        Assembly pubAssm = Assembly.LoadFile(pubAssmPath);
                        Type pubWebType = pubAssm.GetType("Microsoft.SharePoint.Publishing.PublishingWeb");
                        if (pubWebType != null)
                        {
                            Type[] pubParam = new Type[1];
                            pubParam[0] = typeof(SPWeb);
                            MethodInfo getPubWeb = pubWebType.GetMethod("GetPublishingWeb");
                            if (getPubWeb != null)
                            {
                                // GetPublishingWeb is static, so null is passed as the target and
                                // the SPWeb is the only argument. pubWeb is the wrapper every
                                // property write below goes through.
                                object pubWeb = getPubWeb.Invoke(null, new object[] { spWeb });
                                // Before SPV14, only subsite and page inclusion are written.
                                // Global navigation, current navigation and the ribbon are handled
                                // only in the SPV14-and-later branch.
                                if (VersionCompatible.VersionNumber < SPVersion.SPV14)
                                {
                                    if (siteData.blnMdfNaviSubSitePages)
                                    {
                                        pubWebType.GetProperty("IncludeSubSitesInNavigation").SetValue(pubWeb, siteData.blnShowSubSites, null);
                                        pubWebType.GetProperty("IncludePagesInNavigation").SetValue(pubWeb, siteData.blnShowPages, null);
                                        // Logs the two booleans side by side. For example,
                                        // subsites shown and pages hidden appear as "True/False".
                                        taskDetailString.Append(" // " + xcAdminResources.ModifySubsitesandPages + ":" + siteData.blnShowSubSites + "/" + siteData.blnShowPages);
                                    }
                                }
                                else
                                {
                                    // On SPV14 and later, the settings live on the
                                    // PortalNavigation object returned by
                                    // PublishingWeb.Navigation. Each SetValue below fetches that
                                    // object again through navProperty before writing.
                                    PropertyInfo navProperty = pubWebType.GetProperty("Navigation");
                                    var portalNavType = pubAssm.GetType("Microsoft.SharePoint.Publishing.Navigation.PortalNavigation");

                                    if (siteData.blnMdfGlobalNav)
                                    {
                                        // Inheritance, subsite inclusion and page inclusion are
                                        // always written when blnMdfGlobalNav is set. The dynamic
                                        // child limit is written only when intChildLimitGlobal has
                                        // a value.
                                        portalNavType.GetProperty("InheritGlobal").
                                            SetValue(navProperty.GetValue(pubWeb, null), siteData.blnInheritTopNavGlobal, null);
                                        var topNavType = string.Empty;
                                        if (siteData.blnInheritTopNavGlobal)
                                        {
                                            topNavType = xcAdminResources.SetSiteProp_DisplaySameNavigation;
                                        }
                                        else
                                        {
                                            topNavType = xcAdminResources.SetSiteProp_DisplayNavBelowCurrentSite;
                                        }

                                        taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_GlobalNavigation + ":" + topNavType);

                                        portalNavType.GetProperty("GlobalIncludeSubSites").SetValue(navProperty.GetValue(pubWeb, null), siteData.blnShowSubsitesGlobal, null);
                                        var showHide = siteData.blnShowSubsitesGlobal
                                            ? xcAdminResources.Show
                                            : xcAdminResources.Hide;
                                        taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_GlobalNavSubsites + ":" + showHide);
                                        portalNavType.GetProperty("GlobalIncludePages").SetValue(navProperty.GetValue(pubWeb, null), siteData.blnShowPagesGlobal, null);
                                        showHide = siteData.blnShowPagesGlobal
                                            ? xcAdminResources.Show
                                            : xcAdminResources.Hide;
                                        taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_GlobalNavPages + ":" + showHide);
                                        // A null limit leaves the target's global limit unchanged
                                        // and adds no log segment. This happens, for example, when
                                        // the refresh found no txtMaxDynamicItemsGlobal key.
                                        if (siteData.intChildLimitGlobal != null)
                                        {
                                            portalNavType.GetProperty("GlobalDynamicChildLimit").SetValue(navProperty.GetValue(pubWeb, null), siteData.intChildLimitGlobal, null);
                                            taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_GlobalNavDynamicLimit + ":" + siteData.intChildLimitGlobal);
                                        }
                                    }

                                    if (siteData.blnMdfCurrentNav)
                                    {
                                        var topNavType = string.Empty;
                                        // Both inherit and sibling are written as given. The
                                        // target's unique mode is therefore reached by writing
                                        // false to both.
                                        portalNavType.GetProperty("InheritCurrent").SetValue(navProperty.GetValue(pubWeb, null), siteData.blnInheritLeftNavCurrent, null);
                                        portalNavType.GetProperty("ShowSiblings").SetValue(navProperty.GetValue(pubWeb, null), siteData.blnSiblingLeftNavCurrent, null);

                                        // The label follows the same precedence as the source
                                        // flags: inherit first, then siblings, otherwise unique
                                        // navigation.
                                        if (siteData.blnInheritLeftNavCurrent)
                                        {
                                            topNavType = xcAdminResources.SetSiteProp_DisplaySameNavigation;
                                        }
                                        else if (siteData.blnSiblingLeftNavCurrent)
                                        {
                                            topNavType = xcAdminResources.SetSiteProp_CurrentNavSibling;
                                        }
                                        else
                                        {
                                            topNavType = xcAdminResources.SetSiteProp_CurrentNavUnique;
                                        }

                                        taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_CurrentNav + ":" + topNavType);

                                        portalNavType.GetProperty("CurrentIncludeSubSites").SetValue(navProperty.GetValue(pubWeb, null), siteData.blnShowSubsitesCurrent, null);
                                        var showHide = siteData.blnShowSubsitesCurrent
                                            ? xcAdminResources.Show
                                            : xcAdminResources.Hide;
                                        taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_CurrentNavSubsites + ":" + showHide);
                                        portalNavType.GetProperty("CurrentIncludePages").SetValue(navProperty.GetValue(pubWeb, null), siteData.blnShowPagesCurrent, null);
                                        showHide = siteData.blnShowPagesCurrent
                                            ? xcAdminResources.Show
                                            : xcAdminResources.Hide;
                                        taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_CurrentNavPages + ":" + showHide);
                                        // Same rule as the global limit: null leaves the target's
                                        // current limit untouched.
                                        if (siteData.intChildLimitCurrent != null)
                                        {
                                            portalNavType.GetProperty("CurrentDynamicChildLimit").SetValue(navProperty.GetValue(pubWeb, null), siteData.intChildLimitCurrent, null);
                                            taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_CurrentNavDynamicLimit + ":" + siteData.intChildLimitCurrent);
                                        }
                                    }

                                    if (siteData.blnMdfRibbon)
                                    {
                                        // The ribbon choice is stored as "True" or "False" in the
                                        // web property bag and committed by the later
                                        // spWeb.Update. GetBooleanProperty reads it back with
                                        // Convert.ToBoolean.
                                        spWeb.AllProperties["__DisplayShowHideRibbonActionId"] = siteData.blnShowRibbon.ToString();
                                        var showHide = siteData.blnShowRibbon ? xcAdminResources.Show : xcAdminResources.Hide;
                                        taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_Ribbon + ":" + showHide);
                                    }
                                }
                            }
                        }
                    }
                }

                if (siteData.blnMdfNaviSorting)
                {
                    if (SPAccess.isMossInstalled() && !string.IsNullOrEmpty(siteData.PubhAssmPath))
                    {
                        // Sorting is applied only when the site collection root web's
                        // WebTemplateId is 53. For any other template, only a note is appended.
                        // Unlike the navigation block, this branch loads the assembly from
                        // siteData.PubhAssmPath.
                        if (spWeb.Site.RootWeb.WebTemplateId == 53)
                        {
                            Assembly pubAssm = Assembly.LoadFile(siteData.PubhAssmPath);
                            Type pubWebType = pubAssm.GetType("Microsoft.SharePoint.Publishing.PublishingWeb");
                            if (pubWebType != null)
                            {
                                Type[] pubParam = new Type[1];
                                pubParam[0] = typeof(SPWeb);
                                MethodInfo getPubWeb = pubWebType.GetMethod("GetPublishingWeb");
                                if (getPubWeb != null)
                                {
                                    object pubWeb = getPubWeb.Invoke(null, new object[] { spWeb });
                                    // Writes ordering method 0, 1 or 2 according to the first true
                                    // flag in the order automatic, manual with automatic page
                                    // sorting, manual. If all three are false, the target's
                                    // ordering is left as it is and nothing is logged.
                                    if (siteData.blnSortAuto)
                                    {
                                        pubWebType.GetProperty("NavigationOrderingMethod").SetValue(pubWeb, 0, null);
                                        taskDetailString.Append(" // " + xcAdminResources.ModifySorting + ":" + xcAdminResources.Automatic);
                                    }
                                    else if (siteData.blnSortStrPages)
                                    {
                                        pubWebType.GetProperty("NavigationOrderingMethod").SetValue(pubWeb, 1, null);
                                        taskDetailString.Append(" // " + xcAdminResources.ModifySorting + ":" + xcAdminResources.ManualwithAutomaticPageSorting);
                                    }
                                    else if (siteData.blnSortMnl)
                                    {
                                        pubWebType.GetProperty("NavigationOrderingMethod").SetValue(pubWeb, 2, null);
                                        taskDetailString.Append(" // " + xcAdminResources.ModifySorting + ":" + xcAdminResources.Manual);
                                    }
                                    if (siteData.UpdateNavSort)
                                    {
                                        // The sort field and direction are written only for
                                        // ordering method 0 or 1. Under fully manual ordering both
                                        // are left as they are on the target.
                                        if (siteData.blnSortAuto || siteData.blnSortStrPages)
                                        {
                                            pubWebType.GetProperty("NavigationAutomaticSortingMethod").SetValue(pubWeb, siteData.SortBy, null);
                                            taskDetailString.Append(" // " + xcAdminResources.Sortby + ":" + siteData.SortBystr);
                                            pubWebType.GetProperty("NavigationSortAscending").SetValue(pubWeb, siteData.blnSortOrderAsc, null);
                                            taskDetailString.Append(" // " + xcAdminResources.AscendingOrder + ":" + siteData.blnSortOrderAsc.ToString());
                                        }
                                    }
                                }
                            }
                        }
                        else
                            taskDetailString.Append(xcAdminResources.SetSiteProp_SortingOnPubSites);
                    }
                }
                if (siteData.blnMdfNaviDelTopLinkBar)
                {
                    if (spWeb.Navigation.TopNavigationBar != null)
                    {
                        // Walks the top bar from the last index down, so deleting a node does not
                        // shift the indexes still to be visited. A node is removed only when both
                        // configured strings are non-empty and each appears, ignoring case, in the
                        // node's title and URL respectively. Every matching node is deleted and
                        // gets its own task-detail entry.
                        for (int i = spWeb.Navigation.TopNavigationBar.Count - 1; i >= 0; i--)
                        {
                            SPNavigationNode currentNode = spWeb.Navigation.TopNavigationBar[i];
                            if (!string.IsNullOrEmpty(siteData.DeleteTopLinkBarTitle) && !string.IsNullOrEmpty(siteData.DeleteTopLinkBarURL) &&
                                currentNode.Title.ToLower().Contains(siteData.DeleteTopLinkBarTitle.ToLower()) &&
                                currentNode.Url.ToLower().Contains(siteData.DeleteTopLinkBarURL.ToLower()))
                            {
                                // Setting UseShared to false makes the web keep its own top link
                                // bar instead of the parent's before a node is removed from it.
                                spWeb.Navigation.UseShared = false;
                                currentNode.Delete();
                                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, xcAdminResources.TopLinkBarTitleAndURLDeleted + ":" + siteData.DeleteTopLinkBarTitle + "-" + siteData.DeleteTopLinkBarURL, false);
                            }
                        }
                    }
                    else
                    {
                        // With no top bar collection at all, only an error entry is written and
                        // nothing is deleted.
                        TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, xcAdminResources.DeleteTopLinkBarMsg, true);
                    }
                }
                if (siteData.blnMdfNaviAddTopLinkBar)
                {
                    // Nothing is added unless both a title and a URL are given.
                    if (!string.IsNullOrEmpty(siteData.AddTopLinkBarTitle) && !string.IsNullOrEmpty(siteData.AddTopLinkBarURL))
                    {
                        SPNavigationNode topNode;
                        int parentNodeId = 0;
                        bool nodeAdded = false;
                        // The third constructor argument marks the new node as external.
                        var nodeToAdd = new SPNavigationNode(siteData.AddTopLinkBarTitle, siteData.AddTopLinkBarURL, true);
                        // Errors while adding are caught here and written as a task detail, so the
                        // remaining settings in the outer try still run.
                        try
                        {

                            if (spWeb.Navigation.TopNavigationBar != null)
                            {
                                // UseShared is switched off first so the node goes onto this web's
                                // own bar. The first top-bar node's ParentId becomes the parent of
                                // the new node, placing it as a sibling of the existing top links.
                                // The loop only reads that first element.
                                spWeb.Navigation.UseShared = false;
                                foreach (SPNavigationNode node in spWeb.Navigation.TopNavigationBar)
                                {
                                    parentNodeId = node.ParentId;
                                    break;
                                }

                                // When the top bar has no nodes, parentNodeId stays 0 and a parent id is
                                // taken from the global nodes instead.
                                if ((parentNodeId == 0) && spWeb.Navigation.GlobalNodes.Count > 0)
                                {
                                    foreach (SPNavigationNode node in spWeb.Navigation.GlobalNodes)
                                    {
                                        parentNodeId = spWeb.Navigation.GlobalNodes[1].Id;
                                        break;
                                    }
                                }

                                // If no node matches parentNodeId, nothing is added, and the failure goes
                                // to the task detail rather than throwing.
                                topNode = spWeb.Navigation.GetNodeById(parentNodeId);
                                if (topNode != null)
                                {
                                    // AddAsLast appends the node after any existing children of
                                    // that parent.
                                    topNode.Children.AddAsLast(nodeToAdd);
                                    nodeAdded = true;
                                }
                                else
                                {
                                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, xcAdminResources.TopLinkBarNotAdded, true);
                                }
                            }
                            else
                            {
                                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, xcAdminResources.TopLinkBarNotAdded, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, ex.Message, true);
                        }
                        // Success is logged only when the node was actually attached. Failures
                        // have already been logged above.
                        if (nodeAdded)
                            TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, xcAdminResources.TopLinkBarTitleAndURLAdded + ":" + siteData.AddTopLinkBarTitle + "-" + siteData.AddTopLinkBarURL, false);
                    }
                }
                if (siteData.blnMdfTreeQuickLunch)
                {
                    // Quick launch and tree view are copied as booleans, and the log shows Enabled
                    // or DISABLED accordingly.
                    spWeb.QuickLaunchEnabled = siteData.blnEnableQuickLunch;
                    if (siteData.blnEnableQuickLunch)
                        taskDetailString.Append(" // " + xcAdminResources.QuickLunch + ":" + xcAdminResources.Enabled);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.QuickLunch + ":" + xcAdminResources.DISABLED);
                }
                if (siteData.blnMdfTreeView)
                {
                    spWeb.TreeViewEnabled = siteData.blnEnableTreeView;
                    if (siteData.blnEnableTreeView)
                        taskDetailString.Append(" // " + xcAdminResources.Treeview + ":" + xcAdminResources.Enabled);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.Treeview + ":" + xcAdminResources.DISABLED);
                }
                if (siteData.blnMdfLocale)
                {
                    // The uint and short casts mirror the casts made when reading the source, so
                    // ids copied from a source web round-trip unchanged.
                    spWeb.RegionalSettings.LocaleId = (uint)siteData.regionalLocalId;
                    taskDetailString.Append(" // " + xcAdminResources.RegLocal + ":" + siteData.regionalLocalIdstr);
                }
                if (siteData.blnMdfSortOrder)
                {
                    spWeb.RegionalSettings.Collation = (short)siteData.regionalSortOderId;
                    taskDetailString.Append(" // " + xcAdminResources.RegCol + ":" + siteData.regionalSortOderIdstr);
                }
                if (siteData.blnMdfTimeZone)
                {
                    // The time zone is set by its numeric ID, while the log shows
                    // regionalTimeZonestr as prepared in SiteData.
                    spWeb.RegionalSettings.TimeZone.ID = siteData.regionalTimeZone;
                    taskDetailString.Append(" // " + xcAdminResources.RegTimeZone + ":" + siteData.regionalTimeZonestr);
                }
                if (siteData.blnMdfTimeFormat)
                {
                    spWeb.RegionalSettings.Time24 = siteData.regionalTime24;
                    taskDetailString.Append(" // " + xcAdminResources.RegTimeFrmt + ":" + siteData.regionalTime24str);
                }
                if (siteData.blnMdfCalendar)
                {
                    spWeb.RegionalSettings.CalendarType = siteData.regionalCalendarType;
                    spWeb.RegionalSettings.AdjustHijriDays = siteData.regionalHijriDays;
                    taskDetailString.Append(" // " + xcAdminResources.RegCalendarType + ":" + siteData.regionalCalendarTypestr);
                    // A Hijri adjustment of zero is still written but not logged.
                    if (siteData.regionalHijriDays != 0)
                        taskDetailString.Append(" // " + xcAdminResources.RegHijri + ":" + siteData.regionalHijriDaysstr);
                }
                if (siteData.blnMdfAlternateCalendar)
                {
                    spWeb.RegionalSettings.AlternateCalendarType = siteData.regionalAlternateCalendarType;
                    taskDetailString.Append(" // " + xcAdminResources.RegAltertCalendar + ":" + siteData.regionalAlternateCalendarTypestr);
                }
                if (siteData.blnMdfWorkWeeks)
                {
                    // WorkDays is stored as a short on the web. The other four work-week values
                    // are assigned without conversion.
                    spWeb.RegionalSettings.WorkDays = (short)siteData.regionalWorkDays;
                    spWeb.RegionalSettings.FirstDayOfWeek = siteData.regionalFirstDayOfWeek;
                    spWeb.RegionalSettings.FirstWeekOfYear = siteData.regionalFirstWeekOfYear;
                    spWeb.RegionalSettings.WorkDayStartHour = siteData.regionalStartTime;
                    spWeb.RegionalSettings.WorkDayEndHour = siteData.regionalEndTime;
                    // Only leading commas are removed from the display text. For example,
                    // ",Monday,Friday" is logged as "Monday,Friday".
                    taskDetailString.Append(" // " + xcAdminResources.RegWorkDays + ":" + siteData.regionalWorkDaysstr.TrimStart(new char[] { ',' }));
                    taskDetailString.Append(" // " + xcAdminResources.RegFirstDayWeek + ":" + siteData.regionalFirstDayOfWeekstr);
                    taskDetailString.Append(" // " + xcAdminResources.RegFirstWofYear + ":" + siteData.regionalFirstWeekOfYearstr);
                    taskDetailString.Append(" // " + xcAdminResources.RegStartTime + ":" + siteData.regionalStartTimestr);
                    taskDetailString.Append(" // " + xcAdminResources.RegEndTime + ":" + siteData.regionalEndTimestr);
                }
                if (siteData.blnMdfVisibSiteContent)
                {
                    // The flag maps straight onto NoCrawl. False means the web is crawled, so it
                    // is logged as Allowed; true is logged as NotAllowed.
                    spWeb.NoCrawl = siteData.blnVisSiteContentAllow;
                    if (!siteData.blnVisSiteContentAllow)
                        taskDetailString.Append(" // " + xcAdminResources.VisSiteContent + ":" + xcAdminResources.Allowed);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.VisSiteContent + ":" + xcAdminResources.NotAllowed);
                }
                if (siteData.blnMdfVisibPageContent)
                {
                    // Automatic ASPX indexing is turned on each time before the mode is set. The
                    // log text is chosen from the value read back from spWeb, not from siteData,
                    // and Automatic is logged with the do-not-index text.
                    spWeb.AllowAutomaticASPXPageIndexing = true;
                    spWeb.ASPXPageIndexMode = (WebASPXPageIndexMode)siteData.VisSiteAspxPageContent;
                    if (spWeb.ASPXPageIndexMode == WebASPXPageIndexMode.Always)
                        taskDetailString.Append(" // " + xcAdminResources.VisASPX + ":" + xcAdminResources.Always);
                    if (spWeb.ASPXPageIndexMode == WebASPXPageIndexMode.Automatic)
                        taskDetailString.Append(" // " + xcAdminResources.VisASPX + ":" + xcAdminResources.DoNotIndexASPxPages);
                    if (spWeb.ASPXPageIndexMode == WebASPXPageIndexMode.Never)
                        taskDetailString.Append(" // " + xcAdminResources.VisASPX + ":" + xcAdminResources.Never);
                }
                if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                {
                    if (siteData.blnMdfOfflineClientAval)
                    {
                        // Offline availability is written through VersionCompatible and exists
                        // only on SPV14 and later, matching the read side.
                        VersionCompatible.UpdateOfflineClientAvailability(spWeb, siteData.blnOfflineClientAval);
                        var yesNo = string.Empty;
                        if (siteData.blnOfflineClientAval)
                            yesNo = xcAdminResources.yes;
                        else
                            yesNo = xcAdminResources.no;
                        taskDetailString.Append(" // " + xcAdminResources.SetSiteProp_OfflineClientAvailability + ":" + yesNo);
                    }
                }
                if (siteData.blnMdfRSS)
                {
                    // The syndication flag is copied as is and logged as Enabled or DISABLED.
                    spWeb.SyndicationEnabled = siteData.blnAllowRSS;
                    if (siteData.blnAllowRSS)
                        taskDetailString.Append(" // " + xcAdminResources.RSSAllow + ":" + xcAdminResources.Enabled);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.RSSAllow + ":" + xcAdminResources.DISABLED);
                }
                if (siteData.blnMdfRSSAdv)
                {
                    // A null TTL is written as "-1" and logged as cleared. A value is written as
                    // its decimal text; for example, 60 is stored as "60".
                    if (siteData.RSSTimeToLive != null)
                    {
                        spWeb.AllProperties["vti_rss_TimeToLive"] = siteData.RSSTimeToLive.ToString();
                        taskDetailString.Append(" // " + xcAdminResources.RSSTTL + ":" + siteData.RSSTimeToLive);
                    }
                    else
                    {
                        spWeb.AllProperties["vti_rss_TimeToLive"] = "-1";
                        taskDetailString.Append(" // " + xcAdminResources.RSSTTL + ":(" + xcAdminResources.Cleared + ")");
                    }

                    // The feed format is always set to Rss20 whatever the source had. The three
                    // ToString() calls require non-null strings in SiteData.
                    spWeb.AllProperties["vti_rss_FeedFormat"] = "Rss20";
                    spWeb.AllProperties["vti_rss_ManagingEditor"] = siteData.RSSMngEditor.ToString();
                    spWeb.AllProperties["vti_rss_Copyright"] = siteData.RSSCopyright.ToString();
                    spWeb.AllProperties["vti_rss_WebMaster"] = siteData.RSSWebmaster.ToString();
                    if (!string.IsNullOrEmpty(siteData.RSSMngEditor))
                        taskDetailString.Append(" // " + xcAdminResources.RSSMEdtr + ":" + siteData.RSSMngEditor);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.RSSMEdtr + ":(" + xcAdminResources.Cleared + ")");
                    if (!string.IsNullOrEmpty(siteData.RSSCopyright))
                        taskDetailString.Append(" // " + xcAdminResources.RSSCop + ":" + siteData.RSSCopyright);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.RSSCop + ":(" + xcAdminResources.Cleared + ")");
                    if (!string.IsNullOrEmpty(siteData.RSSWebmaster))
                        taskDetailString.Append(" // " + xcAdminResources.RSSWebMas + ":" + siteData.RSSWebmaster);
                    else
                        taskDetailString.Append(" // " + xcAdminResources.RSSWebMas + ":(" + xcAdminResources.Cleared + ")");
                }
                if (siteData.blnMdfCustomProperties)
                {
                    var farmGuid = SPAccess.getFarmGuid();
                    // SetCustomProperties returns one result string per property, joined with "; "
                    // for the log. For example, two results x and y become "x; y". No results give
                    // an empty string, and NoCustomPropertiesFound is logged instead.
                    var resultsFromSettingProperties = VersionCompatible.SetCustomProperties(farmGuid, spWeb.ID, spWeb.Site.ID, siteData.CustomProperties);
                    // The whole property collection is also serialized to XML and stored in the
                    // web's property bag under CustomPropertiesPropertyName. The key is added with
                    // a null value first when it is absent, then overwritten.
                    var xsz = new XmlSerializer(siteData.CustomProperties.GetType());
                    var sw = new StringWriter();
                    xsz.Serialize(sw, siteData.CustomProperties);
                    if (!spWeb.AllProperties.ContainsKey(CustomPropertiesPropertyName))
                        spWeb.AllProperties.Add(CustomPropertiesPropertyName, null);
                    spWeb.AllProperties[CustomPropertiesPropertyName] = sw.ToString();
                    siteData.CustomPropertiesResults = string.Join("; ", resultsFromSettingProperties);
                    if (string.IsNullOrEmpty(siteData.CustomPropertiesResults))
                        siteData.CustomPropertiesResults = xcAdminResources.NoCustomPropertiesFound;
                    taskDetailString.Append(" // " + xcAdminResources.CustomProperties + ":" + siteData.CustomPropertiesResults);
                }
                // A single commit covers all SPWeb properties, regional settings and property-bag
                // entries assigned above. The duplicate theme step below runs only after it
                // succeeds.
                spWeb.Update();
                // For duplicates on SPV14 and later, the theme is copied from the source,
                // identified by its GUIDs, after Update. Themestr is replaced by the text
                // SetSiteTheme returns, and that text is logged.
                if (siteData.blnMdfTheme && siteData.IsDuplicate)
                {
                    if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                    {
                        siteData.Themestr = VersionCompatible.SetSiteTheme(spWeb, siteData.SourceSiteGuid, siteData.SourceWebGuid);
                        taskDetailString.Append(" // " + xcAdminResources.ModifySiteTheme + ":" + siteData.Themestr);
                    }
                }

                #endregion
                // Remove(0, 4) strips the leading " // " of the first segment. For example, " //
                // Title:A // Description:B" becomes "Title:A // Description:B".
                if (!string.IsNullOrEmpty(taskDetailString.ToString()))
                {
                    TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, taskDetailString.Remove(0, 4).ToString(), true);
                }
            }
            catch (Exception ex)
            {
                // On failure, the message is recorded four ways: as a warning on siteData, as a
                // task detail with FAILURE_NOTE appended, in the error log, and as an error trace
                // line. The exception is not rethrown.
                siteData.addWarning("WARNING " + ex.Message);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spWeb, string.Format("{0} {1}", Common.GetExceptionString(ex), FAILURE_NOTE), true);

                Common.LogError(ex, string.Empty, "SetSiteProperties");
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActions.SiteActionsSwitch, 460);
            }
        }

        /// <summary>
        /// Reads the Publishing navigation, ribbon and sorting state of the web behind cpWeb into a
        /// dictionary of string keys mapped to boxed bool, int or string values. It returns an
        /// empty dictionary when MOSS is not installed, when only Foundation is present, or when
        /// the PublishingWeb type or its GetPublishingWeb method cannot be found. All entries are
        /// added through InsertPropValue.
        /// </summary>
        public static Dictionary<string, object> GetNavigState(IxcCPWeb cpWeb)
        {
            Dictionary<string, object> navSettings = new Dictionary<string, object>();
            if (SPAccess.isMossInstalled() && !SPAccessC.IsFoundationOnly())
            {
                //Loading the assembly file to get the values for sorting, ribbon,navigation.
                Assembly pubAssembly = Assembly.LoadFile(CoreCommon.GetDLLFullPath("Microsoft.SharePoint.Publishing.dll"));
                // The Publishing assembly is loaded by reflection from the path CoreCommon
                // resolves, and the PublishingWeb type is looked up by its full name.
                Type pubWebType = pubAssembly.GetType("Microsoft.SharePoint.Publishing.PublishingWeb");
                if (pubWebType != null)
                {
                    Type[] pubParam = new Type[1];
                    pubParam[0] = typeof(SPWeb);
                    MethodInfo getPubWeb = pubWebType.GetMethod("GetPublishingWeb");
                    if (getPubWeb != null)
                    {
                        xcSecurity.RunWithElevatedPrivileges(
                           delegate()
                           {
                               // The delegate opens its own SPSite and SPWeb from cpWeb.Url and
                               // disposes both through the using blocks. The reads below therefore
                               // run on objects created inside the elevated call, not on the
                               // caller's web.
                               using (SPSite site = new SPSite(cpWeb.Url))
                               {
                                   using (SPWeb sourceWeb = site.OpenWeb(SiteActions.GetDestRelativeUrl(cpWeb.Url, site.ServerRelativeUrl)))
                                   {
                                       object pubWeb = getPubWeb.Invoke(null, new object[] { sourceWeb });
                                       //Navigation,Ribbon,Sorting Values for SHAREPOINT_2007/SHAREPOINT_2010.
                                       if (VersionCompatible.VersionNumber < SPVersion.SPV14)
                                       {
                                           //Navigation Values.
                                           InsertPropValue("plHolderNavMOSS", true, navSettings);
                                           // The pl* entries record which navigation layout
                                           // applies to the running version. Nothing in this class
                                           // reads them, nor phSorting, cbSortStartPages,
                                           // uniqueLeftNavRadioButton or xcrbDesc.
                                           InsertPropValue("plNavOffice12", true, navSettings);
                                           InsertPropValue("plNavOffice14", false, navSettings);
                                           InsertPropValue("plRibbon", false, navSettings);
                                           // Before SPV14, only subsite and page inclusion are
                                           // captured. Each becomes a bool entry read back by
                                           // GetValueFromNavigationSettings.
                                           if ((bool)pubWebType.GetProperty("IncludeSubSitesInNavigation").GetValue(pubWeb, null))
                                           {
                                               InsertPropValue("rbShowSubSites", true, navSettings);
                                           }
                                           else
                                           {
                                               InsertPropValue("rbShowSubSites", false, navSettings);
                                           }

                                           if ((bool)pubWebType.GetProperty("IncludePagesInNavigation").GetValue(pubWeb, null))
                                           {
                                               InsertPropValue("rbShowPages", true, navSettings);
                                           }
                                           else
                                           {
                                               InsertPropValue("rbShowPages", false, navSettings);
                                           }
                                       }
                                       else
                                       {
                                           //Navigation Data
                                           InsertPropValue("plHolderNavMOSS", true, navSettings);
                                           InsertPropValue("plNavOffice12", false, navSettings);
                                           InsertPropValue("plNavOffice14", true, navSettings);
                                           InsertPropValue("plRibbon", true, navSettings);
                                           PropertyInfo navProperty = pubWebType.GetProperty("Navigation");
                                           var portalNavType = pubAssembly.GetType("Microsoft.SharePoint.Publishing.Navigation.PortalNavigation");
                                           // Each value is read from the PortalNavigation object,
                                           // which is fetched again through navProperty for every
                                           // property.
                                           var inheritTopNav = (bool)portalNavType.GetProperty("InheritGlobal").GetValue(navProperty.GetValue(pubWeb, null), null);
                                           InsertPropValue("inheritTopNavRadioButton", inheritTopNav, navSettings);
                                           var bShowSubsitesGlobal = (bool)portalNavType.GetProperty("GlobalIncludeSubSites").GetValue(navProperty.GetValue(pubWeb, null), null);
                                           InsertPropValue("rdShowSubsitesGlobal", bShowSubsitesGlobal, navSettings);
                                           var bShowPagesGlobal = (bool)portalNavType.GetProperty("GlobalIncludePages").GetValue(navProperty.GetValue(pubWeb, null), null);
                                           InsertPropValue("rdShowPagesGlobal", bShowPagesGlobal, navSettings);
                                           // Child limits are stored as strings formatted with
                                           // CurrentUICulture, not as ints. RefreshSiteProperties
                                           // parses them back with Convert.ToInt32, and they must
                                           // not be read through GetValueFromNavigationSettings.
                                           var uMaxItemsGlobal = ((int)portalNavType.GetProperty("GlobalDynamicChildLimit").GetValue(navProperty.GetValue(pubWeb, null), null)).ToString(CultureInfo.CurrentUICulture);
                                           InsertPropValue("txtMaxDynamicItemsGlobal", uMaxItemsGlobal, navSettings);
                                           var inheritLeftNavCurrent = (bool)portalNavType.GetProperty("InheritCurrent").GetValue(navProperty.GetValue(pubWeb, null), null);
                                           InsertPropValue("inheritLeftNavRadioButton", inheritLeftNavCurrent, navSettings);
                                           var siblingLeftNavCurrent = (bool)portalNavType.GetProperty("ShowSiblings").GetValue(navProperty.GetValue(pubWeb, null), null);
                                           InsertPropValue("showSiblingsLeftNavRadioButton", siblingLeftNavCurrent, navSettings);
                                           // Unique current navigation is derived as neither
                                           // inheriting nor showing siblings. For example,
                                           // InheritCurrent false and ShowSiblings false give
                                           // true.
                                           var uniqueLeftNavCurrent = (!(bool)portalNavType.GetProperty("InheritCurrent").GetValue(navProperty.GetValue(pubWeb, null), null) &&
                                               !siblingLeftNavCurrent);
                                           InsertPropValue("uniqueLeftNavRadioButton", uniqueLeftNavCurrent, navSettings);
                                           var bShowSubsitesCurrent = (bool)portalNavType.GetProperty("CurrentIncludeSubSites").GetValue(navProperty.GetValue(pubWeb, null), null);
                                           InsertPropValue("rdShowSubsitesCurrent", bShowSubsitesCurrent, navSettings);
                                           var bShowPagesCurrent = (bool)portalNavType.GetProperty("CurrentIncludePages").GetValue(navProperty.GetValue(pubWeb, null), null);
                                           InsertPropValue("rdShowPagesCurrent", bShowPagesCurrent, navSettings);
                                           var uMaxItemsCurrent = ((int)portalNavType.GetProperty("CurrentDynamicChildLimit").GetValue(navProperty.GetValue(pubWeb, null), null)).ToString(CultureInfo.CurrentUICulture);
                                           InsertPropValue("txtMaxDynamicItemsCurrent", uMaxItemsCurrent, navSettings);
                                           //Ribbon                                         
                                           var bShowRibbon = GetBooleanProperty(sourceWeb.AllProperties, "__DisplayShowHideRibbonActionId", false);
                                           InsertPropValue("rdShowRibbon", bShowRibbon, navSettings);
                                       }
                                       //Sorting Data
                                       if (pubWebType != null)
                                       {
                                           var navOrderMethodProp = pubWebType.GetProperty("NavigationOrderingMethod");
                                           if (navOrderMethodProp != null)
                                           {
                                               // True when any page-inclusion entry recorded above
                                               // is true: rbShowPages before SPV14, or the current
                                               // or global page flags afterwards. It decides the
                                               // start-pages entries for ordering methods 1 and 2.
                                               var showsPagesInNavigation = (navSettings.ContainsKey("rbShowPages") && (bool)navSettings["rbShowPages"]) ||
                                                   (navSettings.ContainsKey("rdShowPagesCurrent") && (bool)navSettings["rdShowPagesCurrent"]) ||
                                                   (navSettings.ContainsKey("rdShowPagesGlobal") && (bool)navSettings["rdShowPagesGlobal"]);
                                               // Ordering methods 0, 1 and 2 each set their own
                                               // combination of keys. Any other value inserts no
                                               // sorting keys, although the sort field and
                                               // direction are still read below.
                                               int iOrderingMethod = (int)navOrderMethodProp.GetValue(pubWeb, null);
                                               if (iOrderingMethod == 0)
                                               {
                                                   InsertPropValue("rbSortA", true, navSettings);
                                                   InsertPropValue("phSorting", true, navSettings);
                                                   InsertPropValue("cbSortStartPages", false, navSettings);
                                               }
                                               else if (iOrderingMethod == 2)
                                               {
                                                   InsertPropValue("rbSortM", true, navSettings);
                                                   InsertPropValue("phSorting", false, navSettings);
                                                   if (showsPagesInNavigation)
                                                   {
                                                       InsertPropValue("cbSortStartPages", true, navSettings);
                                                   }
                                                   else
                                                   {
                                                       InsertPropValue("cbSortStartPages", false, navSettings);
                                                   }
                                               }
                                               else if (iOrderingMethod == 1)
                                               {
                                                   // For method 1, cbSortStartPages is first set true
                                                   // and then replaced with false when no pages are
                                                   // shown. This works because InsertPropValue
                                                   // overwrites. cbSortStartPagesChecked is inserted
                                                   // only here, and only with pages shown.
                                                   InsertPropValue("rbSortM", true, navSettings);
                                                   InsertPropValue("cbSortStartPages", true, navSettings);
                                                   if (showsPagesInNavigation)
                                                   {
                                                       InsertPropValue("phSorting", true, navSettings);
                                                       InsertPropValue("cbSortStartPagesChecked", true, navSettings);
                                                   }
                                                   else
                                                   {
                                                       InsertPropValue("cbSortStartPages", false, navSettings);
                                                       InsertPropValue("phSorting", false, navSettings);
                                                   }
                                               }
                                               // The sort field and direction are captured only
                                               // when the ordering method is not 2. oMtd2 holds the
                                               // automatic sorting method as a boxed int.
                                               if (iOrderingMethod != 2)
                                               {
                                                   PropertyInfo navOrderMeth = pubWebType.GetProperty("NavigationAutomaticSortingMethod");
                                                   if (navOrderMeth != null)
                                                   {
                                                       int iAutoSortOrder = (int)navOrderMeth.GetValue(pubWeb, null);
                                                       InsertPropValue("oMtd2", iAutoSortOrder, navSettings);
                                                       PropertyInfo navAscProp = pubWebType.GetProperty("NavigationSortAscending");
                                                       if (navAscProp != null)
                                                       {
                                                           var bAsc = (bool)navAscProp.GetValue(pubWeb, null);
                                                           // Defaults to ascending, then flips both keys when
                                                           // NavigationSortAscending is false. The flip relies
                                                           // on InsertPropValue replacing existing keys.
                                                           InsertPropValue("xcrbAsc", true, navSettings);
                                                           InsertPropValue("xcrbDesc", false, navSettings);
                                                           if (!bAsc)
                                                           {
                                                               InsertPropValue("xcrbAsc", false, navSettings);
                                                               InsertPropValue("xcrbDesc", true, navSettings);
                                                           }
                                                       }
                                                   }
                                               }
                                           }
                                       }
                                   }
                               }
                           }
                       );
                    }
                }
            }

            // The dictionary may be partially filled if a reflected property is missing and throws
            // partway through the delegate.
            return navSettings;
        }

        /// <summary>
        /// Returns false when the key is absent. The stored value must be a boxed bool, otherwise
        /// the cast throws InvalidCastException. The string child-limit entries and the int oMtd2
        /// entry are therefore read directly by the caller instead.
        /// </summary>
        public static bool GetValueFromNavigationSettings(Dictionary<string, object> dict, string key)
        {
            return dict.ContainsKey(key) && (bool)dict[key];
        }

        /// <summary>
        /// Adds or replaces the entry for cName. Removing first means Add never throws on a
        /// duplicate key, and the last call for a key wins. GetNavigState relies on this when it
        /// corrects earlier defaults.
        /// </summary>
        public static void InsertPropValue(string cName, object cValue, Dictionary<string, object> dict)
        {
            if (dict.ContainsKey(cName))
            {
                dict.Remove(cName);
            }

            dict.Add(cName, cValue);
        }

        /// <summary>
        /// Lists all locales the web offers, keyed and sorted by display name, with the LCID as a
        /// decimal string for the value. It runs elevated with its own SPSite and SPWeb.
        /// SortedList.Add throws ArgumentException if two locales share a display name.
        /// </summary>
        public static SortedList<string, string> PopLocaleList(IxcCPWeb cpWeb)
        {
            SortedList<string, string> sdl = new SortedList<string, string>();
            xcSecurity.RunWithElevatedPrivileges(
                delegate()
                {
                    using (SPSite site = new SPSite(cpWeb.Url))
                    {
                        using (SPWeb sourceWeb = site.OpenWeb(SiteActions.GetDestRelativeUrl(cpWeb.Url, site.ServerRelativeUrl)))
                        {
                            foreach (SPLocale lc in sourceWeb.RegionalSettings.Locales)
                            {
                                // The value uses LCID.ToString(), which is the same form
                                // RefreshSiteProperties compares against LocaleId.ToString().
                                sdl.Add(lc.DisplayName, lc.LCID.ToString());
                            }
                        }
                    }
                }
                );
            return sdl;
        }

        /// <summary>
        /// Reads a property-bag entry as a bool. A missing key returns defaultValue. Strings such
        /// as "True" or "False", as written for the ribbon flag, are parsed without regard to case.
        /// A value whose type cannot be converted raises InvalidCastException, which also returns
        /// defaultValue.
        /// </summary>
        public static bool GetBooleanProperty(Hashtable properties, string propertyName, bool defaultValue)
        {
            if (!properties.ContainsKey(propertyName))
            {
                return defaultValue;
            }

            try
            {
                return Convert.ToBoolean(properties[propertyName], CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
        }
    }
}
