// Stand-in for Microsoft.Office.Server.UserProfiles.ProfileBase: the base of the profiles the profile
// store resolves.
namespace Microsoft.Office.Server.UserProfiles
{
    public abstract class ProfileBase
    {
        public abstract string DisplayName { get; }
    }
}
