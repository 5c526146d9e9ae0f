/*
 * Shared helper types: event args carrying a status string, a picker name that pairs unresolved
 * input with its resolved form, event args carrying a list of picker matches, and the audit event
 * type codes.
 */
using System;
using System.Collections.Generic;
using galsaRio.Logic;

namespace Belvovan.SPObjects
{
    public class StatusArgs : EventArgs
    { public string Status;
        public StatusArgs(string status)
        { Status = status; }
    }

    public class PickerName
    {
        /// <summary>
        /// Backing fields for the two properties; both can be changed again after construction.
        /// </summary>
        private string _unresolvedname, _resolvedname;
        public string UnresolvedName { get { return _unresolvedname; } set { _unresolvedname = value; } }
        public string ResolvedName { get { return _resolvedname; } set { _resolvedname = value; } }
        public PickerName(string unresolvedname, string resolvedname)
        {
            _unresolvedname = unresolvedname;
            _resolvedname = resolvedname;
        }
    }

    public class PickerListArgs : EventArgs
    {
        /// <summary>
        /// The constructor replaces this initial empty list with its argument, so passing null
        /// leaves MultipleMatches null.
        /// </summary>
        private List<PickerName> MultipleMatches = new List<PickerName>();
        public PickerListArgs(List<PickerName> multiplematches) { MultipleMatches = multiplematches; }
        /// <summary>
        /// Returns the same list instance, so a caller's changes to it show up in these args.
        /// </summary>
        public List<PickerName> GetMatches() { return MultipleMatches; }
    }

    /// <summary>
    /// Codes have gaps: 9 and 18 to 29 are unused, group and role events run 30 to 40, then 50 and
    /// 100. Casting an int outside these values still compiles and yields an unnamed enum value.
    /// </summary>
    public enum CPAuditEventType
    {
        CheckOut = 1,
        CheckIn = 2,
        View = 3,
        Delete = 4,
        Update = 5,
        ProfileChange = 6,
        ChildDelete = 7,
        SchemaChange = 8,
        Undelete = 10,
        Workflow = 11,
        Copy = 12,
        Move = 13,
        AuditMaskChange = 14,
        Search = 15,
        ChildMove = 16,
        FileFragmentWrite = 17,
        SecGroupCreate = 30,
        SecGroupDelete = 31,
        SecGroupMemberAdd = 32,
        SecGroupMemberDel = 33,
        SecRoleDefCreate = 34,
        SecRoleDefDelete = 35,
        SecRoleDefModify = 36,
        SecRoleDefBreakInherit = 37,
        SecRoleBindUpdate = 38,
        SecRoleBindInherit = 39,
        SecRoleBindBreakInherit = 40,
        EventsDeleted = 50,
        Custom = 100
    }
}
