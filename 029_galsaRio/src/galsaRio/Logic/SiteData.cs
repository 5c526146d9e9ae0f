/*
 * Holds the options a user picks for changing a site's properties, and turns them into a
 * two-column summary table and a list of validation messages. Callers set the public fields. Each
 * group of values is paired with a blnMdf or blnSet flag that decides whether BuildDisplayTable
 * reports that group. BuildDisplayTable first lets the base class add its rows, then appends one
 * header row per settings group, plus detail rows for the flagged groups; a product version number
 * chooses between some groups. Validate checks only the top-link-bar add and delete options and
 * returns the messages as a list, which is empty when nothing is missing.
 */
using System;
using System.Security;
using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;


namespace galsaRio.Logic
{
    /// <summary>
    /// Marked serializable, and its state is the plain public fields declared below; the
    /// constructor leaves everything at the field initializers.
    /// </summary>
    [Serializable]
    public class SiteData : ActionDataHolder, Belvovan.Core.Logic.IValidatedModel
    {
        public bool blnRun = false;

        /// <summary>
        /// Of the theme fields, only Themestr reaches the summary, and only when blnMdfTheme is
        /// set.
        /// </summary>
        public string Theme = "";
        public string Themestr = "";
        public string ThemeImageURL = "";
        public string SerializedTheme = "";
        public bool blnMdfTheme = false;

        /// <summary>
        /// Title and description are reported when blnSetSiteTitle and blnSetSiteDesc are set, not
        /// through a blnMdf flag.
        /// </summary>
        public string SiteTitle = "";
        public string SiteDesc = "";
        /// <summary>
        /// Gates two rows together: the icon URL row and the icon description row.
        /// </summary>
        public bool blnMdfIcon = false;

        public string IconURL = "";
        public string IconDesc = "";

        public string PubhAssmPath = "";
        /// <summary>
        /// Read only when the version number passed to BuildDisplayTable is below 14; from 14 up,
        /// blnMdfGlobalNav and blnMdfCurrentNav are read instead.
        /// </summary>
        public bool blnMdfNaviSubSitePages = false;

        public bool blnMdfGlobalNav = false;
        public bool blnMdfCurrentNav = false;
        public bool blnMdfRibbon = false;
        public bool blnMdfNaviSorting = false;
        public bool blnMdfNaviDelTopLinkBar = false;
        public bool blnMdfNaviAddTopLinkBar = false;
        public bool blnMdfTreeQuickLunch = false;
        public bool blnMdfTreeView = false;
        public bool blnMdfReg = false;
        public bool blnMdfVisibSiteContent = false;
        public bool blnMdfVisibPageContent = false;
        public bool blnMdfOfflineClientAval = false;
        public bool blnMdfRSS = false;
        public bool blnMdfRSSAdv = false;

        public bool blnMdfVisualUpdate = false;
        /// <summary>
        /// Read only when blnMdfVisualUpdate is set; 1, 2 and 3 each pick one of the three
        /// user-interface labels, and any other value, including the default 0, leaves the row's
        /// Value unset.
        /// </summary>
        public int intVisualUpdate = 0;

        public bool blnSetSiteTitle = false;
        public bool blnSetSiteDesc = false;
        public bool blnShowSubSites = false;
        public bool blnShowPages = false;

        /// <summary>
        /// Unlike most groups, the access-request and anonymous-access rows are gated by these
        /// value flags themselves rather than by a separate blnMdf flag.
        /// </summary>
        public bool blnAllowAccessRequest;
        public string RequestEMail = "";

        /// <summary>
        /// The three blnAA flags are tested in the order EntireWeb, ListsLibraries, Nothing, and
        /// the first true one picks the displayed text.
        /// </summary>
        public bool blnAllowAnnonymous;
        public bool blnAAEntireWeb;
        public bool blnAAListsLibraries;
        public bool blnAANothing;

