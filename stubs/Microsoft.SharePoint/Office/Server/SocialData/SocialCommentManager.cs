// Stand-in for Microsoft.Office.Server.SocialData.SocialCommentManager: the social comments of a service
// context. The farm keeps no social data, so a user has none.
using System;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.SocialData
{
    public class SocialCommentManager
    {
        public SocialCommentManager(SPServiceContext serviceContext)
        {
            if (serviceContext == null) throw new ArgumentNullException("serviceContext");
        }

        public SocialComment[] GetComments(UserProfile user)
        {
            return new SocialComment[0];
        }
    }
}
