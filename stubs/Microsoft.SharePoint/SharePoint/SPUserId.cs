// Stand-in for Microsoft.SharePoint.SPUserId: the identity of a claims user (the claim value and who
// issued it).
namespace Microsoft.SharePoint
{
    public class SPUserId
    {
        public SPUserId(string nameId, string nameIdIssuer)
        {
            NameId = nameId;
            NameIdIssuer = nameIdIssuer;
        }

        public string NameId { get; private set; }
        public string NameIdIssuer { get; private set; }
    }
}
