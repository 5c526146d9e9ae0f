/*
 * Fixed GUIDs identifying the core app and usage metrics; static readonly rather than const
 * because Guid values cannot be compile-time constants.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Constants
{
    public class WellKnownAppIds
    {
        public static readonly Guid Core = new Guid("650B496F-7137-4B52-B170-3394CF43D40F");
    }

    public class WellKnownMetricIds
    {
        public static readonly Guid TenancyUsers = new Guid("277bccec-f304-49ad-aa64-6b8bc3d59351");
        public static readonly Guid BytesWritten = new Guid("80cb8363-5162-46bc-87e6-c8378e5c5ab9");
        public static readonly Guid FilesWritten = new Guid("321f20fb-0100-4924-a590-fc12a89978d5");
    }
}
