using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Interfaces.Constants;
using Brabefen.Cloud.Core.Server.Models;
using PlatformType = Brabefen.Cloud.Core.Interfaces.Constants.PlatformType;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Server.Interfaces.IPlatformSession interface.
    /// </summary>
    public interface IPlatformSession
    {
        /// <summary>
        /// Opens the session using the provided connection. Opening a session is dependent on the platform implementation.
        /// </summary>
        /// <param name="cn">a Brabefen.Cloud.Core.Server.Models.CloudConnection</param>
        /// <returns>true if ths session was succesfully opened, otherwise false</returns>
        Task<bool> OpenAsync(ICloudConnection cn);
        /// <summary>
        /// Opens the impersonated asynchronous.
        /// </summary>
        /// <param name="cn">a Brabefen.Cloud.Core.Server.Models.CloudConnection</param>
        /// <param name="asUser">As user.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        Task<bool> OpenImpersonatedAsync(ICloudConnection cn, string asUser);
        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();
        /// <summary>
        /// Requests a resource from the platform by it's id. Resources include directories, folders, users, roles, etc. and are dependent on the specific platform implementation.
        /// </summary>
        /// <param name="id">The ID of the resource (unique to it's type). Usually, but not always a guid.</param>
        /// <param name="resourceType">Type of the platform resource which should be one of the values of the Brabefen.Cloud.Core.Interfaces.PlatformResourceType enum.</param>
        /// <returns>Brabefen.Cloud.Core.Interfaces.ILocation if the resource was successfully retreived, otherwise null.</returns>
        Task<ILocation> RequestResourceAsync(string id, PlatformResourceType resourceType);

        /// <summary>
        /// Creates the resource asynchronous.
        /// </summary>
        /// <param name="toCreate">To create.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>Task&lt;ILocation&gt;.</returns>
        Task<ILocation> CreateResourceAsync(ILocation toCreate, ILocation parent);
        /// <summary>
        /// Deletes the resource asynchronous.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        Task<bool> DeleteResourceAsync(ILocation entry);

        /// <summary>
        /// Deletes a batch of resources and returns a list of locations as the result.
        /// </summary>
        Task<List<ILocation>> DeleteResourceAsync(List<ILocation> entries);
        /// <summary>
        /// Deletes the resource asynchronous.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="deletionType">Type of the deletion.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        Task<bool> DeleteResourceAsync(ILocation entry, PlatformResourceDeletionType deletionType);
        /// <summary>
        /// Updates the resource asynchronous.
        /// </summary>
        /// <param name="toRename">To rename.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>Task&lt;ILocation&gt;.</returns>
        Task<ILocation> UpdateResourceAsync(ILocation toRename, ILocation parent);
        /// <summary>
        /// Copies the resource asynchronous.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="newParent">The new parent.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        Task<bool> CopyResourceAsync(ILocation resource, ILocation newParent);

        /// <summary>
        /// Downloads the resource content asynchronous.
        /// </summary>
        /// <param name="fileSystemEntry">The file system entry.</param>
        /// <param name="targetDataStream">The target data stream.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <param name="progressContext">The progress context.</param>
        /// <returns>Task.</returns>
        Task DownloadResourceContentAsync(CloudFile fileSystemEntry, Stream targetDataStream, FileOperationProgressChanged progressCallback, object progressContext);

        /// <summary>
        /// Uploads the resource content.
        /// </summary>
        /// <param name="fileSystemEntry">The file system entry.</param>
        /// <param name="targetDataStream">The target data stream.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <param name="progressContext">The progress context.</param>
        /// <returns>Brabefen.Cloud.Core.Interfaces.ILocation.</returns>
        /// <remarks>Deprecated.  Please use asynchronous version.</remarks>
        [Obsolete("This call will block.  Therefore it is not a good idea to call from routine that is already async.  Try UploadResourceContentAsync instead.", false)]
        ILocation UploadResourceContent(CloudFile fileSystemEntry, Stream targetDataStream, FileOperationProgressChanged progressCallback, object progressContext);

        /// <summary>
        /// Uploads the resource content asynchronous.
        /// </summary>
        /// <param name="fileSystemEntry">The file system entry.</param>
        /// <param name="targetDataStream">The target data stream.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <param name="progressContext">The progress context.</param>
        /// <returns>Brabefen.Cloud.Core.Interfaces.ILocation.</returns>
        Task<ILocation> UploadResourceContentAsync(CloudFile fileSystemEntry, Stream targetDataStream, FileOperationProgressChanged progressCallback, object progressContext);

        /// <summary>
        /// limit of -1 means no limit; a null container enumerates from the root.
        /// </summary>
        Task<IList<ILocation>> EnumerateResourceAsync(ILocation container = null, int limit = -1);

        /// <summary>
        /// limit of -1 means no limit; by default only active users are returned.
        /// </summary>
        Task<IList<ILocation>> EnumerateUsersAsync(int limit = -1, bool fetchActiveOnly = true);

        /// <summary>
        /// Pages through resources; pass the previous page's token to continue, starting with the
        /// empty default.
        /// </summary>
        Task<IContinuableList<ILocation>> EnumerateResourceWithContinuationAsync(ILocation container = null, int pageSize = -1, string continuationToken = "");
        /// <summary>
        /// Searches the resource asynchronous.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <param name="container">The container.</param>
        /// <param name="limit">The limit.</param>
        /// <returns>Task&lt;IList&lt;ILocation&gt;&gt;.</returns>
        Task<IList<ILocation>> SearchResourceAsync(string searchText, ILocation container = null, int limit = -1);

        /// <summary>
        /// Searches the resource asynchronous.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="container">The container.</param>
        /// <param name="limit">The limit.</param>
        /// <returns>Task&lt;IList&lt;ILocation&gt;&gt;.</returns>
        Task<IList<ILocation>> SearchResourceAsync(IQueryOptions query, ILocation container = null, int limit = -1);
        /// <summary>
        /// Gets the type of the platform.
        /// </summary>
        /// <value>The type of the platform.</value>
        PlatformType PlatformType { get; }

        /// <summary>
        /// Gets quota information for a container by unique id. 
        /// </summary>
        /// <param name="id">a unique id</param>
        /// <returns>a Brabefen.Cloud.Core.Interfaces.ILocation with a quota entry</returns>
        Task<ILocation> RequestQuotaInfoAsync(string id);

        /// <summary>
        /// Raised when the platform rejects uploaded content.
        /// </summary>
        event ContentRejectionHandler OnContentRejected;
    }
}
