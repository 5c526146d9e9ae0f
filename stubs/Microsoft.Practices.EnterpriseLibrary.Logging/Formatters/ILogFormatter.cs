// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Formatters.ILogFormatter: turns a log entry
// into text.
namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    public interface ILogFormatter
    {
        string Format(LogEntry log);
    }
}
