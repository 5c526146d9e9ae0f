/*
 * Holds the list-property settings that an action carries: it reads them back from an XML node,
 * renders them as a two-column Section/Value DataTable for review, and validates selected parts.
 * DeserializeFromXML fills the members by element name. BuildDisplayTable walks those members in a
 * fixed order and appends a header row and then value rows for each section. For most sections, a
 * null nullable member hides the section, while a few headers are always written.
 * ModifyMajorVersion and ModifyMinorVersion gate the version-limit rows and are set by
 * DynamicDataContractSync, so that call must run before BuildDisplayTable for those rows to
 * appear. Validate checks the custom send settings, and DynamicDataContractValidate sends named
 * sections to ValidateVersionHistory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Web.UI;

using Belvovan.Core.Logic;
using Belvovan.CommonCore;

namespace galsaRio.Logic
{
    /// <summary>
    /// Serializable data-contract holder for list settings, built on ActionDataHolder and exposing
    /// Validate as an IValidatedModel. Nullable bool and enum members act as tri-state values: null
    /// means the setting is left out of the display table, and a value means it is shown as Yes/No
    /// or as its display text.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ListPropertySettings : ActionDataHolder, IValidatedModel
    {
        /// <summary>
        /// Maps a string key to an array of Pair values. DeserializeFromXML fills it only when
        /// CoreCommon.isHosted is false; otherwise it keeps this empty initial instance or whatever
        /// it held before. BuildDisplayTable never shows it.
        /// </summary>
        [DataMember]
        public SerializableDictionary<string, Pair[]> ColumnDefaultValues = new SerializableDictionary<string, Pair[]>();
        /// <summary>
        /// A load can yield null for this; BuildDisplayTable then leaves out the column default
        /// value rows.
        /// </summary>
        [DataMember]
        public SerializableDictionary<string, string> NewColumnDefaultValues = new SerializableDictionary<string, string>();

        /// <summary>
        /// Starts both version limits at 0 rather than -1, so once DynamicDataContractSync runs
        /// both Modify flags become true. ListTypesToProcess stays null here, which makes
        /// BuildDisplayTable skip the list-types section.
        /// </summary>
        public ListPropertySettings()
        {
            MinorVersionLimit = 0;
            MajorVersionLimit = 0;
        }

        /// <summary>
        /// Besides zeroing both version limits, it sets UserName to an empty string and
        /// ListTypesToProcess to an empty list, which BuildDisplayTable displays as "All". Content
        /// approval and check-out are set to false, so those sections show "No" instead of being
        /// left out. The bool argument is not read.
        /// </summary>
        public ListPropertySettings(bool SetDynamicDataContract)
        {
            this.MinorVersionLimit = 0;
            this.MajorVersionLimit = 0;
            this.UserName = "";
            this.ListTypesToProcess = new List<string>();
            this.ContentApprovalIsRequired = false;
            this.CheckOutIsRequired = false; 
        }

        /// <summary>
        /// Appends this object's settings to a table that must already have "Section" and "Value"
        /// columns, after the base class has added its own rows. Each section adds a header row
        /// whose Value is empty, then one value row per setting. Rows are appended in the order of
        /// the code, so moving a block changes the on-screen order. VersionNumber only decides
        /// whether the "other settings" block is written.
        /// </summary>
        public override void BuildDisplayTable(DataTable table, int VersionNumber)
        {
            // The base rows come first so that the list settings follow them in the table.
            base.BuildDisplayTable(table, VersionNumber);


            // The name/description/navigation header is always added, even when no name,
            // description or quick-launch rows follow it.
            DataRow navigationHeaderRow = table.NewRow();
            navigationHeaderRow["Section"] = xcAdminResources.NameDescriptionAndNavigation;
            navigationHeaderRow["Value"] = string.Empty;
            table.Rows.Add(navigationHeaderRow);
            // The sub-header is written when either field has text. Each of the two rows is then
            // added only for its own non-empty field. For example, with Name "Docs" and an empty
            // Description, the table gets the sub-header and a single Name row.
            if (string.IsNullOrEmpty(this.Name) == false || string.IsNullOrEmpty(this.Description) == false)
            {
                DataRow NameAndDescHeaderRow = table.NewRow();
                NameAndDescHeaderRow["Section"] = xcAdminResources.NameAndDescriptionListProperties;
                NameAndDescHeaderRow["Value"] = string.Empty;
                table.Rows.Add(NameAndDescHeaderRow);     

                if (string.IsNullOrEmpty(this.Name) == false)
                {
                    DataRow nameRow = table.NewRow();
                    nameRow["Section"] = "Name";
                    nameRow["Value"] = this.Name;
                    table.Rows.Add(nameRow);
                }
                if (string.IsNullOrEmpty(this.Description) == false)
                {
                    DataRow descRow = table.NewRow();
                    descRow["Section"] = "Description";
                    descRow["Value"] = this.Description;
                    table.Rows.Add(descRow);
                }                
            }            
            // The same pattern repeats below: a null nullable flag drops both the sub-header and
            // its row, and a value writes the header plus a "Yes"/"No" row.
            if (this.DisplayOnQuickLaunch != null)
            {
                DataRow NavHeaderRow = table.NewRow();
                NavHeaderRow["Section"] = xcAdminResources.NavigationListProperties;
                NavHeaderRow["Value"] = string.Empty;
                table.Rows.Add(NavHeaderRow);

                DataRow dispQuickRow = table.NewRow();
                dispQuickRow["Section"] = "Display on Quick Launch";
                // The cast is safe because the null case was excluded just above.
                if ((bool)this.DisplayOnQuickLaunch)
                    dispQuickRow["Value"] = "Yes";
                else
                    dispQuickRow["Value"] = "No";
                table.Rows.Add(dispQuickRow);
            }
            // The versioning header is always added. Its sub-sections below appear one by one as
            // their own members are non-null.
            DataRow versioningHeaderRow = table.NewRow();
            versioningHeaderRow["Section"] = xcAdminResources.VersioningSettings;
            versioningHeaderRow["Value"] = string.Empty;
            table.Rows.Add(versioningHeaderRow);

            if (this.ContentApprovalIsRequired != null)
            {
                DataRow CARHeaderRow = table.NewRow();
                CARHeaderRow["Section"] = xcAdminResources.ContentApprovalListProperties;
                CARHeaderRow["Value"] = string.Empty;
                table.Rows.Add(CARHeaderRow);

                DataRow contAppRow = table.NewRow();
                contAppRow["Section"] = "Content Approval is Required";
                if ((bool)this.ContentApprovalIsRequired)
                    contAppRow["Value"] = "Yes";
                else
                    contAppRow["Value"] = "No";
                table.Rows.Add(contAppRow);
            }
            // When VersionHistoryType is null, the block below is skipped entirely. That also
            // hides the limit rows and the purge row, even if those members are set.
            if (VersionHistoryType != null)
            {
                DataRow DVHHeaderRow = table.NewRow();
                DVHHeaderRow["Section"] = xcAdminResources.DocumentVersionHistoryListProperties;
                DVHHeaderRow["Value"] = string.Empty;
                table.Rows.Add(DVHHeaderRow);

                DataRow versionHistoryRow = table.NewRow();
                versionHistoryRow["Section"] = "Versioning Type";
                versionHistoryRow["Value"] = GetVersionHistoryTypeDisplay((VersionHistoryType)this.VersionHistoryType);
                table.Rows.Add(versionHistoryRow);

                // A limit of -1 or less marks it as unset, and the matching Modify flag must also
                // be true. For example, MajorVersionLimit 10 with ModifyMajorVersion false shows
                // no row, because the flag is only set by DynamicDataContractSync.
                if (this.MajorVersionLimit > -1 && ModifyMajorVersion)
                {
                    DataRow majorVersionLimit = table.NewRow();
                    majorVersionLimit["Section"] = "Major Version Limit";
                    majorVersionLimit["Value"] = this.MajorVersionLimit.ToString();
                    table.Rows.Add(majorVersionLimit);
                }
                // The minor limit appears under the label about how many major versions keep
                // drafts. It follows the same rule: the value must be above -1 and
                // ModifyMinorVersion must be true.
                if (this.MinorVersionLimit > -1 && ModifyMinorVersion)
                {
                    DataRow minorVersionLimitRow = table.NewRow();
                    minorVersionLimitRow["Section"] = "Number of Major Versions to Keep Drafts for";
                    minorVersionLimitRow["Value"] = this.MinorVersionLimit.ToString();
                    table.Rows.Add(minorVersionLimitRow);
                }
                // Nested under the version history block, so a purge choice only shows when a
                // versioning type is also set.
                if (PurgeListsToMatchVersionSettings != null)
                {
                    DataRow purgeLists = table.NewRow();
                    purgeLists["Section"] = "Purge Lists to Match Version Settings";
                    if ((bool)PurgeListsToMatchVersionSettings == true)
                        purgeLists["Value"] = "Yes (Purge may be time consuming)";
                    else
                        purgeLists["Value"] = "No";
                    table.Rows.Add(purgeLists);
                }
            }
            // Draft item security does not depend on versioning being set. It is shown whenever
            // DraftVisibilityType has a value, and its text comes from
            // GetDraftVisibilityTypeDisplay.
            if (DraftVisibilityType != null)
            {
                DataRow DISHeaderRow = table.NewRow();
                DISHeaderRow["Section"] = xcAdminResources.DraftItemSecurityListProperties;
                DISHeaderRow["Value"] = string.Empty;
                table.Rows.Add(DISHeaderRow); 

                DataRow draftRow = table.NewRow();
                draftRow["Section"] = "Draft Item Security Level";
                draftRow["Value"] = GetDraftVisibilityTypeDisplay((CPDraftVisibilityType)this.DraftVisibilityType);
                table.Rows.Add(draftRow);
            }
            if (this.CheckOutIsRequired != null)
            {
                DataRow RCORHeaderRow = table.NewRow();
                RCORHeaderRow["Section"] = xcAdminResources.RequireCheckOutListProperties;
                RCORHeaderRow["Value"] = string.Empty;
                table.Rows.Add(RCORHeaderRow); 

                DataRow checkOutRow = table.NewRow();
                checkOutRow["Section"] = "Check Out is Required";
                if ((bool)this.CheckOutIsRequired)
                    checkOutRow["Value"] = "Yes";
                else
                    checkOutRow["Value"] = "No";
                table.Rows.Add(checkOutRow);
            }
            // The audience targeting header is always written, but its Yes/No row only appears
            // when EnableAudienceTargeting is non-null.
            DataRow AudTargHeaderRow = table.NewRow();
            AudTargHeaderRow["Section"] = xcAdminResources.EnableAudienceTargeting;
            AudTargHeaderRow["Value"] = string.Empty;
            table.Rows.Add(AudTargHeaderRow); 

            if (this.EnableAudienceTargeting != null)
            {
                DataRow audTargRow = table.NewRow();
                audTargRow["Section"] = "Audience Targeting is Enabled";
                if ((bool)this.EnableAudienceTargeting)
                    audTargRow["Value"] = "Yes";
                else
                    audTargRow["Value"] = "No";
                table.Rows.Add(audTargRow);
            }
            // The validation settings header is always added. The formula and message rows depend
            // on ChangeColumnValidation, not on whether those strings have text.
            DataRow validationHeaderRow = table.NewRow();
            validationHeaderRow["Section"] = xcAdminResources.ValidationSettings;
            validationHeaderRow["Value"] = string.Empty;
            table.Rows.Add(validationHeaderRow);

            if (ChangeColumnValidation == true)
            {
                DataRow VFMHeaderRow = table.NewRow();
                VFMHeaderRow["Section"] = xcAdminResources.ValidationFormulaAndMessage;
                VFMHeaderRow["Value"] = string.Empty;
                table.Rows.Add(VFMHeaderRow);


                // ValidationFormula and ValidationMessage are written as they are, with no
                // substitution of a blank marker for empty text.
                DataRow formulaRow = table.NewRow();
                formulaRow["Section"] = "Validation Formula";
                formulaRow["Value"] = this.ValidationFormula;
                table.Rows.Add(formulaRow);

                DataRow messageRow = table.NewRow();
                messageRow["Section"] = "Validation Message";
                messageRow["Value"] = this.ValidationMessage;
                table.Rows.Add(messageRow);
            }

            // The column-default header is always added. The detail rows need a non-null,
            // non-empty NewColumnDefaultValues.
            DataRow CDVSHeaderRow = table.NewRow();
            CDVSHeaderRow["Section"] = xcAdminResources.ColumnDefualtValueSettings;
            CDVSHeaderRow["Value"] = string.Empty;
            table.Rows.Add(CDVSHeaderRow);

            if (this.NewColumnDefaultValues != null && this.NewColumnDefaultValues.Count > 0)
            {
                DataRow CDVHeaderRow = table.NewRow();
                CDVHeaderRow["Section"] = xcAdminResources.ColumnDefaultValues;
                CDVHeaderRow["Value"] = string.Empty;
                table.Rows.Add(CDVHeaderRow);

                // All entries go into this one row rather than one row per column.
                DataRow colValueRow = table.NewRow();
                colValueRow["Section"] = "Column and Default Value";

                StringBuilder colValues = new StringBuilder();
                // Each entry is formatted as "key = value" and appended with no separator. For
                // example, {Title: "A", Status: "Remove"} gives "Title = AStatus = No Value".
                foreach (KeyValuePair<string, string> ccSetting in this.NewColumnDefaultValues)
                {
                    // A value of "Remove" or an empty value is displayed as "No Value". Any other
                    // string is shown unchanged.
                    string value = (ccSetting.Value == "Remove" || string.IsNullOrEmpty(ccSetting.Value)) ? "No Value" : ccSetting.Value;
                    string settingValue = string.Format("{0} = {1}", ccSetting.Key, value);
                    colValues.Append(settingValue);
                }
                // The StringBuilder itself, not the result of ToString, is put into the Value
                // cell.
                colValueRow["Value"] = colValues;
                table.Rows.Add(colValueRow);
            }

            // The advanced settings header is always added. Each setting below it has its own
            // sub-header that depends on its member.
            DataRow advancedHeaderRow = table.NewRow();
            advancedHeaderRow["Section"] = xcAdminResources.AdvancedSettings;
            advancedHeaderRow["Value"] = string.Empty;
            table.Rows.Add(advancedHeaderRow);

            if (this.ContentTypeManagementIsAllowed != null)
            {
                DataRow CTHeaderRow = table.NewRow();
                CTHeaderRow["Section"] = xcAdminResources.ContentTypeSettings;
                CTHeaderRow["Value"] = string.Empty;
                table.Rows.Add(CTHeaderRow);

                DataRow ctRow = table.NewRow();
                ctRow["Section"] = "Content Type Management is Allowed";
                if ((bool)this.ContentTypeManagementIsAllowed)
                    ctRow["Value"] = "Yes";
                else
                    ctRow["Value"] = "No";
                table.Rows.Add(ctRow);
            }
            if (this.EnableEmailNotification != null)
            {
                DataRow ERHeaderRow = table.NewRow();
                ERHeaderRow["Section"] = xcAdminResources.EmailSettings;
                ERHeaderRow["Value"] = string.Empty;
                table.Rows.Add(ERHeaderRow);

                DataRow emailNotifyRow = table.NewRow();
                emailNotifyRow["Section"] = "Email Notification is Enabled";
                if ((bool)this.EnableEmailNotification)
                    emailNotifyRow["Value"] = "Yes";
                else
                    emailNotifyRow["Value"] = "No";
                table.Rows.Add(emailNotifyRow);
            }

            // Template rows depend on the plain ModifyTemplateSettings flag, not on a null check.
            // The three branches cover each case where at least one of TemplateName and TemplatUrl
            // is empty. When both have text, only the header row is added.
            if (ModifyTemplateSettings)
            {
                DataRow DTSHeaderRow = table.NewRow();
                DTSHeaderRow["Section"] = xcAdminResources.DocumentTemplateSettings;
                DTSHeaderRow["Value"] = string.Empty;
                table.Rows.Add(DTSHeaderRow);

                // When both values are empty, both rows are written, and each shows the Blank
                // resource text.
                if (string.IsNullOrEmpty(TemplateName) && string.IsNullOrEmpty(TemplatUrl))
                {
                    CreateTemplateUrlRow(table);
                    CreateNewTemplateNameRow(table);
                }
                // Name given and URL empty: only the name row is added.
                if (!string.IsNullOrEmpty(TemplateName) && string.IsNullOrEmpty(TemplatUrl))
                {
                    CreateNewTemplateNameRow(table);
                }
                // URL given and name empty: only the URL row is added.
                if (string.IsNullOrEmpty(TemplateName) && !string.IsNullOrEmpty(TemplatUrl))
                {
                    CreateTemplateUrlRow(table);
                }
            }

            // Offline availability follows the same rule: the header and a Yes/No row appear only
            // when OfflineClientAvailable has a value.
            if (this.OfflineClientAvailable != null)
            {
                DataRow offlineAvailRow = table.NewRow();
                offlineAvailRow["Section"] = xcAdminResources.OfflineClientAvailability;
                offlineAvailRow["Value"] = string.Empty;
                table.Rows.Add(offlineAvailRow);

                DataRow numOfMajorVersionsRow = table.NewRow();
                numOfMajorVersionsRow["Section"] = "Library is Available Offline";
                if ((bool)OfflineClientAvailable)
                    numOfMajorVersionsRow["Value"] = "Yes";
                else
                    numOfMajorVersionsRow["Value"] = "No";
                table.Rows.Add(numOfMajorVersionsRow);
            }
            if (this.EnableGridEditing != null)
            {
                DataRow OptionsHeaderRow = table.NewRow();
                OptionsHeaderRow["Section"] = xcAdminResources.EnableDataSheetEditing;
                OptionsHeaderRow["Value"] = string.Empty;
                table.Rows.Add(OptionsHeaderRow);

                DataRow enableGridEditing = table.NewRow();
                // Here the row label comes from the resource class rather than from a literal
                // string, unlike most value rows in this method.
                enableGridEditing["Section"] = xcAdminResources.DatasheetEdit;
                if ((bool)EnableGridEditing)
                    enableGridEditing["Value"] = "Yes";
                else
                    enableGridEditing["Value"] = "No";

                table.Rows.Add(enableGridEditing);
            }
            if (this.LaunchFormDialogs != null)
            {
                DataRow dialogHeaderRow = table.NewRow();
                dialogHeaderRow["Section"] = xcAdminResources.LaunchFormDialogs;
                dialogHeaderRow["Value"] = string.Empty;
                table.Rows.Add(dialogHeaderRow);

                DataRow launchFormDialog = table.NewRow();
                launchFormDialog["Section"] = "Forms Will Be Launched In a Dialog";
                if ((bool)this.LaunchFormDialogs)
                    launchFormDialog["Value"] = "Yes";
                else
                    launchFormDialog["Value"] = "No";

                table.Rows.Add(launchFormDialog);
            }
            // The behaviour value is turned into text by GetDefaultItemOpenTypeDisplay. Enum
            // values it does not list are shown as "Missing".
            if (this.BrowserEnabledDocumentBehavior != null)
            {
                DataRow BEDHeaderRow = table.NewRow();
                BEDHeaderRow["Section"] = xcAdminResources.BrowserDocumentsSettings;
                BEDHeaderRow["Value"] = string.Empty;
                table.Rows.Add(BEDHeaderRow);

                DataRow beRow = table.NewRow();
                beRow["Section"] = "Browser Enabled Document Behavior";
                beRow["Value"] = GetDefaultItemOpenTypeDisplay((CPDefaultItemOpen)this.BrowserEnabledDocumentBehavior);
                table.Rows.Add(beRow);
            }
            // When ModifyCustomSendSettings is true, both destination rows are always written. An
            // empty name or URL is shown as the Blank resource text, which keeps the rows present.
            if (ModifyCustomSendSettings)
            {
                DataRow CSSHeaderRow = table.NewRow();
                CSSHeaderRow["Section"] = xcAdminResources.CustomSendSettings;
                CSSHeaderRow["Value"] = string.Empty;
                table.Rows.Add(CSSHeaderRow);

                DataRow csDestNameRow = table.NewRow();
                csDestNameRow["Section"] = "Destination Name";
                if (string.IsNullOrEmpty(DestinationName))
                    csDestNameRow["Value"] = xcAdminResources.Blank;
                else
                    csDestNameRow["Value"] = DestinationName;
                table.Rows.Add(csDestNameRow);

                DataRow csDestUrlRow = table.NewRow();
                csDestUrlRow["Section"] = "Destination Url";
                if (string.IsNullOrEmpty(Url))
                    csDestUrlRow["Value"] = xcAdminResources.Blank;
                else
                    csDestUrlRow["Value"] = Url;
                table.Rows.Add(csDestUrlRow);

            }
            if (this.FolderCommandIsDisplayed != null)
            {
                DataRow FHeaderRow = table.NewRow();
                FHeaderRow["Section"] = xcAdminResources.FolderSettings;
                FHeaderRow["Value"] = string.Empty;
                table.Rows.Add(FHeaderRow);

                DataRow foldersRow = table.NewRow();
                foldersRow["Section"] = "Folder Command is Displayed";
                if ((bool)this.FolderCommandIsDisplayed)
                    foldersRow["Value"] = "Yes";
                else
                    foldersRow["Value"] = "No";
                table.Rows.Add(foldersRow);
            }
            if (this.SearchingIsAllowed != null)
            {
                DataRow SSHeaderRow = table.NewRow();
                SSHeaderRow["Section"] = xcAdminResources.SearchSettings;
                SSHeaderRow["Value"] = string.Empty;
                table.Rows.Add(SSHeaderRow);

                DataRow allowSearchRow = table.NewRow();
                allowSearchRow["Section"] = "Searching is Allowed";
                if ((bool)this.SearchingIsAllowed)
                    allowSearchRow["Value"] = "Yes";
                else
                    allowSearchRow["Value"] = "No";
                table.Rows.Add(allowSearchRow);
            }
            // Attachments show "Enabled"/"Disabled" rather than Yes/No. The attachment-column row
            // comes along with them.
            if (this.EnableAttachments != null)
            {
                DataRow ASHeaderRow = table.NewRow();
                ASHeaderRow["Section"] = xcAdminResources.AttachmentSettings;
                ASHeaderRow["Value"] = string.Empty;
                table.Rows.Add(ASHeaderRow);

                DataRow EAValRow = table.NewRow();
                EAValRow["Section"] = "Attachments";
                if ((bool)this.EnableAttachments == true)
                    EAValRow["Value"] = "Enabled";
                else
                    EAValRow["Value"] = "Disabled";
                table.Rows.Add(EAValRow);

                DataRow AAValRow = table.NewRow();
                AAValRow["Section"] = "Include Attachment Column on Default View";
                // AddAttachmentColumnToView is a plain bool, so it always gives Yes or No. It is
                // shown only when EnableAttachments has a value, whatever its own value is.
                if (this.AddAttachmentColumnToView == true)
                    AAValRow["Value"] = "Yes";
                else
                    AAValRow["Value"] = "No";
                table.Rows.Add(AAValRow);
            }
            // The permissions header appears if either permission is set. Each row then appears
            // only for its own non-null member, with text from GetListItemSecurityDisplay.
            if (this.WritePermissions != null || this.ReadPermissions != null)
            {
                DataRow LevelPermHeaderRow = table.NewRow();
                LevelPermHeaderRow["Section"] = xcAdminResources.ItemLevelPermissions;
                LevelPermHeaderRow["Value"] = string.Empty;
                table.Rows.Add(LevelPermHeaderRow);

                if (this.WritePermissions != null)
                {
                    DataRow writePermRow = table.NewRow();
                    writePermRow["Section"] = "Write Permissions";
                    writePermRow["Value"] = GetListItemSecurityDisplay((ItemLevelPermissions)this.WritePermissions);
                    table.Rows.Add(writePermRow);
                }
                if (this.ReadPermissions != null)
                {
                    DataRow readPermRow = table.NewRow();
                    readPermRow["Section"] = "Read Permissions";
                    readPermRow["Value"] = GetListItemSecurityDisplay((ItemLevelPermissions)this.ReadPermissions);
                    table.Rows.Add(readPermRow);
                }
            }

            if (EnableSeriesItems != null)
            {
                DataRow SeriesHeaderRow = table.NewRow();
                SeriesHeaderRow["Section"] = xcAdminResources.SeriesItemSettings;
                SeriesHeaderRow["Value"] = string.Empty;
                table.Rows.Add(SeriesHeaderRow);

                DataRow SeriesVRow = table.NewRow();
                SeriesVRow["Section"] = "Series Items are Enabled";
                if ((bool)EnableSeriesItems == true)
                    SeriesVRow["Value"] = "Yes";
                else
                    SeriesVRow["Value"] = "No";
                table.Rows.Add(SeriesVRow);
            }
            // The "other settings" header and its ratings, keywords and retention rows are only
            // produced when VersionNumber is 14 or more. Below that value they are skipped even
            // when the members are set.
            if (VersionNumber >= 14)
            {
                DataRow OtherSettingsHeaderRow = table.NewRow();
                OtherSettingsHeaderRow["Section"] = xcAdminResources.OtherSettings;
                OtherSettingsHeaderRow["Value"] = string.Empty;
                table.Rows.Add(OtherSettingsHeaderRow);

                if (EnableRatings != null)
                {
                    DataRow ERHeaderRow = table.NewRow();
                    ERHeaderRow["Section"] = xcAdminResources.EnableRatings;
                    ERHeaderRow["Value"] = string.Empty;
                    table.Rows.Add(ERHeaderRow);

                    DataRow ratingsRow = table.NewRow();
                    ratingsRow["Section"] = xcAdminResources.RatingsSettings;
                    if ((bool)this.EnableRatings)
                        ratingsRow["Value"] = "Yes";
                    else
                        ratingsRow["Value"] = "No";
                    table.Rows.Add(ratingsRow);
                }
                if (EnableEnterpriseKeywords != null)
                {
                    DataRow EEHeaderRow = table.NewRow();
                    EEHeaderRow["Section"] = xcAdminResources.EnableEnterpriseKeywords;
                    EEHeaderRow["Value"] = string.Empty;
                    table.Rows.Add(EEHeaderRow);

                    DataRow keywordsRow = table.NewRow();
                    keywordsRow["Section"] = xcAdminResources.EnterpriseKeywordsSettings;
                    if ((bool)this.EnableEnterpriseKeywords)
                        keywordsRow["Value"] = "Yes";
                    else
                        keywordsRow["Value"] = "No";
                    table.Rows.Add(keywordsRow);
                }
                // Only the presence of a serialized retention policy is reported, as "Yes". The
                // policy text itself is not displayed.
                if (!String.IsNullOrEmpty(this.SerializedRetentionPolicy))
                {
                    DataRow RPHeaderRow = table.NewRow();
                    RPHeaderRow["Section"] = xcAdminResources.RetentionPolicy;
                    RPHeaderRow["Value"] = string.Empty;
                    table.Rows.Add(RPHeaderRow);

                    DataRow retentionRow = table.NewRow();
                    retentionRow["Section"] = xcAdminResources.RetentionPolicySet;
                    retentionRow["Value"] = "Yes";
                    table.Rows.Add(retentionRow);
                }
            }

            // A null list hides the section. An empty list or one that contains "All" is shown as
            // "All".
            if (ListTypesToProcess != null)
            {
                DataRow ListTypesHeaderRow = table.NewRow();
                ListTypesHeaderRow["Section"] = xcAdminResources.ListTypesToProcess;
                ListTypesHeaderRow["Value"] = string.Empty;
                table.Rows.Add(ListTypesHeaderRow);

                DataRow ltvRow = table.NewRow();
                ltvRow["Section"] = xcAdminResources.ListTypes;
                // Contains is an exact, case-sensitive match, so "all" in lower case does not
                // trigger the "All" display.
                if (ListTypesToProcess.Count == 0 || ListTypesToProcess.Contains("All"))
                {
                    ltvRow["Value"] = "All";
                }
                else
                {
                    StringBuilder ltvVal = new StringBuilder();
                    // The first item is written plainly and each later one is prefixed with
                    // ",<br>". For example, ["Documents", "Tasks"] becomes "Documents,<br>Tasks",
                    // so the cell carries HTML line breaks.
                    for (int i = 0; i < ListTypesToProcess.Count; i++)
                    {
                        if (i == 0)
                            ltvVal.Append(ListTypesToProcess[i].ToString());
                        else
                            ltvVal.AppendFormat(",<br>{0}", ListTypesToProcess[i].ToString());
                    }
                    ltvRow["Value"] = ltvVal;
                }
                table.Rows.Add(ltvRow);
            }

        }

        /// <summary>
        /// Converts a permission value to display text for the permission rows. An enum value not
        /// listed in the switch returns an empty string rather than "Missing".
        /// </summary>
        public static string GetListItemSecurityDisplay(ItemLevelPermissions permissions)
        {
            string permissionDisplay = string.Empty;
            switch (permissions)
            {
                case ItemLevelPermissions.ModifyAll:
                    permissionDisplay = "Modify All";
                    break;
                case ItemLevelPermissions.ModifyNone:
                    permissionDisplay = "Modify None";
                    break;
                case ItemLevelPermissions.ModifyYourOwn:
                    permissionDisplay = "Modify Your Own";
                    break;

            }
            return permissionDisplay;
        }
       

        /// <summary>
        /// Writes the template name row. An empty name is shown as the Blank resource text, which
        /// happens when both template fields are empty.
        /// </summary>
        private void CreateNewTemplateNameRow(DataTable table)
        {
            DataRow tNameRow = table.NewRow();
            tNameRow["Section"] = "New Template Name";
            if (string.IsNullOrEmpty(this.TemplateName))
                tNameRow["Value"] = xcAdminResources.Blank;
            else
                tNameRow["Value"] = this.TemplateName;
            table.Rows.Add(tNameRow);
        }

        /// <summary>
        /// Writes the template URL row. An empty TemplatUrl is shown as the Blank resource text, so
        /// the row is present even when no URL is set.
        /// </summary>
        private void CreateTemplateUrlRow(DataTable table)
        {
            DataRow templateUrlRow = table.NewRow();
            templateUrlRow["Section"] = "Template Url";
            if (string.IsNullOrEmpty(this.TemplatUrl))
            {
                templateUrlRow["Value"] = xcAdminResources.Blank;
            }
            else
            {
                templateUrlRow["Value"] = this.TemplatUrl;
            }
            table.Rows.Add(templateUrlRow);
        }

        /// <summary>
        /// Turns a version history type into display text. "Missing" is returned for any value
        /// outside the three listed cases.
        /// </summary>
        public static string GetVersionHistoryTypeDisplay(VersionHistoryType versionHistoryType)
        {
            String display = "Missing";
            switch (versionHistoryType)
            {
                case galsaRio.Logic.VersionHistoryType.NoVersioning:
                    display = "No Versioning";
                    break;
                case galsaRio.Logic.VersionHistoryType.MajorVersions:
                    display = "Major Versions Only";
                    break;
                case galsaRio.Logic.VersionHistoryType.MajorAndMinorVersions:
                    display = "Major and Minor Versions";
                    break;
            }
            return display;
        }

        /// <summary>
        /// Turns a draft visibility type into display text. Unlisted values fall back to "Missing".
        /// </summary>
        public static string GetDraftVisibilityTypeDisplay(CPDraftVisibilityType draftVisibilityType)
        {
            String display = "Missing";
            switch (draftVisibilityType)
            {
                case CPDraftVisibilityType.Reader:
                    display = "Any user who can read items";
                    break;
                case CPDraftVisibilityType.Author:
                    display = "Only users who can edit items";
                    break;
                case CPDraftVisibilityType.Approver:
                    display = "Only users who can approve items (and the author of the item)";
                    break;
            }
            return display;
        }

        /// <summary>
        /// Turns a default item open type into display text. Only Browser and PreferClient are
        /// mapped, and any other value gives "Missing".
        /// </summary>
        public static string GetDefaultItemOpenTypeDisplay(CPDefaultItemOpen defaultItemOpenType)
        {
            String display = "Missing";
            switch (defaultItemOpenType)
            {
                case CPDefaultItemOpen.Browser:
                    display = "Display as a web page";
                    break;
                case CPDefaultItemOpen.PreferClient:
                    display = "Open in the client application";
                    break;
            }
            return display;
        }

        /// <summary>
        /// Reloads this object from an XML node after the base class has read its own part. Each
        /// member is read by an element name equal to the member name, through CoreCommon helpers.
        /// ModifyMajorVersion, ModifyMinorVersion, the bln flags and the retention and source
        /// fields are not read here. They keep their current values, and the two Modify flags come
        /// from DynamicDataContractSync.
        /// </summary>
        public override void DeserializeFromXML(XmlNode doc)
        {
            // The base class reads its fields first, so it runs before the settings below are
            // assigned.
            base.DeserializeFromXML(doc);
            this.ContentTypeManagementIsAllowed = CoreCommon.GetDMBool(doc, "ContentTypeManagementIsAllowed");
            this.FolderCommandIsDisplayed = CoreCommon.GetDMBool(doc, "FolderCommandIsDisplayed");
            this.SearchingIsAllowed = CoreCommon.GetDMBool(doc, "SearchingIsAllowed");
            this.ContentApprovalIsRequired = CoreCommon.GetDMBool(doc, "ContentApprovalIsRequired");
            this.CheckOutIsRequired = CoreCommon.GetDMBool(doc, "CheckOutIsRequired");
            this.DisplayOnQuickLaunch = CoreCommon.GetDMBool(doc, "DisplayOnQuickLaunch");
            this.EnableAudienceTargeting = CoreCommon.GetDMBool(doc, "EnableAudienceTargeting");
            this.EnableAttachments = CoreCommon.GetDMBool(doc, "EnableAttachments");
            this.AddAttachmentColumnToView = CoreCommon.GetDMBool(doc, "AddAttachmentColumnToView");
            this.EnableEmailNotification = CoreCommon.GetDMBool(doc, "EnableEmailNotification");
            this.EnableSeriesItems = CoreCommon.GetDMBool(doc, "EnableSeriesItems");
            this.EnableGridEditing = CoreCommon.GetDMBool(doc, "EnableGridEditing");
            this.ModifyTemplateSettings = CoreCommon.GetDMBool(doc, "ModifyTemplateSettings");
            // The template content is read as a string and turned into bytes with UTF-8 encoding.
            this.TemplateContent = Encoding.UTF8.GetBytes(CoreCommon.GetDMString(doc, "TemplateContent"));
            this.TemplatUrl = CoreCommon.GetDMString(doc, "TemplatUrl");
            this.TemplateName = CoreCommon.GetDMString(doc, "TemplateName");
            this.ModifyCustomSendSettings = CoreCommon.GetDMBool(doc, "ModifyCustomSendSettings");
            this.DestinationName = CoreCommon.GetDMString(doc, "DestinationName");
            this.Url = CoreCommon.GetDMString(doc, "Url");
            this.UserName = CoreCommon.GetDMString(doc, "UserName");
            this.Name = CoreCommon.GetDMString(doc, "Name");
            this.Description = CoreCommon.GetDMString(doc, "Description");
            // Both version limits come from XML, and they overwrite the 0 set by the constructors.
            this.MinorVersionLimit = CoreCommon.GetDMInt(doc, "MinorVersionLimit");
            this.MajorVersionLimit = CoreCommon.GetDMInt(doc, "MajorVersionLimit");
            // GetDMValue returns an object that is cast to the nullable enum type. This lets the
            // value stay null, which later hides the matching display section.
            this.VersionHistoryType = (VersionHistoryType?)CoreCommon.GetDMValue(doc, "VersionHistoryType", typeof(VersionHistoryType));
            this.PurgeListsToMatchVersionSettings = CoreCommon.GetDMBool(doc, "PurgeListsToMatchVersionSettings");
            this.DraftVisibilityType = (CPDraftVisibilityType?)CoreCommon.GetDMValue(doc, "DraftVisibilityType", typeof(CPDraftVisibilityType));
            this.BrowserEnabledDocumentBehavior = (CPDefaultItemOpen?)CoreCommon.GetDMValue(doc, "BrowserEnabledDocumentBehavior", typeof(CPDefaultItemOpen));
            this.ReadPermissions = (ItemLevelPermissions?)CoreCommon.GetDMValue(doc, "ReadPermissions", typeof(ItemLevelPermissions));
            this.WritePermissions = (ItemLevelPermissions?)CoreCommon.GetDMValue(doc, "WritePermissions", typeof(ItemLevelPermissions));
            // The cast takes whatever GetDMValue returns for this element. A null result makes
            // BuildDisplayTable skip the list-types section.
            this.ListTypesToProcess = (List<string>)CoreCommon.GetDMValue(doc, "ListTypesToProcess", typeof(List<string>));
            this.ChangeColumnValidation = CoreCommon.GetDMBool(doc, "ChangeColumnValidation");
            this.ValidationFormula = CoreCommon.GetDMString(doc, "ValidationFormula");
            this.ValidationMessage = CoreCommon.GetDMString(doc, "ValidationMessage");
            this.ListFolderGuid = (List<Guid>)CoreCommon.GetDMValue(doc, "ListFolderGuid", typeof(List<Guid>));
            // ColumnDefaultValues is only read when CoreCommon.isHosted is false; when hosted, the
            // current value is kept.
            if (!CoreCommon.isHosted)
            {
                this.ColumnDefaultValues = (SerializableDictionary<string, Pair[]>)CoreCommon.GetDMValue(doc, "ColumnDefaultValues", typeof(SerializableDictionary<string, Pair[]>));
            }
            this.NewColumnDefaultValues = (SerializableDictionary<string, string>)CoreCommon.GetDMValue(doc, "NewColumnDefaultValues", typeof(SerializableDictionary<string, string>));
            this.ApplyDefaultColumnValuesToSubfolders = CoreCommon.GetDMBool(doc, "ApplyDefaultColumnValuesToSubfolders");
            this.DeleteDefaultColumnValues = CoreCommon.GetDMBool(doc, "DeleteDefaultColumnValues");
            this.OfflineClientAvailable = CoreCommon.GetDMBool(doc, "OfflineClientAvailable");
            this.LaunchFormDialogs = CoreCommon.GetDMBool(doc, "LaunchFormDialogs");
            this.EnableRatings = CoreCommon.GetDMBool(doc, "EnableRatings");
            this.EnableEnterpriseKeywords = CoreCommon.GetDMBool(doc, "EnableEnterpriseKeywords");
        }

        /// <summary>
        /// These bln flags travel in the data contract. Of them, only blnVersionHistory is read in
        /// this class, where it controls whether ValidateVersionHistory checks anything.
        /// </summary>
        [DataMember]
        public bool blnModifyDescription { get; set; }
        [DataMember]
        public bool blnModifyName { get; set; }
        [DataMember]
        public bool blnNavigation { get; set; }
        [DataMember]
        public bool blnModifyContentApproval { get; set; }
        [DataMember]
        public bool blnDraftItemSecurity { get; set; }
        [DataMember]
        public bool blnRequireCheckOut { get; set; }
        [DataMember]
        public bool blnVersionHistory { get; set; }
        [DataMember]
        public bool blnModifyAudienceTargeting { get; set; }
        [DataMember]
        public bool blnModifyValidationSettings { get; set; }
        [DataMember]
        public bool blnModifyDefaultColumnValue { get; set; }
        [DataMember]
        public bool blnContentTypes { get; set; }
        [DataMember]
        public bool blnEmailNotification { get; set; }
        [DataMember]
        public bool blnBroweserEnabledDocuments { get; set; }
        [DataMember]
        public bool blnCustomSendTo { get; set; }
        [DataMember]
        public bool blnFolders { get; set; }
        [DataMember]
        public bool blnSearch { get; set; }
        [DataMember]
        public bool blnAttachments { get; set; }
        [DataMember]
        public bool blnItemLevelSecurity { get; set; }
        [DataMember]
        public bool blnSeriesItems { get; set; }
        [DataMember]
        public bool blnDocumentTemplate { get; set; }
        [DataMember]
        public bool blnDatasheet { get; set; }
        [DataMember]
        public bool blnOfflineClientAvailability { get; set; }
        [DataMember]
        public bool blnDialogs { get; set; }
        [DataMember]
        public bool blnRatings { get; set; }
        [DataMember]
        public bool blnEnterpriseKeywords { get; set; }
        [DataMember]
        public bool blnRetentionPolicy { get; set; }


        /////////Serializable Data Members/////////
        [DataMember]
        public bool? ContentTypeManagementIsAllowed { get; set; }
        [DataMember]
        public bool? FolderCommandIsDisplayed { get; set; }
        [DataMember]
        public bool? SearchingIsAllowed { get; set; }
        [DataMember]
        public bool? ContentApprovalIsRequired { get; set; }
        [DataMember]
        public bool? CheckOutIsRequired { get; set; }
        [DataMember]
        public bool? DisplayOnQuickLaunch { get; set; }
        [DataMember]
        public bool? EnableAudienceTargeting { get; set; }
        [DataMember]
        public bool? EnableAttachments { get; set; }
        /// <summary>
        /// Unlike EnableAttachments, this is a plain bool with no null state. Its display depends
        /// on EnableAttachments being set.
        /// </summary>
        [DataMember]
        public bool AddAttachmentColumnToView { get; set; }
        [DataMember]
        public bool? EnableEmailNotification { get; set; }
        [DataMember]
        public bool? EnableSeriesItems { get; set; }
        [DataMember]
        public bool? EnableGridEditing { get; set; }
        /// <summary>
        /// A plain bool that decides whether the template section and its rows are written. An
        /// unset value therefore means false, not hidden.
        /// </summary>
        [DataMember]
        public bool ModifyTemplateSettings { get; set; }
        [DataMember]
        public byte[] TemplateContent { get; set; }
        [DataMember]
        public string TemplatUrl { get; set; }
        [DataMember]
        public string TemplateName { get; set; }
        [DataMember]
        public bool ModifyCustomSendSettings { get; set; }
        [DataMember]
        public string DestinationName { get; set; }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// A limit of -1 or below means unset. Validation accepts 0 to 50000 when versioning
        /// requires the limit.
        /// </summary>
        [DataMember]
        public int MinorVersionLimit { get; set; }
        [DataMember]
        public int MajorVersionLimit { get; set; }
        /// <summary>
        /// Set only by DynamicDataContractSync from MajorVersionLimit. BuildDisplayTable needs it
        /// to show the major limit row.
        /// </summary>
        [DataMember]
        public bool ModifyMajorVersion { get; set; }
        /// <summary>
        /// Set only by DynamicDataContractSync from MinorVersionLimit. BuildDisplayTable needs it
        /// to show the minor limit row.
        /// </summary>
        [DataMember]
        public bool ModifyMinorVersion { get; set; }
        /// <summary>
        /// The value decides both whether versioning rows are displayed and which limits
        /// ValidateVersionHistory checks. Null produces an error when blnVersionHistory is true.
        /// </summary>
        [DataMember]
        public VersionHistoryType? VersionHistoryType { get; set; }
        [DataMember]
        public bool? PurgeListsToMatchVersionSettings { get; set; }
        [DataMember]
        public CPDraftVisibilityType? DraftVisibilityType { get; set; }
        [DataMember]
        public CPDefaultItemOpen? BrowserEnabledDocumentBehavior { get; set; }
        [DataMember]
        public ItemLevelPermissions? ReadPermissions { get; set; }
        [DataMember]
        public ItemLevelPermissions? WritePermissions { get; set; }
        /// <summary>
        /// Null hides the list-types section, while empty or containing "All" displays "All".
        /// </summary>
        [DataMember]
        public List<string> ListTypesToProcess { get; set; }
        [DataMember]
        public bool ChangeColumnValidation { get; set; }
        [DataMember]
        public string ValidationFormula { get; set; }
        [DataMember]
        public string ValidationMessage { get; set; }
        [DataMember]
        public List<Guid> ListFolderGuid { get; set; }
        [DataMember]
        public bool ApplyDefaultColumnValuesToSubfolders { get; set; }
        [DataMember]
        public bool DeleteDefaultColumnValues { get; set; }
        [DataMember]
        public bool? OfflineClientAvailable { get; set; }
        [DataMember]
        public bool? LaunchFormDialogs { get; set; }
        [DataMember]
        public bool? EnableRatings { get; set; }
        [DataMember]
        public bool? EnableEnterpriseKeywords { get; set; }
        /// <summary>
        /// Only tested for being non-empty, which adds a "Yes" retention row when VersionNumber is
        /// 14 or more.
        /// </summary>
        [DataMember]
        public string SerializedRetentionPolicy { get; set; }
        [DataMember]
        public string RetentionPolicyDescription { get; set; }
        [DataMember]
        public string SourceListGuid { get; set; }
        [DataMember]
        public string SourceWebGuid { get; set; }
        [DataMember]
        public string SourceSiteGuid { get; set; }
        [DataMember]
        public string SourceType { get; set; }
        [DataMember]
        public string SourceName { get; set; }
        [DataMember]
        public bool IsDuplicate { get; set; }
        [DataMember]
        public WorkflowMigrationSettings workflowMigrationSettings { get; set; }

        /// <summary>
        /// Returns the error messages for the whole model and is empty when nothing fails. Only the
        /// custom send settings are checked: when they are enabled, an empty DestinationName adds
        /// one error. The URL is not checked.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            
            if (ModifyCustomSendSettings)
            {
                if (string.IsNullOrEmpty(DestinationName))
                    errors.Add(Belvovan.CommonCore.xcAdminResources.NothingSelectedInCustomSend);
            }
            
            return errors;
        }

        /// <summary>
        /// Derives the two Modify flags from the current limits, so the limits must be set before
        /// this is called. The sections list is not read, and the method always returns true.
        /// </summary>
        public bool DynamicDataContractSync(List<string> sections)
        {
            // Both flags are reset first, so a limit later lowered to -1 clears a flag that an
            // earlier call had set. For example, limits 5 and -1 give ModifyMajorVersion true and
            // ModifyMinorVersion false.
            this.ModifyMajorVersion = false;
            this.ModifyMinorVersion = false;
            if (this.MajorVersionLimit > -1)
            {
                this.ModifyMajorVersion = true;
            }
            if (this.MinorVersionLimit > -1)
            {
                this.ModifyMinorVersion = true;
            }
            return true;
        }
        /// <summary>
        /// Checks version history settings only when blnVersionHistory is true, and otherwise
        /// returns an empty list. A null VersionHistoryType gives one error. Otherwise the major
        /// limit is checked for MajorVersions or MajorAndMinorVersions, and the minor limit only
        /// for MajorAndMinorVersions.
        /// </summary>
        public List<string> ValidateVersionHistory()
        {
            List<string> errors = new List<string>();
            if (blnVersionHistory == true)
            {
                if (this.VersionHistoryType != null)
                {
                    if (this.VersionHistoryType == galsaRio.Logic.VersionHistoryType.MajorVersions ||
                        this.VersionHistoryType == galsaRio.Logic.VersionHistoryType.MajorAndMinorVersions)
                    {
                        // The valid range is 0 to 50000 inclusive. For example, MajorVersions with
                        // a limit of -1 or 60000 adds one error, and 50000 passes.
                        if (this.MajorVersionLimit < 0 || this.MajorVersionLimit > 50000)
                            errors.Add(Belvovan.CommonCore.xcAdminResources.InvalidMajorVersionLimitRange);

                    }
                    // Both sides of the condition test MajorAndMinorVersions, so the minor limit
                    // is checked only for that type. For example, MajorAndMinorVersions with Major
                    // 10 and Minor 60000 gives one minor-range error.
                    if (this.VersionHistoryType == galsaRio.Logic.VersionHistoryType.MajorAndMinorVersions ||
                        this.VersionHistoryType == galsaRio.Logic.VersionHistoryType.MajorAndMinorVersions)
                    {
                        if (this.MinorVersionLimit < 0 || this.MinorVersionLimit > 50000)
                            errors.Add(Belvovan.CommonCore.xcAdminResources.InvalidMinorVersionLimitRange);

                    }
                }
                else
                {
                    // Reached when the version history section is active but no type was chosen.
                    // No limit checks run in that case.
                    errors.Add(Belvovan.CommonCore.xcAdminResources.NothingSelectedInVersionHistory);
                }
            }
            return errors;
        }
        /// <summary>
        /// Runs the validator for each section name and gathers all of their messages. Only
        /// "ModifyVersionHistory" is recognised, and other names are ignored. An empty list gives
        /// no errors. A name that appears twice runs its check twice, which repeats its messages.
        /// </summary>
        public List<string> DynamicDataContractValidate(List<String> sections)
        {
            List<string> errors = new List<string>();
            foreach (string section in sections)
            {
                switch (section)
                {
                    // This section also depends on blnVersionHistory, so naming it here still
                    // returns no errors when that flag is false.
                    case "ModifyVersionHistory":
                        List<string> errorsVH = ValidateVersionHistory();
                        if (errorsVH.Count > 0)
                            errors.AddRange(errorsVH);
                        break;
                }
            }
            return errors;
        }

    }
}
