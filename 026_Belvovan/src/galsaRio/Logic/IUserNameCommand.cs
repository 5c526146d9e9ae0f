/*
 * Declares the single Clean operation that turns a stored user name into cleaned text.
 */
namespace galsaRio.Logic
{
    public interface IUserNameCommand
    {
        string Clean();
    }
}
