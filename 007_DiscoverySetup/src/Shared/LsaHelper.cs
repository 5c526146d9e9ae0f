// Setup forms' helper (007, 030): grants an account a user right (SeServiceLogonRight) through the
// Local Security Authority of this machine; throws when that fails.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace DiscoverySetup
{
    public class LsaHelper
    {
        /// <summary>
        /// Access bits for LsaOpenPolicy; SetRights combines them with | when it opens the policy.
        /// </summary>
        private const int POLICY_CREATE_ACCOUNT = 0x00000010;
        private const int POLICY_LOOKUP_NAMES = 0x00000800;

        /// <summary>
        /// Matches the native counted string. Length and MaximumLength count bytes, Length leaves
        /// out the terminating null, and Buffer points at UTF-16 text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        /// <summary>
        /// SetRights passes this to LsaOpenPolicy with every field still zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupAccountName(string systemName, string accountName, byte[] sid, ref int sidSize,
            StringBuilder domainName, ref int domainSize, out int use);

        /// <summary>
        /// The Lsa functions return an NTSTATUS that is 0 on success; Check turns any other value
        /// into a Win32 error code.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES attributes, int access, out IntPtr policy);

        [DllImport("advapi32.dll")]
        private static extern uint LsaAddAccountRights(IntPtr policy, byte[] sid, LSA_UNICODE_STRING[] rights, int count);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policy);

        /// <summary>
        /// The SID is looked up first, so an unknown account throws before any policy is opened.
        /// IntPtr.Zero opens the local machine's policy. The right's text is copied to unmanaged
        /// memory, and the finally frees it and closes the policy handle. If opening the policy
        /// throws, neither the buffer nor the handle exists yet.
        /// </summary>
        public void SetRights(string account, string right)
        {
            byte[] sid = LookupSid(account);

            LSA_OBJECT_ATTRIBUTES attributes = new LSA_OBJECT_ATTRIBUTES();
            IntPtr policy;
            Check(LsaOpenPolicy(IntPtr.Zero, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, out policy));
            IntPtr buffer = Marshal.StringToHGlobalUni(right);
            try
            {
                LSA_UNICODE_STRING[] rights = new LSA_UNICODE_STRING[1];
                rights[0].Buffer = buffer;
                // Example: "SeServiceLogonRight" has 19 chars, so Length is 38 bytes and
                // MaximumLength is 40, which counts the terminator.
                rights[0].Length = (ushort)(right.Length * UnicodeEncoding.CharSize);
                rights[0].MaximumLength = (ushort)((right.Length + 1) * UnicodeEncoding.CharSize);
                Check(LsaAddAccountRights(policy, sid, rights, 1));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                LsaClose(policy);
            }
        }

        private static byte[] LookupSid(string account)
        {
            // The SID buffer is a fixed 256 bytes and the domain buffer 256 characters; an account
            // that needs more fails the lookup and throws with the last Win32 error. A null system
            // name looks the account up on the local machine. The whole buffer is returned, and
            // the SID's real length is recorded inside it.
            byte[] sid = new byte[256];
            int sidSize = sid.Length;
            StringBuilder domain = new StringBuilder(256);
            int domainSize = domain.Capacity;
            int use;
            if (!LookupAccountName(null, account, sid, ref sidSize, domain, ref domainSize, out use))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return sid;
        }

        /// <summary>
        /// Any nonzero status throws, so a caller only goes on after a successful call.
        /// </summary>
        private static void Check(uint status)
        {
            if (status != 0)
                throw new Win32Exception(LsaNtStatusToWinError(status));
        }
    }
}
