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
    }
}
