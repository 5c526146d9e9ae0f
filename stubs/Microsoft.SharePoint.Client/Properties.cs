// Part of the client object model stand-in: the tenant administration stand-in builds on its proxies.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Online.SharePoint.Client.Tenant")]
