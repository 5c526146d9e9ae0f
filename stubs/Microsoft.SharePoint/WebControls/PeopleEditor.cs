// Stand-in for Microsoft.SharePoint.WebControls.PeopleEditor: a people picker that keeps the typed
// accounts, resolves them against the users of the farm's site collections (login, name or e-mail)
// and renders a text box with a hidden field of the accounts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Resolves typed entries against the site users of the farm's site collections, whereas
    /// SharePoint asks its people picker providers. Setting CommaSeparatedAccounts or posting back
    /// replaces every entry. With the validator on, each entry is resolved as it is stored. On a
    /// postback, OnLoad reads the hidden field first and the text box only when the hidden field is
    /// absent.
    /// </summary>
    public class PeopleEditor : WebControl, INamingContainer
    {
        private readonly ArrayList entities = new ArrayList();
        private readonly ArrayList resolvedEntities = new ArrayList();
        private readonly ArrayList accounts = new ArrayList();
        private readonly HtmlGenericControl upLevelDiv = new HtmlGenericControl("div");
        private readonly TextBox downLevelTextBox = new TextBox();
        private readonly HtmlInputHidden hiddenSpanData = new HtmlInputHidden();
        private readonly PlaceHolder errorPlaceHolder = new PlaceHolder();

        public PeopleEditor()
        {
            MultiSelect = true;
            AllowTypeIn = true;
            AllowEmpty = true;
            ValidatorEnabled = false;
            ShowButtons = true;
            MaximumEntities = 0;
        }

        public bool MultiSelect { get; set; }
        public bool AllowTypeIn { get; set; }
        public bool AllowEmpty { get; set; }
        public bool ValidatorEnabled { get; set; }
        public bool ShowButtons { get; set; }
        public int MaximumEntities { get; set; }
        public Guid WebApplicationId { get; set; }
        public bool IsValid { get; private set; }

        public ArrayList Entities { get { return entities; } }
        public ArrayList ResolvedEntities { get { return resolvedEntities; } }
        public ArrayList Accounts { get { return accounts; } }

        protected HtmlGenericControl UpLevelDiv { get { return upLevelDiv; } }
        protected TextBox DownLevelTextBox { get { return downLevelTextBox; } }
        protected HtmlInputHidden HiddenSpanData { get { return hiddenSpanData; } }
        protected PlaceHolder ErrorPlaceHolder { get { return errorPlaceHolder; } }

        /// <summary>The accounts, comma separated; setting it replaces the entries with the typed ones.</summary>
        public string CommaSeparatedAccounts
        {
            get { return string.Join(",", accounts.Cast<object>().Select(a => a.ToString()).ToArray()); }
            set
            {
                ArrayList typed = new ArrayList();
                foreach (string account in (value ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string key = account.Trim();
                    if (key.Length > 0)
                        typed.Add(new PickerEntity { Key = key, DisplayText = key });
                }
                UpdateEntities(typed);
            }
        }

        /// <summary>Replaces the entries; with the validator on they are resolved first.</summary>
        public void UpdateEntities(ArrayList newEntities)
        {
            entities.Clear();
            resolvedEntities.Clear();
            accounts.Clear();
            if (newEntities == null) return;
            foreach (PickerEntity entity in newEntities)
            {
                PickerEntity e = ValidatorEnabled ? ValidateEntity(entity) : entity;
                entities.Add(e);
                if (e.IsResolved) resolvedEntities.Add(e);
                accounts.Add(e.Key);
            }
            hiddenSpanData.Value = CommaSeparatedAccounts;
        }

        /// <summary>
        /// Looks the entry up among the users of the site collections of the picker's web application
        /// (all of the farm's when none is set), by login, name or e-mail: one user gives a resolved
        /// entry with the user's login; several leave it unresolved with the candidates in
        /// MultipleMatches.
        /// </summary>
        public PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            // An exact login match replaces every earlier match and ends the search, so "x"
            // matching one user's login and another's name resolves to the login. Name and e-mail
            // matches are collected, and duplicates by login are skipped. Zero or several matches
            // leave the entry unresolved.
            string key = needsValidation.Key ?? needsValidation.DisplayText ?? "";
            List<KeyValuePair<SPUser, SPWebApplication>> matches = new List<KeyValuePair<SPUser, SPWebApplication>>();
            foreach (KeyValuePair<SPUser, SPWebApplication> candidate in CandidateUsers())
            {
                SPUser user = candidate.Key;
                if (matches.Any(m => string.Equals(m.Key.LoginName, user.LoginName, StringComparison.OrdinalIgnoreCase)))
                    continue;
                if (string.Equals(user.LoginName, key, StringComparison.OrdinalIgnoreCase))
                {
                    matches.Clear();
                    matches.Add(candidate);
                    break;
                }
                if (string.Equals(user.Name, key, StringComparison.OrdinalIgnoreCase) ||
                    (!string.IsNullOrEmpty(user.Email) && string.Equals(user.Email, key, StringComparison.OrdinalIgnoreCase)))
                    matches.Add(candidate);
            }
            if (matches.Count == 1)
                return Resolved(matches[0].Key, matches[0].Value);

            needsValidation.IsResolved = false;
            needsValidation.MultipleMatches.Clear();
            foreach (KeyValuePair<SPUser, SPWebApplication> match in matches)
                needsValidation.MultipleMatches.Add(Resolved(match.Key, match.Value));
            return needsValidation;
        }

        private static PickerEntity Resolved(SPUser user, SPWebApplication app)
        {
            PickerEntity resolved = new PickerEntity
            {
                Key = user.LoginName,
                DisplayText = user.Name,
                Description = user.LoginName,
                EntityType = "User",
                IsResolved = true
            };
            resolved.EntityData["Email"] = user.Email;
            resolved.EntityData["DisplayName"] = user.Name;
            resolved.EntityData["PrincipalType"] = "User";
            // Only claims web applications get a claim, built with a fixed logon-name claim type
            // and a Windows issuer.
            if (app.UseClaimsAuthentication)
                resolved.Claim = new Microsoft.SharePoint.Administration.Claims.SPClaim(
                    "http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname", user.LoginName,
                    "http://www.w3.org/2001/XMLSchema#string", "Windows");
            return resolved;
        }

        /// <summary>Resolves every entry; valid when all resolve and the count fits.</summary>
        public void Validate()
        {
            // Forces the validator on for this one pass, then restores it. A MaximumEntities of
            // zero or less means no limit.
            ArrayList current = new ArrayList(entities);
            bool validator = ValidatorEnabled;
            ValidatorEnabled = true;
            UpdateEntities(current);
            ValidatorEnabled = validator;
            IsValid = (AllowEmpty || entities.Count > 0) &&
                      (MaximumEntities <= 0 || entities.Count <= MaximumEntities) &&
                      entities.Cast<PickerEntity>().All(e => e.IsResolved);
        }

        private IEnumerable<KeyValuePair<SPUser, SPWebApplication>> CandidateUsers()
        {
            foreach (SPWebApplication app in SPWebService.ContentService.WebApplications)
            {
                if (WebApplicationId != Guid.Empty && app.Id != WebApplicationId) continue;
                foreach (SPSite site in app.Sites)
                    foreach (SPUser user in site.RootWeb.SiteUsers)
                        yield return new KeyValuePair<SPUser, SPWebApplication>(user, app);
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            downLevelTextBox.ID = "downlevelTextBox";
            downLevelTextBox.Enabled = Enabled && AllowTypeIn;
            downLevelTextBox.Text = CommaSeparatedAccounts;
            hiddenSpanData.ID = "hiddenSpanData";
            hiddenSpanData.Value = CommaSeparatedAccounts;
            upLevelDiv.ID = "upLevelDiv";
            upLevelDiv.Controls.Add(downLevelTextBox);
            Controls.Add(upLevelDiv);
            Controls.Add(hiddenSpanData);
            Controls.Add(errorPlaceHolder);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Page != null && Page.IsPostBack)
            {
                string posted = Page.Request.Form[hiddenSpanData.UniqueID] ?? Page.Request.Form[downLevelTextBox.UniqueID];
                if (posted != null) CommaSeparatedAccounts = posted;
            }
        }

        /// <summary>The kinds of principal the picker offers, e.g. "User,SecGroup".</summary>
        public string SelectionSet { get; set; }
        public bool ShowCreateButtonInActiveDirectoryAccountCreationMode { get; set; }

        /// <summary>The login of the farm user with the security identifier; empty when none has it.</summary>
        public static string GetAccountFromSid(byte[] accountSid)
        {
            // Finds the login by comparing SIDs with root-web site users across the farm, whereas
            // SharePoint asks Windows for the account.
            string sid = new System.Security.Principal.SecurityIdentifier(accountSid, 0).Value;
            foreach (SPWebApplication app in SPWebService.ContentService.WebApplications)
                foreach (SPSite site in app.Sites)
                    foreach (SPUser user in site.RootWeb.SiteUsers)
                        if (string.Equals(user.Sid, sid, StringComparison.OrdinalIgnoreCase))
                            return user.LoginName;
            return string.Empty;
        }
    }
}
