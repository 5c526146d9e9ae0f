// Stands in for PreEmptive.Analytics.Common.ILogger: where the analytics client reports what it does.
namespace PreEmptive.Analytics.Common
{
    public interface ILogger
    {
        void LogError(string message);
        void LogInfo(string message);
        void LogWarning(string message);
    }
}
