// Stand-in for the maker's cloud upload service: one part of a multipart/form-data body.
using System.Collections.Generic;

namespace BrabefenCloudService
{
    public class MultipartSection
    {
        public Dictionary<string, string> Headers { get; set; }
        public byte[] Data { get; set; }

        public string ContentType
        {
            get
            {
                string value;
                return Headers.TryGetValue("content-type", out value) ? value : string.Empty;
            }
        }
    }
}
