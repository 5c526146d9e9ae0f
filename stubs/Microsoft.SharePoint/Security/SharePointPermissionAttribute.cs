// Stand-in for Microsoft.SharePoint.Security.SharePointPermissionAttribute: the declarative
// code-access permission receivers assert for the object model. Code-access security is not enforced
// by this runtime, so the permission it stands for grants everything.
using System;
using System.Security;
using System.Security.Permissions;

namespace Microsoft.SharePoint.Security
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public sealed class SharePointPermissionAttribute : CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(SecurityAction action) : base(action)
        {
        }

        public bool ObjectModel { get; set; }

        public override IPermission CreatePermission()
        {
            return new SecurityPermission(PermissionState.Unrestricted);
        }
    }
}
