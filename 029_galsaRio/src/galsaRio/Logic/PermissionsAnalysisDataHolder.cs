/*
 * Holds the settings of a scheduled permissions analysis report, turns them into a Parameters XML
 * string and checks them. Scheduling and delivery fields carry defaults, and the report flags
 * start false. GenerateParameterXml copies the fields into key/value pairs and adds fixed colours,
 * a font size and blank profile entries. Validate collects error messages and may move RunUntil.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using System.Text.RegularExpressions;

namespace galsaRio.Logic
{
    [Serializable]
    public class PermissionsAnalysisDataHolder : ActionDataHolder, IValidatedModel
    {
        public string OutputFileName = "";
        public bool IncludeDateTimeInFileName = true;
        public int RunFrequency = 1;
        public string RunInterval = "WEEKLY";
        /// <summary>
        /// Both dates are taken when the object is constructed, so a new instance starts 30 minutes
        /// ahead and ends one year after construction.
        /// </summary>
        public DateTime RunStart = DateTime.Now.AddMinutes(30);
        public DateTime RunUntil = DateTime.Now.AddYears(1);
        public string FolderUrl = "";
        public string EmailTo = "";
        public string EmailSubjectLine = "";
        public string EmailMessageText = "";
        public bool Recurring = true;
        public string OutputType = "PDF";

        public string PermissionLevel = "ANY";
        public bool IncludeRightsFromADgroup;
        public bool ShowUniquePermsOnly;
        public bool IncludeListItems;
        public bool UseCacheData;
        public bool IncludeOnlyUsersWithDirectPerms;
        public bool ShowAnonymousAccessOnly;
        public bool IncludeADGroupMembers;
        public bool DisplayResultsExpanded;
        public bool OpenDrillDownsInNewWindow;
        public bool Dashboard;
        public bool CalculateTotals;
        public string sUsers = "";
        public string RootType = "";
        public string RootGuid = "";
        public string FarmGuid = "a";
        public string TaskId = "";
        public string webguid = "";

        public PermissionsAnalysisDataHolder()
        {
        }

        /// <summary>
        /// Each pair becomes
        /// &lt;item&gt;&lt;key&gt;K&lt;/key&gt;&lt;value&gt;V&lt;/value&gt;&lt;/item&gt; under a
        /// &lt;Parameters&gt; root. Booleans render as "True" or "False", so with defaults
        /// DASHBOARD yields &lt;value&gt;False&lt;/value&gt;. Passing true omits the webguid entry.
        /// Dictionary.Add throws on a repeated key, so each key may appear only once.
        /// </summary>
        public string GenerateParameterXml(bool ComprehensiveReports)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("FARMGUID", FarmGuid);
            parameters.Add("userProfilePropertyDisplayName", "");
            parameters.Add("userProfilePropertyValue", "");
            parameters.Add("userProfilePropertyName", "");
            parameters.Add("DASHBOARD", Dashboard.ToString());
            parameters.Add("TaskId", TaskId);
            parameters.Add("FontSize", "8pt");
            parameters.Add("DrillAsNew", OpenDrillDownsInNewWindow.ToString());
            parameters.Add("AnonymousOnly", ShowAnonymousAccessOnly.ToString());
            parameters.Add("isExpanded", DisplayResultsExpanded.ToString());
            parameters.Add("DirectUsersOnly", IncludeOnlyUsersWithDirectPerms.ToString());
            parameters.Add("IncludeADTable", IncludeADGroupMembers.ToString());
            parameters.Add("IncludeImplicit", IncludeRightsFromADgroup.ToString());
            parameters.Add("UniquePerm", ShowUniquePermsOnly.ToString());
            parameters.Add("CustomPermissionLevels", ""); // always empty
            parameters.Add("PermissionLevels", PermissionLevel);
            parameters.Add("Users", sUsers);
            parameters.Add("RootType", RootType);
            parameters.Add("RootGuid", RootGuid);
            parameters.Add("HeaderColor", "#E2EEFF");
            parameters.Add("HeaderFontColor", "#000066");
            parameters.Add("GroupColor", "#ffda8a");
            parameters.Add("IncludeItems", IncludeListItems.ToString());
            parameters.Add("isCached", UseCacheData.ToString());
            parameters.Add("CalculateTotals", CalculateTotals.ToString());

            //For Comprehensive reports webguid is not passed
            if (!ComprehensiveReports)
                parameters.Add("webguid", webguid);

            // construct xml
            XElement parametersXml = new XElement("Parameters");

            foreach (KeyValuePair<string, object> item in parameters)
            {
                // String content given to XElement is written as escaped text, so a < or & in a
                // field value stays part of the value.
                XElement paramItem = new XElement("item", new XElement("key", item.Key), new XElement("value", item.Value));
                parametersXml.Add(paramItem);
            }

            return parametersXml.ToString();
        }

        /// <summary>
        /// Returns messages in check order, and an empty list means every check passed. It also
        /// overwrites RunUntil with RunStart whenever the end precedes the start, and that change
        /// stays on the object even when errors are returned.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            // The frequency and end-date checks apply only when Recurring is true. With Recurring
            // false, a RunFrequency of 0 and an unset RunUntil produce no error.
            if (Recurring && RunFrequency < 1)
                errors.Add(xcAdminResources.TimeIntervalValue);
            if (Recurring && RunUntil == DateTime.MinValue)
                errors.Add(xcAdminResources.MustEnterEndDate);
            // Runs after the end-date check, so a MinValue end on a recurring schedule is reported
            // first and then replaced with RunStart.
            if (RunUntil < RunStart) RunUntil = RunStart;

            // The file name is checked for presence before characters, so at most one of those two
            // messages appears.
            if (String.IsNullOrEmpty(OutputFileName))
                errors.Add("Must enter Output File Name");
            else if (HasInvalidFileCharactersSchedMaint(OutputFileName))                 
                errors.Add(xcAdminResources.FailedRegexCheck);

            // Either a folder or an email address is enough; only both being empty is an error.
            if (String.IsNullOrEmpty(FolderUrl) && String.IsNullOrEmpty(EmailTo))
                errors.Add(xcAdminResources.AtLeastOneDist);

            return errors;
        }

        /// <summary>
        /// Ignores the sections list and always returns true.
        /// </summary>
        public bool DynamicDataContractSync(List<string> sections)
        {
            return true;
        }

        /// <summary>
        /// Ignores the sections list and runs the full Validate, including its RunUntil adjustment.
        /// </summary>
        public List<string> DynamicDataContractValidate(List<string> sections)
        {
            return Validate();
        }

        /// <summary>
        /// Builds a regex character class from the listed characters escaped with Regex.Escape, and
        /// reports whether the input contains any of them. "q1 report.pdf" gives false and
        /// "q1?report.pdf" gives true. A null input makes Regex.Match throw ArgumentNullException.
        /// </summary>
        public bool HasInvalidFileCharactersSchedMaint(string input)
        {
            string HasInvalidFileCharacters = "\\~#%&*{}/:?|\"";
            if (!Regex.Match(input, String.Format("[{0}]", Regex.Escape(HasInvalidFileCharacters))).Success)
                return false;
            else
                return true;
        }
    }
}
