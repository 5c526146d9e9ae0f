namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>
	/// Tenant status strings are compared by exact value, so the casing must stay as written.
	/// </summary>
	public class TenantStatus
	{
        /// <summary>The status of a Tenant that is deprovisioned.</summary>
        public const string Deleted = "Deleted";
    }
}
