namespace Belvovan.CommonCore.DataContracts.REST
{
    /// <summary>
    /// Body of api/Navigation/ChildPageParameters: the cache key under which a child page's parameters are kept.
    /// </summary>
    public class RESTChildPageParametersContract
    {
        public string CacheID { get; set; }
    }
}
