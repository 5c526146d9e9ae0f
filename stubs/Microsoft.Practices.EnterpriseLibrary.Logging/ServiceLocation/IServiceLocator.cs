// Stands in for Microsoft.Practices.ServiceLocation.IServiceLocator: the container Enterprise Library resolves from.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    public interface IServiceLocator : IServiceProvider
    {
        TService GetInstance<TService>();
    }
}
