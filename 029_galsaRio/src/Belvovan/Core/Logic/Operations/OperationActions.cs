/*
 * WCF data contracts for action requests. ActionsContract extends galsaRio.Logic.ActionDataHolder
 * with an admin login name, a task audit path and a list of SharePointObject targets. Each action
 * contract derives from it and adds its own parameters, so every request carries the shared
 * members plus its own. SharePointObject describes a single target by its URL, hierarchy level and
 * an IncludeChildren string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Data Context for wcf Actions 
    /// </summary>
    [DataContract]
    public class ActionsContract : galsaRio.Logic.ActionDataHolder
    {
        [DataMember]
        public string AdminLoginName { get; set; }
        [DataMember]
        public string TaskAuditPath { get; set; }
        [DataMember]
        public IList<SharePointObject> SharePointObjects { get; set; }
    }

    /// <summary>
    /// Adds no members, so it serializes exactly the members of ActionsContract.
    /// </summary>
    [DataContract]
    public class BackupPermissionsContract : ActionsContract
    {

    }

    /// <summary>
    /// Compress, ExportPath and BackupSecurity sit alongside the DoBackup flag in the same request.
    /// </summary>
    [DataContract]
    public class DeleteSiteContract : ActionsContract
    {
        [DataMember]
        public bool Compress { get; set; }
        [DataMember]
        public bool DoBackup { get; set; }
        [DataMember]
        public string ExportPath { get; set; }
        [DataMember]
        public bool BackupSecurity { get; set; }
    }

    /// <summary>
    /// Carries login names to remove and names to reassign to as two separate lists.
    /// </summary>
    [DataContract]
    public class DeleteUserPermissionsContract : ActionsContract
    {
        [DataMember]
        public IList<string> UserLoginNames { get; set; }
        [DataMember]
        public IList<string> ReassignToUserNames { get; set; }
        [DataMember]
        public bool DeleteFromAllPeople { get; set; }
        [DataMember]
        public bool DeleteAlerts { get; set; }

    }

    [DataContract]
    public class DuplicateUserPermissionsContract : ActionsContract
    {
        [DataMember]
        public string ModelUserName { get; set; }
        [DataMember]
        public IList<string> DestinationUserNames { get; set; }
    }

    /// <summary>
    /// Uses a concrete List&lt;string&gt; for UserLoginNames, whereas the other contracts use
    /// IList&lt;string&gt;.
    /// </summary>
    [DataContract]
    [XmlInclude(typeof(SetUserDirectPermissionsContract))]
    public class SetUserDirectPermissionsContract : ActionsContract
    {
        [DataMember]
        public List<string> UserLoginNames { get; set; }
        [DataMember]
        public string PermissionsType { get; set; }
    }

    /// <summary>
    /// Contains SharePoint object information.
    /// (Contract for wcf)
    /// </summary>
    [DataContract]
    public class SharePointObject
    {
        /// <summary>
        /// SharePoint URL
        /// </summary>
        [DataMember]
        public string Url { get; set; }
        /// <summary>
        /// SharePoint Hierarchy Level (Site,Web, List, Item)
        /// </summary>
        [DataMember]
        public galsaRio.Logic.SPHierarchyLevel SPHierarchyLevel { get; set; }
        /// <summary>
        /// Use Children at Task Execution time
        /// </summary>
        [DataMember]
        public string IncludeChildren { get; set; }
    }

    /// <summary>
    /// Timeout is a bare int with no unit stated in the contract.
    /// </summary>
    [DataContract]
    public class DiscoveryContract : ActionsContract
    {
        [DataMember]
        public int Timeout { get; set; }
    }

    [DataContract]
    public class ExecuteXmlContract : ActionsContract
    {
        [DataMember]
        public string XMLPath { get; set; }
        [DataMember]
        public string FileOutputPath { get; set; }
    }

    #region Provision - Site Template
    /// <summary>
    /// DataContractSerializer uses member names as element names when no Name is given, so the
    /// lowercase names are the names on the wire, and renaming any of them changes the contract.
    /// </summary>
    [DataContract]
    public class ProvisionContract : ActionsContract
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string description { get; set; }
        [DataMember]
        public string url { get; set; }
        [DataMember]
        public string templateType { get; set; }
        [DataMember]
        public string templateId { get; set; }
        [DataMember]
        public string templateName { get; set; }
        [DataMember]
        public string EndUserDescription { get; set; }

        [DataMember]
        public string PrimaryAdmin { get; set; }

        [DataMember]
        public string PrimaryAdminEmail { get; set; }

        [DataMember]
        public string SecondaryAdmin { get; set; }
    }

    #endregion
}
