using System.Runtime.Serialization;

namespace Belvovan.CommonCore.DataContracts.REST.Dashboard
{
    /// <summary>
    /// How many sites were created by a given day back, as the dashboard's growth tile shows it.
    /// </summary>
    [DataContract]
    public class SiteCount
    {
        [DataMember]
        public int day { get; set; }

        [DataMember]
        public long sites { get; set; }
    }
}
