/*
 * Fixed identity of the management portal app and per-service resource link templates.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>Contains constants for internal known services/apps used for management purposes</summary>
	public class TenantAdminAppCatalog
    {
        public const string AppId = "EE4774FF-9211-4BE9-844E-1990B98622FC";
        public const string AppName = "Brabefen Portal";
    }

    public class ResourceUrl
    {
        /// <summary>
        /// {0} is a composite format item, the single slot for the resource-specific part of the
        /// path.
        /// </summary>
        public const string Box = "https://app.box.com/files/0/f/{0}";
        public const string DropBox = "https://www.dropbox.com/home/{0}";
        public const string Google = "https://drive.google.com/{0}";
    }
}
