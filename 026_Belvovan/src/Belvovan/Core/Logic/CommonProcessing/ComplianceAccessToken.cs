using System;

namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// The tokens the compliance service hands out for a user, and when they expire.
    /// </summary>
    public class ComplianceAccessToken
    {
        public string Token { get; set; }

        public string RefreshToken { get; set; }

        public DateTime ExpireDate { get; set; }

        public string CliendId { get; set; }
    }
}
