-- Creates the ControlPoint admin database xcAdmin: the tables the product's SQL names, and the BUILD row of
-- this version (product 1.0, database scripts 4.0, no licence stamp). Run by the installer's SQL step
-- (ControlPointInstall.exe runsqlscript script_xcadmin.sql SERVER ...) on master; batches end at GO lines.
IF NOT EXISTS (SELECT name FROM sysdatabases WHERE name = 'xcAdmin')
    CREATE DATABASE [xcAdmin]
GO
USE [xcAdmin]
GO

-- Product and database script version; STAMP stays empty until a licence is activated.
CREATE TABLE [dbo].[BUILD] (
    [INSERTED] datetime NOT NULL CONSTRAINT [DF_BUILD_INSERTED] DEFAULT (GETDATE()),
    [MajorVersion] int NULL,
    [MinorVersion] int NULL,
    [BUILD] nvarchar(50) NULL,
    [FARMGUID] uniqueidentifier NULL,
    [STAMP] varbinary(max) NULL,
    [DBMajor] int NOT NULL,
    [DBMinor] int NOT NULL,
    CONSTRAINT [PK_BUILD] PRIMARY KEY ([INSERTED])
)
GO
INSERT INTO [dbo].[BUILD] ([MajorVersion], [MinorVersion], [BUILD], [DBMajor], [DBMinor]) VALUES (1, 0, '1.0.0.0', 4, 0)
GO

