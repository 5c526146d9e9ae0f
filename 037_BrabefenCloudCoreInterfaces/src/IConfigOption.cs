/*
 * A named string setting with an integer priority, all settable.
 */
namespace Brabefen.Cloud.Core.Interfaces
{
    public interface IConfigOption
    {
        string Name { get; set; }

        string Value { get; set; }

        int Priority { get; set; }
    }
}
