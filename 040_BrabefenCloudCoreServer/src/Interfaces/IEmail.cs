/*
 * Disposable email message whose recipient and attachment lists are exposed read-only and changed
 * through the Add and Remove methods, each reporting success as a bool, while sender, subject,
 * body and HTML flag are settable.
 */
using System;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IEmail: IDisposable
    {
        IReadOnlyList<string> To { get; }
        string From { get; set; }
        string Subject { get; set; }
        string Body { get; set; }

        bool IsBodyHtml { get; set; }

        IReadOnlyList<IEmailAttachment> Attachments { get; }

        IEmail ComposeEmail();
        bool AddToAddress(string toAddress);
        bool RemoveToAddress(string toAddress);
        bool AddAttachment(IEmailAttachment attachment);
        bool RemoveAttachment(IEmailAttachment attachment);
    }
}
