// Stand-in for Microsoft.Practices.ServiceLocation.IServiceLocator: hands out the service objects a
// container holds.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    public interface IServiceLocator
    {
        object GetInstance(Type serviceType);
        TService GetInstance<TService>();
    }
}
