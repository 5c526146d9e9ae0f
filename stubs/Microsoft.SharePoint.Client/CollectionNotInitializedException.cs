// Stands in for Microsoft.SharePoint.Client.CollectionNotInitializedException: a collection read before it was loaded.
using System;

namespace Microsoft.SharePoint.Client
{
    public class CollectionNotInitializedException : InvalidOperationException
    {
        public CollectionNotInitializedException()
            : base("The collection has not been initialized. It has not been requested or the request has not been executed. It may need to be explicitly requested.")
        {
        }
    }
}
