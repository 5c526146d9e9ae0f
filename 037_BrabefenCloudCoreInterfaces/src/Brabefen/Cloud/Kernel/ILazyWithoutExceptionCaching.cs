// ReSharper disable CheckNamespace
namespace Brabefen.Cloud.Kernel
{
    /// <summary>
    /// Exposes only Value, so the type itself never reveals how failures are cached.
    /// </summary>
    public interface ILazyWithoutExceptionCaching<T>
    {
        T Value { get; }
    }
}
