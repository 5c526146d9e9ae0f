using System;
using System.Collections.Generic;
using Belvovan.CPCommon;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;


namespace Belvovan.Core.Logic.CPLog
{
    /// <summary>
    /// Utility class for modifying eventlog access control.
    /// </summary>
    public class EventLogSecurityModifier
    {
        /// <summary>
        /// Full registry path including the hive, so the static Registry.GetValue and SetValue
        /// helpers can be used without opening keys; the log name is appended directly, so it must
        /// not start with a backslash.
        /// </summary>
        const string EventLogRegPath = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Services\EventLog\";

        /// <summary>
        /// Bits of the event log access mask used in the CustomSD entries; All is 0x7, which is
        /// Read | Write | Clear (1 + 2 + 4).
        /// </summary>
        const int CustomSD_READ_ACCESS = 0x1;
        const int CustomSD_WRITE_ACCESS = 0x2;
        const int CustomSD_CLEAR_ACCESS = 0x4;
        const int CustomSD_ALL_ACCESS = 0x7;

        /// <summary>
        /// The enum values equal the mask bits, so casting to int yields the ACE mask directly; for
        /// example, Read | Clear gives 0x5.
        /// </summary>
        public enum AccessType
        {
            Read = CustomSD_READ_ACCESS,
            Write = CustomSD_WRITE_ACCESS,
            Clear = CustomSD_CLEAR_ACCESS,
            All = CustomSD_ALL_ACCESS
        }

        /// <summary>
        /// Adds the specified Domain account with specified access to Event Log.
        /// </summary>
        /// <param name="eventLogName">Event Log name</param>
        /// <param name="domainAccount">domain account</param>
        /// <param name="accessType">Access Type</param>
        public static void AddUserToEventLogCustomSD(string eventLogName, string domainAccount, AccessType accessType)
        {
            string domainName;
            string userName;

            // An account without a backslash gets an empty domain, which selects the
            // single-argument NTAccount below so that name resolution searches without a fixed
            // domain.
            SplitDomainAndUserName(domainAccount, out domainName, out userName);

            NTAccount ntAccount;

            if (string.IsNullOrEmpty(domainName))
            {
                ntAccount = new NTAccount(userName);
            }
            else
            {
                ntAccount = new NTAccount(domainName, userName);
            }

            try
            {
                // Translate resolves the account name to a SID and throws
                // IdentityNotMappedException if the name cannot be resolved.
                var sid = (SecurityIdentifier)ntAccount.Translate(
                    typeof(SecurityIdentifier));

                // The mask is passed as an int so the private overload can add the access entry
                // without knowing the enum.
                AddUserToEventLogCustomSD(eventLogName, sid, (int)accessType);
            }
            catch (IdentityNotMappedException inme)
            {
                //No need to debug this exception as this will be logged in the database some time later.
                var message = string.Format(
                    "License Manager was not able to look up for SID of the user '{0}\\{1}' ",
                    domainName, userName);

                // The trace records the message, the stack trace and each identity that could not
                // be mapped before the error is rethrown.
                LoggingUtil.WriteTrace(
                    TraceLevel.Error,
                    message + "\n" + inme.StackTrace, LoggingUtil.GeneralTraceSwitch);

                LoggingUtil.WriteTrace(
                    TraceLevel.Error,
                    "UnmappedIdentityReference are:",
                    LoggingUtil.GeneralTraceSwitch);

                foreach (IdentityReference ir in inme.UnmappedIdentities)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, ir.ToString(),
                                           LoggingUtil.GeneralTraceSwitch);
                }

                // The rethrown plain Exception carries only the message; the original exception
                // type and stack stay in the trace only.
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Remove the User from EventLog. The user can be an user account or group account.
        /// </summary>
        /// <param name="eventLogName">Name of the EventLog</param>
        /// <param name="domainAccount">domain account</param>
        public static void RemoveUserFromEventLogCustomSD(string eventLogName, string domainAccount)
        {
            string domainName;
            string userName;
            SplitDomainAndUserName(domainAccount, out domainName, out userName);
            // Unlike the add path, the two-argument constructor is always used here, and any
            // failure from Translate reaches the caller unhandled.
            var ntAccount = new NTAccount(domainName, userName);
            var sid = (SecurityIdentifier)ntAccount.Translate(typeof(SecurityIdentifier));
            RemoveUserFromEventLogCustomSD(eventLogName, sid);
        }

        static bool EventLogHasCustomSD(string logName)
        {
            // With null as the default, a missing key and a missing value both come back as null,
            // so both count as "no custom descriptor".
            if (Registry.GetValue(EventLogRegPath + logName,
                                  "CustomSD", null) != null)
                return true;
            return false;
        }

        static void CreateEventLogCustomSD(string logName)
        {
            // Builtin Administrators is used both as the sole allowed account and as owner and
            // group of the new descriptor.
            var securityIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // The ACL is not for a container or a directory object, and starts with room for the
            // single Administrators entry.
            var discretionaryAcl = new DiscretionaryAcl(false, false, 1);

            // All admins can do anything.
            discretionaryAcl.AddAccess(AccessControlType.Allow, securityIdentifier, CustomSD_ALL_ACCESS, InheritanceFlags.None,
                                       PropagationFlags.None);

            // Create default discretionary ACL for new eventlog registry key
            // BuiltIn\Administrators: Allow (dere) - Read, Write, Clear
            var commonSecurityDescriptor = new CommonSecurityDescriptor(false, false,
                                                                    ControlFlags.DiscretionaryAclPresent,
                                                                    securityIdentifier, securityIdentifier, null,
                                                                    discretionaryAcl);
            // Written straight to the registry, so the add path can then reload it through the
            // same read code as an existing value.
            WriteEventLogCustomSD(logName, commonSecurityDescriptor);
        }

