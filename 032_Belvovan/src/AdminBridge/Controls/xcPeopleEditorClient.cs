/*
 * Implements SPObjects.IxcPeopleEditor on a plain text box: users type accounts separated by ';',
 * and reads resolve that text through CommonClient.ResolvePrincipals against SiteGuid. Settings
 * such as MultiSelect, ValidatorEnabled, AllowEmpty and SiteGuid are kept in the parent xcPage's
 * Properties under the setting name plus UniqueID, and a default is stored on first read.
 * ValidateUsers resolves each entry on its own, keeps the resolved principals in UserInfo, records
 * ambiguity in MultipleMatchesFound and reports through the SetStatus and SetPickerList events.
 * GetUsers can validate first and then set UserInfoFetched, so that ProcessUsers, GetCPEntities
 * and AddCPEntities reuse that result instead of resolving the text again; the flag is cleared
 * before GetUsers returns.
 */
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.People;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belvovan.AdminBridge.Controls
{
    public class xcPeopleEditorClient : xcTextBox, SPObjects.IxcPeopleEditor
    {
        /// <summary>
        /// Principals from the last resolution: only the resolved ones after ValidateUsers, or the
        /// full ResolvePrincipals result after AddCPEntities resolves the whole text. It is null
        /// until one of these runs, and ValidateUsers also leaves it null when nothing resolved.
        /// </summary>
        PrincipalInfo[] UserInfo;
        /// <summary>
        /// True only inside GetUsers after a validating pass, telling AddCPEntities to reuse
        /// UserInfo; GetUsers clears it before returning.
        /// </summary>
        bool UserInfoFetched;
        /// <summary>
        /// Set by ValidateUsers when at least one entry was ambiguous and offered alternatives.
        /// </summary>
        bool MultipleMatchesFound;

        /// <summary>
        /// Null when the page is not an xcPage, and every setting property below dereferences it,
        /// so they all require an xcPage host.
        /// </summary>
        xcPage ParentPage
        {
            get { return this.Page as xcPage; }
        }

        bool MultiSelect
        {
            get
            {
                // The first read stores the default true, so a picker that is never configured
                // accepts several users.
                if (ParentPage.Properties["MultiSelect" + UniqueID] == null)
                    ParentPage.Properties["MultiSelect" + UniqueID] = true;

                return (bool)ParentPage.Properties["MultiSelect" + UniqueID];
            }
            set
            {
                ParentPage.Properties["MultiSelect" + UniqueID] = value;
            }
        }

        bool ValidatorEnabled
        {
            get
            {
                // Defaults to false on first read, the same way MultiSelect stores its default.
                if (ParentPage.Properties["ValidatorEnabled" + UniqueID] == null)
                    ParentPage.Properties["ValidatorEnabled" + UniqueID] = false;

                return (bool)ParentPage.Properties["ValidatorEnabled" + UniqueID];
            }
            set
            {
                ParentPage.Properties["ValidatorEnabled" + UniqueID] = value;
            }
        }

        bool AllowEmpty
        {
            get
            {
                if (ParentPage.Properties["AllowEmpty" + UniqueID] == null)
                    ParentPage.Properties["AllowEmpty" + UniqueID] = false;

                return (bool)ParentPage.Properties["AllowEmpty" + UniqueID];
            }
            set
            {
                ParentPage.Properties["AllowEmpty" + UniqueID] = value;
            }
        }

        Guid SiteGuid
        {
            get
            {
                // Guid.Empty until SetScopeId or SetScopeIdByTypeGuid sets it; every
                // ResolvePrincipals call gets this value.
                if (ParentPage.Properties["SiteGuid" + UniqueID] == null)
                    ParentPage.Properties["SiteGuid" + UniqueID] = Guid.Empty;

                return (Guid)ParentPage.Properties["SiteGuid" + UniqueID];
            }
            set
            {
                ParentPage.Properties["SiteGuid" + UniqueID] = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Applied on every load, after the base OnLoad has run.
            this.TextMode = TextBoxMode.MultiLine;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            string style = "word-wrap: break-work; overflow-x: hidden; background-color: window; ";

            // Multi-select gets a fixed 52px height with a vertical scrollbar; single select hides
            // vertical overflow.
            if (MultiSelect)
                style += "height:52px; overflow-y: auto;";
            else
                style += " overflow-y: hidden;";

            // The search text matches the style written above, so a disabled picker shows a silver
            // background.
            if (!Enabled)
                style = style.Replace("background-color: window", "background-color: silver");

            this.Attributes.Add("style", style);
        }

        #region IxcPeopleEditor Members

        public event SPObjects.SetStatusDelegate SetStatus;

        public event SPObjects.SetPickerListDelegate SetPickerList;

        bool SPObjects.IxcPeopleEditor.HasMultipleMatches()
        {
            // Before any validation or resolution has run, UserInfo is null and no matches are
            // reported.
            IEnumerable<PrincipalInfo> list = UserInfo == null ? Enumerable.Empty<PrincipalInfo>() : UserInfo.Cast<PrincipalInfo>().Where(pi => pi.MoreMatches.Count() > 0);
            // ValidateUsers keeps only resolved principals in UserInfo, so ambiguity it finds is
            // carried by the flag; the MoreMatches check covers a UserInfo filled from a
            // whole-text resolution in AddCPEntities.
            return MultipleMatchesFound || list.Count() > 0;
        }

        bool SPObjects.IxcPeopleEditor.isValidated { get; set; }

        string SPObjects.IxcPeopleEditor.GetUsers(bool blnValidate)
        {
            return GetUsers(blnValidate, false);
        }

        public string GetUsers(bool blnValidate, bool normalizeClaimUsers)
        {
            ((SPObjects.IxcPeopleEditor)this).isValidated = true;

            // Only a ';' after the first character counts: "a;b" on a single-select picker adds
            // the OnlyOneUser alert and returns "", with isValidated already set true.
            if (!MultiSelect && this.Text.IndexOf(";") > 0)
            {
                ParentPage.AlertMsgs.Add(CommonCore.xcAdminResources.OnlyOneUser);

                return "";
            }

            // UserInfoFetched is set only if ValidateUsers left a non-null UserInfo; otherwise
            // AddCPEntities resolves the text again.
            if (blnValidate)
            {
                ((SPObjects.IxcPeopleEditor)this).ValidateUsers();
                UserInfoFetched = UserInfo != null;
            }

            // Without validation bypassValidation is true, so every principal is returned whether
            // resolved or not; with validation only entries that pass the AddCPEntities filter
            // remain.
            string returnValue = ProcessUsers(!blnValidate, false, normalizeClaimUsers);

            // Cleared so that later reads resolve the text again instead of reusing this pass.
            UserInfoFetched = false;

            return returnValue;
        }

        public Dictionary<string, string> GetUserEmails(bool blnValidate, bool normalizeClaimUsers)
        {
            return null;
        }

        string SPObjects.IxcPeopleEditor.GetUsersIncludingWildcards()
        {
            // Bypass off and wildcards on: unresolved entries without '*' are dropped, and entries
            // containing '*' are kept as typed.
            return ProcessUsers(false, true);
        }

        string ProcessUsers(bool bypassValidation, bool allowWildcard)
        {
            return ProcessUsers(bypassValidation, allowWildcard, false);
        }

        /// <summary>
        /// Every read path ends here: entities are gathered through GetCPEntities and turned into
        /// one ';'-joined string, and an empty list gives "".
        /// </summary>
        string ProcessUsers(bool bypassValidation, bool allowWildcard, bool normalizeClaimUsers)
        {
            List<galsaRio.Logic.CPUserEntity> AllEntities = ((SPObjects.IxcPeopleEditor)this).GetCPEntities(bypassValidation, allowWildcard);

            if (AllEntities.Count == 0)
                return "";
            else
            {
                List<string> lstLogins = new List<string>();
                foreach (galsaRio.Logic.CPUserEntity ue in AllEntities)
                {
                    // Security groups are returned by display name; other principals by the name
                    // GetNormalizedNameFromClaim derives from the login.
                    string login = ue.PrincipalType == "SecurityGroup"
                                       ? ue.DisplayName
                                       : galsaRio.Logic.CoreCommon.GetNormalizedNameFromClaim(ue.Login);

                    lstLogins.Add(login);

                }
                return string.Join(";", lstLogins.ToArray());
            }
        }

        void SPObjects.IxcPeopleEditor.SetToolTip(string sToolTip)
        {
            this.ToolTip = sToolTip;
        }

        string SPObjects.IxcPeopleEditor.ClientID() { return this.ClientID; }

        bool SPObjects.IxcPeopleEditor.Enabled() { return this.Enabled; }

        void SPObjects.IxcPeopleEditor.SetEnabled(bool enabled) { this.Enabled = enabled; }

        Guid SPObjects.IxcPeopleEditor.ScopeId() { return SiteGuid; }

        void SPObjects.IxcPeopleEditor.SetScopeId(Guid id) { SiteGuid = id; }

        void SPObjects.IxcPeopleEditor.SetAllowEmpty(bool allow) { AllowEmpty = allow; }

        string SPObjects.IxcPeopleEditor.CommaSeparatedAccounts()
        {
            // Maps the ';'-separated text to commas, so "a;b" reads as "a,b"; the setter below
            // reverses the mapping.
            return this.Text.Replace(";", ",");
        }

        void SPObjects.IxcPeopleEditor.SetCommaSeparatedAccounts(string accts)
        {
            this.Text = accts.Replace(",", ";");
        }

        void SPObjects.IxcPeopleEditor.SetShowButtons(bool show) { }

        void SPObjects.IxcPeopleEditor.SetMaximumEntities(int max) { }

        void SPObjects.IxcPeopleEditor.SetAllowTypeIn(bool allow) { }

        /// <summary>
        /// The interface's validation state is set true on entry, even when the text is empty and
        /// nothing is added.
        /// </summary>
        void SPObjects.IxcPeopleEditor.AddCPEntities(List<galsaRio.Logic.CPUserEntity> entities, bool bypassValidation, bool allowWildCards)
        {
            ((SPObjects.IxcPeopleEditor)this).isValidated = true;

            // Empty text adds nothing and leaves UserInfo as it was.
            if (string.IsNullOrEmpty(this.Text)) return;

            if (!UserInfoFetched)
            {
                // Outside a validating GetUsers, the whole text is resolved in one call and
                // MultipleMatchesFound is reset, so HasMultipleMatches then depends on MoreMatches
                // in this result.
                UserInfo = Logic.CommonProcessing.CommonClient.ResolvePrincipals(this.Text, SiteGuid);
                MultipleMatchesFound = false;
            }

            if (UserInfo == null) return;

            foreach (PrincipalInfo info in UserInfo)
            {
                // An entry is kept when validation is bypassed, when wildcards are allowed and the
                // account contains '*', or when the account has no '*' and is resolved. A resolved
                // account with '*' is dropped unless wildcards are allowed. Resolved logins pass
                // through GetCloudUserName, and unresolved ones are kept as typed.
                if (bypassValidation || (allowWildCards && info.AccountName.IndexOf('*') >= 0)
                     || (info.AccountName.IndexOf('*') < 0 && info.IsResolved))
                    entities.Add(new galsaRio.Logic.CPUserEntity
                    {
                        Login = info.IsResolved ? Belvovan.Core.Logic.CommonProcessing.ClientCommonAC.GetCloudUserName(info.AccountName) : info.AccountName,
                        Email = info.Email,
                        DisplayName = info.DisplayName,
                        IsResolved = info.IsResolved,
                        PrincipalType = info.PrincipalType.ToString()
                    });
            }
        }

        List<galsaRio.Logic.CPUserEntity> SPObjects.IxcPeopleEditor.GetCPEntities(bool bypassValidation, bool allowWildCards)
        {
            List<galsaRio.Logic.CPUserEntity> AllEntities = new List<galsaRio.Logic.CPUserEntity>();

            ((SPObjects.IxcPeopleEditor)this).AddCPEntities(AllEntities, bypassValidation, allowWildCards);

            return AllEntities;
        }

        void SPObjects.IxcPeopleEditor.UpdateUsers(System.Collections.ArrayList users)
        {
            List<string> lists = new List<string>();

            // The foreach casts each item to string, so a non-string element throws
            // InvalidCastException.
            foreach (string login in users)
                lists.Add(login);

            ((SPObjects.IxcPeopleEditor)this).UpdateUsers(lists);
        }

        void SPObjects.IxcPeopleEditor.UpdateUsers(List<galsaRio.Logic.CPUserEntity> users)
        {
            List<string> lists = new List<string>();

            foreach (galsaRio.Logic.CPUserEntity login in users)
                lists.Add(login.Login);

            ((SPObjects.IxcPeopleEditor)this).UpdateUsers(lists);
        }

        void SPObjects.IxcPeopleEditor.UpdateUsers(List<string> lstUsers)
        {
            string users = "";

            // Appends to the existing text instead of replacing it: Text "a" plus [b, c] gives
            // "a;b;c". A null or empty list clears Text instead.
            if (lstUsers != null && lstUsers.Count > 0)
            {
                if (this.Text.Trim().Length > 0)
                    users = this.Text + ";";

                users += string.Join(";", lstUsers.ToArray());
            }

            this.Text = users;

            // Handlers receive an empty candidate list after each update.
            if (SetPickerList != null)
                SetPickerList(this, new SPObjects.PickerListArgs(new List<SPObjects.PickerName>()));
        }

        void SPObjects.IxcPeopleEditor.SetValidatorEnabled(bool enabled)
        {
            ValidatorEnabled = enabled;
        }

        /// <summary>
        /// Resolves each typed entry, sorts the results into found, invalid and ambiguous, and
        /// reports a status text and the alternatives through the events.
        /// </summary>
        void SPObjects.IxcPeopleEditor.ValidateUsers()
        {
            string invalidUsers = "";
            List<SPObjects.PickerName> resolvedMatches = new List<SPObjects.PickerName>();

            // Empty text returns before UserInfo is reset and before any event is raised.
            if (this.Text == "") return;

            UserInfo = null;

            // Each ';'-separated entry is resolved with its own call, so alternatives can be tied
            // to the entry they came from; entries are passed as split, without trimming.
            List<string> users = this.Text.Split(';').ToList();
            List<PrincipalInfo> foundUsers = new List<PrincipalInfo>();

            foreach (string acct in users)
            {
                // A null result counts the whole entry as invalid, and it is added as typed.
                PrincipalInfo[] matches = Logic.CommonProcessing.CommonClient.ResolvePrincipals(acct, SiteGuid);

                if (matches != null)
                {
                    // Each result falls into one of three groups: resolved principals go to
                    // foundUsers, unresolved ones without alternatives are listed as invalid, and
                    // unresolved ones with alternatives are listed as invalid and their
                    // alternatives are offered.
                    List<PrincipalInfo> resolvedPrincipals = (from pi in matches.Cast<PrincipalInfo>()
                                               where pi.IsResolved
                                               select pi).ToList();

                    var noMatchPrincipals = from pi in matches.Cast<PrincipalInfo>()
                              where !pi.IsResolved && pi.MoreMatches.Count() == 0
                              select pi;

                    var multiMatchPrincipals = from pi in matches.Cast<PrincipalInfo>()
                              where !pi.IsResolved && pi.MoreMatches.Count() > 0
                              select pi;

                    if (noMatchPrincipals != null)
                    {
                        foreach (PrincipalInfo pinf in noMatchPrincipals)
                            invalidUsers += ", " + pinf.AccountName.JavaScriptEncode();
                    }

                    //-- Populate resolved matches
                    if (multiMatchPrincipals != null)
                    {
                        foreach (PrincipalInfo pinf in multiMatchPrincipals)
                        {
                            invalidUsers += ", " + pinf.AccountName.JavaScriptEncode();

                            foreach (PrincipalInfo mmpinf in pinf.MoreMatches)
                            {
                                // Each alternative is shown as "alternative (typed entry)" and
                                // keyed by the typed entry; typing "jo" with alternatives a and b
                                // yields "a (jo)" and "b (jo)".
                                string match = mmpinf.AccountName + " (" + acct + ")";
                                resolvedMatches.Add(new SPObjects.PickerName(acct, match));
                            }
                        }
                    }

                    if (resolvedPrincipals != null && resolvedPrincipals.Count > 0)
                        foundUsers.AddRange(resolvedPrincipals);
                }
                else
                    invalidUsers += ", " + acct;
            }

            // Ambiguity is recorded here because UserInfo below keeps only resolved principals.
            MultipleMatchesFound = resolvedMatches.Count > 0;

            // UserInfo stays null when nothing resolved, so a following GetUsers resolves the text
            // again in AddCPEntities.
            if (foundUsers.Count > 0)
                UserInfo = foundUsers.ToArray();

            if (invalidUsers == "")
                invalidUsers = CommonCore.xcAdminResources.UsersOK;

            // Every invalid entry was added as ", name", so a leading comma means at least one
            // entry failed, and Substring(2) strips the first ", ". Failures bob and sam give ",
            // bob, sam", which is reported as the NoExactUserMatchWasFound text followed by ":
            // bob, sam". Any alternative replaces that with the fixed multiple-match prompt.
            if (invalidUsers.StartsWith(","))
            {
                if (resolvedMatches.Count > 0)
                    invalidUsers = "Multiple entries matched, please select entries from list below to resolve";
                else
                    invalidUsers = CommonCore.xcAdminResources.NoExactUserMatchWasFound + ": " + invalidUsers.Substring(2);
            }

            // The candidate list is sent even when empty; SetStatus then carries UsersOK or the
            // failure text.
            if (SetPickerList != null)
                SetPickerList(this, new SPObjects.PickerListArgs(resolvedMatches));

            if (SetStatus != null)
                SetStatus(this, new SPObjects.StatusArgs(invalidUsers));
        }

        void SPObjects.IxcPeopleEditor.SetMultiSelect(bool multi)
        {
            MultiSelect = multi;

            // Multi-select gets three rows in multi-line mode; single select gets one row in
            // single-line mode.
            if (multi) //is multi select
            {
                Rows = 3;
                TextMode = TextBoxMode.MultiLine;
            }
            else
            {
                Rows = 1;
                TextMode = TextBoxMode.SingleLine;
            }
        }

        void SPObjects.IxcPeopleEditor.SetScopeIdByTypeGuid(string type, Guid guid)
        {
            // Only SITE and WEB scopes store the guid; other types leave SiteGuid unchanged.
            if (type == "SITE" || type == "WEB") SiteGuid = guid;
        }

        void SPObjects.IxcPeopleEditor.Clear() { this.Text = string.Empty; }

        #endregion IxcPeopleEditor Members
    }
}
