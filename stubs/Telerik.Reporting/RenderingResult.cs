// Stand-in for Telerik.Reporting.RenderingResult (Telerik Reporting): a rendered report document.
using System;

namespace Telerik.Reporting
{
    public class RenderingResult
    {
        internal RenderingResult(byte[] documentBytes, string mimeType, string extension, string documentName)
        {
            DocumentBytes = documentBytes;
            MimeType = mimeType;
            Extension = extension;
            DocumentName = documentName;
            // Always empty here, so HasErrors stays false. Telerik fills it with errors met while
            // processing.
            Errors = new Exception[0];
        }

        public byte[] DocumentBytes { get; private set; }
        public string MimeType { get; private set; }
        public string Extension { get; private set; }
        public string DocumentName { get; private set; }
        public Exception[] Errors { get; private set; }
        public bool HasErrors { get { return Errors.Length > 0; } }
    }
}
