// Stand-in for Microsoft.Office.Server.UserProfiles.UserProfileValueCollection: the values of one property
// of a user profile.
namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileValueCollection : ProfileValueCollectionBase
    {
        internal UserProfileValueCollection(object value) : base(value) { }
    }
}