-- Farms, users and the task log
CREATE TABLE [dbo].[xcFarm] (
    [FARMGUID] uniqueidentifier NOT NULL,
    [FARMNAME] nvarchar(255) NULL,
    [URL] nvarchar(1024) NULL,
    [STAMP] varbinary(max) NULL,
    [CHANGEMANAGERURL] nvarchar(1024) NULL,
    [IsClaims] bit NOT NULL CONSTRAINT [DF_xcFarm_IsClaims] DEFAULT (0),
    [IsHistorical] bit NOT NULL CONSTRAINT [DF_xcFarm_IsHistorical] DEFAULT (0),
    [ComplianceLimit] nvarchar(50) NULL,
    [LicenseId] uniqueidentifier NULL,
    [CountUsers] nvarchar(max) NULL,
    [CountUsersDate] nvarchar(max) NULL,
    [Active] nvarchar(max) NULL,
    CONSTRAINT [PK_xcFarm] PRIMARY KEY ([FARMGUID])
)
GO
CREATE TABLE [dbo].[xcUser] (
    [UserId] int IDENTITY(1,1) NOT NULL,
    [UserName] nvarchar(255) NOT NULL,
    CONSTRAINT [PK_xcUser] PRIMARY KEY ([UserId])
)
GO
CREATE TABLE [dbo].[xcTaskLog] (
    [TaskId] uniqueidentifier NOT NULL,
    [FARMGUID] uniqueidentifier NULL,
    [UserId] int NULL,
    [TaskType] nvarchar(100) NULL,
    [Info] xml NULL,
    [INSERTED] datetime NOT NULL CONSTRAINT [DF_xcTaskLog_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[xcTaskDetail] (
    [TaskId] uniqueidentifier NOT NULL,
    [FARMGUID] uniqueidentifier NULL,
    [WAPGUID] uniqueidentifier NULL,
    [WAP] nvarchar(255) NULL,
    [SITEGUID] uniqueidentifier NULL,
    [SITE] nvarchar(255) NULL,
    [SITEURL] nvarchar(1024) NULL,
    [WEBGUID] uniqueidentifier NULL,
    [WEB] nvarchar(255) NULL,
    [WEBURL] nvarchar(1024) NULL,
    [Subject] nvarchar(max) NULL,
    [Operation] nvarchar(max) NULL,
    [IsError] bit NOT NULL CONSTRAINT [DF_xcTaskDetail_IsError] DEFAULT (0)
)
GO
CREATE TABLE [dbo].[xcErrorLog] (
    [ErrorId] int IDENTITY(1,1) NOT NULL,
    [SessionGuid] nvarchar(50) NULL,
    [Source] nvarchar(255) NULL,
    [ErrorMsg] nvarchar(max) NULL,
    [ErrorStack] nvarchar(max) NULL,
    [UserName] nvarchar(255) NULL,
    [FARMGUID] uniqueidentifier NULL,
    [INSERTED] datetime NOT NULL CONSTRAINT [DF_xcErrorLog_INSERTED] DEFAULT (GETDATE()),
    CONSTRAINT [PK_xcErrorLog] PRIMARY KEY ([ErrorId])
)
GO
CREATE TABLE [dbo].[xcSession] (
    [SessionId] int IDENTITY(1,1) NOT NULL,
    [SessionGuid] nvarchar(50) NOT NULL,
    [UserId] int NOT NULL,
    [IPAddress] nvarchar(50) NULL,
    [LoginTime] datetime NOT NULL CONSTRAINT [DF_xcSession_LoginTime] DEFAULT (GETDATE()),
    [LogoutTime] datetime NULL,
    CONSTRAINT [PK_xcSession] PRIMARY KEY ([SessionId])
)
GO
-- UserId NULL holds the entries shared by every user.
CREATE TABLE [dbo].[xcPersonalInfo] (
    [PersonalInfoId] int IDENTITY(1,1) NOT NULL,
    [UserId] int NULL,
    [InfoKey] nvarchar(255) NOT NULL,
    [Info] nvarchar(max) NULL,
    CONSTRAINT [PK_xcPersonalInfo] PRIMARY KEY ([PersonalInfoId])
)
GO
-- Licence bookkeeping; every value but the id is kept encrypted as text.
CREATE TABLE [dbo].[xcLicense] (
    [LicenseId] uniqueidentifier NOT NULL,
    [LicenseKey] nvarchar(max) NULL,
    [LimitedFarms] nvarchar(max) NULL,
    [LimitedUsers] nvarchar(max) NULL,
    [Expire] nvarchar(max) NULL,
    [MaintenanceExpiration] nvarchar(max) NULL,
    [UsedFarms] nvarchar(max) NULL,
    [UsedUsers] nvarchar(max) NULL,
    [LastSync] nvarchar(max) NULL,
    [CompanyName] nvarchar(max) NULL,
    [SupportedFeatures] nvarchar(max) NULL,
    [Type] nvarchar(max) NULL,
    [Status] nvarchar(max) NULL,
    CONSTRAINT [PK_xcLicense] PRIMARY KEY ([LicenseId])
)
GO

-- Discovery: days, the run log and queue, the farm hierarchy, sizes and activity, rights, web parts, admin
-- access. Each *_MIRROR table holds one run's rows (TASKID) before they replace the day's rows.
CREATE TABLE [dbo].[xcDay] (
    [DayId] int NOT NULL,
    [FullDate] datetime NOT NULL,
    [IsHistorical] bit NOT NULL CONSTRAINT [DF_xcDay_IsHistorical] DEFAULT (0),
    CONSTRAINT [PK_xcDay] PRIMARY KEY ([DayId])
)
GO
CREATE TABLE [dbo].[xcDiscoveryLog] (
    [FARMGUID] uniqueidentifier NOT NULL,
    [StartTime] datetime NOT NULL,
    [EndTime] datetime NULL,
    [UserPerformed] nvarchar(255) NULL,
    [DayId] int NULL,
    [TASKID] uniqueidentifier NULL
)
GO
CREATE TABLE [dbo].[xcDiscoveryQueue] (
    [QueueID] int IDENTITY(1,1) NOT NULL,
    [FarmGuid] uniqueidentifier NOT NULL,
    [Title] nvarchar(100) NULL,
    [Status] int NULL,
    [Active] bit NOT NULL CONSTRAINT [DF_xcDiscoveryQueue_Active] DEFAULT (1),
    [QueueOrder] int NULL,
    [QueueDateTime] datetime NULL,
    [QueueMessage] nvarchar(max) NULL,
    [LastRunStartDate] datetime NULL,
    [LastRunEndDate] datetime NULL,
    [ElapseTime] int NULL,
    CONSTRAINT [PK_xcDiscoveryQueue] PRIMARY KEY ([QueueID], [FarmGuid])
)
GO
-- Column order is that of the bulk load (DiscoveryService's xcSiteWork rows, by ordinal).
CREATE TABLE [dbo].[xcDiscoverySiteWork] (
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [Permissions] tinyint NOT NULL CONSTRAINT [DF_xcDiscoverySiteWork_Permissions] DEFAULT (0),
    [Analytics] tinyint NOT NULL CONSTRAINT [DF_xcDiscoverySiteWork_Analytics] DEFAULT (0),
    [Hiearchy] tinyint NOT NULL CONSTRAINT [DF_xcDiscoverySiteWork_Hiearchy] DEFAULT (0),
    CONSTRAINT [PK_xcDiscoverySiteWork] PRIMARY KEY ([FARMGUID], [SITEGUID])
)
GO
CREATE TABLE [dbo].[xcTopHierarchy] (
    [FARMGUID] uniqueidentifier NOT NULL,
    [SERVERGUID] uniqueidentifier NULL,
    [SERVER] nvarchar(255) NULL,
    [WAPGUID] uniqueidentifier NULL,
    [WAP] nvarchar(255) NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [SITE] nvarchar(255) NULL,
    [SITEURL] nvarchar(1024) NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [WEB] nvarchar(255) NULL,
    [WEBURL] nvarchar(1024) NULL,
    [IsHistorical] int NOT NULL CONSTRAINT [DF_xcTopHierarchy_IsHistorical] DEFAULT (0),
    [IsSite] int NOT NULL CONSTRAINT [DF_xcTopHierarchy_IsSite] DEFAULT (0),
    [INSERTED] datetime NULL CONSTRAINT [DF_xcTopHierarchy_INSERTED] DEFAULT (GETDATE()),
    [ISSECURITYUNIQUE] int NOT NULL CONSTRAINT [DF_xcTopHierarchy_ISSECURITYUNIQUE] DEFAULT (0),
    [Template] nvarchar(255) NULL,
    [MasterPage] nvarchar(1024) NULL,
    [Pages] int NULL,
    [Size] decimal(18,2) NULL,
    [Theme] nvarchar(255) NULL,
    [Created] datetime NULL,
    [LastModified] datetime NULL,
    [CONTENTDB] nvarchar(255) NULL,
    [WAID] uniqueidentifier NULL,
    [SLEVEL] int NULL,
    CONSTRAINT [PK_xcTopHierarchy] PRIMARY KEY ([FARMGUID], [SITEGUID], [WEBGUID])
)
GO
CREATE TABLE [dbo].[xcTopHierarchy_MIRROR] (
    [TASKID] uniqueidentifier NOT NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [SERVERGUID] uniqueidentifier NULL,
    [SERVER] nvarchar(255) NULL,
    [WAPGUID] uniqueidentifier NULL,
    [WAP] nvarchar(255) NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [SITE] nvarchar(255) NULL,
    [SITEURL] nvarchar(1024) NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [WEB] nvarchar(255) NULL,
    [WEBURL] nvarchar(1024) NULL,
    [IsHistorical] int NOT NULL CONSTRAINT [DF_xcTopHierarchy_MIRROR_IsHistorical] DEFAULT (0),
    [IsSite] int NOT NULL CONSTRAINT [DF_xcTopHierarchy_MIRROR_IsSite] DEFAULT (0),
    [INSERTED] datetime NULL CONSTRAINT [DF_xcTopHierarchy_MIRROR_INSERTED] DEFAULT (GETDATE()),
    [ISSECURITYUNIQUE] int NOT NULL CONSTRAINT [DF_xcTopHierarchy_MIRROR_ISSECURITYUNIQUE] DEFAULT (0),
    [Template] nvarchar(255) NULL,
    [MasterPage] nvarchar(1024) NULL,
    [Pages] int NULL,
    [Size] decimal(18,2) NULL,
    [Theme] nvarchar(255) NULL,
    [Created] datetime NULL,
    [LastModified] datetime NULL,
    [CONTENTDB] nvarchar(255) NULL,
    [WAID] uniqueidentifier NULL,
    [SLEVEL] int NULL,
    CONSTRAINT [PK_xcTopHierarchy_MIRROR] PRIMARY KEY ([TASKID], [FARMGUID], [SITEGUID], [WEBGUID])
)
GO
CREATE TABLE [dbo].[xcSiteInfo] (
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [DayId] int NOT NULL,
    [ListCount] int NULL,
    [SiteCount] int NULL,
    [FileCount] int NULL,
    [Owner] nvarchar(255) NULL,
    [Size] decimal(18,2) NULL,
    [SizeRaw] decimal(18,2) NULL,
    [Quota] decimal(18,2) NULL,
    [Hits] int NULL,
    [Users] decimal(18,2) NULL,
    [isANL] tinyint NOT NULL CONSTRAINT [DF_xcSiteInfo_isANL] DEFAULT (0),
    [INSERTED] datetime NULL CONSTRAINT [DF_xcSiteInfo_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[xcSiteInfo_MIRROR] (
    [TASKID] uniqueidentifier NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [DayId] int NULL,
    [ListCount] int NULL,
    [SiteCount] int NULL,
    [FileCount] int NULL,
    [Owner] nvarchar(255) NULL,
    [Size] decimal(18,2) NULL,
    [SizeRaw] decimal(18,2) NULL,
    [Quota] decimal(18,2) NULL,
    [Hits] int NULL,
    [Users] decimal(18,2) NULL,
    [isANL] tinyint NOT NULL CONSTRAINT [DF_xcSiteInfo_MIRROR_isANL] DEFAULT (0),
    [INSERTED] datetime NULL CONSTRAINT [DF_xcSiteInfo_MIRROR_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[USERRIGHTS] (
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [USER] nvarchar(255) NULL,
    [USERNAME] nvarchar(255) NULL,
    [GROUPID] nvarchar(50) NULL,
    [GROUP] nvarchar(255) NULL,
    [SITEADMIN] nvarchar(10) NULL,
    [ADMINISTRATOR] nvarchar(10) NULL,
    [CONTRIBUTOR] nvarchar(10) NULL,
    [WEBDESIGNER] nvarchar(10) NULL,
    [READER] nvarchar(10) NULL,
    [EDITOR] nvarchar(10) NULL,
    [GUEST] nvarchar(10) NULL,
    [NONE] nvarchar(10) NULL,
    [OTHER] nvarchar(max) NULL,
    [ISGROUP] int NULL,
    [GROUPADHIERARCHY] nvarchar(max) NULL,
    [ISEXTERNAL] nvarchar(10) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_USERRIGHTS_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[USERRIGHTS_MIRROR] (
    [TASKID] uniqueidentifier NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [USER] nvarchar(255) NULL,
    [USERNAME] nvarchar(255) NULL,
    [GROUPID] nvarchar(50) NULL,
    [GROUP] nvarchar(255) NULL,
    [SITEADMIN] nvarchar(10) NULL,
    [ADMINISTRATOR] nvarchar(10) NULL,
    [CONTRIBUTOR] nvarchar(10) NULL,
    [WEBDESIGNER] nvarchar(10) NULL,
    [READER] nvarchar(10) NULL,
    [EDITOR] nvarchar(10) NULL,
    [GUEST] nvarchar(10) NULL,
    [NONE] nvarchar(10) NULL,
    [OTHER] nvarchar(max) NULL,
    [ISGROUP] int NULL,
    [GROUPADHIERARCHY] nvarchar(max) NULL,
    [ISEXTERNAL] nvarchar(10) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_USERRIGHTS_MIRROR_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[WAPRIGHTS] (
    [FARMGUID] uniqueidentifier NULL,
    [WAPGUID] uniqueidentifier NOT NULL,
    [USER] nvarchar(255) NULL,
    [USERNAME] nvarchar(255) NULL,
    [ZONE] nvarchar(50) NULL,
    [GROUP] nvarchar(255) NULL,
    [SYSTEM] nvarchar(10) NULL,
    [ADMINISTRATOR] nvarchar(10) NULL,
    [AUDITOR] nvarchar(10) NULL,
    [FULLCONTROL] nvarchar(10) NULL,
    [FULLREAD] nvarchar(10) NULL,
    [DENYWRITE] nvarchar(10) NULL,
    [DENYALL] nvarchar(10) NULL,
    [CUSTOM] nvarchar(max) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_WAPRIGHTS_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[WAPRIGHTS_MIRROR] (
    [TASKID] uniqueidentifier NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [WAPGUID] uniqueidentifier NOT NULL,
    [USER] nvarchar(255) NULL,
    [USERNAME] nvarchar(255) NULL,
    [ZONE] nvarchar(50) NULL,
    [GROUP] nvarchar(255) NULL,
    [SYSTEM] nvarchar(10) NULL,
    [ADMINISTRATOR] nvarchar(10) NULL,
    [AUDITOR] nvarchar(10) NULL,
    [FULLCONTROL] nvarchar(10) NULL,
    [FULLREAD] nvarchar(10) NULL,
    [DENYWRITE] nvarchar(10) NULL,
    [DENYALL] nvarchar(10) NULL,
    [CUSTOM] nvarchar(max) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_WAPRIGHTS_MIRROR_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[WEBPARTS] (
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [Title] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [Author] nvarchar(255) NULL,
    [Size] decimal(18,2) NULL,
    [Created] datetime NULL,
    [Folder] nvarchar(1024) NULL,
    [ListID] nvarchar(50) NULL,
    [Modified] datetime NULL,
    [Page] nvarchar(1024) NULL,
    [LastAuthor] nvarchar(255) NULL,
    [Closed] int NULL,
    [Hidden] int NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_WEBPARTS_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[WEBPARTS_MIRROR] (
    [TASKID] uniqueidentifier NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [Title] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [Author] nvarchar(255) NULL,
    [Size] decimal(18,2) NULL,
    [Created] datetime NULL,
    [Folder] nvarchar(1024) NULL,
    [ListID] nvarchar(50) NULL,
    [Modified] datetime NULL,
    [Page] nvarchar(1024) NULL,
    [LastAuthor] nvarchar(255) NULL,
    [Closed] int NULL,
    [Hidden] int NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_WEBPARTS_MIRROR_INSERTED] DEFAULT (GETDATE())
)
GO
CREATE TABLE [dbo].[xcAdminAccess] (
    [UserId] int NOT NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [IsAdmin] int NOT NULL CONSTRAINT [DF_xcAdminAccess_IsAdmin] DEFAULT (0),
    [IsSiteAdmin] int NOT NULL CONSTRAINT [DF_xcAdminAccess_IsSiteAdmin] DEFAULT (0),
    [IsReader] int NOT NULL CONSTRAINT [DF_xcAdminAccess_IsReader] DEFAULT (0),
    [INSERTED] datetime NULL CONSTRAINT [DF_xcAdminAccess_INSERTED] DEFAULT (GETDATE()),
    CONSTRAINT [PK_xcAdminAccess] PRIMARY KEY ([UserId], [FARMGUID], [SITEGUID], [WEBGUID])
)
GO
-- Column order is that of the bulk load (DiscoveryService's xcAdminAccessMirrorData rows, by ordinal).
CREATE TABLE [dbo].[xcAdminAccess_Mirror] (
    [UserId] int NOT NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [IsAdmin] int NOT NULL CONSTRAINT [DF_xcAdminAccess_Mirror_IsAdmin] DEFAULT (0),
    [IsSiteAdmin] int NOT NULL CONSTRAINT [DF_xcAdminAccess_Mirror_IsSiteAdmin] DEFAULT (0),
    [IsReader] int NOT NULL CONSTRAINT [DF_xcAdminAccess_Mirror_IsReader] DEFAULT (0),
    [INSERTED] datetime NULL CONSTRAINT [DF_xcAdminAccess_Mirror_INSERTED] DEFAULT (GETDATE()),
    [TASKID] uniqueidentifier NULL
)
GO
CREATE TABLE [dbo].[xcSiteCustomProperty] (
    [WebGUID] uniqueidentifier NOT NULL,
    [ColumnInternalName] nvarchar(255) NOT NULL,
    [TermID] uniqueidentifier NOT NULL
)
GO

-- Permission backups, group management, schedules
CREATE TABLE [dbo].[xcPermissionBackup] (
    [BackupId] int IDENTITY(1,1) NOT NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [PermissionList] nvarchar(max) NULL,
    [BackupDtTime] datetime NOT NULL,
    [TaskId] nvarchar(50) NULL,
    [UserName] nvarchar(255) NULL,
    CONSTRAINT [PK_xcPermissionBackup] PRIMARY KEY ([BackupId])
)
GO
-- Managed groups and their model/member associations.
CREATE TABLE [dbo].[xcGroupMgmtInfo] (
    [GROUPMGMTID] int IDENTITY(1,1) NOT NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [SITEGUID] uniqueidentifier NOT NULL,
    [WEBGUID] uniqueidentifier NOT NULL,
    [GROUPID] int NOT NULL,
    [MODELGROUPMGMTID] int NULL,
    [GROUPNAME] nvarchar(255) NULL,
    [GROUPDESCRIPTION] nvarchar(512) NULL,
    [ASSOCNAME] nvarchar(255) NULL,
    [WEBNAME] nvarchar(255) NULL,
    [WEBURL] nvarchar(4000) NULL,
    [PERMISSIONINFO] nvarchar(4000) NULL,
    [USERNUM] int NULL,
    [SYNCPERMISSIONS] bit NOT NULL CONSTRAINT [DF_xcGroupMgmtInfo_SYNCPERMISSIONS] DEFAULT (0),
    [SYNCMEMBERSHIPS] bit NOT NULL CONSTRAINT [DF_xcGroupMgmtInfo_SYNCMEMBERSHIPS] DEFAULT (0),
    [ADOPTIONDATE] datetime NULL,
    CONSTRAINT [PK_xcGroupMgmtInfo] PRIMARY KEY ([GROUPMGMTID])
)
GO
CREATE TABLE [dbo].[xcScheduledJob] (
    [ScheduledJobId] int IDENTITY(1,1) NOT NULL,
    [FARMGUID] uniqueidentifier NULL,
    [JobCode] nvarchar(255) NULL,
    [JobName] nvarchar(255) NOT NULL CONSTRAINT [DF_xcScheduledJob_JobName] DEFAULT (''),
    [JobType] nvarchar(50) NOT NULL CONSTRAINT [DF_xcScheduledJob_JobType] DEFAULT (''),
    [JobScope] nvarchar(max) NOT NULL CONSTRAINT [DF_xcScheduledJob_JobScope] DEFAULT (''),
    [ParameterList] nvarchar(max) NULL,
    [ReportFormat] nvarchar(50) NULL,
    [OutputFileName] nvarchar(1000) NULL,
    [ScheduleJobText] nvarchar(max) NULL,
    [Recurring] bit NOT NULL CONSTRAINT [DF_xcScheduledJob_Recurring] DEFAULT (0),
    [Active] bit NOT NULL CONSTRAINT [DF_xcScheduledJob_Active] DEFAULT (1),
    [IntervalType] nvarchar(50) NULL,
    [Interval] int NULL,
    [SchedStartDtTime] datetime NOT NULL,
    [SchedEndDtTime] datetime NULL,
    [NextRunDtTime] datetime NULL,
    [ScheduleStatus] nvarchar(255) NULL,
    [DistToAdmins] bit NOT NULL CONSTRAINT [DF_xcScheduledJob_DistToAdmins] DEFAULT (0),
    [DistToSiteCollAdmins] bit NOT NULL CONSTRAINT [DF_xcScheduledJob_DistToSiteCollAdmins] DEFAULT (0),
    [RunByHierarchy] bit NOT NULL CONSTRAINT [DF_xcScheduledJob_RunByHierarchy] DEFAULT (0),
    [ParentJobId] int NOT NULL CONSTRAINT [DF_xcScheduledJob_ParentJobId] DEFAULT (0),
    [UserId] int NOT NULL,
    [IncludeDateTimeStamp] int NOT NULL CONSTRAINT [DF_xcScheduledJob_IncludeDateTimeStamp] DEFAULT (0),
    [UseListVersioning] int NOT NULL CONSTRAINT [DF_xcScheduledJob_UseListVersioning] DEFAULT (0),
    [xcGovPolicyInstanceId] int NULL,
    [ProvisionRequestKey] nvarchar(255) NULL,
    [xcDynamicDataContractId] int NULL,
    CONSTRAINT [PK_xcScheduledJob] PRIMARY KEY ([ScheduledJobId])
)
GO
-- One row a run of a scheduled job.
CREATE TABLE [dbo].[xcJobAudit] (
    [AuditId] int IDENTITY(1,1) NOT NULL,
    [ScheduledJobId] int NOT NULL,
    [JobStatus] nvarchar(255) NULL,
    [Parms] nvarchar(max) NULL,
    [JobScope] nvarchar(max) NULL,
    [TaskId] nvarchar(50) NULL,
    [StartJobDt] datetime NULL,
    [EndJobDt] datetime NULL,
    [ErrorMessage] nvarchar(2000) NULL,
    CONSTRAINT [PK_xcJobAudit] PRIMARY KEY ([AuditId])
)
GO
-- Where a scheduled job's (or a policy's) results go.
CREATE TABLE [dbo].[xcJobDistribution] (
    [JobDistributionId] int IDENTITY(1,1) NOT NULL,
    [ScheduledJobId] int NULL,
    [PolicyId] int NULL,
    [Sequence] int NULL,
    [DistType] nvarchar(50) NULL,
    [EmailAddress] nvarchar(max) NULL,
    [EmailSubjectLine] nvarchar(1024) NULL,
    [EmailMessageText] nvarchar(max) NULL,
    [FARMURL] nvarchar(1024) NULL,
    [SITEGUID] uniqueidentifier NULL,
    [WEBGUID] uniqueidentifier NULL,
    [LISTGUID] uniqueidentifier NULL,
    [FOLDERURL] nvarchar(1024) NULL,
    CONSTRAINT [PK_xcJobDistribution] PRIMARY KEY ([JobDistributionId])
)
GO

-- Policies (xcPolicy with its users and nodes)
CREATE TABLE [dbo].[xcPolicy] (
    [PolicyId] int IDENTITY(1,1) NOT NULL,
    [RuleId] int NULL,
    [RuleValue] nvarchar(max) NULL,
    [PolicyName] nvarchar(255) NULL,
    [LoginName] nvarchar(255) NULL,
    [Active] bit NOT NULL CONSTRAINT [DF_xcPolicy_Active] DEFAULT (1),
    [Prevent] bit NOT NULL CONSTRAINT [DF_xcPolicy_Prevent] DEFAULT (0),
    [EmailNotification] bit NOT NULL CONSTRAINT [DF_xcPolicy_EmailNotification] DEFAULT (0),
    [PolicyNote] nvarchar(max) NULL,
    [SendToViolator] bit NOT NULL CONSTRAINT [DF_xcPolicy_SendToViolator] DEFAULT (0),
    [DynamicContractId] int NULL,
    [CreatedDate] datetime NULL,
    [CreatedBy] nvarchar(255) NULL,
    [UpdatedDate] datetime NULL,
    [UpdatedBy] nvarchar(255) NULL,
    CONSTRAINT [PK_xcPolicy] PRIMARY KEY ([PolicyId])
)
GO
CREATE TABLE [dbo].[xcPolicyUsers] (
    [PolicyId] int NOT NULL,
    [PolicyUserTypeId] int NULL,
    [PolicyUserName] nvarchar(255) NULL,
    [Exclude] bit NOT NULL CONSTRAINT [DF_xcPolicyUsers_Exclude] DEFAULT (0)
)
GO
CREATE TABLE [dbo].[xcNodes] (
    [NodeId] int IDENTITY(1,1) NOT NULL,
    [FARMGUID] uniqueidentifier NULL,
    [WAPGUID] uniqueidentifier NULL,
    [SITEGUID] uniqueidentifier NULL,
    [WEBGUID] uniqueidentifier NULL,
    [LISTGUID] uniqueidentifier NULL,
    [ITEMGUID] uniqueidentifier NULL,
    [GUID] uniqueidentifier NULL,
    [TYPE] nvarchar(20) NULL,
    [NAME] nvarchar(255) NULL,
    [URL] nvarchar(1024) NULL,
    [ALLCHILDREN] bit NOT NULL CONSTRAINT [DF_xcNodes_ALLCHILDREN] DEFAULT (0),
    CONSTRAINT [PK_xcNodes] PRIMARY KEY ([NodeId])
)
GO
CREATE TABLE [dbo].[xcPolicyNodes] (
    [PolicyId] int NOT NULL,
    [NodeId] int NOT NULL,
    CONSTRAINT [PK_xcPolicyNodes] PRIMARY KEY ([PolicyId], [NodeId])
)
GO

-- Provisioning and governance
CREATE TABLE [dbo].[xcAccountSetup] (
    [xcAccountSetupId] int IDENTITY(1,1) NOT NULL,
    [AccountName] nvarchar(255) NULL,
    [AccountPwd] nvarchar(max) NULL,
    [AccountType] nvarchar(50) NULL,
    CONSTRAINT [PK_xcAccountSetup] PRIMARY KEY ([xcAccountSetupId])
)
GO
CREATE TABLE [dbo].[xcProvisionTemplate] (
    [xcProvisionTemplateId] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [EndUserName] nvarchar(255) NULL,
    [BaseTemplate] nvarchar(255) NULL,
    [TemplateType] nvarchar(50) NULL,
    CONSTRAINT [PK_xcProvisionTemplate] PRIMARY KEY ([xcProvisionTemplateId])
)
GO
CREATE TABLE [dbo].[xcProvisionTemplatePolicy] (
    [xcProvisionTemplateId] int NOT NULL,
    [xcGovernancePolicyId] int NOT NULL,
    CONSTRAINT [PK_xcProvisionTemplatePolicy] PRIMARY KEY ([xcProvisionTemplateId], [xcGovernancePolicyId])
)
GO
CREATE TABLE [dbo].[xcProvisionTemplateContract] (
    [xcProvisionTemplateId] int NOT NULL,
    [JobCode] nvarchar(100) NULL,
    [DataContractXML] nvarchar(max) NULL
)
GO
CREATE TABLE [dbo].[xcGovernancePolicy] (
    [xcGovernancePolicyId] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(255) NULL,
    [xcGovernanceTypeID] uniqueidentifier NULL,
    [FarmGUID] uniqueidentifier NULL,
    [Description] nvarchar(max) NULL,
    [Status] nvarchar(50) NULL,
    [CreatedBy] int NULL,
    [CreatedDate] datetime NULL,
    [ChangedBy] int NULL,
    [ChangedDate] datetime NULL,
    CONSTRAINT [PK_xcGovernancePolicy] PRIMARY KEY ([xcGovernancePolicyId])
)
GO
CREATE TABLE [dbo].[xcGovernanceType] (
    [xcGovernanceTypeID] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [MinRank] int NULL,
    [MaxRank] int NULL,
    [DataContract] nvarchar(255) NULL,
    [JobType] nvarchar(100) NULL,
    CONSTRAINT [PK_xcGovernanceType] PRIMARY KEY ([xcGovernanceTypeID])
)
GO
CREATE TABLE [dbo].[xcDynamicDataContract] (
    [xcDynamicDataContractId] int IDENTITY(1,1) NOT NULL,
    [xcGovernancePolicyId] int NULL,
    [DataContract] nvarchar(255) NULL,
    [ContractCode] nvarchar(100) NULL,
    [DataContractXML] nvarchar(max) NULL,
    CONSTRAINT [PK_xcDynamicDataContract] PRIMARY KEY ([xcDynamicDataContractId])
)
GO
CREATE TABLE [dbo].[xcGovPolicyInstance] (
    [xcGovPolicyInstanceId] int IDENTITY(1,1) NOT NULL,
    [xcGovernancePolicyId] int NULL,
    [InstanceName] nvarchar(255) NULL,
    [PolicyScope] nvarchar(max) NULL,
    [UserId] int NULL,
    CONSTRAINT [PK_xcGovPolicyInstance] PRIMARY KEY ([xcGovPolicyInstanceId])
)
GO
-- Stored domain credentials: Version holds the encrypted domain, ServerComment the encrypted user and password,
-- the other columns random filler of up to 119 characters.
CREATE TABLE [dbo].[xcSiteAssignment] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ServerName] nvarchar(255) NULL,
    [Version] nvarchar(255) NULL,
    [ServerType] nvarchar(255) NULL,
    [ServerComment] nvarchar(max) NULL,
    [ServerState] nvarchar(255) NULL,
    CONSTRAINT [PK_xcSiteAssignment] PRIMARY KEY ([Id])
)
GO

-- Content analysis (compliance scans of documents)
CREATE TABLE [dbo].[cpPiiUser] (
    [UserId] int NOT NULL,
    [FARMGUID] uniqueidentifier NOT NULL,
    [ComplianceToken] nvarchar(max) NULL,
    [ComplianceRefreshToken] nvarchar(max) NULL,
    [ComplianceExpiry] datetime NULL,
    CONSTRAINT [PK_cpPiiUser] PRIMARY KEY ([UserId], [FARMGUID])
)
GO
CREATE TABLE [dbo].[cpPiiRules] (
    [cpPiiRuleId] uniqueidentifier NOT NULL,
    [FarmId] uniqueidentifier NULL,
    [RuleName] nvarchar(255) NULL,
    [SeverityLevel] nvarchar(50) NULL,
    [UserCreatedBy] nvarchar(255) NULL,
    [UpdateDtTime] datetime NULL,
    [MildLevelActionDetails] nvarchar(max) NULL,
    [ModerateLevelActionDetails] nvarchar(max) NULL,
    [SevereLevelActionDetails] nvarchar(max) NULL,
    [Status] nvarchar(50) NULL,
    CONSTRAINT [PK_cpPiiRules] PRIMARY KEY ([cpPiiRuleId])
)
GO
CREATE TABLE [dbo].[cpPiiSubmission] (
    [cpPiiSubmissionId] uniqueidentifier NOT NULL,
    [SubmissionName] nvarchar(255) NULL,
    [SubmissionText] nvarchar(max) NULL,
    [SubmissionType] nvarchar(50) NULL,
    [ResultStatus] nvarchar(50) NULL,
    [ScanDuration] nvarchar(50) NULL,
    [JobScope] nvarchar(max) NULL,
    [cpPiiRuleId] uniqueidentifier NULL,
    [ProfileId] nvarchar(50) NULL,
    [UserId] int NULL,
    [Inserted] datetime NULL CONSTRAINT [DF_cpPiiSubmission_Inserted] DEFAULT (GETDATE()),
    CONSTRAINT [PK_cpPiiSubmission] PRIMARY KEY ([cpPiiSubmissionId])
)
GO
CREATE TABLE [dbo].[cpDocPii] (
    [cpDocPiiID] uniqueidentifier NOT NULL,
    [FARMGUID] uniqueidentifier NULL,
    [WAPGUID] uniqueidentifier NULL,
    [SITEGUID] uniqueidentifier NULL,
    [WEBGUID] uniqueidentifier NULL,
    [LISTGUID] uniqueidentifier NULL,
    [ListItemNo] int NULL,
    [FileName] nvarchar(512) NULL,
    [Title] nvarchar(512) NULL,
    [Url] nvarchar(2048) NULL,
    [Attachment] int NULL,
    [Status] nvarchar(50) NULL,
    CONSTRAINT [PK_cpDocPii] PRIMARY KEY ([cpDocPiiID])
)
GO
CREATE TABLE [dbo].[cpDocPiiSubmission] (
    [cpDocPiiSubmissionId] uniqueidentifier NOT NULL,
    [cpPiiSubmissionId] uniqueidentifier NULL,
    [cpDocPiiID] uniqueidentifier NULL,
    [SubmissionItemNo] int NULL,
    [Reason] nvarchar(max) NULL,
    [Status] nvarchar(50) NULL,
    [UploadThread] nvarchar(100) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [LastModifiedBy] nvarchar(255) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_cpDocPiiSubmission_INSERTED] DEFAULT (GETDATE()),
    CONSTRAINT [PK_cpDocPiiSubmission] PRIMARY KEY ([cpDocPiiSubmissionId])
)
GO
CREATE TABLE [dbo].[cpDocPiiReturn] (
    [cpDocPiiReturnId] uniqueidentifier NOT NULL,
    [cpDocPiiID] uniqueidentifier NULL,
    [cpDocPiiSubmissionID] uniqueidentifier NULL,
    [PIIDetail] nvarchar(max) NULL,
    [FileName] nvarchar(512) NULL,
    [WeightNumber] int NULL,
    [SeverityLevel] nvarchar(50) NULL,
    [cpPiiRuleId] uniqueidentifier NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_cpDocPiiReturn_INSERTED] DEFAULT (GETDATE()),
    CONSTRAINT [PK_cpDocPiiReturn] PRIMARY KEY ([cpDocPiiReturnId])
)
GO
CREATE TABLE [dbo].[cpPiiReturn] (
    [cpPiiReturnId] uniqueidentifier NOT NULL,
    [cpPiiSubmissionId] uniqueidentifier NULL,
    [FileResults] nvarchar(max) NULL,
    [ScanDuration] nvarchar(50) NULL,
    [FilesProcessed] int NULL,
    [ScanStatus] nvarchar(50) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_cpPiiReturn_INSERTED] DEFAULT (GETDATE()),
    CONSTRAINT [PK_cpPiiReturn] PRIMARY KEY ([cpPiiReturnId])
)
GO
CREATE TABLE [dbo].[cpPiiDocSearchTermXref] (
    [cpDocPiiSubmissionId] uniqueidentifier NOT NULL,
    [SearchTermId] int NOT NULL,
    CONSTRAINT [PK_cpPiiDocSearchTermXref] PRIMARY KEY ([cpDocPiiSubmissionId], [SearchTermId])
)
GO
CREATE TABLE [dbo].[cpPiiActionsTaken] (
    [cpPiiActionsTakenId] uniqueidentifier NULL,
    [cpPiiSubmissionId] uniqueidentifier NULL,
    [cpDocPiiSubmissionId] uniqueidentifier NULL,
    [cpDocPiiId] uniqueidentifier NULL,
    [SeverityLevel] nvarchar(50) NULL,
    [ActionTaken] nvarchar(50) NULL,
    [cpPiiRuleId] uniqueidentifier NULL,
    [ActionStatus] nvarchar(max) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_cpPiiActionsTaken_INSERTED] DEFAULT (GETDATE())
)
GO

-- Compliance and PII scans
CREATE TABLE [dbo].[cpPiiQuarantineDocument] (
    [cpPiiQuarantineDocumentId] uniqueidentifier NOT NULL,
    [cpDocPiiSubmissionId] uniqueidentifier NULL,
    [cpPiiSubmissionId] uniqueidentifier NULL,
    [cpDocPiiID] uniqueidentifier NULL,
    [FileName] nvarchar(512) NULL,
    [VersionCount] int NULL,
    [DocumentLocation] nvarchar(2048) NULL,
    [DocumentUrl] nvarchar(2048) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [LastModifiedBy] nvarchar(255) NULL,
    [PermissionList] nvarchar(max) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_cpPiiQuarantineDocument_INSERTED] DEFAULT (GETDATE()),
    CONSTRAINT [PK_cpPiiQuarantineDocument] PRIMARY KEY ([cpPiiQuarantineDocumentId])
)
GO
CREATE TABLE [dbo].[cpPiiItemIntervention] (
    [cpItemInterventionId] uniqueidentifier NOT NULL,
    [cpPiiSubmissionId] uniqueidentifier NULL,
    [cpDocPiiReturnId] uniqueidentifier NULL,
    [cpDocPiiId] uniqueidentifier NULL,
    [cpDocPiiSubmissionId] uniqueidentifier NULL,
    [SeverityLevel] nvarchar(50) NULL,
    [PriorSeverityLevel] nvarchar(50) NULL,
    [CreatedBy] nvarchar(255) NULL,
    [INSERTED] datetime NULL CONSTRAINT [DF_cpPiiItemIntervention_INSERTED] DEFAULT (GETDATE()),
    CONSTRAINT [PK_cpPiiItemIntervention] PRIMARY KEY ([cpItemInterventionId])
)
GO

-- Governance wizard, anomalous activity and audit logs
-- The wizard's answer to one dynamic question of a policy; only the column of the question's type is set.
CREATE TABLE [dbo].[xcDynamicAnswer] (
    [xcGovernancePolicyId] int NOT NULL,
    [xcDynamicQuestionID] uniqueidentifier NOT NULL,
    [StringAnswer] nvarchar(max) NULL,
    [IntegerAnswer] int NULL,
    [DoubleAnswer] float NULL,
    [DateAnswer] datetime NULL,
    [CurrencyAnswer] money NULL,
    [BooleanAnswer] bit NULL,
    [UserText] nvarchar(max) NULL,
    CONSTRAINT [PK_xcDynamicAnswer] PRIMARY KEY ([xcGovernancePolicyId], [xcDynamicQuestionID])
)
GO
CREATE PROCEDURE [dbo].[xcAddDynamicAnswer]
    @xcGovernancePolicyId int,
    @xcDynamicQuestionID uniqueidentifier,
    @StringAnswer nvarchar(max),
    @IntegerAnswer int,
    @DoubleAnswer float,
    @DateAnswer datetime,
    @CurrencyAnswer money,
    @BooleanAnswer bit,
    @UserText nvarchar(max)
AS
IF EXISTS (SELECT 1 FROM xcDynamicAnswer WHERE xcGovernancePolicyId = @xcGovernancePolicyId AND xcDynamicQuestionID = @xcDynamicQuestionID)
    UPDATE xcDynamicAnswer SET StringAnswer = @StringAnswer, IntegerAnswer = @IntegerAnswer, DoubleAnswer = @DoubleAnswer,
        DateAnswer = @DateAnswer, CurrencyAnswer = @CurrencyAnswer, BooleanAnswer = @BooleanAnswer, UserText = @UserText
    WHERE xcGovernancePolicyId = @xcGovernancePolicyId AND xcDynamicQuestionID = @xcDynamicQuestionID
ELSE
    INSERT INTO xcDynamicAnswer (xcGovernancePolicyId, xcDynamicQuestionID, StringAnswer, IntegerAnswer, DoubleAnswer, DateAnswer,
        CurrencyAnswer, BooleanAnswer, UserText)
    VALUES (@xcGovernancePolicyId, @xcDynamicQuestionID, @StringAnswer, @IntegerAnswer, @DoubleAnswer, @DateAnswer,
        @CurrencyAnswer, @BooleanAnswer, @UserText)
GO
-- Anomalous activity detection: each user's baseline a weekday, the thresholds and actions, the watched hours,
-- the alerts raised and the last run of each farm.
CREATE TABLE [dbo].[xcAnomalousActivity] (
    [AADGUID] uniqueidentifier NOT NULL,
    [UserName] nvarchar(255) NOT NULL,
    [DisplayName] nvarchar(255) NULL,
    [DayId] int NOT NULL,
    [ActionsTaken] int NOT NULL,
    [Observations] int NOT NULL,
    [ActionsTakenPending] int NOT NULL,
    [ObservationsPending] int NOT NULL,
    [SquareSum] int NOT NULL,
    [Mean] decimal(18,6) NOT NULL,
    [StdDev] decimal(18,6) NOT NULL,
    [StartDate] datetime NOT NULL,
    [EndDate] datetime NOT NULL,
    CONSTRAINT [PK_xcAnomalousActivity] PRIMARY KEY ([AADGUID])
)
GO
CREATE TABLE [dbo].[xcAnomalousActivitySetup] (
    [SetupId] uniqueidentifier NOT NULL,
    [SetupType] int NOT NULL,
    [SetupSubType] int NOT NULL,
    [ActionRequired] int NOT NULL,
    [AlertEmail] nvarchar(max) NULL,
    [Segma] int NOT NULL,
    CONSTRAINT [PK_xcAnomalousActivitySetup] PRIMARY KEY ([SetupId])
)
GO
-- StartTime and EndTime are times of day in ticks.
CREATE TABLE [dbo].[xcAnomalousActivityHours] (
    [DayId] int NOT NULL,
    [Active] tinyint NOT NULL,
    [StartTime] bigint NOT NULL,
    [EndTime] bigint NOT NULL,
    CONSTRAINT [PK_xcAnomalousActivityHours] PRIMARY KEY ([DayId])
)
GO
CREATE TABLE [dbo].[xcAnomalousActivityAudit] (
    [AuditId] int IDENTITY(1,1) NOT NULL,
    [EventTime] datetime NOT NULL,
    [UserName] nvarchar(255) NOT NULL,
    [DisplayName] nvarchar(255) NULL,
    [EventSeverity] int NOT NULL,
    [TriggerLevel] int NOT NULL,
    [ExpectedLevel] int NOT NULL,
    [DeltaLevel] int NOT NULL,
    [FARMGUID] uniqueidentifier NULL,
    CONSTRAINT [PK_xcAnomalousActivityAudit] PRIMARY KEY ([AuditId])
)
GO
CREATE TABLE [dbo].[xcAnomalousActivityLog] (
    [FARMGUID] nvarchar(50) NOT NULL,
    [StartTime] datetime NULL,
    [EndTime] datetime NULL,
    [UserPerformed] nvarchar(255) NULL,
    [Scope] nvarchar(max) NULL
)
GO
