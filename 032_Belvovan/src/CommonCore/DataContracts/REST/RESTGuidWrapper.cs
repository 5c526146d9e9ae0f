using System;

namespace Belvovan.CommonCore.DataContracts.REST
{
    /// <summary>
    /// Body of a REST call that passes a pair of GUIDs (site and web).
    /// </summary>
    public class RESTGuidWrapper
    {
        public Guid guid1 { get; set; }
        public Guid guid2 { get; set; }
    }
}
