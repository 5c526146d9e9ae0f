/*
 * Carries the site collection settings gathered for add and edit runs, together with the checked
 * and enabled state of the form controls that produced them. DynamicDataContractSync derives
 * control state and the combined audit mask from the raw values for each named section.
 * DynamicDataContractValidate turns the same sections into a list of error messages, so syncing
 * first lets the audit check see the computed AuditFlags. The Designer and audit-log trimming
 * settings can be read and written by string key. CollectionDataMirror rebuilds a CollectionData
 * from an array-based copy of most of these fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;


namespace galsaRio.Logic
{
    /// <summary>
    /// This class holds data to be passed to SiteCollection Action for add / edit operations.
    /// </summary>
    [Serializable]
    public class CollectionData : ActionDataHolder, IValidatedModel
    {
        /// <summary>
        /// Users the run applies to; when no quota template, portal change or audit setting is
        /// chosen, Validate requires at least one entry here.
        /// </summary>
        public List<CPUserEntity> users = new List<CPUserEntity>();
        public List<Guid> guids = new List<Guid>();
        public bool blnRun;
        /// <summary>
        /// Empty means no quota template was chosen. Both DynamicDataContractSync and
        /// ValidateSiteCollectionQuota test against the empty string, so a null value counts as a
        /// chosen template in the former and is skipped entirely by the latter.
        /// </summary>
        public string QuotaTemplate = "";
        /// <summary>
        /// Limit1 is checked against the maximum storage level and Limit2 against the maximum
        /// warning level. Both are truncated to int before any comparison, and a truncated value
        /// below zero is shown as an unset limit.
        /// </summary>
        public decimal Limit1;
        public decimal Limit2;
        public string PortalAddress = "";
        public string PortalName = "";
        public bool clearPortal;
        public string CustomSearchUrl = "";
        public string SearchScope = "";
        public string SearchResultPageUrl = "";
        /// <summary>
        /// Bitwise OR of the selected entries of AuditMaskValues, computed by the SetAudit section
        /// of DynamicDataContractSync; a zero value while auditing is enabled is a validation
        /// error.
        /// </summary>
        public int AuditFlags;
        public bool setAudit;
        public bool addAudit;
        /// <summary>gui status properties</summary>
        public bool chckQuotaChecked;
        public bool chckQuotaEnabled;
        public bool QuotaTemplateEnabled;
        public bool chckLimitChecked;
        public bool chckLimitEnabled;
        public bool chckWarningChecked;
        public bool chckWarningEnabled;

        /// <summary>
        /// Display text for the limits, filled in by DynamicDataContractSync; it is empty when the
        /// limit is unset.
        /// </summary>
        public string Limit1Text = "";
        public string Limit2Text = "";

        public bool Limit1Enabled;
        public bool Limit2Enabled;
        public bool PortalAddressEnabled;
        public bool PortalNameEnabled;
        public bool rbPortalNoProcChecked;
        public bool rbPortalChecked;
        public bool rbNoAuditSetChecked;
        public bool rbDisableAuditChecked;
        public bool rbEnableAuditChecked;
        public bool cbSearchSettingsChecked;
        public bool rbSearchCustomChecked;
        public bool IsSP2010;
        public bool SearchSiteContent;

        #region sharepoint2013Property
        /// <summary>
        /// Mask values matched by position to the ten audit booleans listed in the SetAudit
        /// section, from CheckItemsInOut to DeleteChildObjects. More than ten entries would index
        /// past that list, and booleans beyond the list's length are left out of AuditFlags.
        /// </summary>
        public List<int> AuditMaskValues = new List<int>();
        /// <summary>
        /// Each audit event defaults to on, except ViewItems and SearchSiteContent.
        /// </summary>
        public bool CheckItemsInOut = true;
        public bool CopyMoveItems = true;
        public bool DeleteRestoreItems = true;
        public bool EditItems = true;
        public bool EditContentTypesAndColumns = true;
        public bool EditUsersAndPermissions = true;
        public bool ViewItems;
        public bool Workflows = true;
        public bool DeleteChildObjects = true;

        public bool IsModifySPDesignerSettings { get; set; }
        public bool IsEnableSPDesigner { get; set; }
        public bool IsEnableDetachingPages { get; set; }
        public bool IsEnableCustomizingMasterPages { get; set; }
        public bool IsEnableManagingSiteURLStructure { get; set; }

        /// <summary>
        /// Looks up a Designer setting by name, ignoring case, by building a name-to-value map of
        /// the five properties and scanning it. For example, "enablespdesigner" returns
        /// IsEnableSPDesigner. An unknown name returns false, and a null name throws when it is
        /// lowered.
        /// </summary>
        public bool GetValueForSPDesignerSetting(string id)
        {
            Dictionary<string, bool> mapping = new Dictionary<string, bool>
            {
                { "ModifySPDesignerSettings", this.IsModifySPDesignerSettings },
                { "EnableSPDesigner", this.IsEnableSPDesigner },
                { "EnableDetachingPages", this.IsEnableDetachingPages },
                { "EnableCustomizingMasterPages", this.IsEnableCustomizingMasterPages },
                { "EnableManagingSiteURLStructure", this.IsEnableManagingSiteURLStructure }
            };

            bool result = false;
            foreach (string key in mapping.Keys)
            {
                if (key.ToLower() == id.ToLower())
                {
                    result = mapping[key];
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Applies each entry whose key exactly matches one of the five setting names, case
        /// included, unlike the lookup above. Other keys are ignored, and properties with no entry
        /// keep their current values.
        /// </summary>
        public void SetValueOnSPDesignerSetting(Dictionary<string, bool> spDesignerSettingMapping)
        {
            foreach (var key in spDesignerSettingMapping.Keys)
            {
                var value = spDesignerSettingMapping[key];
                if ("ModifySPDesignerSettings" == key)
                    this.IsModifySPDesignerSettings = value;
                else if ("EnableSPDesigner" == key)
                    this.IsEnableSPDesigner = value;
                else if ("EnableDetachingPages" == key)
                    this.IsEnableDetachingPages = value;
                else if ("EnableCustomizingMasterPages" == key)
                    this.IsEnableCustomizingMasterPages = value;
                else if ("EnableManagingSiteURLStructure" == key)
                    this.IsEnableManagingSiteURLStructure = value;
            }
        }

        /// <summary>
        /// Audit log trimming settings; TrimRetention is null when no usable retention value was
        /// supplied.
        /// </summary>
        public bool IsModifySPAuditLogTrimmingSettings { get; set; }
        public bool IsTrimAuditLog { get; set; }
        public int? TrimRetention { get; set; }
        public string ReportStorageLocation { get; set; }
        /// <summary>
        /// Uses the same case-insensitive lookup as the Designer settings, but the values are boxed
        /// objects. TrimRetention comes back as null or an int, and ReportStorageLocation as null
        /// or a string. An unknown name returns a boxed false.
        /// </summary>
        public object GetValueForSPAuditLogTrimmingSetting(string id)
        {
            Dictionary<string, object> mapping = new Dictionary<string, object>
            {
                { "ModifySPAuditLogTrimmingSettings", this.IsModifySPAuditLogTrimmingSettings },
                { "TrimAuditLog", this.IsTrimAuditLog },
                { "TrimRetention", this.TrimRetention },
                { "ReportStorageLocation", this.ReportStorageLocation }
            };
            object result = false;
            foreach (string key in mapping.Keys)
            {
                if (key.ToLower() == id.ToLower())
                {
                    result = mapping[key];
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Keys must match exactly. The two flag entries are cast to bool and the location is cast
        /// to string, so a value of another type throws InvalidCastException, and a null flag value
        /// also throws.
        /// </summary>
        public void SetValueOnSPAuditLogTrimmingSetting(Dictionary<string, object> spAuditLogTrimmingSettingMapping)
        {
            foreach (var key in spAuditLogTrimmingSettingMapping.Keys)
            {
                var value = spAuditLogTrimmingSettingMapping[key];
                if ("ModifySPAuditLogTrimmingSettings" == key)
                    this.IsModifySPAuditLogTrimmingSettings = (bool)value;
                else if ("TrimAuditLog" == key)
                    this.IsTrimAuditLog = (bool)value;
                else if ("TrimRetention" == key)
                {
                    // Retention is parsed from the value's text, so both the int 30 and the string
                    // "30" store 30. A null value, or text such as "ten", sets it to null.
                    int retention = 0;
                    if (value != null && int.TryParse(value.ToString(),out retention))
                    {
                        this.TrimRetention = retention;
                    }
                    else
                    { this.TrimRetention = null;
                    }
                }
                else if ("ReportStorageLocation" == key)
                    this.ReportStorageLocation = (string)value;
            }
        }
        #endregion

        /// <summary>
        /// Collects error messages for the SetCollection section; an empty list means the data is
        /// accepted.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            // v2 validation
            if (cbSearchSettingsChecked)
            {
                // With search settings on, a custom search choice needs a URL, and when IsSP2010
                // is set a result page URL is also required.
                if (rbSearchCustomChecked && String.IsNullOrEmpty(CustomSearchUrl))
                {
                    errors.Add(xcAdminResources.SearcCenterUrl);
                }
                if (IsSP2010 && String.IsNullOrEmpty(SearchResultPageUrl))
                {
                    errors.Add(xcAdminResources.SearchCenterResultPage);
                }
            }

            // When nothing else is requested (no quota template, no portal processing and no audit
            // change), adding users is the only remaining task. A null or empty users list
            // therefore means there is nothing to do.
            if (String.IsNullOrEmpty(QuotaTemplate) && rbPortalNoProcChecked && rbNoAuditSetChecked)
            {
                if (users == null || (users != null && users.Count == 0))
                {
                    errors.Add(xcAdminResources.NoTask);
                }
            }
            else
            {
                // The cast truncates toward zero, so 10.9 is compared as 10.
                int limit1 = (int)Limit1;
                int limit2 = (int)Limit2;


                // Compares against the literal "Individual Quota" rather than
                // xcAdminResources.IndividualQuota. With both limits checked, Limit1 = 100 and
                // Limit2 = 200 gives 100 > 0 and 100 < 200, so a warning level above the storage
                // level is reported.
                if( QuotaTemplate == "Individual Quota"
                    && chckLimitChecked == true && chckWarningChecked == true
                    && limit1 > 0 && limit1 < limit2)
                {
                    errors.Add(xcAdminResources.lblValidationQuotaText);
                }
                if (rbPortalChecked && string.IsNullOrEmpty(PortalAddress))
                {
                    errors.Add(xcAdminResources.lblPortalAddressText + xcAdminResources.EnterValue);
                }
                // Enabling auditing requires at least one flag in AuditFlags. Otherwise, one of
                // the three audit options must be selected, or the run has no task.
                if (rbEnableAuditChecked && AuditFlags == 0)
                {
                    errors.Add(xcAdminResources.rbEnableAuditText + xcAdminResources.FIELDIGNORED);
                }
                else if (rbDisableAuditChecked == false && rbEnableAuditChecked == false && rbNoAuditSetChecked == false)
                {
                    errors.Add(xcAdminResources.NoTask);
                }
            }
            return errors;
        }

        /// <summary>
        /// Recomputes derived fields for each named section, in list order. Unknown section names
        /// are ignored, and the method always returns true.
        /// </summary>
        public bool DynamicDataContractSync(List<string> sections)
        {
            foreach (string key in sections)
            {
                switch (key)
                {
                    case "SetCollection":
                        {
                            int limit1 = (int)Limit1;
                            int limit2 = (int)Limit2;

                            // A quota counts as chosen whenever QuotaTemplate is not the empty
                            // string. The checkbox, its enabled state and the template picker all
                            // follow that result.
                            chckQuotaChecked = (QuotaTemplate != "");
                            chckQuotaEnabled = chckQuotaChecked;
                            QuotaTemplateEnabled = chckQuotaChecked;

                            if (chckQuotaChecked == true)
                            {
                                // An individual quota lets each limit be edited only if it is set.
                                // With Limit1 = -1 and Limit2 = 50, the storage box is unchecked
                                // and disabled with empty text, while the warning box is checked,
                                // enabled and shows "50". Any other template fixes both boxes as
                                // checked and disabled.
                                if (QuotaTemplate == xcAdminResources.IndividualQuota)
                                {
                                    this.chckLimitChecked = (limit1 > -1);
                                    this.chckWarningChecked = (limit2 > -1);
                                    this.chckLimitEnabled = this.chckLimitChecked;
                                    this.chckWarningEnabled = this.chckWarningChecked;
                                }
                                else
                                {
                                    this.chckLimitChecked = true;
                                    this.chckWarningChecked = true;
                                    this.chckLimitEnabled = false;
                                    this.chckWarningEnabled = false;
                                }
                                Limit1Text = limit1 > -1 ? limit1.ToString() : "";
                                Limit2Text = limit2 > -1 ? limit2.ToString() : "";
                                Limit1Enabled = chckLimitEnabled;
                                Limit2Enabled = chckWarningEnabled;
                            }

                            // With no audit choice in the answers, the audit is left unchanged.
                            if (!rbEnableAuditChecked && !rbDisableAuditChecked) rbNoAuditSetChecked = true;
                            break;
                        }

                    case "SetAudit":
                        {
                            // The mask starts at zero, so when auditing is not enabled, AuditFlags
                            // is reset to 0.
                            int auditFlags = 0;
                            List<bool> auditEvents = new List<bool>{CheckItemsInOut, CopyMoveItems, DeleteRestoreItems, EditItems,
                                EditContentTypesAndColumns, EditUsersAndPermissions, SearchSiteContent, ViewItems,
                                Workflows, DeleteChildObjects };
                            // With AuditMaskValues [1, 2, 4] and CopyMoveItems off, the loop
                            // yields 1 | 0 | 4 = 5.
                            if (rbEnableAuditChecked)
                            {
                                for (int index = 0; index < AuditMaskValues.Count; index++)
                                {
                                    auditFlags |= auditEvents[index] ? AuditMaskValues[index] : 0;
                                }
                                addAudit = false;
                            }
                            // This method only raises setAudit, when any audit option other than
                            // leave-unchanged is chosen; it never clears it.
                            if (rbNoAuditSetChecked == false)
                            {
                                setAudit = true;
                            }
                            AuditFlags = auditFlags;
                            break;
                        }
                }
            }
            return true;
        }

        
        /// <summary>
        /// Checks the quota section on its own. An empty template is an error, and for an
        /// individual quota each limit above 999999 is reported. Only when neither limit exceeds
        /// that is their order checked, so Limit1 = 1000000 and Limit2 = 5 yields just the storage
        /// error. A null template, or any other named template, yields no errors.
        /// </summary>
        public List<string> ValidateSiteCollectionQuota()
        {
            List<string> errors = new List<string>();
            int limit1 = (int)Limit1;
            int limit2 = (int)Limit2;
            
            //no template for sp2013
            if (QuotaTemplate == "")
            {
                errors.Add(xcAdminResources.chckQuotaText + " - " + xcAdminResources.MustEnter);                
            }
            else if (QuotaTemplate == xcAdminResources.IndividualQuota)
            {
                if (limit1 > 999999 || limit2 > 999999)
                {
                    if (limit1 > 999999)
                        errors.Add(xcAdminResources.MaximumStorageLevel);
                    if (limit2 > 999999)
                        errors.Add(xcAdminResources.MaximumWarningLevel);
                }
                else if (limit1 > 0 && limit2 > limit1)
                {
                    errors.Add(xcAdminResources.lblValidationQuotaText);
                }
            }
            return errors;
        }        

        /// <summary>
        /// do some dynamic behavior wrt sections
        /// </summary>
        /// <param name="sections">list of sections specified to action.DetailsPanelsList</param>
        /// <returns>outcome of validating those sections</returns>
        public List<string> DynamicDataContractValidate(List<string> sections)
        {
            var errors = new List<string>();
            foreach (string key in sections)
            {
                switch (key)
                {
                    case "SetCollection":
                        // Assignment replaces the list, so errors from sections earlier in the
                        // list are dropped; only sections after SetCollection add to its result.
                        errors = Validate();//call Validate, include that in our results
                        break;
                    case "SiteCollectionQuota":
                        var quoteErrors = ValidateSiteCollectionQuota();
                        if (quoteErrors.Count > 0)
                            errors.AddRange(quoteErrors);
                        break;
                    // The audit section has no checks of its own.
                    case "SetAudit":
                        break;
                }
            }
            return errors;
        }
    }

    /// <summary>
    /// does not conform to naming style, intended to mirror XML serialization behavior
    /// used because serialization and DataContract methodology is behaving strangely
    /// we're not using this, CollectionData is what we should be using.
    /// it has been labeled as obsolete.
    /// </summary>
    [Serializable]
    [Obsolete("This will be removed, please use CollectionData")]
    public class CollectionDataMirror
    {
        public CPUserEntity[] arr_user;
        public Guid[] arr_guid;
        public bool blnRun;
        public string QuotaTemplate;
        public decimal Limit1;
        public decimal Limit2;
        public string PortalAddress = "";
        public string PortalName = "";
        public bool clearPortal;
        public string Limit1Text = "";
        public string Limit2Text = "";
        public int AuditFlags;
        public bool setAudit;
        public bool addAudit;
        //gui status properties
        public bool chckQuotaChecked;
        public bool chckQuotaEnabled;
        public bool QuotaTemplateEnabled;
        public bool chckLimitChecked;
        public bool chckLimitEnabled;
        public bool chckWarningChecked;
        public bool chckWarningEnabled;
        public bool Limit1Enabled;
        public bool Limit2Enabled;
        public bool PortalAddressEnabled;
        public bool PortalNameEnabled;
        public bool rbPortalNoProcChecked;
        public bool rbPortalChecked;
        public bool rbNoAuditSetChecked;
        public bool rbDisableAuditChecked;
        public bool rbEnableAuditChecked;


        /// <summary>
        /// Builds a CollectionData from this snapshot. Null arrays leave the lists empty, and a
        /// null QuotaTemplate is copied as null. Fields the mirror lacks, such as the search and
        /// audit event settings, keep their CollectionData defaults.
        /// </summary>
        public CollectionData RestoreData()
        {
            CollectionData result = new CollectionData();
            if (arr_user != null)
                result.users.AddRange(arr_user);
            if (arr_guid != null)
                result.guids.AddRange(arr_guid);

            result.blnRun = blnRun;
            result.QuotaTemplate = QuotaTemplate;
            result.Limit1 = Limit1;
            result.Limit2 = Limit2;
            result.PortalAddress = PortalAddress;
            result.PortalName = PortalName;
            result.clearPortal = clearPortal;
            result.AuditFlags = AuditFlags;
            result.setAudit = setAudit;
            result.addAudit = addAudit;
            result.chckQuotaChecked= chckQuotaChecked;
            result.chckQuotaEnabled = chckQuotaEnabled;
            result.QuotaTemplateEnabled = QuotaTemplateEnabled;
            result.chckLimitChecked = chckLimitChecked;
            result.chckLimitEnabled = chckLimitEnabled;
            result.chckWarningChecked = chckWarningChecked;
            result.chckWarningEnabled = chckWarningEnabled;
            result.Limit1Text = Limit1Text;
            result.Limit2Text = Limit2Text;
            result.Limit1Enabled = Limit1Enabled;
            result.Limit2Enabled = Limit2Enabled;
            result.PortalAddressEnabled = PortalAddressEnabled;
            result.PortalNameEnabled = PortalNameEnabled;
            result.rbPortalNoProcChecked = rbPortalNoProcChecked;
            result.rbPortalChecked = rbPortalChecked;
            result.rbNoAuditSetChecked = rbNoAuditSetChecked;
            result.rbDisableAuditChecked = rbDisableAuditChecked;
            result.rbEnableAuditChecked = rbEnableAuditChecked;

            return result;
        }
    }
}
