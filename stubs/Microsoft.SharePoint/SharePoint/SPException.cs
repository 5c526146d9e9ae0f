// Stand-in for Microsoft.SharePoint.SPException: an error raised by the object model.
using System;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException()
        {
        }

        public SPException(string message) : base(message)
        {
        }

        public SPException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>The error number; 0 unless the farm gave one.</summary>
        public int ErrorCode { get { return HResult; } }
    }
}
