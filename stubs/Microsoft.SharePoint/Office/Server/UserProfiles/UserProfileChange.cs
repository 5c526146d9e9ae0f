// Stand-in for Microsoft.Office.Server.UserProfiles.UserProfileChange: one recorded profile change.
using System;

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileChange
    {
        public DateTime EventTime { get; internal set; }
    }
}
