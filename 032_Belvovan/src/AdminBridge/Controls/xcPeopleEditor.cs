/*
 * Wraps the SharePoint PeopleEditor so callers can drive it through SPObjects.IxcPeopleEditor.
 * Setters forward to the base control's properties, and the read methods turn the picker's
 * entities into semicolon-separated login strings or CPUserEntity lists. GetUsers and
 * AddCPEntities both branch on CoreSPCompatible.VersionNumber. From SPV14 on, a pending ambiguous
 * match stops them and clears the shared isValidated flag, and GetUsers hands resolution to
 * SPACompatible; below SPV14, the logins are built here from Entities or CommaSeparatedAccounts.
 * GetCPEntities gives AddCPEntities a fresh list to fill, and Clear resets the picker's
 * collections and hides any error markup under ErrorPlaceHolder.
 */
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Belvovan.AdminBridge.Controls
{
    public class xcPeopleEditor : PeopleEditor, SPObjects.IxcPeopleEditor
    {
        #region IxcPeopleEditor Members

        public event SPObjects.SetStatusDelegate SetStatus;

        public event SPObjects.SetPickerListDelegate SetPickerList;

        /// <summary>
        /// Runs the base pre-render first so UpLevelDiv is ready, then writes the inline style and
        /// a keydown handler whose arguments are the encoded client ID, a fixed number and
        /// AllowTypeIn lower-cased, because C# prints True/False while JavaScript needs true/false.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Base inline style for the up-level div; multi-select adds a fixed 52px height with a
            // vertical scrollbar so several entities stay inside a small box.
            string style = "width:100% !important; word-wrap:break-work; overflow-x:hidden; background-color:window; color:windowtext;";

            if (MultiSelect) style += "height:52px; overflow-y: auto;";
            if (!Enabled) style = style.Replace("background-color: window", "background-color: silver");

            UpLevelDiv.Attributes.Add("style", style);

            /*
             *-- This addresses an issue where pressing the enter key triggers the people picker to resolve the typed text and submit the page
             *-- However resolving the text also updates CommaSeparatedAccounts (since the underlying js function DialogUpdateHiddenFieldFromBrowserResolvedNames() calls this.updateHiddenForm())
            */
            UpLevelDiv.Attributes.Add("onKeyDown",
                                      "return onKeyDownRw1(this, '" + SPHttpUtility.EcmaScriptStringLiteralEncode(ClientID) + "', " +
                                      SPHttpUtility.EcmaScriptStringLiteralEncode(56.ToString(CultureInfo.InvariantCulture)) + ", " +
                                      AllowTypeIn.ToString().ToLower(CultureInfo.InvariantCulture) + ", event);"
            );
        }

        /// <summary>
        /// Ambiguity is reported only while the validator is enabled; with ValidatorEnabled false
        /// this returns false, so GetUsers and AddCPEntities carry on even when entries are
        /// ambiguous. The check itself is delegated to SPACompatible.
        /// </summary>
        bool SPObjects.IxcPeopleEditor.HasMultipleMatches()
        {
            xcPeopleEditor ppl = this;
            if (ppl == null) return false;
            if (!ValidatorEnabled) return false;

            return SPACompatible.HasMultipleMatches(ppl);
        }

        /// <summary>
        /// Set true by GetUsers and AddCPEntities when they complete, and set false when they stop
        /// early on an ambiguous match, so it tells an ambiguous empty result apart from a plain
        /// empty one.
        /// </summary>
        bool SPObjects.IxcPeopleEditor.isValidated { get; set; }

        /// <summary>
        /// The interface form never normalizes claim users; it passes false for that flag.
        /// </summary>
        string SPObjects.IxcPeopleEditor.GetUsers(bool blnValidate)
        {
            return GetUsers(blnValidate, false);
        }

        public string GetUsers(bool blnValidate, bool normalizeClaimUsers)
        {
            xcPeopleEditor ppl = this;
            string toReturn = "";

            //NOTE: In 2010 PeopleEditor control in the assumed event Entities.Count = 0 but best effort resolution makes work...
            if (SPAccessCore.CoreSPCompatible.VersionNumber >= SPVersion.SPV14)
            {
                // One ambiguous entry fails the whole read: isValidated is cleared and an empty
                // string is returned, and the Validate call below is skipped.
                if (((SPObjects.IxcPeopleEditor)this).HasMultipleMatches())
                {
                    ((SPObjects.IxcPeopleEditor)this).isValidated = false;
                    return string.Empty;
                }

                // SPACompatible fills toReturn through the ref parameter; it starts as an empty
                // string, so if nothing is written the result is empty.
                SPACompatible.GetUsersFromPeopleEditorControl(this, ref toReturn, blnValidate);
            }
            else
            {
                // Older versions start from CommaSeparatedAccounts, which holds display names. It
                // stays the result only when the non-validating branch runs and Entities is empty;
                // otherwise it is overwritten.
                toReturn = ppl.CommaSeparatedAccounts.Replace(",", ";");

                if (!blnValidate)
                {
                    // 'CommaSeparatedAccounts' returns entities with display name
                    // For SP 2007:
                    // GetUsers() must return exact login names unless we ask for 'Allow Typed Text Match' explicitly
                    // even if client code explicitly not validates anything
                    // For '07 need to validate everything here as we don't want to weaken ProcessUsers() logic, or break anything
                    StringBuilder sb = new StringBuilder(50);
                    foreach (PickerEntity entity in ppl.Entities)
                    {
                        // ValidateEntity returns the resolved form of each entity, and its Key
                        // becomes the login.
                        PickerEntity entityResolved = ppl.ValidateEntity(entity);
                        sb.Append(";" + entityResolved.Key);
                    }
                    // Each key was prefixed with ';', so Substring(1) drops the first one: keys a
                    // and b build ";a;b" and return "a;b". With no entities the builder stays
                    // empty and the CommaSeparatedAccounts value is kept.
                    if (sb.Length > 0)
                        toReturn = sb.ToString().Substring(1);
                }
                else
                {
                    //-- Validation updates the underlying hidden collection of models held internally
                    //-- This can not simply be updated via the Entities collection
                    //-- So process them separately
                    toReturn = ((SPObjects.IxcPeopleEditor)this).GetUsersIncludingWildcards();
                }
            }

            // Validate runs only when asked for and when the validator is enabled. The result
            // string is already built at this point, so Validate cannot change what is returned.
            if (blnValidate && ppl.ValidatorEnabled)
                ppl.Validate();

            ((SPObjects.IxcPeopleEditor)this).isValidated = true;

            // Whichever branch produced it, commas become semicolons, so callers always get a
            // ';'-separated list.
            return toReturn.Replace(",", ";");
        }

        public Dictionary<string, string> GetUserEmails(bool blnValidate, bool normalizeClaimUsers)
        {
            return null;
        }

        string SPObjects.IxcPeopleEditor.GetUsersIncludingWildcards()
        {
            xcPeopleEditor ppl = this;

            string toReturn = "";

            foreach (PickerEntity e in ppl.Entities)
            {
                if (toReturn.Trim() != string.Empty) toReturn += ";";
                // Resolved entries give their trimmed key, unresolved ones containing '*' give
                // their trimmed display text, and all others add nothing. For [unresolved "bob",
                // resolved "dom\a", unresolved "j*"] the first adds "", the second adds "dom\a"
                // with no separator because the string is still blank, and the third adds ";j*",
                // giving "dom\a;j*".
                toReturn += e.IsResolved ? e.Key.Trim() : e.DisplayText.IndexOf('*') >= 0 ? e.DisplayText.Trim() : "";
            }

            return toReturn;
        }

        void SPObjects.IxcPeopleEditor.SetToolTip(string sToolTip)
        {
            ToolTip = sToolTip;
        }

        string SPObjects.IxcPeopleEditor.ClientID() { return ClientID; }

        bool SPObjects.IxcPeopleEditor.Enabled() { return Enabled; }

        void SPObjects.IxcPeopleEditor.SetEnabled(bool enabled) { Enabled = enabled; }

        Guid SPObjects.IxcPeopleEditor.ScopeId() { return WebApplicationId; }
        void SPObjects.IxcPeopleEditor.SetScopeId(Guid id) { WebApplicationId = id; }

        void SPObjects.IxcPeopleEditor.SetAllowEmpty(bool allow) { AllowEmpty = allow; }

        string SPObjects.IxcPeopleEditor.CommaSeparatedAccounts()
        {
            return CommaSeparatedAccounts;
        }

        void SPObjects.IxcPeopleEditor.SetCommaSeparatedAccounts(string accts)
        {
            CommaSeparatedAccounts = accts;
        }

        void SPObjects.IxcPeopleEditor.SetShowButtons(bool show) { ShowButtons = show; }

        void SPObjects.IxcPeopleEditor.SetMaximumEntities(int max) { MaximumEntities = max; }

        void SPObjects.IxcPeopleEditor.SetAllowTypeIn(bool allow) { AllowTypeIn = allow; }

        /// <summary>
        /// Appends to the caller's list and does not replace its contents. isValidated is set first
        /// and is cleared only on the ambiguous-match exit.
        /// </summary>
        void SPObjects.IxcPeopleEditor.AddCPEntities(List<galsaRio.Logic.CPUserEntity> entities, bool bypassValidation, bool allowWildCards)
        {
            ((SPObjects.IxcPeopleEditor)this).isValidated = true;

            if (SPAccessCore.CoreSPCompatible.VersionNumber >= SPVersion.SPV14)
            {
                if (((SPObjects.IxcPeopleEditor)this).HasMultipleMatches())
                {
                    ((SPObjects.IxcPeopleEditor)this).isValidated = false;
                    return;
                }
            }

            //-- Wait for Entities sub collection to be upated
            for (int i = 0; CommaSeparatedAccounts != "" && (Entities.Count == 0 && i < 10); i++)
            {
                // Polls at most 10 times at 200 ms, about 2 seconds in all, and only while
                // CommaSeparatedAccounts has text but Entities is still empty. After that the loop
                // below works with whatever Entities holds.
                Thread.Sleep(200);
            }

            foreach (PickerEntity userInfo in Entities)
            {
                // An entity is kept if validation is bypassed, if it is resolved, or if wildcards
                // are allowed and its key contains '*'. Email and PrincipalType are read from
                // EntityData and cast to string, so a non-string value there throws
                // InvalidCastException.
                if (bypassValidation || (userInfo.IsResolved) || (allowWildCards && !string.IsNullOrEmpty(userInfo.Key.ToString()) && userInfo.Key.Contains("*")))
                    entities.Add(new galsaRio.Logic.CPUserEntity
                    {
                        Login = userInfo.Key,
                        Email = (string)userInfo.EntityData["Email"],
                        DisplayName = userInfo.DisplayText,
                        IsResolved = userInfo.IsResolved,
                        PrincipalType = (string)userInfo.EntityData["PrincipalType"],
                        Description = userInfo.Description,
                        EntityType = userInfo.EntityType
                    });
            }
        }

        /// <summary>
        /// Builds a new list each call, so results from earlier calls never carry over.
        /// </summary>
        List<galsaRio.Logic.CPUserEntity> SPObjects.IxcPeopleEditor.GetCPEntities(bool bypassValidation, bool allowWildCards)
        {
            List<galsaRio.Logic.CPUserEntity> AllEntities = new List<galsaRio.Logic.CPUserEntity>();

            ((SPObjects.IxcPeopleEditor)this).AddCPEntities(AllEntities, bypassValidation, allowWildCards);

            return AllEntities;
        }

        void SPObjects.IxcPeopleEditor.UpdateUsers(ArrayList users)
        {
            // Null or empty input first clears Accounts and Entities; UpdateEntities is still
            // called afterwards with the same argument.
            if (users == null || users.Count <= 0)
            {
                Accounts.Clear();
                Entities.Clear();
            }

            UpdateEntities(users);
        }

        void SPObjects.IxcPeopleEditor.UpdateUsers(List<galsaRio.Logic.CPUserEntity> users)
        {
            ArrayList lists = new ArrayList();

            foreach (galsaRio.Logic.CPUserEntity user in users)
            {
                // Only Key, Email and DisplayName are set, and DisplayName goes into EntityData,
                // not into DisplayText.
                PickerEntity ent = new PickerEntity();
                ent.Key = user.Login;
                ent.EntityData["Email"] = user.Email;
                ent.EntityData["DisplayName"] = user.DisplayName;
                lists.Add(ent);
            }

            UpdateEntities(lists);
        }

        void SPObjects.IxcPeopleEditor.UpdateUsers(List<string> lstUsers)
        {
            string users = "";

            // A null list leaves users empty, so CommaSeparatedAccounts is cleared; otherwise
            // entries are joined with ';', so [a, b] gives "a;b".
            if (lstUsers != null)
                users = string.Join(";", lstUsers.ToArray());

            CommaSeparatedAccounts = users;
        }

        void SPObjects.IxcPeopleEditor.SetValidatorEnabled(bool enabled)
        {
            ValidatorEnabled = enabled;
        }

        void SPObjects.IxcPeopleEditor.ValidateUsers()
        {
            Validate();
        }

        void SPObjects.IxcPeopleEditor.SetMultiSelect(bool multi)
        {
            MultiSelect = multi;
        }

        void SPObjects.IxcPeopleEditor.SetScopeIdByTypeGuid(string type, Guid guid)
        {
            // SITE and WEB both treat the guid as a site collection id; the using block disposes
            // the SPSite after the web application id is read. FARM ignores the guid and takes the
            // current request's web application, and any other type leaves WebApplicationId
            // unchanged.
            if (type == "SITE" || type == "WEB")
                using (SPSite site = new SPSite(guid))
                {
                    SPWebApplication app = site.WebApplication;
                    WebApplicationId = app.Id;
                }
            else if (type == "WAP")
            {
                // The guid is looked up in the local farm and cast to SPWebApplication; an object
                // of another type makes the cast throw.
                SPWebApplication app = (SPWebApplication)SPFarm.Local.GetObject(guid);
                WebApplicationId = app.Id;
            }
            else if (type == "FARM")
                WebApplicationId = SPContext.Current.Site.WebApplication.Id;
        }

        void SPObjects.IxcPeopleEditor.Clear()
        {
            // Empties the up-level hidden data, the down-level text box and all three entity
            // collections, so neither rendering mode keeps the old entries.
            HiddenSpanData.Value = string.Empty;
            DownLevelTextBox.Text = string.Empty;
            Accounts.Clear();
            Entities.Clear();
            ResolvedEntities.Clear();

            HideErrorControls(ErrorPlaceHolder);
        }

        /// <summary>
        /// Walks the tree depth-first, handling children before the node's own check. It hides the
        /// parent of each Literal or Image rather than the control itself, so the whole container
        /// around an earlier error message is hidden.
        /// </summary>
        private void HideErrorControls(Control container)
        {
            foreach (Control c in container.Controls)
            {
                HideErrorControls(c);

                if (c is Literal)
                    ((Literal)c).Parent.Visible = false;

                if (c is Image)
                    ((Image)c).Parent.Visible = false;
            }
        }

        #endregion IxcPeopleEditor Members
    }
}
