// Part of the Enterprise Library Common stand-in (no public counterpart): a configuration section that
// can build the objects of its block for the container.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    internal interface IContainerSection
    {
        /// <summary>The object of the given type built from this section, or null.</summary>
        object Create(Type serviceType);
    }
}
