/*
 * Change record for a group, identified by an integer id.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPChangeGroup
    {
        int Id { get; }
    }
}
