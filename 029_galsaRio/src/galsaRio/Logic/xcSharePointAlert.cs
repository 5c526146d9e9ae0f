/*
 * Holds the fields of one user alert as plain public fields, along with lists of user logins,
 * emails and full names. Validate requires a title, and an hour from 0 to 23 for daily and weekly
 * alerts. Weekly alerts also need a day name from Monday to Sunday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Belvovan.Core.Logic;
using Belvovan.CommonCore;

namespace galsaRio.Logic
{
    /// <summary>
    /// This class holds the UI Data for the CreateUserAlerts
    /// </summary>
    [Serializable]
    public class xcSharePointAlert:ActionDataHolder, IValidatedModel
    {
        //xcSharePointAlert is a dumb mirror of the stored procedure, it should not have any logic placed in it.
        public string sAlertId;
        public string sWebGuid;
        public string sSiteGuid;
        public string sAlertTitle;
        public string sNewAlertTitle;
        public string sEvent;
        public string sFrequency;
        public string sListGuid;
        public string List;
        public string sAlertTemplateName;
        public string sAlertType;
        public string sStatus;
        public string Item;
        public string sDay;
        public string sFilterCode;
        public string sFilterText;
        public int nHour;
        public int nItemId;
        public int nUserId;
        public DateTime dtAlertTime;
        public int altKey;
        public List<string> sUserLogin = new List<string>();
        public List<string> sUserEmail = new List<string>();
        public List<string> sFullNames = new List<string>();

        public List<string> Validate()
        {
            string[] days = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
            List<string> errors = new List<string>();
            if (string.IsNullOrEmpty(sAlertTitle))
            {
                errors.Add(xcAdminResources.MustEnterAlertTitle);
            }
            // The hour is checked only for these two frequencies, matched with exact case. For
            // example, Weekly with nHour = 24 fails, while any other frequency skips the check.
            if (sFrequency == "Weekly" || sFrequency == "Daily")
            {
                if (nHour < 0 || nHour > 23)
                    errors.Add(xcAdminResources.AlertHourNotValid);
            }
            if (sFrequency == "Weekly")
            {
                // Day names must match exactly, case included, so "monday" is rejected, as is an
                // empty day.
                if (string.IsNullOrEmpty(sDay) || !days.Contains(sDay))
                    errors.Add(xcAdminResources.AlertDayNotValid);
            }
            return errors;
        }
    }
}
