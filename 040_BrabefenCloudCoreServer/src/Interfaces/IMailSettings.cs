/*
 * SMTP settings (server, credentials, port, SSL and whether authentication is required) that
 * IEmailManager.SendEmail accepts.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IMailSettings
    {
        string SmtpServer { get; set; }
        string SmtpUsername { get; set; }
        string SmtpPwd { get; set; }
        int SmtpPort { get; set; }
        bool SmtpUseSsl { get; set; }
        bool SmtpRequireAuthentication { get; set; }
    }
}
