// Stands in for Microsoft.SharePoint.Client.PropertyOrFieldNotInitializedException: a property read before it was loaded.
using System;

namespace Microsoft.SharePoint.Client
{
    public class PropertyOrFieldNotInitializedException : InvalidOperationException
    {
        public PropertyOrFieldNotInitializedException(string name)
            : base("The property or field '" + name + "' has not been initialized. It has not been requested or the request has not been executed. It may need to be explicitly requested.")
        {
        }
    }
}
