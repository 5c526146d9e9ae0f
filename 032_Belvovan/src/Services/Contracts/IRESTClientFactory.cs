namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Makes the REST proxy for a service contract (INavigationService, IScheduling, ...) at a
    /// service URL; WCFClient uses it when REST is enforced. RESTClientFactory implements it.
    /// </summary>
    public interface IRESTClientFactory
    {
        T CreateInstance<T>(string URL) where T : class;
    }
}
