// Stand-in for Microsoft.Office.Server.UserProfiles.PropertyCollection: the profile properties the store
// defines (those the farm's users carry).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Server.UserProfiles
{
    public class PropertyCollection : IEnumerable
    {
        /// <summary>
        /// SharePoint's profile store defines many more properties than these. This stub always
        /// returns these three fixed ones, so GetPropertyByName gives null for any other name.
        /// </summary>
        internal static readonly PropertyCollection Default = new PropertyCollection(
            new Property("AccountName", "Account name"),
            new Property("PreferredName", "Name"),
            new Property("WorkEmail", "Work e-mail"));

        private readonly List<Property> properties;

        private PropertyCollection(params Property[] properties)
        {
            this.properties = properties.ToList();
        }

        public Property GetPropertyByName(string name)
        {
            return properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return properties.GetEnumerator();
        }
    }
}