        /// <summary>
        /// Global and current navigation choices, read for version 14 and later; a null child limit
        /// adds no limit row.
        /// </summary>
        public bool blnInheritTopNavGlobal;
        public bool blnInheritLeftNavCurrent;
        public bool blnSiblingLeftNavCurrent;
        public bool blnShowSubsitesGlobal;
        public bool blnShowPagesGlobal;
        public int? intChildLimitGlobal;
        public int? intChildLimitCurrent;
        public bool blnShowPagesCurrent;
        public bool blnShowSubsitesCurrent;
        public bool blnShowRibbon;

        /// <summary>
        /// The delete rows show both title and URL criteria, but Validate requires only the title.
        /// </summary>
        public string DeleteTopLinkBarTitle = "";
        public string DeleteTopLinkBarURL = "";

        public string AddTopLinkBarTitle = "";
        public string AddTopLinkBarURL = "";

        /// <summary>
        /// If both blnSortAuto and blnSortMnl are true, the manual text wins because it is assigned
        /// second; if neither is true, the row's Value stays unset.
        /// </summary>
        public bool blnSortAuto = false;
        public bool blnSortMnl = false;
        public bool blnSortStrPages = false;
        public bool blnSortOrderAsc;

        public int SortBy;
        public int ThemeIndex;

        public bool blnEnableQuickLunch;
        public bool blnEnableTreeView;

        /// <summary>
        /// Numeric regional values; of these, BuildDisplayTable reads only regionalHijriDays and
        /// shows the matching str fields instead.
        /// </summary>
        public ushort regionalTimeZone = 0;
        public bool regionalTime24;

        public uint regionalFirstDayOfWeek;

        public int regionalLocalId = -1;
        public int regionalSortOderId = -1;
        /// <summary>
        /// Starts at -10, which is non-zero, so the Hijri adjustment row appears with the calendar
        /// group unless this is set to 0.
        /// </summary>
        public short regionalHijriDays = -10;
        public short regionalCalendarType = -1;

        public short regionalAlternateCalendarType = -1;

        public int regionalWorkDays = -1;
        public short regionalFirstWeekOfYear = -1;
        public short regionalStartTime = -1;
        public short regionalEndTime = -1;

        /// <summary>
        /// Preformatted display text for each regional setting, copied into the summary as is,
        /// except that leading commas are trimmed from regionalWorkDaysstr.
        /// </summary>
        public string regionalLocalIdstr = "";
        public string regionalSortOderIdstr = "";
        public string regionalTimeZonestr = "";
        public string regionalTime24str = "";
        public string regionalHijriDaysstr = "";
        public string regionalCalendarTypestr = "";

        public string regionalAlternateCalendarTypestr = "";

        public string regionalWorkDaysstr = "";
        public string regionalFirstDayOfWeekstr = "";
        public string regionalFirstWeekOfYearstr = "";
        public string regionalStartTimestr = "";
        public string regionalEndTimestr = "";

        /// <summary>
        /// One flag per regional row or block; blnMdfWorkWeeks alone adds five rows: work days,
        /// first day of week, first week of year, start time and end time.
        /// </summary>
        public bool blnMdfLocale = false;
        public bool blnMdfSortOrder = false;
        public bool blnMdfTimeZone = false;
        public bool blnMdfTimeFormat = false;
        public bool blnMdfCalendar = false;

        public bool blnMdfAlternateCalendar = false;

        public bool blnMdfWorkWeeks = false;

        public bool blnVisSiteContentAllow = false;

        public bool blnOfflineClientAval = false;

        /// <summary>
        /// RSSTimeToLive is nullable, and null shows as Blank in the summary; setting RSSHidden
        /// removes the whole RSS group, header included.
        /// </summary>
        public bool blnAllowRSS;
        public int? RSSTimeToLive;
        public string RSSCopyright = "";
        public string RSSMngEditor = "";
        public string RSSWebmaster = "";
        public bool RSSHidden = false;

