/*
 * Change record for a content type, whose id is exposed as an untyped object.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPChangeContentType
    {
        object ContentTypeId { get; }
    }
}
