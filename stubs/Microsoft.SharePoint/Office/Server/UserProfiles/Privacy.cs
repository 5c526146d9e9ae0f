// Stand-in for Microsoft.Office.Server.UserProfiles.Privacy: who may see a profile property value.
namespace Microsoft.Office.Server.UserProfiles
{
    public enum Privacy
    {
        Public = 1,
        Contacts = 2,
        Organization = 4,
        Manager = 8,
        Private = 16,
        NotSet = 0x20000000
    }
}
