// Stand-in for Microsoft.Office.Server.UserProfiles.UserProfileChangeToken: the point in time changes are
// read from.
using System;

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileChangeToken
    {
        public UserProfileChangeToken(DateTime startDate)
        {
            StartDate = startDate;
        }

        internal DateTime StartDate { get; private set; }
    }
}
