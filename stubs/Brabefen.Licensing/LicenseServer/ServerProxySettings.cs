// Stand-in for the licence vendor's SDK: where the client keeps the proxy settings for reaching the licence server.
using Brabefen.Licensing.Storage;

namespace Brabefen.Licensing.LicenseServer
{
    public class ServerProxySettings
    {
        public ServerProxySettings(IDataStorage storage)
        {
            Storage = storage;
        }

        internal IDataStorage Storage { get; private set; }
    }
}
