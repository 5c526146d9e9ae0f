/*
 * Change token kept in its string form, which can be both read and written.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPChangeToken
    {
        string StringValue { get; set; }
    }
}
