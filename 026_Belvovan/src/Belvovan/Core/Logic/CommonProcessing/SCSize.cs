using System.Runtime.Serialization;

namespace Belvovan.CommonCore.DataContracts.REST.Dashboard
{
    /// <summary>
    /// The size of one site collection, as the dashboard's storage tile shows it.
    /// </summary>
    [DataContract]
    public class SCSize
    {
        public SCSize()
        {
        }

        public SCSize(decimal size, string url)
        {
            this.size = size;
            this.url = url;
        }

        [DataMember]
        public decimal size { get; set; }

        [DataMember]
        public string url { get; set; }
    }
}
