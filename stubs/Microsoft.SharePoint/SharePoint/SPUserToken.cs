// Stand-in for Microsoft.SharePoint.SPUserToken: the identity of a user, to open a site as that user.
namespace Microsoft.SharePoint
{
    public class SPUserToken
    {
        internal SPUserToken(string loginName)
        {
            LoginName = loginName;
        }

        internal string LoginName { get; private set; }
    }
}
