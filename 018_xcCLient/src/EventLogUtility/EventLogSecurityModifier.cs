using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;
using Belvovan.CPCommon;
namespace EventLogUtility
{
    public class EventLogSecurityModifier
    {
        //Get/Set Security Descriptor via Registry Key

        const string EventLogRegPath = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Services\EventLog\";


        #region Constants with rights

        /// <summary>
        /// The custom rights are bit flags so they can be combined in one ACE mask, e.g. Read |
        /// Write = 3.
        /// </summary>
        const int CustomSD_READ_ACCESS = 1;

        const int CustomSD_WRITE_ACCESS = 2;

        const int CustomSD_CLEAR_ACCESS = 4;

        //All should be OR of all Above
        const int CustomSD_ALL_ACCESS = CustomSD_READ_ACCESS | CustomSD_WRITE_ACCESS | CustomSD_CLEAR_ACCESS;

        #endregion

        /// <summary>
        /// Enum values are the same bit masks, so a value is cast straight to int and used as the
        /// ACE access mask; All is 7 and grants read, write and clear in one entry.
        /// </summary>
        public enum AccessType
        {
            Read = CustomSD_READ_ACCESS,
            Write = CustomSD_WRITE_ACCESS,
            Clear = CustomSD_CLEAR_ACCESS,
            All = CustomSD_ALL_ACCESS
        }

        public static void AddUserToEventLogCustomSD(string eventLogName, string domainAccount, AccessType accessType)
        {
            string domainName;
            string accountName;
            // An account without a backslash comes back with an empty domain and is resolved by
            // name alone.
            SplitDomainAndUserName(domainAccount, out domainName, out accountName);

            NTAccount acct;

            if (string.IsNullOrEmpty(domainName))
                acct = new NTAccount(accountName); //local account
            else
                acct = new NTAccount(domainName, accountName);

            // Translate throws when the name cannot be mapped to a SID, so nothing is written to
            // the registry for an unknown account.
            SecurityIdentifier sid = (SecurityIdentifier)acct.Translate(typeof(SecurityIdentifier));

            AddUserToEventLogCustomSD(eventLogName, sid, (int)accessType);
        }

        public static void RemoveUserFromEventLogCustomSD(string eventLogName, string domainAccount)
        {
            string domainName;
            string accountName;
            SplitDomainAndUserName(domainAccount, out domainName, out accountName);

            SecurityIdentifier sid = (SecurityIdentifier)(new NTAccount(domainName, accountName).Translate(typeof(SecurityIdentifier)));

            RemoveUserFromEventLogCustomSD(eventLogName, sid);
        }

        static bool EventLogHasCustomSD(string logName)
        {
            // Registry.GetValue returns the given default null both when the log's key is missing
            // and when the CustomSD value is absent, so either case counts as having no custom
            // descriptor.
            return Registry.GetValue(EventLogRegPath + logName, "CustomSD", null) != null;
        }

        static void CreateEventLogCustomSD(string logName)
        {  
            // Builtin Administrators become owner, group and the single allowed trustee with all
            // three rights, giving later AddAccess calls a base descriptor to extend.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // Not a container and not a directory-object ACL, with an initial capacity of one
            // entry.
            DiscretionaryAcl dacl = new DiscretionaryAcl(false, false, 1);
            dacl.AddAccess(AccessControlType.Allow, sid, CustomSD_ALL_ACCESS, InheritanceFlags.None, PropagationFlags.None);
            CommonSecurityDescriptor secDesc = new CommonSecurityDescriptor(false, false, ControlFlags.DiscretionaryAclPresent, sid, sid, null, dacl);
            WriteEventLogCustomSD(logName, secDesc);
        }

        static CommonSecurityDescriptor GetSecDescForCurrentCustomSD(string logName)
        {
            // Returns null when no CustomSD exists; the add path creates one before reading, so it
            // never gets null here.
            string sddl = (string)Registry.GetValue(EventLogRegPath + logName, "CustomSD", null);
            if (sddl == null)
                return null;

            return new CommonSecurityDescriptor(false, false, sddl);

        }

        static void WriteEventLogCustomSD(string logName, CommonSecurityDescriptor sd)
        {
            // AccessControlSections.All serializes owner, group and DACL into the stored string,
            // so all three are rebuilt when it is read back.
            WriteEventLogCustomSD(logName, sd.GetSddlForm(AccessControlSections.All));
        }

