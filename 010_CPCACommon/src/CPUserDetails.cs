/*
 * Holds one user or group entry as plain data: the constructor copies its five arguments straight
 * into the matching settable properties with no checks, so null or empty names pass through
 * unchanged.
 */
namespace CPCACommon
{
    public class CPUserDetails
    {
        public CPUserDetails(int id, string loginname , string displayname, bool isdomaingroup , bool issiteadmin)
        {
            Id = id;
            LoginName = loginname;
            DisplayName = displayname;
            IsDomainGroup = isdomaingroup;
            IsSiteAdmin = issiteadmin;
        }
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string DisplayName { get; set; }
        public bool IsDomainGroup { get; set; }
        public bool IsSiteAdmin { get; set; }
    }
}
