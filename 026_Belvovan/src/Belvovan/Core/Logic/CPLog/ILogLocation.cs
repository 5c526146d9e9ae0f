/*
 * Exposes one method that returns a log location as a string.
 */
namespace Belvovan.Core.Logic.CPLog
{
    public interface ILogLocation
    {
        string GetLogLocation();
    }
}
