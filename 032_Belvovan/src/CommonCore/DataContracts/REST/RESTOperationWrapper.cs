using galsaRio.Logic;

namespace Belvovan.CommonCore.DataContracts.REST
{
    /// <summary>
    /// Body of api/Scheduling/ProcessOperation: the arguments of IScheduling.ProcessOperation
    /// but the token.
    /// </summary>
    public class RESTOperationWrapper
    {
        public xcJobDataContract job { get; set; }
        public SPLevel level { get; set; }
        public string sOperationCode { get; set; }
        public string[] sAttributes { get; set; }
        public string[] sAxulliary { get; set; }
        public string guid { get; set; }
        public string type { get; set; }
        public string UMDataKey { get; set; }
    }
}
