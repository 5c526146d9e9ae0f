/*
 * Names for mail, orchestration and suspension settings, plus the tokens and template names used
 * to build outgoing emails; all are plain string constants, so a value change must be mirrored
 * wherever settings or templates are stored.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
    public class MailSettings
    {
        /// <summary>
        /// Setting names for SMTP delivery; these are the keys, not the values, so SmtpPwd holds
        /// only the name under which the password is kept.
        /// </summary>
        public const string SmtpServer = "SmtpServer";
        public const string SmtpUsername = "SmtpUsername";
        public const string SmtpPwd = "SmtpPwd";
        public const string SmtpPort = "SmtpPort";
        public const string SmtpUseSsl = "SmtpUseSsl";
        public const string SmtpRequireAuthentication = "SmtpRequireAuthentication";
    }

    public class WellKnowOrchestrationSettings
    {
        public const string IdleLingerSeconds = "IdleLingerSeconds";
        public const string MaxHealthyCpu = "MaxHealthyCpu";
    }

    public class EmailTemplatePlaceholders
    {
        /// <summary>
        /// Each token wraps a name in double dollar signs so it stands apart from ordinary template
        /// text; TenantAdmin.FirstName keeps its dot inside the delimiters.
        /// </summary>
        public const string FirstName = "$$FirstName$$";
        public const string UserName = "$$UserName$$";
        public const string Email = "$$Email$$";
        public const string LastName = "$$LastName$$";
        public const string Phone = "$$Phone$$";
        public const string ResetPasswordURL = "$$ResetPasswordURL$$";
        public const string EnvironmentUrl = "$$EnvironmentUrl$$";
        public const string LicenseQuotaExceededMessage = "$$LicenseQuotaExceededMessage$$";
        public const string UserCountry = "$$UserCountry$$";
        public const string Company = "$$Company$$";
        public const string TenantAdminFirstName = "$$TenantAdmin.FirstName$$";
        public const string TenantCountry = "$$TenantCountry$$";

    }

    public class EmailTemplatePaths
    {
        public const string UserRegistration = "user-registration";
        public const string VerificationEmail = "verification-email";
        public const string LicenseQuotaExceeded = "license-quota-exceeded";
        public const string SignUpTenancyWelcomeEmail = "signup-tenancy-welcome-email";
        public const string NewUserJoinedTenancy = "new-user-joined-tenancy";
        public const string NewUserSignupFailed = "new-user-signup-failed";
        /// <summary>
        /// The value uses "disabled" while the member says Disable; code matches on the value.
        /// </summary>
        public const string DisableUserWarningEmail = "disabled-user-warning-email";
    }

    public class WellKnownSuspendJobTypes
    {
        public const string DailyLimitExceeded = "DailyLimitExceeded";
    }
}