        /// <summary>
        /// The summary shows only the prepared text in CustomPropertiesResults, not the list.
        /// </summary>
        public List<CustomPropertiesData> CustomProperties;
        public bool blnMdfCustomProperties = false;
        public string CustomPropertiesResults = "";

        /// <summary>
        /// Each member is shown through the resource string of the same name; the field below
        /// defaults to DoNotIndex.
        /// </summary>
        public enum ASPXPageContent
        {
            DoNotIndex,
            AlwaysIndex,
            NeverIndex
        }
        public ASPXPageContent VisSiteAspxPageContent = ASPXPageContent.DoNotIndex;

        /// <summary>
        /// SortBystr starts as null, which IsNullOrEmpty treats like an empty string, so no Sortby
        /// or SortOrder rows appear until it is given text.
        /// </summary>
        public string SortBystr;
        public bool UpdateNavSort = false;

        public bool IsDuplicate = false;

        public string SourceSiteGuid = "";
        public string SourceWebGuid = "";
        public string SourceName = "";

        /// <summary>
        /// Empty; every default comes from the field initializers above.
        /// </summary>
        public SiteData()
        {

        }

        /// <summary>
        /// Appends rows with a Section label and a Value to the given table, which must already
        /// have columns with those two names. Each settings group gets a header row with an empty
        /// Value even when none of its options changed, so the groups always appear in the same
        /// order. Detail rows follow only for flagged options. A VersionNumber below 14 picks the
        /// older subsites-and-pages rows; 14 or more picks global and current navigation, plus
        /// offline availability.
        /// </summary>
        public override void BuildDisplayTable(System.Data.DataTable table, int VersionNumber)
        {
            // Runs first, so the rows added by the base class sit above the site rows.
            base.BuildDisplayTable(table, VersionNumber);

            // One row variable is reused: each block calls NewRow, fills both columns and adds the
            // row before the next NewRow.
            DataRow tr;

            tr = table.NewRow();
            tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteTheme;
            tr["Value"] = "";
            table.Rows.Add(tr);

            // The theme row shows the display text Themestr, not the Theme or ThemeImageURL
            // values.
            if (this.blnMdfTheme == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifySiteTheme;
                tr["Value"] = this.Themestr;
                table.Rows.Add(tr);
            }

            tr = table.NewRow();
            tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteIcon;
            tr["Value"] = "";
            table.Rows.Add(tr);

            // The title and description rows sit under the SiteIcon header, since no other header
            // comes between them.
            if (this.blnSetSiteTitle == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifySiteTitle;
                // Trim runs before the emptiness test, so whitespace-only text counts as blank: "
                // " gives Blank plus a space, and "Team" gives "Team ". Trim would throw on null,
                // so these string fields must not be set to null.
                if (!string.IsNullOrEmpty(this.SiteTitle.Trim()))
                {
                    tr["Value"] = this.SiteTitle + " ";
                }
                else if (string.IsNullOrEmpty(this.SiteTitle.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }
                table.Rows.Add(tr);
            }

            if (this.blnSetSiteDesc == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifySiteDescription;
                if (!string.IsNullOrEmpty(this.SiteDesc.Trim()))
                {
                    tr["Value"] = this.SiteDesc + " ";
                }
                else if (string.IsNullOrEmpty(this.SiteDesc.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }
                table.Rows.Add(tr);
            }

            if (this.blnMdfIcon == true)
            {
                tr = table.NewRow();
                // Both icon rows use the same blank handling as the title row, one for the URL and
                // one for the description.
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifyIconURL;
                if (!string.IsNullOrEmpty(this.IconURL.Trim()))
                {
                    tr["Value"] = this.IconURL + " ";
                }
                else if (string.IsNullOrEmpty(this.IconURL.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifyIconDescription;
                if (!string.IsNullOrEmpty(this.IconDesc.Trim()))
                {
                    tr["Value"] = this.IconDesc + " ";
                }
                else if (string.IsNullOrEmpty(this.IconDesc.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }
                table.Rows.Add(tr);
            }

            if (this.blnMdfVisualUpdate == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.VisualUpgrade;
                // 1, 2 or 3 pick a label; any other value still adds the row, with Value left at
                // the column's default.
                if (intVisualUpdate == 1)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.UsePreviousUserInterface;
                }
                else if (intVisualUpdate == 2)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.PreviewUpdatedUserInterface;
                }
                else if (intVisualUpdate == 3)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.UpdateUserInterface;
                }
                table.Rows.Add(tr);
            }

            // Access settings header; the access rows below are gated by their own value flags.
            tr = table.NewRow();
            tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteAccessSettings;
            tr["Value"] = "";
            table.Rows.Add(tr);

            if (this.blnAllowAccessRequest == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifyRequestAccess;
                if (!string.IsNullOrEmpty(this.RequestEMail.Trim()))
                {
                    // Shows the e-mail with a trailing space, or Blank when it is empty or
                    // whitespace.
                    tr["Value"] = this.RequestEMail + " ";
                }
                else if (string.IsNullOrEmpty(this.RequestEMail.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }

                table.Rows.Add(tr);
            }
            if (this.blnAllowAnnonymous == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifyAnonymousAccess;
                // EntireWeb is tested first, so it wins when several blnAA flags are true; if none
                // is true, the row is added without a Value.
                if (this.blnAAEntireWeb)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.ModifyAnonymousAccessOn + " ";
                }
                else if (this.blnAAListsLibraries)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.ModifyAnonymousAccessEnabled + " ";
                }
                else if (this.blnAANothing)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.ModifyAnonymousAccessDisabled + " ";
                }
                table.Rows.Add(tr);
            }

            tr = table.NewRow();
            tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteNavSettings;
            tr["Value"] = "";
            table.Rows.Add(tr);

            // Versions below 14 show the older single subsites-and-pages setting, whose two child
            // rows report Enabled or Cleared.
            if (VersionNumber < 14)
            {
                if (this.blnMdfNaviSubSitePages == true)
                {
                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifySubsitesandPages;
                    tr["Value"] = "";
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteNavSettings + " " + Belvovan.CommonCore.xcAdminResources.ShowSubsites;
                    if (this.blnShowSubSites == true)
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Enabled;
                    }
                    else
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Cleared;
                    }
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteNavSettings + " " + Belvovan.CommonCore.xcAdminResources.ShowPages;
                    if (this.blnShowPages == true)
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Enabled;
                    }
                    else
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Cleared;
                    }
                    table.Rows.Add(tr);
                }
            }
            else
            {
                // Global navigation: a row whose Section names the chosen inheritance option and
                // whose Value is Selected, then show/hide rows for subsites and pages.
                if (this.blnMdfGlobalNav == true)
                {
                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.Modify + " " + Belvovan.CommonCore.xcAdminResources.SetSiteProp_GlobalNavigation;
                    tr["Value"] = "";
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    if (this.blnInheritTopNavGlobal == true)
                    {
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_DisplaySameNavigation;
                    }
                    else
                    {
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_DisplayNavBelowCurrentSite;
                    }
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Selected;
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.ShowSubsites;
                    if (this.blnShowSubsitesGlobal == true)
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Show;
                    }
                    else
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Hide;
                    }
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.ShowPages;
                    if (this.blnShowPagesGlobal == true)
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Show;
                    }
                    else
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Hide;
                    }
                    table.Rows.Add(tr);

                    // The nullable limit goes into Value as its int; for example, 20 puts 20 in
                    // the row.
                    if (this.intChildLimitGlobal != null)
                    {
                        tr = table.NewRow();
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_GlobalNavDynamicLimit;
                        tr["Value"] = this.intChildLimitGlobal;
                        table.Rows.Add(tr);
                    }
                }

                if (this.blnMdfCurrentNav == true)
                {
                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.Modify + " " + Belvovan.CommonCore.xcAdminResources.SetSiteProp_CurrentNav;
                    tr["Value"] = "";
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    // Three-way choice for current navigation: inherit wins over sibling, and the
                    // unique option is the fallback when both are false.
                    if (this.blnInheritLeftNavCurrent == true)
                    {
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_DisplaySameNavigation;
                    }
                    else if (this.blnSiblingLeftNavCurrent == true)
                    {
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_CurrentNavSibling;
                    }
                    else
                    {
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_CurrentNavUnique;
                    }
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Selected;
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.ShowSubsites;
                    if (this.blnShowSubsitesCurrent == true)
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Show;
                    }
                    else
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Hide;
                    }
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.ShowPages;
                    if (this.blnShowPagesCurrent == true)
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Show;
                    }
                    else
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Hide;
                    }
                    table.Rows.Add(tr);

                    // Same rule as the global limit: the row appears only when a limit has been
                    // set.
                    if (this.intChildLimitCurrent != null)
                    {
                        tr = table.NewRow();
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_CurrentNavDynamicLimit;
                        tr["Value"] = this.intChildLimitCurrent;
                        table.Rows.Add(tr);
                    }
                }
            }

            // The sorting group adds a heading row, then the auto/manual row and the start-pages
            // row, whenever blnMdfNaviSorting is set.
            if (this.blnMdfNaviSorting == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifySorting;
                tr["Value"] = "";
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteNavSettings + " " + Belvovan.CommonCore.xcAdminResources.SortAutomaticallyManually;
                if (this.blnSortAuto == true)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.SortAuto;
                }
                if (this.blnSortMnl == true)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.SortManually;
                }
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteNavSettings + " " + Belvovan.CommonCore.xcAdminResources.SortStartPagesAutomatically;
                // The start-pages option applies only to manual sorting; otherwise the row is
                // still added, with an empty Value.
                if (this.blnSortMnl == true)
                {
                    if (this.blnSortStrPages == true)
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Enabled;
                    }
                    else
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Cleared;
                    }
                }
                else
                {
                    tr["Value"] = "";
                }
                table.Rows.Add(tr);

                // Without UpdateNavSort, no automatic-sorting rows follow, even if SortBystr holds
                // text.
                if (this.UpdateNavSort == true)
                {
                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.AutomaticSorting;
                    tr["Value"] = "";
                    table.Rows.Add(tr);

                    // Sort field and sort order appear together, and only when sort field text is
                    // present; a false blnSortOrderAsc shows descending.
                    if (!string.IsNullOrEmpty(this.SortBystr))
                    {
                        tr = table.NewRow();
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.Sortby;
                        tr["Value"] = this.SortBystr;
                        table.Rows.Add(tr);

                        tr = table.NewRow();
                        tr["Section"] = Belvovan.CommonCore.xcAdminResources.SortOrder;
                        if (this.blnSortOrderAsc == true)
                        {
                            tr["Value"] = Belvovan.CommonCore.xcAdminResources.AscendingOrder;
                        }
                        else
                        {
                            tr["Value"] = Belvovan.CommonCore.xcAdminResources.DescendingOrder;
                        }
                        table.Rows.Add(tr);
                    }
                }
            }

            if (this.blnMdfRibbon == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.Modify + " " + Belvovan.CommonCore.xcAdminResources.SetSiteProp_Ribbon;
                tr["Value"] = "";
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_Ribbon;
                // Same show/hide mapping as the navigation rows, written as a conditional
                // expression.
                tr["Value"] = (this.blnShowRibbon) ? Belvovan.CommonCore.xcAdminResources.Show : Belvovan.CommonCore.xcAdminResources.Hide;
                table.Rows.Add(tr);
            }

            if (this.blnMdfNaviDelTopLinkBar == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.DeleteLinkintheTopLinkBar;
                tr["Value"] = "";
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.DeleteLinkintheTopLinkBar + " " + Belvovan.CommonCore.xcAdminResources.IfLinkContainsTitle;
                // The delete criteria rows use the same trim-and-Blank handling as the title rows.
                if (!string.IsNullOrEmpty(this.DeleteTopLinkBarTitle.Trim()))
                {
                    tr["Value"] = this.DeleteTopLinkBarTitle + " ";
                }
                else if (string.IsNullOrEmpty(this.DeleteTopLinkBarTitle.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.DeleteLinkintheTopLinkBar + " " + Belvovan.CommonCore.xcAdminResources.ANDIfLinkContainsURL;
                if (!string.IsNullOrEmpty(this.DeleteTopLinkBarURL.Trim()))
                {
                    tr["Value"] = this.DeleteTopLinkBarURL + " ";
                }
                else if (string.IsNullOrEmpty(this.DeleteTopLinkBarURL.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }
                table.Rows.Add(tr);
            }

            // Adding a link reports its title and URL; Validate requires both when this flag is
            // set.
            if (this.blnMdfNaviAddTopLinkBar == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.AddLinkintheTopLinkBar;
                tr["Value"] = "";
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.AddLinkintheTopLinkBar + " " + Belvovan.CommonCore.xcAdminResources.Title;
                if (!string.IsNullOrEmpty(this.AddTopLinkBarTitle.Trim()))
                {
                    tr["Value"] = this.AddTopLinkBarTitle + " ";
                }
                else if (string.IsNullOrEmpty(this.AddTopLinkBarTitle.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.AddLinkintheTopLinkBar + " " + Belvovan.CommonCore.xcAdminResources.URL;
                if (!string.IsNullOrEmpty(this.AddTopLinkBarURL.Trim()))
                {
                    tr["Value"] = this.AddTopLinkBarURL + " ";
                }
                else if (string.IsNullOrEmpty(this.AddTopLinkBarURL.Trim()))
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                }
                table.Rows.Add(tr);
            }

            tr = table.NewRow();
            tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteTreeView;
            tr["Value"] = "";
            table.Rows.Add(tr);

            // Quick launch and tree view are reported separately, each with its own gate flag, as
            // Enabled or Cleared.
            if (this.blnMdfTreeQuickLunch == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.EnableQuickLunch;
                if (this.blnEnableQuickLunch == true)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Enabled;
                }
                else
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Cleared;
                }
                table.Rows.Add(tr);
            }

            if (this.blnMdfTreeView == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.EnableTreeView;
                if (this.blnEnableTreeView == true)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Enabled;
                }
                else
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Cleared;
                }
                table.Rows.Add(tr);
            }

            tr = table.NewRow();
            tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings;
            tr["Value"] = "";
            table.Rows.Add(tr);

            // Each regional row copies its prepared str field; the numeric fields are not
            // formatted here.
            if (this.blnMdfLocale == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.Locale;
                tr["Value"] = this.regionalLocalIdstr;
                table.Rows.Add(tr);
            }

            if (this.blnMdfSortOrder == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.SortOrder;
                tr["Value"] = this.regionalSortOderIdstr;
                table.Rows.Add(tr);
            }

            if (this.blnMdfTimeZone == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.TimeZone;
                tr["Value"] = this.regionalTimeZonestr;
                table.Rows.Add(tr);
            }

            if (this.blnMdfTimeFormat == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.TimeFormat;
                tr["Value"] = this.regionalTime24str;
                table.Rows.Add(tr);
            }

            if (this.blnMdfCalendar == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.Calendar;
                tr["Value"] = this.regionalCalendarTypestr;
                table.Rows.Add(tr);

                // A zero adjustment adds no row; with the -10 initial value, the row does appear.
                if (this.regionalHijriDays != 0)
                {
                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.HijriDaysAdjustment;
                    tr["Value"] = this.regionalHijriDaysstr;
                    table.Rows.Add(tr);
                }
            }

            if (this.blnMdfAlternateCalendar == true)
            {
                tr = table.NewRow();
                // The word Alternate here is a literal English string placed between the resource
                // texts, not a resource.
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " Alternate " + Belvovan.CommonCore.xcAdminResources.Calendar;
                tr["Value"] = this.regionalAlternateCalendarTypestr;
                table.Rows.Add(tr);
            }

            if (this.blnMdfWorkWeeks == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.WorkWeekDays;
                // TrimStart removes only leading commas: ",Monday,Tuesday" becomes
                // "Monday,Tuesday"; inner and trailing commas stay.
                tr["Value"] = this.regionalWorkDaysstr.TrimStart(',');
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.FirstDayofWeek;
                tr["Value"] = this.regionalFirstDayOfWeekstr;
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.FirstWeekofYear;
                tr["Value"] = this.regionalFirstWeekOfYearstr;
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.StartTime;
                tr["Value"] = this.regionalStartTimestr;
                table.Rows.Add(tr);

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRegionalSettings + " " + Belvovan.CommonCore.xcAdminResources.EndTime;
                tr["Value"] = this.regionalEndTimestr;
                table.Rows.Add(tr);
            }

            tr = table.NewRow();
            tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteSearchVisibility;
            tr["Value"] = "";
            table.Rows.Add(tr);

            // Added only when blnMdfVisibSiteContent is set; the Value comes from
            // blnVisSiteContentAllow.
            if (this.blnMdfVisibSiteContent == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteSearchVisibility +
                        " " + Belvovan.CommonCore.xcAdminResources.AllowIndexSiteContent;
                if (this.blnVisSiteContentAllow == true)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Cleared;
                }
                else if (this.blnVisSiteContentAllow == false)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.Enabled;
                }
                table.Rows.Add(tr);
            }

            if (this.blnMdfVisibPageContent == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteSearchVisibility +
                        " " + Belvovan.CommonCore.xcAdminResources.IndexASPxPageContent;
                // The enum has three members and each if covers one, so exactly one of them sets
                // the Value.
                if (this.VisSiteAspxPageContent == ASPXPageContent.DoNotIndex)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.DoNotIndex;
                }
                if (this.VisSiteAspxPageContent == ASPXPageContent.AlwaysIndex)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.AlwaysIndex;
                }
                if (this.VisSiteAspxPageContent == ASPXPageContent.NeverIndex)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.NeverIndex;
                }

                table.Rows.Add(tr);
            }

            // Offline availability is reported only when the version is 14 or more and the flag is
            // set; it has no header row of its own.
            if ((VersionNumber >= 14) && (this.blnMdfOfflineClientAval == true))
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SetSiteProp_OfflineClientAvailability;
                if (this.blnOfflineClientAval == true)
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.yes;
                }
                else
                {
                    tr["Value"] = Belvovan.CommonCore.xcAdminResources.no;
                }
                table.Rows.Add(tr);
            }

            // Setting RSSHidden drops the whole RSS group, header included; the custom properties
            // group below is unaffected.
            if (!RSSHidden)
            {

                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRSSFeeds;
                tr["Value"] = "";
                table.Rows.Add(tr);

                if (this.blnMdfRSS == true)
                {
                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifyRSSFeeds;
                    tr["Value"] = "";
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRSSFeeds + " " + Belvovan.CommonCore.xcAdminResources.AllowRSSFeeds;
                    if (this.blnAllowRSS)
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Enabled;
                    }
                    else
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Cleared;
                    }
                    table.Rows.Add(tr);
                }

                if (this.blnMdfRSSAdv == true)
                {
                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifyAdvancedSettings;
                    tr["Value"] = "";
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRSSFeeds + " " + Belvovan.CommonCore.xcAdminResources.Copyright;
                    if (!string.IsNullOrEmpty(this.RSSCopyright.Trim()))
                    {
                        tr["Value"] = this.RSSCopyright + " ";
                    }
                    else if (string.IsNullOrEmpty(this.RSSCopyright.Trim()))
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRSSFeeds + " " + Belvovan.CommonCore.xcAdminResources.ManagingEditor;
                    if (!string.IsNullOrEmpty(this.RSSMngEditor.Trim()))
                    {
                        tr["Value"] = this.RSSMngEditor + " ";
                    }
                    else if (string.IsNullOrEmpty(this.RSSMngEditor.Trim()))
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRSSFeeds + " " + Belvovan.CommonCore.xcAdminResources.Webmaster;
                    if (!string.IsNullOrEmpty(this.RSSWebmaster.Trim()))
                    {
                        tr["Value"] = this.RSSWebmaster + " ";
                    }
                    else if (string.IsNullOrEmpty(this.RSSWebmaster.Trim()))
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                    }
                    table.Rows.Add(tr);

                    tr = table.NewRow();
                    tr["Section"] = Belvovan.CommonCore.xcAdminResources.SiteRSSFeeds + " " + Belvovan.CommonCore.xcAdminResources.TimeToLive;
                    // ToString on a null int? gives an empty string, so a missing value shows as
                    // Blank; 60 gives "60 ".
                    if (!string.IsNullOrEmpty(this.RSSTimeToLive.ToString().Trim()))
                    {
                        tr["Value"] = this.RSSTimeToLive + " ";
                    }
                    else if (string.IsNullOrEmpty(this.RSSTimeToLive.ToString().Trim()))
                    {
                        tr["Value"] = Belvovan.CommonCore.xcAdminResources.Blank + " ";
                    }

                    table.Rows.Add(tr);
                }

            }

            // The custom properties header is always added, even when no change is flagged.
            tr = table.NewRow();
            tr["Section"] = Belvovan.CommonCore.xcAdminResources.CustomProperties;
            tr["Value"] = "";
            table.Rows.Add(tr);
            if (this.blnMdfCustomProperties == true)
            {
                tr = table.NewRow();
                tr["Section"] = Belvovan.CommonCore.xcAdminResources.ModifyCustomProperties;
                // Shows only the prepared summary string; the CustomProperties list is not read
                // here.
                tr["Value"] = this.CustomPropertiesResults;
                table.Rows.Add(tr);
            }
        }
        /// <summary>
        /// Collects a message for each piece of missing required input and returns them in the
        /// order checked; an empty list means the checks passed. Only the top-link-bar add and
        /// delete options are checked, and only when their flags are set.
        /// </summary>
        public List<string> Validate()
        {
            List<string> validations = new List<string>();

            if (this.blnMdfNaviAddTopLinkBar == true)
            {
                // Uses IsNullOrEmpty without Trim, so a whitespace-only URL or title passes here,
                // even though the summary would show it as Blank.
                if (string.IsNullOrEmpty(this.AddTopLinkBarURL))
                {
                    // The URL message has the section label in front; the title messages below are
                    // the bare MustEnter text.
                    validations.Add(Belvovan.CommonCore.xcAdminResources.AddLinkintheTopLinkBar + Belvovan.CommonCore.xcAdminResources.MustEnter);
                }
                if (string.IsNullOrEmpty(this.AddTopLinkBarTitle))
                {
                    validations.Add(Belvovan.CommonCore.xcAdminResources.MustEnter);
                }
            }
            if (this.blnMdfNaviDelTopLinkBar == true)
            {
                // Deleting needs a title; an empty delete URL is accepted.
                if (string.IsNullOrEmpty(this.DeleteTopLinkBarTitle))
                {
                    validations.Add(Belvovan.CommonCore.xcAdminResources.MustEnter);
                }
            }

            return validations;
        }
    }
}
