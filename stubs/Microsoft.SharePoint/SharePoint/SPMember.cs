// Stand-in for Microsoft.SharePoint.SPMember: the base of users and groups.
namespace Microsoft.SharePoint
{
    public abstract class SPMember
    {
        internal SPMember(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }
}
