// Stands in for Microsoft.SharePoint.Client.BasePermissions of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class BasePermissions
    {
        private ulong mask;
        internal static BasePermissions FromMask(ulong mask) { return new BasePermissions { mask = mask }; }
        internal ulong Mask { get { return mask; } }
        internal bool Includes(BasePermissions other) { return (mask & other.mask) == other.mask; }
        private static ulong Bit(PermissionKind perm) { return perm == PermissionKind.FullMask ? ulong.MaxValue : perm == PermissionKind.EmptyMask ? 0UL : 1UL << ((int)perm - 1); }
        public void Set(PermissionKind perm) { mask |= Bit(perm); }
        public void Clear(PermissionKind perm) { mask &= ~Bit(perm); }
        public void ClearAll() { mask = 0; }
        public bool Has(PermissionKind perm) { return perm == PermissionKind.EmptyMask || (mask & Bit(perm)) == Bit(perm); }
        public bool HasPermissions(uint high, uint low) { ulong other = ((ulong)high << 32) | low; return (mask & other) == other; }
        public uint High { get { return (uint)(mask >> 32); } }
        public uint Low { get { return (uint)mask; } }
    }
}
