using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines an T : Interfaces.IBrabefenFilterAttribute interface
    /// </summary>
    public interface IBrabefenFilterAttribute
    {
        /// <summary>
        /// Gets the type of the filter attribute.
        /// </summary>
        Type FilterType { get; }
    }
}
