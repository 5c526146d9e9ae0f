// Stands in for PreEmptive.Analytics.Common.BinaryInfo: the code location a usage message comes from.
namespace PreEmptive.Analytics.Common
{
    public class BinaryInfo
    {
        public string MethodName { get; set; }
        public string ClassName { get; set; }
    }
}
