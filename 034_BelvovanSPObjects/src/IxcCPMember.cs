/*
 * Minimal member reference carrying only an integer ID; IxcCPGroup.Owner returns this type.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPMember
    {
        int ID { get; } 
    }
}