        static CommonSecurityDescriptor GetSecDescForCurrentCustomSD(string logName)
        {
            string sddlForm;
            sddlForm = (string)Registry.GetValue(EventLogRegPath + logName,
                                                    "CustomSD", null);
            if (sddlForm == null)
                return null;

            // The two false arguments mark the descriptor as not a container and not a directory
            // object, matching how it was created.
            return new CommonSecurityDescriptor(false, false, sddlForm);
        }

        static void WriteEventLogCustomSD(string logName, CommonSecurityDescriptor sd)
        {
            // All sections are serialized, so owner, group and ACL survive each read-change-write
            // cycle.
            WriteEventLogCustomSD(logName, sd.GetSddlForm(AccessControlSections.All));
        }

        static void WriteEventLogCustomSD(string logName, string sddl)
        {
            // SetValue creates the log key if it does not exist and stores the SDDL as a plain
            // string value.
            Registry.SetValue(EventLogRegPath + logName,
                                            "CustomSD", sddl, RegistryValueKind.String);
        }

        static void AddUserToEventLogCustomSD(string logName, SecurityIdentifier RemoteUserSid, int mask)
        {
            // The value must exist before the read below, because GetSecDescForCurrentCustomSD
            // returns null when it is missing.
            if (!EventLogHasCustomSD(logName))
            {
                CreateEventLogCustomSD(logName);
            }

            CommonSecurityDescriptor eventLogSd = GetSecDescForCurrentCustomSD(logName);
            // AddAccess with the same SID, type and flags may merge the new mask into an existing
            // allow entry instead of adding a second entry.
            eventLogSd.DiscretionaryAcl.AddAccess(AccessControlType.Allow, RemoteUserSid, mask,
                                        InheritanceFlags.None, PropagationFlags.None);
            // Update new registry value for eventlog CustomSD
            WriteEventLogCustomSD(logName, eventLogSd);
        }

        static void RemoveUserFromEventLogCustomSD(string logName, SecurityIdentifier RemoteUserSid)
        {
            // userACE keeps the entry found by the loop so its exact mask can be used for removal.
            bool RemoveUserFound = false;
            CommonAce userACE = null;

            if (!EventLogHasCustomSD(logName))
            {
                return;
            }

            CommonSecurityDescriptor eventLogSd = GetSecDescForCurrentCustomSD(logName);

            var ANEnum = eventLogSd.DiscretionaryAcl.GetEnumerator();
            // The scan stops at the first entry whose SID matches, whatever its type or mask.
            while (ANEnum.MoveNext())
            {
                userACE = ANEnum.Current as CommonAce;

                if (userACE.SecurityIdentifier.Equals(RemoteUserSid))
                {
                    RemoveUserFound = true;
                    break;
                }
            }

            // With no matching entry nothing is written, so the registry value is left unchanged.
            if (RemoveUserFound == false)
            {
                return;
            }

            // RemoveAccessSpecific only removes an allow entry whose mask and flags match exactly,
            // so the mask comes from the entry that was found.
            eventLogSd.DiscretionaryAcl.RemoveAccessSpecific(AccessControlType.Allow, RemoteUserSid, userACE.AccessMask,
                                                InheritanceFlags.None, PropagationFlags.None);

            // Update new registry value
            WriteEventLogCustomSD(logName, eventLogSd);
        }

        static void SplitDomainAndUserName(string domainAccount, out string domainName, out string userName)
        {
            if (domainAccount.Contains("\\"))
            {
                string[] strParts = domainAccount.Split('\\');
                domainName = strParts[0];
                userName = strParts[1];
            }
            else
            {
                // Signals to AddUserToEventLogCustomSD that no domain was given.
                domainName = string.Empty;
                userName = domainAccount;
            }
        }

        /// <summary>
        /// Create a new source and subkeys in corresponding panel. 
        /// Note that deletion of Panel does not delete the sourced keys, hence we need to explicitly call a method
        /// if the keys are not existing.
        /// </summary>
        /// <param name="logName">Panel name for Registry key.</param>
        public static void CreateSourceOrSubKeys(string logName)
        {
            // Source names that are registered under the given log when they are not already
            // registered anywhere.
            var arrSources = new List<string>
                        {
                            "Navigation",
                            "NavigationTiming",
                            "TraverseTiming",
                            "TraverseDetails",
                            "DataTiming",
                            "SPAccessSwitch",
                            "xcPageSwitch",
                            "SPActDirGroupUser",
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
                            "Archive Audit Log",
                            "Comprehensive User Report",
                            "MetaDataSwitch",
                            "PowerShell",
                            "Set List Properties",
                            "SocialActivityAnalysisSwitch",
                            "SensitiveDocumentActivitySwitch",
                            "LicenseSwitch",
                            "SPObjectProperties",
                            "StatsList",
                            "Database Recovery"
                        };

            // Deletion of eventlog does not delete the keys, hence delete the source of eventlog panel.
            if (EventLog.Exists("CtlPoint"))
                EventLog.Delete("CtlPoint");
            // A failure stops the loop, so sources after the failing one are not created; the
            // error is only traced and is not rethrown.
            try
            {
                foreach (string source in arrSources)
                {
                    // SourceExists checks every log, so a source already registered under another
                    // log is skipped rather than moved.
                    if (!EventLog.SourceExists(source))
                        EventLog.CreateEventSource(source, logName);
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(
                    TraceLevel.Error,
                    "Could not add source to registry for event logging- " + e,
                    LoggingUtil.GeneralTraceSwitch);
            }
        }
    }
}