        static void WriteEventLogCustomSD(string logName, string sddl)
        {
            // Registry.SetValue creates the log's key when it is missing and overwrites any
            // existing CustomSD string.
            Registry.SetValue(EventLogRegPath + logName, "CustomSD", sddl, RegistryValueKind.String);
        }

        /// <summary>
        /// Order matters: the descriptor must exist before it is read, since
        /// GetSecDescForCurrentCustomSD returns null otherwise.
        /// </summary>
        static void AddUserToEventLogCustomSD(string logName, SecurityIdentifier RemoteUserSid, int mask)
        {

            if (!EventLogHasCustomSD(logName))
                CreateEventLogCustomSD(logName);

            CommonSecurityDescriptor sd = GetSecDescForCurrentCustomSD(logName);
            // The new Allow entry lives only in the in-memory descriptor until the next line
            // writes the SDDL back.
            sd.DiscretionaryAcl.AddAccess(AccessControlType.Allow, RemoteUserSid, mask, InheritanceFlags.None, PropagationFlags.None);
            WriteEventLogCustomSD(logName, sd);

        }

        /// <summary>
        /// Removes Allow access for the SID using the mask of its first matching ACE; a log without
        /// CustomSD, or a SID with no entry, leaves the registry untouched.
        /// </summary>
        static void RemoveUserFromEventLogCustomSD(string logName, SecurityIdentifier RemoteUserSid)
        {

            bool foundUser = false;
            CommonAce ace = null;

            if (!EventLogHasCustomSD(logName))
                return;

            CommonSecurityDescriptor sd = GetSecDescForCurrentCustomSD(logName);
            AceEnumerator en = sd.DiscretionaryAcl.GetEnumerator();
            
            // The loop stops at the first match, so ace still holds that entry and its mask for
            // the removal below.
            while (en.MoveNext())
            {
                ace = en.Current as CommonAce;
                if (ace.SecurityIdentifier.Equals(RemoteUserSid))
                {
                    foundUser = true;
                    break;
                }

            }
            if (!foundUser)
                return;

            sd.DiscretionaryAcl.RemoveAccessSpecific(AccessControlType.Allow, RemoteUserSid, ace.AccessMask, InheritanceFlags.None, PropagationFlags.None);
            WriteEventLogCustomSD(logName, sd);
        }
        //HELPER FUNCTIONS

        static void SplitDomainAndUserName(string domainAccount, out string domainName, out string userName)
        {
            //ASSUMPTION: not composed of both a domain and a local account possibility
            if (domainAccount.Contains(@"\"))
            {
                string[] domainAccountInfo = domainAccount.Split('\\');
                domainName = domainAccountInfo[0];
                userName = domainAccountInfo[1];
            }
            else
            {
                domainName = string.Empty;
                userName = domainAccount;
            }
        }

        /// <summary>
        /// Deletes the CtlPoint log if present, then registers each listed source under logName; a
        /// source already registered under any log is skipped rather than moved.
        /// </summary>
        internal static void CreateSourceOrSubKeys(string logName)
        {
            List<string> sources = new List<string>() { "Navigation", 
                "NavigationTiming", "TraverseTiming", "TraverseDetails", 
                "DataTiming", "SPAccessSwitch", "xcPageSwitch", "SPActDirGroupUser", 
                "Scheduling", 
                "SPGroupManagementSwitch",
                "WCFTrace", 
                "Policy",
                "SiteActions", 
                "Silverlight", 
                "ListsProcessing", 
                "PermittedUsersSwitch", 
                "EventLog", 
                "GeneralTrace",
                //New Sources
                "Archive Audit Log", 
                "Comprehensive User Report", 
                "MetaDataSwitch", 
                "PowerShell", 
                "Set List Properties",
                "SocialActivityAnalysisSwitch", 
                "SensitiveDocumentActivitySwitch",
                "SPObjectProperties",
                "StatsList",
                "Database Recovery"
            };

            // The log is removed before any source is created, and this step runs outside the try,
            // so a failure here reaches the caller.
            if (EventLog.Exists("CtlPoint"))
                EventLog.Delete("CtlPoint");

            // One failing source ends the loop: later sources in the list are not created, and the
            // exception is only traced.
            try
            {
                foreach (string sourceName in sources)
                {
                    if (!EventLog.SourceExists(sourceName))
                        EventLog.CreateEventSource(sourceName, logName);
                }
            }
            catch (Exception ex)
            {
                //log error to CP Event/Web log
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, "Could not add source to registry for event logging- " + ex.ToString(), Belvovan.CPCommon.LoggingUtil.GeneralTraceSwitch);
            }
        }

    }
}
