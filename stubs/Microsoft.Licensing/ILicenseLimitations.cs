// Stand-in for the licensing vendor's SDK: the time limits of a licence.
using System;

namespace Microsoft.Licensing
{
    public interface ILicenseLimitations
    {
        DateTime ExpireDate { get; }

        bool IsUnlimited(DateTime expireDate);
    }
}
