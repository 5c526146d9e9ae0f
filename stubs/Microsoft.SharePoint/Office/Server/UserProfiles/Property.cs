// Stand-in for Microsoft.Office.Server.UserProfiles.Property: a profile property definition.
namespace Microsoft.Office.Server.UserProfiles
{
    public class Property
    {
        internal Property(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Type { get { return "string"; } }
        public Privacy DefaultPrivacy { get { return Privacy.Public; } }
        public string URI { get { return "urn:schemas-microsoft-com:sharepoint:portal:profile:" + Name; } }

        // No property of the store has a choice list.
        public ChoiceList ChoiceList { get { return null; } }
    }
}
