// Stand-in for the maker's cloud authentication service: a user account it signs in.
using System;
using System.Collections.Generic;

namespace BrabefenCloudService
{
    public class CloudAccount
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SecurityStamp { get; set; }
        public List<Guid> Roles { get; set; }
    }
}
