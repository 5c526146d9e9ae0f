/*
 * Converts objects of a given type to JSON text and back.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IJsonSerializer
    {
        T FromJson<T>(string json);
        string ToJson<T>(T o);
    }
}
