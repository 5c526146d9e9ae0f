// Stand-in for Microsoft.Office.Server.UserProfiles.UserProfileSingleValueChange: a change of a
// single-valued profile property.
namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileSingleValueChange : UserProfileChange
    {
        public Property ProfileProperty { get; internal set; }
        public object NewValue { get; internal set; }
    }
}
