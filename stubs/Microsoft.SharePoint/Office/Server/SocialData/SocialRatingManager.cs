// Stand-in for Microsoft.Office.Server.SocialData.SocialRatingManager: the social ratings of a service
// context. The farm keeps no social data, so a user has none.
using System;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.SocialData
{
    public class SocialRatingManager
    {
        public SocialRatingManager(SPServiceContext serviceContext)
        {
            if (serviceContext == null) throw new ArgumentNullException("serviceContext");
        }

        public SocialRating[] GetRatings(UserProfile user)
        {
            return new SocialRating[0];
        }
    }
}
