// Part of the client object model stand-in: names the farm object's property that a client property copies,
// where the two models name it differently.
using System;

namespace Microsoft.SharePoint.Client
{
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class ServerNameAttribute : Attribute
    {
        public ServerNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
