// Stand-in for Microsoft.Office.Server.UserProfiles.UserProfileChangeQuery: which profile changes to read.
namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileChangeQuery
    {
        public UserProfileChangeQuery(bool allChangeTypes, bool allObjectTypes)
        {
        }

        public UserProfileChangeToken ChangeTokenStart { get; set; }
        public bool SingleValueProperty { get; set; }
    }
}
