namespace Belvovan.CommonCore.DataContracts.REST
{
    /// <summary>
    /// Body of a REST call that passes one or two strings (api/... routes of the services).
    /// </summary>
    public class RESTStringWrapper
    {
        public string String1 { get; set; }
        public string String2 { get; set; }
    }
}
