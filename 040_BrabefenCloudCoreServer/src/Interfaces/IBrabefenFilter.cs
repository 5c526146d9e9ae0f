using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Base class for all filters. Defines an T : Interfaces.IBrabefenFilter&lt;T&gt; interface
    /// </summary>
    /// <typeparam name="T">An inheritor of the IBrabefenFilterAttribute type. IBrabefenFilterAttribute defines an IBrabefenFilterAttribute interface.</typeparam>
    public interface IBrabefenFilter<T> where T : IBrabefenFilterAttribute
    {
        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        IEnumerable<T> Attributes { get; set; }
    }
}
