// Stand-in for the maker's cloud upload service: a file it received, with its parameters.
using System;
using System.Collections.Generic;

namespace BrabefenCloudService
{
    public class StoredFile
    {
        public Guid Id { get; set; }
        public Guid BatchId { get; set; }
        public string CorrelationId { get; set; }
        public string UserName { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
        public byte[] Content { get; set; }
    }
}
