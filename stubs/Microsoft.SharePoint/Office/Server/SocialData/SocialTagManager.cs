// Stand-in for Microsoft.Office.Server.SocialData.SocialTagManager: the social tags of a service
// context. The farm keeps no social data, so a user has none.
using System;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.SocialData
{
    public class SocialTagManager
    {
        public SocialTagManager(SPServiceContext serviceContext)
        {
            if (serviceContext == null) throw new ArgumentNullException("serviceContext");
        }

        public SocialTag[] GetTags(UserProfile user)
        {
            return new SocialTag[0];
        }
    }
}
