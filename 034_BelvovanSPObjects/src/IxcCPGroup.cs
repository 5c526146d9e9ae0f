/*
 * Site group treated as a principal: it has an integer ID, members, an owner, membership-editing
 * flags and a description. Members can be added by raw details or as an existing user and can be
 * removed, and Update follows changes to settings.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPGroup : IxcPrincipal
    {
        int ID { get; set; }
        /// <summary>
        /// Members are reachable both through GetUsers() and through the Users property.
        /// </summary>
        IxcCPUserCollection GetUsers();
        int UserCount();
        /// <summary>
        /// Owner is typed as IxcCPMember, which carries only an integer ID.
        /// </summary>
        IxcCPMember Owner { get; }
        string GetDisplayName(bool AddCount);
        bool CanCurrentUserEditMembership { get; }
        bool AllowMembersEditMembership { get; set; }
        bool OnlyAllowMembersViewMembership { get; set; }
        void RemoveUser(IxcCPUser iUser);
        /// <summary>
        /// This overload adds a member from a login, email, name and notes; the next one takes an
        /// existing IxcCPUser.
        /// </summary>
        void AddUser(string loginName, string email, string name, string notes);
        void AddUser(IxcCPUser iUser);
        void Update();
        string Description { get; set; }
        IxcCPUserCollection Users { get; }
    }
}
