/*
 * Role identifiers kept twice, as Guid values and as strings with the same digits; the string form
 * can be const, which attribute arguments and switch labels require and a Guid cannot provide.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>Contains key role keys referenced within the system</summary>
	public class SystemRoles
	{
        public static readonly Guid TenantAdmins = new Guid("1E52EDB5-4F0E-49C7-AE65-6D7BAF87628C");
        public static readonly Guid TenantUsers = new Guid("F5C1EF50-5763-439C-B92A-D543C1D6F4AB");
        public static readonly Guid Operators = new Guid("1BCBFB38-0DD4-4A13-A4EF-A2C10885BC58");
        public static readonly Guid Developers = new Guid("230BE28E-2E41-48F5-933F-C397F25F7922");
        public static readonly Guid LicenseAdmins = new Guid("46198C13-8F1C-44D5-AC3A-B9DCD71AF72B");
        public static readonly Guid SystemComponents = new Guid("D9ED51F2-29C7-4ADC-B634-F373DFEB727F");
    }

    /// <summary>Contains key role keys referenced within the system</summary>
    public class SystemRoleStrings
    {
        /// <summary>
        /// Each string must stay identical to the matching Guid in SystemRoles; Guid parsing
        /// ignores case, but a plain string comparison against a Guid's default lowercase text
        /// would not match these uppercase values.
        /// </summary>
        public const string TenantAdmins = "1E52EDB5-4F0E-49C7-AE65-6D7BAF87628C";
        public const string TenantUsers = "F5C1EF50-5763-439C-B92A-D543C1D6F4AB";
        public const string Operators = "1BCBFB38-0DD4-4A13-A4EF-A2C10885BC58";
        public const string Developers = "230BE28E-2E41-48F5-933F-C397F25F7922";
        public const string LicenseAdmins = "46198C13-8F1C-44D5-AC3A-B9DCD71AF72B";
        public const string SystemComponents = "D9ED51F2-29C7-4ADC-B634-F373DFEB727F";
    }
}
