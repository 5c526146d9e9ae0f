/*
 * Defines the plain data carriers that the discovery code fills and passes around: statistics for
 * web applications (WAPs) and site collections, site, web and service hierarchy nodes, flattened
 * mirror rows for hierarchy, rights and web parts, and small settings, queue and user records.
 * Most are property bags with empty constructors. Some constructors seed defaults such as empty
 * strings, Guid.Empty or the current time. The two statistics structs expose public fields instead
 * of properties, so the reflection helpers in ExtensionMethods, which read only properties, see no
 * columns for them. Equality logic exists only in the structs' IsEqual methods and in
 * UserRightsMirrorData.
 */
using System;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// A value type, so assigning or passing it copies every field, and edits to a copy do not
    /// reach the original.
    /// </summary>
    public struct WAPStatData
    {
        public string WAPName;
        public int SiteCollCount;
        public int SiteCount;
        public int ListCount;
        public int FileCount;
        public decimal SizeMB;
        public decimal SizeGB;
        public int RequestCount;
        public int SummaryRequestCountApprox;
        public DateTime ReportDate;
        /// <summary>
        /// Compares field by field and stops at the first mismatch. SizeGB is left out, so two
        /// values that differ only in SizeGB compare equal. Decimal.Compare treats 1.5 and 1.50 as
        /// equal. DateTime.Compare looks only at ticks and ignores Kind.
        /// </summary>
        public Boolean IsEqual(WAPStatData wsd)
        {
            return (this.WAPName == wsd.WAPName)
                    && (this.SiteCollCount == wsd.SiteCollCount)
                    && (this.SiteCount == wsd.SiteCount)
                    && (this.ListCount == wsd.ListCount)
                    && (this.FileCount == wsd.FileCount)
                    && (Decimal.Compare(this.SizeMB, wsd.SizeMB) == 0)
                    && (this.RequestCount == wsd.RequestCount)
                    && (this.SummaryRequestCountApprox == wsd.SummaryRequestCountApprox)
                    && (DateTime.Compare(this.ReportDate, wsd.ReportDate) == 0);
        }

    }

    /// <summary>
    /// Same layout as WAPStatData, but for a single site collection, with a name and URL in place
    /// of the WAP name and an extra UserCount.
    /// </summary>
    public struct SiteCollStatData
    {
        public string SiteCollName;
        public string SiteCollURL;
        public int SiteCount;
        public int ListCount;
        public int FileCount;
        public decimal SizeMB;
        public decimal SizeGB;
        public int RequestCount;
        public decimal UserCount;
        public int SummaryRequestCountApprox;
        public DateTime ReportDate;
        
        /// <summary>
        /// SizeGB and UserCount are not compared, so records that differ only in those fields count
        /// as equal. The name and URL are compared as ordinal, case-sensitive strings.
        /// </summary>
        public Boolean IsEqual(SiteCollStatData scsd)
        {
            return (this.SiteCollName == scsd.SiteCollName) 
                    && (this.SiteCollURL == scsd.SiteCollURL)
                    && (this.SiteCount == scsd.SiteCount)
                    && (this.ListCount == scsd.ListCount)
                    && (this.FileCount == scsd.FileCount) 
                    && (Decimal.Compare(this.SizeMB,scsd.SizeMB) == 0)
                    && (this.RequestCount == scsd.RequestCount)
                    && (this.SummaryRequestCountApprox == scsd.SummaryRequestCountApprox)
                    && (DateTime.Compare(this.ReportDate, scsd.ReportDate) == 0);
        }
    }

    /// <summary>
    /// Pairs a source column name with a target column name. Both are null until set.
    /// </summary>
    public class colMap
    {
        public string colfrom { get; set; }
        public string colto { get; set; }

        public colMap() { }

    }

    public class DiscoveryLog
    {
        public DateTime StartDate { get; set; }
        public Guid TaskId { get; set; }

        /// <summary>
        /// Guid.Empty and DateTime.MinValue are the defaults a caller sees if the properties are
        /// never assigned.
        /// </summary>
        public DiscoveryLog()
        {
            this.TaskId    = Guid.Empty;
            this.StartDate = DateTime.MinValue;
        }
    }


    /// <summary>
    /// Links one WAP GUID to one site GUID. Both are Guid.Empty until set.
    /// </summary>
    public class WapSites
    {
        public Guid WAPGUID { get; set; }
        public Guid SITEGUID { get; set; }

        public WapSites() {}
    }

    /// <summary>
    /// IsOneDriveSite defaults to false.
    /// </summary>
    public class SiteCollectionDetails
    {
        public string SiteUrl { get; set; }
        public string SiteName { get; set; }
        public Guid   SiteGuid { get; set; }
        public bool   IsOneDriveSite { get; set; }

        public SiteCollectionDetails() { }
    }

    /// <summary>
    /// Per-site statistics keyed by FarmGuid, SiteGuid, DayId and TaskId. Every member keeps its
    /// type default (zero, null or Guid.Empty) until it is assigned.
    /// </summary>
    public class xcSiteInfo
    {
        public Guid FarmGuid { get; set; }
        public Guid SiteGuid { get; set; }
        public int ListCount { get; set; }
        public int SiteCount { get; set; }
        public int FileCount { get; set; }
        public string Owner { get; set; }
        public decimal Size { get; set; }
        public decimal SizeRaw { get; set; }
        public decimal Quota { get; set; }
        public int Hits { get; set; }
        public decimal Users { get; set; }
        public int DayId { get; set; }
        public DateTime Inserted { get; set; }
        public byte isANL { get; set; }
        public Guid TaskId { get; set; }

        public xcSiteInfo() {}
    }

    /// <summary>
    /// Pairs one site collection node with one web node. Both references are null after
    /// construction, so callers must check or assign them before reading through them.
    /// </summary>
    public class xcTopHierarchy
    {
        public xcSite SiteCollection { get; set; }
        public xcWeb WebSite { get; set; }

        public xcTopHierarchy() {}
    }

    public class xcService
    {
        public Guid ServiceGuid { get; set; }
        public string ServiceName { get; set; }

        public xcService(){}
    }

    public class xcWAP
    {
        public Guid WebAppGuid { get; set; }
        public string WebAppName { get; set; }

        public xcWAP(){}
    }

    /// <summary>
    /// Service and WAP are object references that stay null until set. WAId is a separate Guid held
    /// alongside the WAP object and is not tied to WAP.WebAppGuid by this class.
    /// </summary>
    public class xcSite
    {
        public Guid FarmGuid { get; set; }
        public xcService Service { get; set; }
        public xcWAP WAP { get; set; }
        public Guid SiteGuid { get; set; }
        public string SiteName { get; set; }
        public string SiteUrl { get; set; }
        public string ContentDb { get; set; }
        public Guid WAId { get; set; }
        public int Pages { get; set; }
        public decimal Size { get; set; }

        public xcSite(){}
    }

    /// <summary>
    /// The flag members are bytes rather than bools, so they carry 0/1 values as stored.
    /// </summary>
    public class xcWeb
    {
        public Guid WebGuid { get; set; }
        public string WebName { get; set; }
        public string WebUrl { get; set; }
        public string Template { get; set; }
        public string MasterPage { get; set; }
        public string Theme { get; set; }
        public Byte IsHistorical { get; set; }
        public Byte IsSite { get; set; }
        public Byte IsSecurityUnique { get; set; }
        public Byte sLevel { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }

        public xcWeb(){}
    }

    public class xcSiteWork
    {
        public Guid FarmGuid { get; set; }
        public Guid SiteGuid { get; set; }
        public int Permissions { get; set; }
        public int Analytics { get; set; }
        public int Hiearchy { get; set; }

        public xcSiteWork(){}
    }

    public class SiteWorkUniquePerms
    {
        public Guid SiteGuid {get; set;}
        public Guid WebGuid  {get; set;}

        public SiteWorkUniquePerms() {}
    }

    /// <summary>
    /// A single flat row that holds farm, server, WAP, site and web identifiers and names together
    /// with page, size and template data. Because all of it is properties, ToDataTable turns a list
    /// of these into one column per property. The flags here are int, whereas xcWeb uses Byte.
    /// </summary>
    public class xcTopHierarchy_MIRROR
    {
        public Guid FARMGUID { get; set; }
        public Guid SERVERGUID { get; set; }
        public string SERVER { get; set; }
        public Guid WAPGUID { get; set; }
        public string WAP { get; set; }
        public Guid SITEGUID { get; set; }
        public string SITE { get; set; }
        public string SITEURL { get; set; }
        public Guid WEBGUID { get; set; }
        public string WEB { get; set; }
        public string WEBURL { get; set; }
        public int IsHistorical { get; set; }
        public int IsSite { get; set; }
        public DateTime INSERTED { get; set; }
        public int ISSECURITYUNIQUE { get; set; }
        public string Template { get; set; }
        public string MasterPage { get; set; }
        public int Pages { get; set; }
        public decimal Size { get; set; }
        public string Theme { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
        public string CONTENTDB { get; set; }
        public Guid WAID { get; set; }
        public int SLEVEL { get; set; }
        public Guid TASKID { get; set; }

        public xcTopHierarchy_MIRROR() { }
    }

    /// <summary>
    /// A rights row for one user or group on a web. Its property names are the union of
    /// UserRightsDataConstant and UserRightsDataVariable, plus INSERTED and ISEXTERNAL.
    /// </summary>
    public class UserRightsMirrorData : IEquatable<UserRightsMirrorData>
    {
        public Guid FARMGUID { get; set; }
        public Guid SITEGUID { get; set; }
        public Guid WEBGUID { get; set; }
        public string USER { get; set; }
        public string USERNAME { get; set; }
        public string GROUPID { get; set; }
        public string GROUP { get; set; }
        public string SITEADMIN { get; set; }
        public string ADMINISTRATOR { get; set; }
        public string CONTRIBUTOR { get; set; }
        public string WEBDESIGNER { get; set; }
        public string READER { get; set; }
        public string EDITOR { get; set; }
        public string GUEST { get; set; }
        public string GROUPADHIERARCHY { get; set; }
        public DateTime INSERTED { get; set; }
        public string NONE { get; set; }
        public string OTHER { get; set; }
        public string ISEXTERNAL { get; set; }
        public Int32 ISGROUP { get; set; }
        public Guid TASKID { get; set; }

        /// <summary>
        /// Starts every string at "" so later string use finds no nulls. The Guid members stay
        /// Guid.Empty, TASKID included. INSERTED is stamped with local time at construction.
        /// </summary>
        public UserRightsMirrorData()
        {
            this.USER = "";
            this.USERNAME = "";
            this.ISGROUP = 0;
            this.GROUP = "";
            this.GROUPADHIERARCHY = "";
            this.GROUPID = "";
            this.ADMINISTRATOR = "";
            this.SITEADMIN = "";
            this.CONTRIBUTOR = "";
            this.EDITOR = "";
            this.GUEST = "";
            this.NONE = "";
            this.READER = "";
            this.WEBDESIGNER = "";
            this.OTHER = "";
            this.ISEXTERNAL = "";
            this.INSERTED = DateTime.Now;
        }

        /// <summary>
        /// Copies every member except INSERTED, which gets the current local time rather than the
        /// source's timestamp. Passing null throws NullReferenceException on the first member
        /// access.
        /// </summary>
        public UserRightsMirrorData(UserRightsMirrorData other)
        {
            this.FARMGUID = other.FARMGUID;
            this.SITEGUID = other.SITEGUID;
            this.WEBGUID = other.WEBGUID;
            this.USER = other.USER;
            this.USERNAME = other.USERNAME;
            this.ISGROUP = other.ISGROUP;
            this.GROUP = other.GROUP;
            this.GROUPADHIERARCHY = other.GROUPADHIERARCHY;
            this.GROUPID = other.GROUPID;
            this.ADMINISTRATOR = other.ADMINISTRATOR;
            this.SITEADMIN = other.SITEADMIN;
            this.CONTRIBUTOR = other.CONTRIBUTOR;
            this.EDITOR = other.EDITOR;
            this.GUEST = other.GUEST;
            this.NONE = other.NONE;
            this.READER = other.READER;
            this.WEBDESIGNER = other.WEBDESIGNER;
            this.OTHER = other.OTHER;
            this.ISEXTERNAL = other.ISEXTERNAL;
            this.INSERTED = DateTime.Now;
            this.TASKID = other.TASKID;
        }

        /// <summary>
        /// Null or an object of another type gives false. Anything else goes to the typed overload.
        /// </summary>
        public override bool Equals(object oPerm)
        {
            if (oPerm == null) return false;

            UserRightsMirrorData perm = (oPerm as UserRightsMirrorData);
            if (perm == null)
                return false;
            else
                return Equals(perm);
        }
        
        /// <summary>
        /// Identity is TASKID, FARMGUID, SITEGUID, WEBGUID, USER and GROUP only. USERNAME, the role
        /// strings, ISGROUP and INSERTED are ignored, so two rows for the same user with different
        /// rights compare equal.
        /// </summary>
        public bool Equals(UserRightsMirrorData other)
        {
            if (other == null)
                return false;

            // For the Guid members the Equals call decides the result. For USER and GROUP,
            // ReferenceEquals lets two nulls match, and otherwise string.Equals compares ordinally
            // and case-sensitively, so "Bob" and "bob" differ.
            return 
            ((Object.ReferenceEquals(this.TASKID, other.TASKID) || (this.TASKID != null && this.TASKID.Equals(other.TASKID)))     
        &&  (Object.ReferenceEquals(this.FARMGUID, other.FARMGUID) || (this.FARMGUID != null && this.FARMGUID.Equals(other.FARMGUID)))
        &&  (Object.ReferenceEquals(this.SITEGUID, other.SITEGUID) || (this.SITEGUID != null && this.SITEGUID.Equals(other.SITEGUID)))
        &&  (Object.ReferenceEquals(this.WEBGUID, other.WEBGUID) || (this.WEBGUID != null && this.WEBGUID.Equals(other.WEBGUID)))
        &&  ((Object.ReferenceEquals(this.USER, other.USER) || (this.USER != null && this.USER.Equals(other.USER)))
        &&  (Object.ReferenceEquals(this.GROUP, other.GROUP) || (this.GROUP != null && this.GROUP.Equals(other.GROUP)))));
        }
    }

    /// <summary>
    /// Holds the scope identifiers and role strings shared by a set of rights rows. The role
    /// strings start as "", and the Guids start as Guid.Empty.
    /// </summary>
    public class UserRightsDataConstant
    {
        public Guid TASKID { get; set; }
        public Guid FARMGUID { get; set; }
        public Guid SITEGUID { get; set; }
        public Guid WEBGUID { get; set; }
        public string SITEADMIN { get; set; }
        public string ADMINISTRATOR { get; set; }
        public string CONTRIBUTOR { get; set; }
        public string WEBDESIGNER { get; set; }
        public string READER { get; set; }
        public string EDITOR { get; set; }
        public string GUEST { get; set; }
        public string NONE { get; set; }
        public string OTHER { get; set; }

        public UserRightsDataConstant()
        {
            ADMINISTRATOR = "";
            SITEADMIN = "";
            CONTRIBUTOR = "";
            EDITOR = "";
            GUEST = "";
            NONE = "";
            READER = "";
            WEBDESIGNER = "";
            OTHER = "";
        }
    }

    /// <summary>
    /// Holds the user and group identity fields that vary per rights row. They start as "" and
    /// ISGROUP starts as 0.
    /// </summary>
    public class UserRightsDataVariable
    {
        public string USER { get; set; }
        public string USERNAME { get; set; }
        public string GROUPID { get; set; }
        public string GROUP { get; set; }
        public string GROUPADHIERARCHY { get; set; }
        public Int32 ISGROUP { get; set; }

        public UserRightsDataVariable()
        {
            this.USER = "";
            this.USERNAME = "";
            this.ISGROUP = 0;
            this.GROUP = "";
            this.GROUPADHIERARCHY = "";
            this.GROUPID = "";
        }
    }

    /// <summary>
    /// A rights row at WAP level. Only sUserName and sGroup are given "" by the constructor, and
    /// the other strings stay null until assigned.
    /// </summary>
    public class WapRightsMirrorData
    {
        public Guid TaskId { get; set; }
        public Guid FarmGuid { get; set; }
        public Guid WapGuid { get; set; }
        public string sUser { get; set; }
        public string sUserName { get; set; }
        public string sZone { get; set; }
        public string sGroup { get; set; }
        public string sSystem { get; set; }
        public string sAdministrator { get; set; }
        public string sAuditor { get; set; }
        public string sFullControl { get; set; }
        public string sFullRead { get; set; }
        public string sDenyWrite { get; set; }
        public string sDenyAll { get; set; }
        public string sCustom { get; set; }

        public WapRightsMirrorData()
        {
            sUserName = "";
            sGroup = "";
        }
    }

    /// <summary>
    /// The three role flags are ints that start at 0. INSERTED is stamped with local time at
    /// construction.
    /// </summary>
    public class xcAdminAccessMirrorData
    {
        public Int32 UserId { get; set; }
        public Guid FarmGuid { get; set; }
        public Guid SiteGuid { get; set; }
        public Guid WebGuid { get; set; }
        public Int32 IsAdmin { get; set; }
        public Int32 IsSiteAdmin { get; set; }
        public Int32 IsReader { get; set; }
        public DateTime INSERTED { get; set; }
        public Guid TaskId { get; set; }

        public xcAdminAccessMirrorData()
        {
            INSERTED = DateTime.Now;
            IsAdmin = 0;
            IsSiteAdmin = 0;
            IsReader = 0;
        }
    }
    /// <summary>
    /// A flat row describing one web part on a page. Every member keeps its type default, including
    /// INSERTED, which is DateTime.MinValue unless set.
    /// </summary>
    public class WebPartsMirrorData
    {
        public Guid TASKID { get; set; }
        public Guid FARMGUID { get; set; }
        public Guid SITEGUID { get; set; }
        public Guid WEBGUID { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public decimal Size { get; set; }
        public DateTime Created { get; set; }
        public string Folder { get; set; }
        public string ListID { get; set; }
        public DateTime Modified { get; set; }
        public string Page { get; set; }
        public int Closed { get; set; }
        public int Hidden { get; set; }
        public string LastAuthor { get; set; }
        public DateTime INSERTED { get; set; }

        public WebPartsMirrorData()
        {
        }
    }

    /// <summary>
    /// Totals start at zero so callers can increment them directly.
    /// </summary>
    public class HierarchySummary
    {
        public Int32 TotalWaps { get; set; }
        public Int32 TotalSites { get; set; }
        public Int32 TotalWebs { get; set; }
        public Int32 TotalPerms { get; set; }

        public HierarchySummary()
        {
            this.TotalWaps = 0;
            this.TotalSites = 0;
            this.TotalWebs = 0;
            this.TotalPerms = 0;
        }
    }

    /// <summary>
    /// Both delta passes are enabled unless a caller turns them off.
    /// </summary>
    public class DeltaProcessSettings
    {
        public Boolean ProcessDeltaSecurity { get; set; }
        public Boolean ProcessDeltaStorage { get; set; }

        public DeltaProcessSettings()
        {
            this.ProcessDeltaSecurity = true;
            this.ProcessDeltaStorage = true;
        }
    }

    /// <summary>
    /// All three identifiers start as Guid.Empty until assigned.
    /// </summary>
    public class DeltaTableParameters
    {
        public Guid FarmId { get; set; }
        public Guid SiteId { get; set; }
        public Guid TaskId { get; set; }

        public DeltaTableParameters()
        {
            FarmId = Guid.Empty;
            SiteId = Guid.Empty;
            TaskId = Guid.Empty;
        }
    }

    /// <summary>
    /// A queue entry with id, date, status, order and name. All members keep their type defaults
    /// after construction.
    /// </summary>
    public class QueueRecord
    {
        public Int32 QueueId { get; set; }
        public DateTime QueueDate { get; set; }
        public Int32 QueueStatus { get; set; }
        public Int32 QueueOrder { get; set; }
        public String QueueName { get; set; }

        public QueueRecord() { }
    }

    /// <summary>
    /// Three role flags for one login. All start false.
    /// </summary>
    public class CPAdminRights
    {
        public String login { get; set; }
        public Boolean isSCAdmin { get; set; }
        public Boolean isAdmin { get; set; }
        public Boolean isReader { get; set; }

        public CPAdminRights() { }
    }

    /// <summary>
    /// The only constructor takes every value, so an instance cannot be created without supplying
    /// all five fields.
    /// </summary>
    public class CPUserDetails
    {
        public int Id { get; set; }
        public String LoginName { get; set; }
        public String DisplayName { get; set; }
        public Boolean IsDomainGroup { get; set; }
        public Boolean IsSiteAdmin { get; set; }

        public CPUserDetails(int id, String loginname, String displayname, bool isdomaingroup, bool issiteadmin)
        {
            this.Id = id;
            this.LoginName = loginname;
            this.DisplayName = displayname;
            this.IsDomainGroup = isdomaingroup;
            this.IsSiteAdmin = issiteadmin;
        }
    }
}
