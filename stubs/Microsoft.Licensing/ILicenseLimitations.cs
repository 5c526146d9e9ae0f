// Stand-in for the licensing vendor's SDK: the time limits of a licence.
using System;

namespace Microsoft.Licensing
{
    public interface ILicenseLimitations
    {
        DateTime ExpireDate { get; }

        long TotalUsageLimit { get; }

        long ConcurrentUsageLimit { get; }

        bool IsUnlimited(DateTime expireDate);
    }
}
