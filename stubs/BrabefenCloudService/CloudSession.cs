// Stand-in for the maker's cloud authentication service: one issued access/refresh token pair.
using System;

namespace BrabefenCloudService
{
    public class CloudSession
    {
        public Guid Id { get; set; }
        public CloudAccount Account { get; set; }
        public string ClientId { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }
}
