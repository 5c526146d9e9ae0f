// Stands in for PreEmptive.Analytics.Common.ExtendedKeys: extra name/value pairs sent with a usage message.
using System.Collections.Generic;

namespace PreEmptive.Analytics.Common
{
    public class ExtendedKeys : Dictionary<string, string>
    {
    }
}
