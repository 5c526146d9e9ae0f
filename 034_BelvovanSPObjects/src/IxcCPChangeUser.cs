/*
 * Change record for a user, identified by an integer id.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPChangeUser
    {
        int Id { get; }
    }
}
