using System;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Sends e-mail and renders template bodies; a null IMailSettings falls back to the service
    /// configuration.
    /// </summary>
    public interface IEmailManager
    {
        /// <summary>
        /// Sends an email with the given arguments.  The mailSettings will be defaulted based on your service app configuration if null.
        /// </summary>
        /// <param name="toAddress"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="mailSettings"></param>
        [Obsolete("Deprecated, please use SendEmail(IEmail email, IMailSettings mailSettings = null) instead.")]
        void SendEmail(string toAddress, string subject, string body, string fromAddress = "", bool isHtml = false, List<string> attachments = null, IMailSettings mailSettings = null);

        /// <summary>
        /// Sends an email with the given arguments and template name.  The body of the email is derived form the template name argument, and the mailSettings will be defaulted based on your service app configuration if null.
        /// </summary>
        /// <param name="toAddress"></param>
        /// <param name="templateName"></param>
        /// <param name="fromAddress"></param>
        /// <param name="subjectPlaceholders"></param>
        /// <param name="contentPlaceholders"></param>
        /// <param name="language"></param>
        /// <param name="isHtml"></param>
        /// <param name="attachments"></param>
        /// <param name="mailSettings"></param>
        [Obsolete("Deprecated, please use SendEmail(IEmail email, IMailSettings mailSettings = null) instead.")]
        void SendEmail(string toAddress, string templateName, string fromAddress, Dictionary<string, string> subjectPlaceholders, Dictionary<string, string> contentPlaceholders, string language = "en", bool isHtml = false, List<string> attachments = null, IMailSettings mailSettings = null);

        /// <summary>
        /// Dispatches an email using an IServiceAppMailSettings instance.
        /// </summary>
        /// <param name="mailSettings"></param>
        void SendEmail(IEmail email, IMailSettings mailSettings = null);

        /// <summary>
        /// Renders the named template in the given language (default "en"), replacing placeholders
        /// with the values from contentPlaceholders.
        /// </summary>
        string GetBodyContent(string templateName, Dictionary<string, string> contentPlaceholders, string language = "en");
    }
}
