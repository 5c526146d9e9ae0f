// Stand-in for the licence vendor's SDK: a store of named string values the SDK keeps a licence or its
// proxy settings in (a file, a string, or a store of the product's own such as a farm property).
namespace Brabefen.Licensing.Storage
{
    public interface IDataStorage
    {
        bool Exists { get; }
        bool Changed { get; }
        void Load();
        string GetValue();
        string GetValue(string name);
        void SetValue(string name, string value);
        void Save();
    }
}
