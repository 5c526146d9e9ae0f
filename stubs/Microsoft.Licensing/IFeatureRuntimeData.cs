// Stand-in for the licensing vendor's SDK: a licensed feature as the runtime reports it.
namespace Microsoft.Licensing
{
    public interface IFeatureRuntimeData
    {
        string Name { get; }
    }
}
