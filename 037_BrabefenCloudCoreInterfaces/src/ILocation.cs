using System.Collections.Generic;
using Brabefen.Cloud.Core.Interfaces.Constants;

namespace Brabefen.Cloud.Core.Interfaces
{
    /// <summary>
    /// Members have implicit values in declaration order, so Unknown is 0 and inserting a member
    /// shifts every later value. DropboxUser and GoogleDriveUser sit after GoogleDriveFile rather
    /// than with their platforms, so append new members at the end to keep stored numbers stable.
    /// </summary>
    public enum PlatformResourceType
    {
        Unknown,

        BoxFile,
        BoxFolder,
        BoxUser,
        BoxComment,
        BoxFileVersion,

        SharePointFile,
        SharePointFolder,
        SharePointUser,
        SharePointFileVersion,
        SharePointWeb,
        SharePointList,

        OneDriveFile,
        OneDriveFolder,
        OneDriveUser,
        OneDriveFileVersion,

        YammerComment,
        YammerGroup,

        DropboxFolder,
        DropboxFile,

        ExchangeMailbox,
        ExchangeRootFolder,
        ExchangeFolder,
        ExchangeEmailMessage,
        ExchangeAttachment,

        GoogleDriveFolder,
        GoogleDriveFile,
        DropboxUser,
        GoogleDriveUser,
        GoogleDriveComment,
        GoogleDriveFileVersion,

        GoogleMailRoot,
        GoogleMailbox,
        GoogleEmailMessage,
        GoogleAttachment,
        GoogleUser,

        SalesforceFile,
        SalesforceDocument,
        SalesforceFolder,
        SalesforceDocumentFolder,
        SalesforceUser,
    }

    /// <summary>
    /// Common view of any stored item across platforms. Platform and ResourceType should agree, for
    /// example OneDrive with a OneDrive resource kind. ParentReference is a list of ids, so an item
    /// may have several parents or none. IsContainer has no setter, so implementations derive it,
    /// typically from the resource type.
    /// </summary>
    public interface ILocation
    {
        /// <summary>
        /// Gets or sets the Location Id.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Gets or sets the Name of the Location.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets whether or not this Location represents a container for other locations.
        /// </summary>
        bool IsContainer { get; }

        /// <summary>
        /// Gets or sets the platform the Location exists on.
        /// </summary>
        PlatformType Platform { get; set; }

        /// <summary>
        /// Gets or sets the platform-specific resource type
        /// </summary>
        PlatformResourceType ResourceType { get; set; }

        /// <summary>
        /// Gets or sets the Parent of the location.
        /// </summary>
        List<string> ParentReference { get; set; }

        /// <summary>
        /// Gets or sets the Location's web accessible URI.
        /// </summary>
        string ResourceUrl { get; set; }

        /// <summary>
        /// Gets or sets whether the Location has been deleted on the platform.
        /// </summary>
        bool IsDeleted { get; set; }
    }
}
