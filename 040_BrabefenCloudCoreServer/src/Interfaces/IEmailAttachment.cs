/*
 * Disposable email attachment holding its content stream, file name and content type.
 */
using System;
using System.IO;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IEmailAttachment : IDisposable
    {
        Stream Stream { get; set; }
        string FileName { get; set; }
        string ContentType { get; set; }
    }
}
