// Stand-in for Microsoft.Office.Server.UserProfiles.UserProfile: the profile of one farm user; its
// property values come from the user (account name, preferred name, work e-mail).
using System;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfile : ProfileBase
    {
        private readonly SPUser user;

        internal UserProfile(SPUser user)
        {
            this.user = user;
        }

        internal string AccountName { get { return user.LoginName; } }
        internal string Email { get { return user.Email; } }

        public override string DisplayName { get { return user.Name; } }

        // The farm holds no personal (My) sites.
        public SPSite PersonalSite { get { return null; } }

        public UserProfileValueCollection this[string propertyName]
        {
            get
            {
                Property p = PropertyCollection.Default.GetPropertyByName(propertyName);
                if (p == null) return null;
                return new UserProfileValueCollection(ValueOf(p.Name));
            }
        }

        public ProfileValueCollectionBase GetProfileValueCollection(string propertyName)
        {
            if (PropertyCollection.Default.GetPropertyByName(propertyName) == null)
                throw new ArgumentException("Property " + propertyName + " does not exist.");
            return this[propertyName];
        }

        // The farm records no profile changes.
        public UserProfileChange[] GetChanges(UserProfileChangeQuery query)
        {
            return new UserProfileChange[0];
        }

        private object ValueOf(string name)
        {
            switch (name)
            {
                case "AccountName": return user.LoginName;
                case "PreferredName": return user.Name;
                case "WorkEmail": return string.IsNullOrEmpty(user.Email) ? null : user.Email;
                default: return null;
            }
        }

        /// <summary>The page that shows the person, on the root web of the user's site collection (there are no My Sites).</summary>
        public Uri PublicUrl
        {
            get { return new Uri(user.ParentWeb.Url.TrimEnd('/') + "/_layouts/15/userdisp.aspx?ID=" + user.ID); }
        }
    }
}
