/*
 * CPSetSiteProperties reads the regional settings of a SharePoint web for display and editing.
 * Several members pass straight through to SetSitePropertiesOperation. The others open an SPSite
 * from cpWeb.Url, then OpenWeb with the site-relative path from SiteActions.GetDestRelativeUrl, so
 * they reach the exact subsite rather than the root; using blocks dispose both objects.
 * GetRegionalSettings with out parameters and PopTimeZoneList run under elevated privileges. The
 * locale-default overload and PopWDayHoursDS do not elevate.
 */
namespace Belvovan.AdminBridge.Logic.Operations
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;

    using Belvovan.Core.Logic.Operations;
    using Belvovan.SPAccessAdmin;
    using Belvovan.SPObjects;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Client;

    using galsaRio.Logic;

    public class CPSetSiteProperties
    {
        /// <summary>
        /// get navigation display settings of current site
        /// </summary>
        /// <param name="cpWeb"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetNavigState(IxcCPWeb cpWeb)
        {
            // The work happens in SetSitePropertiesOperation, which builds and returns the
            // dictionary.
            return SetSitePropertiesOperation.GetNavigState(cpWeb);
        }

        /// <summary>
        /// Insert prop value to a dictionary
        /// </summary>
        /// <param name="cName">The name of the prop</param>
        /// <param name="cValue">The value of the prop</param>
        /// <param name="dict">The dictionary of navigation props</param>
        private static void InsertPropValue(string cName, object cValue, Dictionary<string, object> dict)
        {
            // The logic lives in SetSitePropertiesOperation; this wrapper only forwards cName,
            // cValue and dict.
            SetSitePropertiesOperation.InsertPropValue(cName, cValue, dict);
        }

        /// <summary>
        /// Get the boolean value of a property
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="propertyName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        internal static bool GetBooleanProperty(Hashtable properties, string propertyName, bool defaultValue)
        {
            // SetSitePropertiesOperation decides when defaultValue is returned instead of the
            // stored value.
            return SetSitePropertiesOperation.GetBooleanProperty(properties, propertyName, defaultValue);
        }

        /// <summary>
        /// Returns the web's current regional settings, read under elevated privileges, through
        /// twelve out parameters.
        /// </summary>
        public static void GetRegionalSettings(IxcCPWeb cpWeb, out int Collation, out int CollationLCID, out int TimeZoneID, out bool Time24, out int CalendarType, out int AlternateCalendarType, out int WorkDays, out int FirstDayOfWeek, out int FirstWeekOfYear, out int RegionalSettingsLocaleId, out int WorkDayStartHour, out int WorkDayEndHour)
        {
            // C# does not allow out parameters to be used inside an anonymous method, so these
            // locals receive the values inside the delegate and are copied out afterwards. They
            // start at -1 or false.
            int _Collation = -1;
            int _CollationLCID = -1;
            int _TimeZoneID = -1;
            bool _Time24 = false;
            int _CalendarType = -1;
            int _AlternateCalendarType = -1;
            int _WorkDays = -1;
            int _FirstDayOfWeek = -1;
            int _FirstWeekOfYear = -1;
            int _RegionalSettingsLocaleId = -1;
            int _WorkDayStartHour = -1;
            int _WorkDayEndHour = -1;

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite mySite = new SPSite(cpWeb.Url))
                {
                    // OpenWeb takes a path relative to the site, so the full web URL is converted
                    // first; this way a subsite URL opens that subsite and not the site root.
                    using (SPWeb myWeb = mySite.OpenWeb(SiteActions.GetDestRelativeUrl(cpWeb.Url, mySite.ServerRelativeUrl)))
                    {
                        _Collation = myWeb.RegionalSettings.Collation;
                        // CollationLCID, FirstDayOfWeek and LocaleId are not typed as int in the
                        // SharePoint API, so they are cast to fit the int out parameters.
                        _CollationLCID = (int)myWeb.RegionalSettings.CollationLCID;
                        _TimeZoneID = myWeb.RegionalSettings.TimeZone.ID;
                        _Time24 = myWeb.RegionalSettings.Time24;
                        _CalendarType = myWeb.RegionalSettings.CalendarType;
                        _AlternateCalendarType = myWeb.RegionalSettings.AlternateCalendarType;
                        _WorkDays = myWeb.RegionalSettings.WorkDays;
                        _FirstDayOfWeek = (int)myWeb.RegionalSettings.FirstDayOfWeek;
                        _FirstWeekOfYear = myWeb.RegionalSettings.FirstWeekOfYear;
                        _WorkDayStartHour = myWeb.RegionalSettings.WorkDayStartHour;
                        _WorkDayEndHour = myWeb.RegionalSettings.WorkDayEndHour;
                        _RegionalSettingsLocaleId = (int)myWeb.RegionalSettings.LocaleId;
                    }
                }
            });

            // Out parameters must all be assigned before the method returns, and they are assigned
            // here, outside the delegate.
            Collation = _Collation;
            CollationLCID = _CollationLCID;
            TimeZoneID = _TimeZoneID;
            Time24 = _Time24;
            CalendarType = _CalendarType;
            AlternateCalendarType = _AlternateCalendarType;
            WorkDays = _WorkDays;
            FirstDayOfWeek = _FirstDayOfWeek;
            FirstWeekOfYear = _FirstWeekOfYear;
            RegionalSettingsLocaleId = _RegionalSettingsLocaleId;
            WorkDayStartHour = _WorkDayStartHour;
            WorkDayEndHour = _WorkDayEndHour;
        }

        public static SortedList<string, string> PopLocaleList(IxcCPWeb cpWeb)
        {
            // The whole list is built by SetSitePropertiesOperation.
            return SetSitePropertiesOperation.PopLocaleList(cpWeb);
        }

        /// <summary>
        /// This overload runs with the caller's own rights and returns SharePoint's defaults for
        /// the given locale id, except WorkDays, which is the web's current value. GetDefaultTime24
        /// takes a uint, so a negative localId would wrap to a large value under the default
        /// unchecked cast.
        /// </summary>
        public static void GetRegionalSettings(IxcCPWeb cpWeb, int localId, out int defaultCalendarType, out int defaultCollation, out bool GetDefaultTime24, out short WorkDays)
        {
            using (SPSite mySite = new SPSite(cpWeb.Url))
            {
                using (SPWeb myWeb = mySite.OpenWeb(SiteActions.GetDestRelativeUrl(cpWeb.Url, mySite.ServerRelativeUrl)))
                {
                    defaultCalendarType = myWeb.RegionalSettings.GetDefaultCalendarType(localId);
                    defaultCollation = myWeb.RegionalSettings.GetDefaultCollation(localId);
                    GetDefaultTime24 = myWeb.RegionalSettings.GetDefaultTime24((uint)localId);
                    WorkDays = myWeb.RegionalSettings.WorkDays;
                }
            }
        }

        public static string[] PopWDayHoursDS(int nWebLCID, int nCalendarType, bool bTime24, int nWorkDayStartHour, int nWorkDayEndHour)
        {
            // The LCID is formatted with the invariant culture so it reads as plain digits, and
            // nCalendarType is cast to SPCalendarType. The hour strings come from SharePoint's
            // DateOptions using the 24-hour flag.
            return new Microsoft.SharePoint.Utilities.DateOptions(nWebLCID.ToString(CultureInfo.InvariantCulture), (SPCalendarType)nCalendarType, null, null, null, null, null).GetHoursString(bTime24, true);
        }

        /// <summary>
        /// Time zones are keyed by their numeric id as a string, with the description as the value.
        /// Dictionary.Add throws if two zones share an id.
        /// </summary>
        public static Dictionary<string, string> PopTimeZoneList(IxcCPWeb cpWeb, int nCurrentTimeZone)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite mySite = new SPSite(cpWeb.Url))
                {
                    using (SPWeb myWeb = mySite.OpenWeb(SiteActions.GetDestRelativeUrl(cpWeb.Url, mySite.ServerRelativeUrl)))
                    {
                        foreach (SPTimeZone ltzCurrent in myWeb.RegionalSettings.TimeZones)
                        {
                            list.Add(ltzCurrent.ID.ToString(), ltzCurrent.Description);
                        }
                    }
                }
            });
            // The list is filled by the delegate before it is returned.
            return list;
        }
    }
}
