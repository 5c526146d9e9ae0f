// Stand-in for Microsoft.SharePoint.SPDuplicateValuesFoundException: a value that must be unique was
// given more than once.
using System;

namespace Microsoft.SharePoint
{
    public class SPDuplicateValuesFoundException : SPException
    {
        public SPDuplicateValuesFoundException(string message) : base(message)
        {
        }

        public SPDuplicateValuesFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
