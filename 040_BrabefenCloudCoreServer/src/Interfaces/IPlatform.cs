using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Interfaces.Constants;
using Brabefen.Cloud.Core.Server.Models;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Server.Interfaces.IPlatform interface.
    /// </summary>
    public interface IPlatform : IExternalOAuthClient
    {
        /// <summary>
        /// Gets a value indicating whether this instance is thread safe.
        /// </summary>
        bool IsThreadSafe { get; }

        /// <summary>
        /// Gets the recommended parallel options.
        /// </summary>
        /// <value>The recommended parallel options.</value>
        System.Threading.Tasks.ParallelOptions RecommendedParallelOptions { get; }

        /// <summary>
        /// Creates a new platform session using the provided connection
        /// </summary>
        /// <param name="cn">The cn.</param>
        /// <returns>IPlatformSession.</returns>
        Task<IPlatformSession> CreateSessionAsync(ICloudConnection cn);

        /// <summary>
        /// Creates the impersonated session asynchronous.
        /// </summary>
        /// <param name="cn">The cn.</param>
        /// <param name="asUser">As user.</param>
        /// <returns>Task&lt;IPlatformSession&gt;.</returns>
        Task<IPlatformSession> CreateImpersonatedSessionAsync(ICloudConnection cn, string asUser);

        /// <summary>
        /// Gets the capabilities.
        /// </summary>
        IReadOnlyDictionary<PlatformCapabilities, bool> Capabilities { get; }
        /// <summary>
        /// Determines whether [has capability] [the specified capability].
        /// </summary>
        /// <param name="capability">The capability.</param>
        /// <returns><c>true</c> if [has capability] [the specified capability]; otherwise, <c>false</c>.</returns>
        bool HasCapability(PlatformCapabilities capability);

        /// <summary>
        /// Gets the user to impersonate.
        /// </summary>
        /// <param name="loc">The loc.</param>
        /// <returns>System.String.</returns>
        string GetUserToImpersonate(CloudUser loc);
        /// <summary>
        /// Identifies which platform this implementation serves.
        /// </summary>
        PlatformType PlatformType { get; }
    }
}
