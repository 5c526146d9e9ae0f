/*
 * Holds the creator, last modifier, name, several URLs and last-change time of one scanned item.
 */
using System;

namespace galsaRio.Logic
{
    [Serializable]
    public class PIIItemDetails
    {
        public string createdBy;
		public string modifiedBy;
		public string name;
		public string url;
        public string itemUrl;
        public string fileUrl;
        public string prefixUrl;
        public DateTime timeLastModified;
    }
}
