using System.Linq;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
	/// <summary>
	/// Enumeration of the possible capabilities for a platform
	/// An enumeration of all possible platform capabilities
	/// </summary>
    public enum PlatformCapabilities
    {
		/// <summary>
		/// Whether the platform or connector can connect to a tenant
		/// </summary>
        TenantConnection,
		/// <summary>
		/// Whether the platform or connector can read versions for files
		/// </summary>
        ReadVersions,
		/// <summary>
		/// Whether the platform or connector can write versions for files
		/// </summary>
        WriteVersions,
		/// <summary>
		/// Whether the platform or connector supports reading comments
		/// </summary>
        ReadComments,
		/// <summary>
		/// Whether the platform or connector supports writing comments
		/// </summary>
        WriteComments,
		/// <summary>
		/// Whether the platform or connector supports reading groups
		/// </summary>
        GroupSupport,
		/// <summary>
		/// Whether the platform or connector supports reading file/list item content
		/// </summary>
        ReadContent,
		/// <summary>
		/// Whether the platform can support writing file/list item content
		/// </summary>
        WriteContent,
		/// <summary>
		/// Whether the platform can read files
		/// </summary>
        ReadFiles,
		/// <summary>
		/// Whether the platform can write files
		/// </summary>
        WriteFiles,
		/// <summary>
		/// Whether the platform can read folders
		/// </summary>
        ReadFolders,
		/// <summary>
		/// Whether the platform can create new folders
		/// </summary>
        WriteFolders,
		/// <summary>
		/// Whether the platforms allows for nested folders (Folder within a folder)
		/// </summary>
        SupportNestedFolders,
		/// <summary>
		/// Whether the platform supports duplicates of files
		/// </summary>
        SupportDuplicates,
		/// <summary>
		/// Whether the platform can read basic meta data (last modified, author, etc)
		/// </summary>
        ReadBasicMetaData,
		/// <summary>
		/// Whether the platform can write basic meta data
		/// </summary>
        WriteBasicMetaData,
		/// <summary>
		/// Whether the platform supports searching for files/folders
		/// </summary>
        SupportSearch,
		/// <summary>
		/// Whether the platform can read list items
		/// </summary>
        ReadItems,
		/// <summary>
		/// Whether the platform can write list items
		/// </summary>
        WriteItems,
		/// <summary>
		/// Whether the platform can read Attachments
		/// </summary>
        ReadAttachments,
		/// <summary>
		/// Whether the platform can write Attachments
		/// </summary>
        WriteAttachments,
		/// <summary>
		/// Whether the platform can read the "account info" (user data)
		/// </summary>
        SupportAccountInfo,
		/// <summary>
		/// Whether the platform supports creating folders
		/// </summary>
        CreateFolders,
		/// <summary>
		/// Whether the platform supports deleting files
		/// </summary>
        DeleteFiles,
		/// <summary>
		/// Whether the platform supports deleting folders
		/// </summary>
        DeleteFolders,
		/// <summary>
		/// Whether the platform supports renaming files
		/// </summary>
        RenameFiles,
		/// <summary>
		/// Whether the platform supports renaming folders
		/// </summary>
        RenameFolders,
		// Support downloading files - converting a stream to base64
        DownloadFiles,
		/// <summary>
		/// Whether the platform supports soft deleting data from the platform - moving it to a recyclebin / trash
		/// </summary>
        SoftDelete,
		/// <summary>
		/// Whether the platform supports removing files/folders altogether - no recovery
		/// </summary>
        HardDelete,
		/// <summary>
		/// Whether the platform allows to enable or disable users (could be forced migration measures)
		/// </summary>
        UserMigration,
		/// <summary>
		/// Whether the platform allows to use user account info management, to provision/edit/save user data 
		/// (user licenses, email, names, etc)
		/// </summary>
        SupportUserAccountInfo,
		/// <summary>
		/// Whether the platform supports multispeed file/folder delete, allowing for smaller http requests.
		/// </summary> 
		MultiDeleteFileFolder
	}
}
