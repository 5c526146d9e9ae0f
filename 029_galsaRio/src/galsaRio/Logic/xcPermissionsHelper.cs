/*
 * Defines serializable holders for task settings: permission inheritance, features, alerts, user
 * migration, user management, provisioning, site deletion and policies, plus one user's security
 * flags. Many holders have a Validate method that returns localized xcAdminResources messages; the
 * list is empty when the settings pass. Some override DeserializeFromXML, which calls the base
 * first and then reads each field by element name through CoreCommon helpers. Alert types travel
 * as one XML attribute holding a comma-separated list of enum names. UsrMgrDataMirror flattens a
 * Guid-to-int-list dictionary into parallel arrays, and GetDictionary rebuilds it.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;

using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using System.Runtime.Serialization;
using Belvovan.Core.Logic.Scheduling;

namespace galsaRio.Logic
{
    [Serializable]
	public class xcPermissionsInheritanceData : ActionDataHolder, IValidatedModel
	{
		public string TaskName = string.Empty;
		public bool blnRestore = false;
		public bool blnBreak = false;
		public bool blnCopy = false;
        public bool blnLeave = false;
        public bool blnChildsOnly = false; // How a non-unique perm should be backed up

        /// <summary>
        /// Adds an error whenever blnBreak equals blnRestore, so exactly one of the two must be
        /// set. Both false or both true give a single NoSelectionPermInheritance message. blnCopy,
        /// blnLeave and blnChildsOnly are not checked.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            if (this.blnBreak == this.blnRestore)
            {               
                errors.Add(xcAdminResources.NoSelectionPermInheritance);               
            }

            return errors;            
        }

        /// <summary>
        /// Each field is read under a literal name equal to the field's own name. Renaming a field
        /// does not change the literal, which must be kept in step by hand.
        /// </summary>
        public override void DeserializeFromXML(XmlNode doc)
        {
            base.DeserializeFromXML(doc);
            this.TaskName = CoreCommon.GetDMString(doc, "TaskName");
            this.blnRestore = CoreCommon.GetDMBool(doc, "blnRestore");
            this.blnBreak = CoreCommon.GetDMBool(doc, "blnBreak");
            this.blnCopy = CoreCommon.GetDMBool(doc, "blnCopy");
            this.blnLeave = CoreCommon.GetDMBool(doc, "blnLeave");
            this.blnChildsOnly = CoreCommon.GetDMBool(doc, "blnChildsOnly");
        }
    } // end xcPermissionsInheritanceData


    /// <summary>
    /// Holds a property's name, display name, an array of choices in CoiceList and a site GUID.
    /// </summary>
    [Serializable]
    public class UserProfileProperty
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string[] CoiceList { get; set; }
        [DataMember]
        public Guid SiteGuid { get; set; }
    }

    [Serializable]
    public class xcFeatureData : ActionDataHolder, IValidatedModel
    {    
        public bool blnDeactivate = false;
        public bool blnShowHidden = false;
        public string TaskName = "";
        public bool force = false;
        public List<string> FeatureNames = new List<string>();
        public List<string> Features = new List<string>();

        /// <summary>
        /// Only the first Features entry is examined, and FeatureNames is not examined at all.
        /// Features = {"", "A"} fails because index 0 is empty. An empty list also gives
        /// MustSelect. A null first entry passes, because it is compared with string.Empty rather
        /// than tested for null.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            if (this.Features.Count == 0 || this.Features[0] == string.Empty)
            {            
                errors.Add(xcAdminResources.MustSelect);              
            }

            return errors;           
        }
    }

    /// <summary>
    /// Pairs an id with an info string. DupOrRestorePermParameters.IDInfo holds a list of these.
    /// </summary>
    [Serializable]
    public class BackupLocation
    {
        public string id;
        public string info;
    }

    /// <summary>
    /// Plain field holder, not marked [Serializable]. It records a document id, whether the
    /// document was reviewed before, the last submit time and reason, and a next sub-item number.
    /// </summary>
    public class FilePiiStatus
    {
        public bool docReviewedBefore;
        public DateTime LastSubmitTime;
        public int nextSubItemNo;
        public string docId;
        public string LastReason;
    }


    #region DupOrRestorePermParameters
    [Serializable]
    public class DupOrRestorePermParameters
    {
        /// <summary>
        /// IDInfo has no initializer and stays null until assigned, and Validate reads its Count.
        /// Assign IDInfo before calling Validate.
        /// </summary>
        public List<BackupLocation> IDInfo;
        public string sSrcNodeType;
        public string sSelGuid;
        public string sSrcSiteGuid;
        public string sSrcWebGuid;
        public string sWebName;
        public string sSelectedObjName;
        public string sUser;
        public string taskId;
        public string xmlTargetSelection;
        public bool bRestoreGroups = false;
        public bool bRestoreUsrToGrps = false;
        public bool bResetSiteAdmins = false;
        public bool bLatestOnly = false;
        public bool bBackupFirst = false;
        public bool bReplacePerms = false;
        public bool bDupList = false;
        public bool bLeaveUnique = false;
        public bool bInheritNextLevel = false;
        public bool bInheritAll = false;
        /// <summary>
        /// startDate and endDate default to DateTime.MinValue when never set. Validate does not
        /// look at them.
        /// </summary>
        public DateTime startDate;
        public DateTime endDate;

        public bool bMergeMembers = false;
        public bool bReplaceMembers = false;
        public bool bLeaveMembers = false;

        /// <summary>
        /// Checks only that at least one backup is selected. The boolean options, including the
        /// three member-handling flags, are not cross-checked for conflicts.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            if (this.IDInfo.Count <= 0)
            {               
                errors.Add(xcAdminResources.NoBackupSelected);               
            }

            return errors;           
        }
    }
    #endregion DupOrRestorePermParameters
   

    /// <summary>
    /// Used in Provisioning
    /// </summary>
	[Serializable]
    public class ProvisionDataHolder : ActionDataHolder
    {
        /// <summary>
        /// Provisioning settings: the target name, description and URL, what kind of object to
        /// create, the template, and primary and secondary admins.
        /// </summary>
        public string name;
        public string description;
        public string url;
        public ProvisionType type;
        public string templateId;
        public string templateName;
        public bool workflowRequired;
        public string PrimaryAdmin;
        public string PrimaryAdminEmail;
        public string SecondaryAdmin;

        /// <summary>
        /// DataContract and EnumMember let these values cross data-contract serialization by member
        /// name.
        /// </summary>
        [DataContract]
        public enum ProvisionType
        {
            [EnumMember]
            SiteColl,
            [EnumMember]
            Site,
            [EnumMember]
            List,
        }

        /// <summary>
        /// Returns an empty list on every call, so this method rejects no provisioning settings.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();           

            return errors;
        }
    }

    #region AuditAlerts
    [Serializable]
    public class AuditAlertRestrictions
    {
        /// <summary>
        /// XmlSerializer writes each restriction as an &lt;Alert&gt; element inside the
        /// Restrictions wrapper element.
        /// </summary>
        [XmlArrayItem("Alert")]
        public List<AuditAlertRestriction> Restrictions { get; set; }
    }

    [Serializable]
    public class AuditAlertRestriction
    {
        /// <summary>
        /// Name, Allowed and CPGroups are written as XML attributes of each &lt;Alert&gt; element,
        /// not as child elements.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute("Allowed")]
        public bool Allowed
        {
            get;
            set;
        }

        [XmlAttribute("CPGroups")]
        public string CPGroups
        {
            get;
            set;
        }
    }   // end class

    [Serializable]
    public class xcCPAlertsMgrData : ActionDataHolder, IValidatedModel
    {
        public List<CPUserEntity> Users { get; set; }

        public string Url { get; set; }

        public List<xcAlertType> EventTypes { get; set; }

        public List<string> ItemTypes { get; set; }

        /// <summary>
        /// This is used to restore TaskData when adding subscription on "Subscriptions" tab
        /// </summary>
        public void RestoreData(string oldXml)
        {
            xcAlertData alertData = new xcAlertData();
            // XmlDocument.LoadXml throws on malformed text, and Enum.Parse throws on a name that
            // is not an xcAlertType, so bad saved data surfaces as an exception here.
            alertData.XMLDeserialize(oldXml);

            // We don't want it here...
            this.Users = null;
            this.Url = null;
            // Only Events will be saved in ProcessData:
            this.EventTypes = alertData.alerts;
            // We don't want it here...
            this.ItemTypes = new List<string>();
        }

        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            // No users, no Url and no event types means there is nothing to subscribe, which gives
            // NoTask.
            if (((this.Users == null || this.Users.Count <= 0) && string.IsNullOrEmpty(this.Url)) && (this.EventTypes == null || this.EventTypes.Count <= 0))
            {
                errors.Add(xcAdminResources.NoTask);                                
            }

            // When event types are chosen, at least one item type is also required.
            if (this.EventTypes != null && this.EventTypes.Count > 0)
            {
                if (this.ItemTypes == null || this.ItemTypes.Count <= 0)
                {
                    errors.Add(xcAdminResources.NoFilterByScope);
                }
            }
            // BR: If Users and/or Url is specified, subscribe user(s) to all selected Event types (and content roots).
            else if ((this.Users != null && this.Users.Count > 0) || !string.IsNullOrEmpty(this.Url))
            {
                // This branch runs only when EventTypes is null or empty, so users or a Url
                // without events adds AtleastOneEventType. Example: one user, empty Url and no
                // events gives AtleastOneEventType. With no users as well, only NoTask is
                // reported, because this else-if is then false.
                if (this.EventTypes == null || this.EventTypes.Count <= 0)
                {
                    errors.Add(xcAdminResources.AtleastOneEventType);
                }
            }

            return errors;
        }
    }

    [Serializable]
    public class xcAlertData : ActionDataHolder
    {
       // indx = "3" values="NEW,UPDATE,DELETE" />
        public List<xcAlertType> alerts = new List<xcAlertType>();

        /// <summary>
        /// Joins the enum names of alerts with commas inside one attribute. Two alerts whose names
        /// are A and B give &lt;Alerts values="A,B" /&gt;, and an empty list gives values="".
        /// XMLDeserialize reads this same shape back.
        /// </summary>
        public string XMLSerialize()
        {
            string sVal = "";

            if (alerts.Count > 0)
            {
                string[] alertValues = new string[alerts.Count];
                for (int i = 0; i < alerts.Count; i++)
                {
                    alertValues[i] = alerts[i].ToString();
                }
                sVal = string.Join(",", alertValues);
            }

            return "<Alerts values=\"" + sVal + "\" />";
        }

        /// <summary>
        /// Appends to alerts rather than replacing them, so deserializing twice into one instance
        /// duplicates entries. Only the values attribute of the first child node is read, and a
        /// missing or empty attribute adds nothing.
        /// </summary>
        public void XMLDeserialize(string serialized)
        {
            // Make an xml document from the passed in xml text
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(serialized);

            if (doc.ChildNodes.Count > 0)
            {
                string values = ((XmlElement)doc.ChildNodes[0]).GetAttribute("values");
                if (!string.IsNullOrEmpty(values))
                {
                    // Each comma-separated item must be an xcAlertType name or number that
                    // Enum.Parse accepts; anything else throws and stops the loop part-way.
                    string[] data = values.Split(',');
                    foreach (var item in data)
                    {
                        alerts.Add((xcAlertType)Enum.Parse(typeof(xcAlertType), item));
                    }
                }
            }
        }
    }
    #endregion AuditAlerts

    [Serializable]
    public class xcMigrateUserData : ActionDataHolder, IValidatedModel
    {
        //migrate accounts
        public SerializableDictionary<string, string> migrateUsers = new SerializableDictionary<string, string>();
        public string excludeUsers = string.Empty;
        /// <summary>
        /// Verify if the User owns a SID    
        /// </summary>

        public bool blnVerifySid = false;
        /// <summary>
        /// Replace group membership all user profile AD groups 
        /// </summary>
        public bool blnProcessADGrps = false;
        /// <summary>
        /// Remove these permission of the target account present on the web
        /// </summary>
        public bool blnRemovePermOfTargetAcc = false;


        #region IValidatedModel Members

        /// <summary>
        /// A single pair can add several messages: one for each side with too many wildcards, plus
        /// one for a wildcard on only one side. An empty map gives MigrateAlertREQ alone.
        /// excludeUsers and the three flags are not validated.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            if (this.migrateUsers.Count == 0)
            {
                errors.Add(xcAdminResources.MigrateAlertREQ);
            }
            else
            {
                #region Validate TargetUser and dest user wildcard pattern

                foreach (KeyValuePair<string, string> migrateUser in migrateUsers)
                {
                    // A mapping of an account to itself is rejected, and its wildcard checks are
                    // skipped.
                    if (migrateUser.Key == migrateUser.Value)
                    {
                        errors.Add(xcAdminResources.MigrateAlertEqual);
                    }
                    else
                    {
                        // A second '*' is found by searching from just after the first one, so any
                        // hit is greater than 0. "a*b*" has stars at 1 and 3 and gives
                        // MigrateAlertInvalidFrom; "*ab" has one star and passes.
                        int fromWildcardIndex = migrateUser.Key.IndexOf('*');
                        if (fromWildcardIndex >= 0 && migrateUser.Key.IndexOf('*', fromWildcardIndex + 1) > 0)
                        {
                            errors.Add(xcAdminResources.MigrateAlertInvalidFrom + migrateUser.Key);
                        }
                        int toWildcardIndex = migrateUser.Value.IndexOf('*');
                        if (toWildcardIndex >= 0 && migrateUser.Value.IndexOf('*', toWildcardIndex + 1) > 0)
                        {
                            errors.Add(xcAdminResources.MigrateAlertInvalidTo + migrateUser.Value);
                        }

                        // Wildcards must appear on both sides or on neither. "a*" mapped to "b"
                        // gives MigrateAlertNotValid with "a*-b" appended.
                        if ((fromWildcardIndex >= 0 && toWildcardIndex < 0) || (fromWildcardIndex < 0 && toWildcardIndex >= 0))
                            errors.Add(xcAdminResources.MigrateAlertNotValid + migrateUser.Key + "-" + migrateUser.Value);
                    }
                }

                #endregion Validate TargetUser and dest user wildcard pattern

            }
            
            
            return errors;
           
        }

        #endregion
    }


    [Serializable]
    public class UsrMgrData : ActionDataHolder, IValidatedModel
    {
        public List<string> usersfrom = new List<string>();
        public List<CPUserEntity> usersto = new List<CPUserEntity>();
        public List<Guid> webguids = new List<Guid>();

        public bool isSrcPickerUsedProfileSelection = false;

        /// <summary>
        /// Maps a web or site GUID to the group ids chosen for it. GetGroups reads from this map,
        /// and Validate requires it to be non-empty for AddUser2Group and DeleteGroup.
        /// </summary>
        public SerializableDictionary<Guid, List<int>> groups = new SerializableDictionary<Guid, List<int>>();
        public bool blnDeleteProfile = false;
        public bool blnReplicate = false;
        public bool blnFullScope = false;
        /// <summary>
        /// Enable the user to SPs groups
        /// </summary>
        public List<int> spGroups;
       

        #region from Migrate profile
        public string GrpSelectionXml;
        public bool blnRun;
        public CPRoleType role = CPRoleType.None;
        public string sPermission;
        public bool blnDeleteAlerts = false;
        public bool blnDelMySites = false;
        public bool bSingleWildcard = false;
        public string WildcardSource;
        public string WildcardTarget;
		public string InWildcardSource;
		public string InWildcardTarget;
 		public bool bBackupFirst = false;
		public bool bRemoveDirectPerms = false;
		public bool bLeaveGroupPerms = false;
		public bool bDeleteBeforeDup = false; // Delete listed users from destination before Dup...
		public bool bDontWriteLog = false;
        public List<int> groupsUserWasAddedTo = new List<int>();

        public string TaskName;
        #endregion from Migrate profile



        /// <summary>
        /// Tries the web GUID first and falls back to the site GUID only when IsRootWeb is true. A
        /// non-root web with no entry, or a null or empty map, gives null. A found list is the
        /// stored instance, so changes to it alter groups.
        /// </summary>
        public List<int> GetGroups(Guid WebId, Guid SiteId, bool IsRootWeb)
        {
            List<int> grps = null;
            if (this.groups != null && this.groups.Count > 0)
            {
                if (this.groups.ContainsKey(WebId))
                {
                    grps = this.groups[WebId];
                }
                else if (IsRootWeb && this.groups.ContainsKey(SiteId))
                {
                    grps = this.groups[SiteId];
                }
            }
            return grps;
        }

        #region IValidatedModel Members

        // Checks for selection of users for operations which are not group operations
        private bool isGroupPermOperation
        {
            get
            {
                // The exact, case-sensitive names SetGroupPerm, DeleteGroupPerm and DeleteGroup
                // skip the source-user check in Validate.
                return (TaskName == "SetGroupPerm" || TaskName == "DeleteGroupPerm" || TaskName == "DeleteGroup");
            }
        }

        public List<string> Validate() 
        {           
            List<string> errors = new List<string>();

            if (!this.isGroupPermOperation)
            {
                // A missing source user is accepted when a profile property name is given.
                // MustEnterAUser is added only when userProfilePropertyName equals the empty
                // string.
                if (this.usersfrom == null || this.usersfrom.Count == 0 || this.usersfrom[0] == string.Empty)
                {
                    if ((this.userProfilePropertyName == string.Empty))
                    {
                        errors.Add(xcAdminResources.MustEnterAUser);
                    }
                }
            }

            // For tasks other than AddUser2Group and AddUser, a source login equal to any target
            // Login is an error. The comparison is exact string equality. duplicateFound limits
            // the report to one DuplicateUser1 message however many matches exist.
            if (usersfrom != null && usersfrom.Count > 0 && usersto != null && usersto.Count > 0 && TaskName != "AddUser2Group" && TaskName != "AddUser")
            {
                bool duplicateFound = false;
                foreach (string user_from in this.usersfrom)
                {
                    if (!duplicateFound)
                    {
                        for (int i = 0; i < this.usersto.Count; i++)
                        {
                            if (!duplicateFound && user_from == usersto[i].Login)
                            {
                                duplicateFound = true;
                                errors.Add(xcAdminResources.DuplicateUser1);
                            }
                        }
                    }
                }
            }

		 // AddUser and SetGroupPerm need a permission level. A null value, a value that is blank
		 // after trimming, or the localized Select placeholder each give SelPermLevelAlert.
		 if( (this.TaskName == "AddUser" || this.TaskName == "SetGroupPerm") &&( this.sPermission == null || this.sPermission.Trim() == string.Empty  || this.sPermission.Trim() == xcAdminResources.Select))
                {
                    errors.Add(xcAdminResources.SelPermLevelAlert);
                }

            // Validate writes blnFullScope as well as reading fields. It is false only for
            // AddUser2Group and DeleteGroup, and this overwrites any value loaded by
            // DeserializeFromXML.
            blnFullScope = TaskName != "AddUser2Group" && TaskName != "DeleteGroup";
            // This fires for an AddUser2Group or DeleteGroup task when no groups are selected.
            if (!blnFullScope
                 && (groups == null || groups.Count == 0))
            {
                errors.Add(xcAdminResources.NoSites);
            }

            return errors;    
        }
        #endregion


        /// <summary>
        /// Deserializes some of the properties from .axt saved file
        /// </summary>
        /// <param name="doc">the parsed xml node</param>
        public override void DeserializeFromXML(XmlNode doc)
        {
            // Base fields load first. Lists, the groups dictionary and role are fetched through
            // GetDMValue with their target type and then cast, so the value returned must have
            // exactly that type. bDontWriteLog is not read here and keeps its current value.
            base.DeserializeFromXML(doc);
            this.isSrcPickerUsedProfileSelection = CoreCommon.GetDMBool(doc, "isSrcPickerUsedProfileSelection");
            this.usersfrom = (List<string>)CoreCommon.GetDMValue(doc, "usersfrom", typeof(List<string>));
            this.usersto = (List<CPUserEntity>)CoreCommon.GetDMValue(doc, "usersto", typeof(List<CPUserEntity>));

            this.blnDeleteProfile = CoreCommon.GetDMBool(doc, "blnDeleteProfile");
            this.blnReplicate = CoreCommon.GetDMBool(doc, "blnReplicate");
            this.blnFullScope = CoreCommon.GetDMBool(doc, "blnFullScope");
            webguids = (List<Guid>)CoreCommon.GetDMValue(doc, "webguids", typeof(List<Guid>));

            groups = (SerializableDictionary<Guid, List<int>>) CoreCommon.GetDMValue(doc, "groups", typeof(SerializableDictionary<Guid, List<int>>));
            spGroups = (List<int>)CoreCommon.GetDMValue(doc, "spGroups", typeof(List<int>));
          
            GrpSelectionXml = CoreCommon.GetDMString(doc, "GrpSelectionXml");
            // blnRun is read from its own "blnRun" element.
            blnRun = CoreCommon.GetDMBool(doc, "blnRun");
            sPermission = CoreCommon.GetDMString(doc, "sPermission");
            role = (CPRoleType) CoreCommon.GetDMValue(doc, "role", typeof(CPRoleType));

            blnDeleteAlerts = CoreCommon.GetDMBool(doc, "blnDeleteAlerts");
            blnDelMySites = CoreCommon.GetDMBool(doc, "blnDelMySites");

            bSingleWildcard = CoreCommon.GetDMBool(doc, "bSingleWildcard");
            WildcardSource = CoreCommon.GetDMString(doc, "WildcardSource");
            WildcardTarget = CoreCommon.GetDMString(doc, "WildcardTarget");

            InWildcardSource = CoreCommon.GetDMString(doc, "InWildcardSource");
            InWildcardTarget = CoreCommon.GetDMString(doc, "INWildcardTarget");

            bBackupFirst = CoreCommon.GetDMBool(doc, "bBackupFirst");
            bRemoveDirectPerms = CoreCommon.GetDMBool(doc, "bRemoveDirectPerms");
            bLeaveGroupPerms = CoreCommon.GetDMBool(doc, "bLeaveGroupPerms");
            groupsUserWasAddedTo = (List<int>)CoreCommon.GetDMValue(doc, "groupsUserWasAddedTo", typeof(List<int>));

            bDeleteBeforeDup = CoreCommon.GetDMBool(doc, "bDeleteBeforeDup"); // Delete users
        }


    } // end UsrMgrData


    /// <summary>
    /// Flat, array-based form of the user-manager settings. RestoreData turns it into a UsrMgrData.
    /// </summary>
    [Obsolete("This will be removed, please use UsrMgrData")]
    [Serializable]
    public class UsrMgrDataMirror
    {
        public bool isSrcPickerUsedProfileSelection = false;
        public string[] arr_usersfrom;
        public CPUserEntity[] arr_usersto;
        public Guid[] arr_webguids;
        public Guid[] arr_group_guids;
		public int[] arr_group_sizes;
        public int[] arr_group_values;
        public int role_int;
        public bool blnDeleteProfile;
        public bool blnReplicate;
        public bool blnFullScope;
        public bool blnRun;
        public string sPermission;
        public bool blnDeleteAlerts = false;
        public bool blnDelMySites = false;
        public bool bSingleWildcard = false;
        // src and target that will use id
        public string WildcardSource;
        public string WildcardTarget;
        public string InWildcardSource;
        public string InWildcardTarget;
        public bool bBackupFirst = false;

        /// <summary>
        /// Replicate group membership also to lists
        /// </summary>
        public bool blnPropagate2Lists;
        /// <summary>
        /// Replicate group membership also to list items
        /// </summary>
        public bool blnPropagate2Items;
        public string GrpSelectionXml;
        public int[] arr_spGroups;

        public string TaskName;
        public string userProfilePropertyName = string.Empty;
        public string userProfilePropertyValue = string.Empty;

        /// <summary>
        /// Copies every field into a new UsrMgrData. A null source array leaves the new object's
        /// empty list as it is, and spGroups stays null when arr_spGroups is null. role_int is used
        /// only if CPRoleType defines that value; any other integer becomes CPRoleType.None.
        /// </summary>
        public UsrMgrData RestoreData()
        {
            UsrMgrData ret = new UsrMgrData();

            ret.userProfilePropertyName = this.userProfilePropertyName;
            ret.userProfilePropertyValue = this.userProfilePropertyValue;
            ret.isSrcPickerUsedProfileSelection = this.isSrcPickerUsedProfileSelection;

            if (this.arr_usersfrom != null)
                ret.usersfrom.AddRange(this.arr_usersfrom);
            if (this.arr_usersto != null)
                ret.usersto.AddRange(this.arr_usersto);
            if (this.arr_webguids != null)
                ret.webguids.AddRange(this.arr_webguids);
            // GetDictionary always returns a dictionary, so ret.groups is never null here, though
            // it may be empty.
            ret.groups = GetDictionary(this.arr_group_guids, this.arr_group_sizes, this.arr_group_values);
            if (System.Enum.IsDefined(typeof(CPRoleType), this.role_int))
                ret.role = (CPRoleType)this.role_int;
            else
                ret.role = CPRoleType.None;

            ret.blnDeleteProfile = this.blnDeleteProfile;
            ret.blnReplicate = this.blnReplicate;
            ret.blnFullScope = this.blnFullScope;
            ret.blnRun = this.blnRun;
            ret.sPermission = this.sPermission;
            ret.blnDeleteAlerts = this.blnDeleteAlerts;
            ret.blnDelMySites = this.blnDelMySites;
            ret.bSingleWildcard = this.bSingleWildcard;
            ret.WildcardSource = this.WildcardSource;
            ret.WildcardTarget = this.WildcardTarget;
            ret.InWildcardSource = this.InWildcardSource;
            ret.InWildcardTarget = this.InWildcardTarget;
            ret.bBackupFirst = this.bBackupFirst;
            ret.blnPropagate2Lists = this.blnPropagate2Lists;
            ret.blnPropagate2Items = this.blnPropagate2Items;
            ret.GrpSelectionXml = this.GrpSelectionXml;
            if (this.arr_spGroups != null)
                ret.spGroups = new List<int>(this.arr_spGroups);
            ret.TaskName = this.TaskName;

            return ret;
        }


        /// <summary>
        /// Restore SerializableDictionary from data saved in Migrate Profiles 
        /// Guid can not be saved as key so it is splitted in two parts Guid.Length and int value
        /// </summary>
        /// <param name="arr_group_guids">Guids </param>
        /// <param name="arr_group_sizes">List count</param>
        /// <param name="arr_group_values">List values</param>
        /// <returns>restored dictionary</returns>
        /// 
        private SerializableDictionary<Guid, List<int>> GetDictionary(Guid[] arr_group_guids, int[] arr_group_sizes, int[] arr_group_values)
		{
			 SerializableDictionary<Guid, List<int>> ret = new SerializableDictionary<Guid, List<int>>();

			 Guid guid;
			List<int> currentlst = null;
			int indx = -1;
			// A null array or a guid/size length mismatch gives an empty dictionary.
			// arr_group_values must hold at least as many entries as the sizes add up to, or
			// reading past its end throws IndexOutOfRangeException.
			if (arr_group_guids != null && arr_group_sizes != null && arr_group_values != null
				&& arr_group_guids.Length == arr_group_sizes.Length
				&& arr_group_values.Length >= arr_group_sizes.Length
				)
			{
				// arr_group_sizes[i] says how many consecutive values belong to
				// arr_group_guids[i], and indx walks arr_group_values once across all groups.
				// Guids {G1, G2}, sizes {2, 1} and values {5, 7, 9} give G1 -> {5, 7} and G2 ->
				// {9}.
				for (int i = 0; i < arr_group_guids.Length; i++)
				{
					guid = arr_group_guids[i];
					currentlst = new List<int>();
					for (int j = 0; j < arr_group_sizes[i]; j++)
					{
						indx++;
						currentlst.Add(arr_group_values[indx]);
					}
					ret.Add(guid, currentlst);
				}
			}
			return ret;
		}


    } // end UsrMgrDataMirror

    [Serializable]
    public class SiteDelete : ActionDataHolder
    {
        public string portalName;
        public string portalURL;
        public string path;
        public bool compress;
        public SecurityLevel BackupSecurityLvl;       
        public bool DoBackup;
        public string user;

        /// <summary>
        /// A backup path is required only when DoBackup is set. A null or empty path gives
        /// BackupLocationIsEmpty, while a path of only spaces passes.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errors = new List<string>();

            if (this.DoBackup && String.IsNullOrEmpty(this.path))
            {
                errors.Add(xcAdminResources.BackupLocationIsEmpty);
            }           
            
            return errors;            
        }

        /// <summary>
        /// DataContract and EnumMember let these levels cross data-contract serialization by member
        /// name.
        /// </summary>
        [DataContract]
        public enum SecurityLevel
        {
            [EnumMember]
            None,
            [EnumMember]
            WSSOnly,
            [EnumMember]
            All
        }
       
    }

    /// <summary>
    /// Policy settings holder. Its constructors preset only PolicyId, and optionally RuleId. The
    /// list properties have no initializers, so they start null until assigned.
    /// </summary>
    public class PolicyData : ActionDataHolder
    {
        public PolicyRule Rule { get; set; }
        public List<xcJobDistributionData> EmailReceivers { get; set; }
        public List<PTTreeDBNode> SelectionNodes { get; set; }
        public List<PolicyUser> Users { get; set; }
        public int PolicyId { get; set; }
        public int RuleId { get; set; }
        public string RuleValue { get; set; }
        public string Owner { get; set; }
        public string PolicyName { get; set; }
        public bool Active { get; set; }
        public bool Prevent { get; set; }
        public bool EmailNotification { get; set; }
        public string PolicyNote { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public bool SendToViolator { get; set; }
        public int DynamicContractId { get; set; }

        public int ProfileId { get; set; }

        public string ProfileName { get; set; }


        public PolicyData()
        {
        }

        public PolicyData(int policyId)
        {
            PolicyId = policyId;
        }

        public PolicyData(int policyId, int ruleId)
        {
            PolicyId = policyId;
            RuleId = ruleId;
        }


    }

    public class PolicyRule
    {
        public int RuleId { get; set; }
        public string RuleName { get; set; }
        public bool HasParameter { get; set; }
        public string ParameterValue { get; set; }


        public PolicyRule()
        {
        }

        /// <summary>
        /// Sets all four properties from the arguments. The parameterless constructor leaves them
        /// at their defaults.
        /// </summary>
        public PolicyRule(int ruleId, string ruleName, bool hasParameter, string parameterValue)
        {
            RuleId = ruleId;
            RuleName = ruleName;
            HasParameter = hasParameter;
            ParameterValue = parameterValue;
        }
    }


    public class PolicyUser
    {
        public PolicyUser()
        {
        }

        public PolicyUser(string policyUserType, int policyUserTypeId, string policyUserName, bool exclude, int? nodeId)
        {
            PolicyUserTypeName = policyUserType;
            PolicyUserTypeId = policyUserTypeId;
            PolicyUserName = policyUserName;
            Exclude = exclude;
            NodeId = nodeId;
        }

        /// <summary>
        /// Same as the five-argument constructor but also sets GroupNode, which the shorter
        /// overloads leave null.
        /// </summary>
        public PolicyUser(string policyUserType, int policyUserTypeId, string policyUserName, bool exclude, int? nodeId, PTTreeDBNode groupNode)
        {
            PolicyUserTypeName = policyUserType;
            PolicyUserTypeId = policyUserTypeId;
            PolicyUserName = policyUserName;
            Exclude = exclude;
            NodeId = nodeId;
            GroupNode = groupNode;
        }

        public PTTreeDBNode GroupNode { get; set; }

        public string PolicyUserTypeName { get; set; }

        public int PolicyUserTypeId { get; set; }

        public string PolicyUserName { get; set; }

        public bool Exclude { get; set; }

        public int? NodeId { get; set; }
    }
	
	[Serializable]
    public class CPUserValues
    {
        public string sUser = "";
        public string Pwd = "";

        public bool isUserFarmAdministrator = false;
        public bool isUserBusinessAdministrator = false;
        public bool isReportSecurityOverride = false;
        public bool isRSOverrideWithPermChecked = false;
        public bool isActionSecurityOverride = false;
        public bool isASOverrideWithPermChecked = false;

        /// <summary>
        /// These two are static, so every CPUserValues shares them. ToString reports these shared
        /// values rather than per-user ones.
        /// </summary>
        public static bool isNavAffectedByRSO = false;
        public static string permission = "ManageWeb";

        public List<string> adgroups;
        /// <summary>
        /// Fetched from CoreCommon.GetUserGroups for sUser on first read and cached in adgroups. A
        /// later change to sUser does not refresh the cache. Setting adgroups to null, or a lookup
        /// that returns null, makes the next read call it again.
        /// </summary>
        public List<string> ADGroups
        {
            get
            {
                if (adgroups == null)
                    adgroups = CoreCommon.GetUserGroups(sUser, CoreCommon.NavigationSwitch, false, SNames.IsTrue(SNames.ProcessAllADGroupNames));
                return adgroups;
            }
        }

        /// <summary>
        /// Lists the user name and each flag, including the shared static ones. Pwd is not
        /// included.
        /// </summary>
        public override string ToString()
        {
            return "User:" + sUser + ";  FarmAdm:" + isUserFarmAdministrator.ToString() + "; BA:" + isUserBusinessAdministrator.ToString() + ";\n Full Report Override:" +
                isReportSecurityOverride.ToString() + "; Checked Report Override:" + isRSOverrideWithPermChecked.ToString() + ";\n Full Action Override:" +
                isActionSecurityOverride.ToString() + "; Checked Action Override:" + isASOverrideWithPermChecked.ToString() + ";\n Nav. Tree Affected:" +
                isNavAffectedByRSO.ToString() + "; Base Permission " + permission.ToString();
        }

        /// <summary>
        /// Indicates the need for assignment lists checking
        /// </summary>
        /// <returns>false if we have no restrictions set in Tenant Manager</returns>
        public bool NeedsListsChecking()
        {
            // True for business administrators or when the checked action override is set,
            // whatever the report override flags are.
            return isUserBusinessAdministrator || isASOverrideWithPermChecked;
        }

        /// <summary>
        /// Navigation is restricted by the checked action override, or by the checked report
        /// override when isNavAffectedByRSO is set. Actions follow only the checked action
        /// override. When neither kind is requested, the checked report override decides. Example:
        /// isNavigation true, isASOverrideWithPermChecked false, isRSOverrideWithPermChecked true
        /// and isNavAffectedByRSO false gives false.
        /// </summary>
        public bool ApplyResrictedSecurity(bool isNavigation, bool isAction)
        {
            return ((isNavigation && (isASOverrideWithPermChecked || (isRSOverrideWithPermChecked && isNavAffectedByRSO))) ||
            ((isAction && isASOverrideWithPermChecked)) ||
            (!isAction && !isNavigation && isRSOverrideWithPermChecked));
        }
    }
}
