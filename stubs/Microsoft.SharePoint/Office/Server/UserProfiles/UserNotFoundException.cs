// Stand-in for Microsoft.Office.Server.UserProfiles.UserNotFoundException: thrown when no profile has the
// account name asked for.
using System;

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException(string message) : base(message) { }
    }
}
