namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Creates the REST client of a service contract for the service at a URL; the application
    /// sets the factory at start (WCFClient.RESTFactory).
    /// </summary>
    public interface IRESTClientFactory
    {
        T CreateInstance<T>(string URL) where T : class;
    }
}
