// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Formatters.TextFormatter: fills a template's
// tokens ({timestamp}, {message}, {category}, {priority}, {eventid}, {severity}, {title}, {machine},
// {appDomain}, {processId}, {processName}, {win32ThreadId}, {threadName}, and
// {dictionary(...{key}...{value}...)} repeated for each extended property) from the entry.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    public class TextFormatter : ILogFormatter
    {
        public TextFormatter(string template)
        {
            Template = template;
        }

        public string Template { get; private set; }

        public string Format(LogEntry log)
        {
            string text = Regex.Replace(Template, @"\{dictionary\((.*?)\)\}", m =>
            {
                StringBuilder all = new StringBuilder();
                foreach (var p in log.ExtendedProperties)
                    all.Append(m.Groups[1].Value.Replace("{key}", p.Key).Replace("{value}", p.Value == null ? "" : p.Value.ToString()));
                return all.ToString();
            });
            // Tokens not handled here, such as the library's {property(...)}, {keyvalue(...)} or
            // {timestamp(local)}, stay in the text unchanged.
            return text
                .Replace("{timestamp}", log.TimeStamp.ToString(CultureInfo.CurrentCulture))
                .Replace("{message}", log.Message == null ? "" : log.Message.ToString())
                .Replace("{category}", string.Join(", ", log.Categories))
                .Replace("{priority}", log.Priority.ToString(CultureInfo.InvariantCulture))
                .Replace("{eventid}", log.EventId.ToString(CultureInfo.InvariantCulture))
                .Replace("{severity}", log.Severity.ToString())
                .Replace("{title}", log.Title)
                .Replace("{machine}", log.MachineName)
                .Replace("{appDomain}", log.AppDomainName)
                .Replace("{processId}", log.ProcessId)
                .Replace("{processName}", log.ProcessName)
                .Replace("{win32ThreadId}", log.Win32ThreadId)
                .Replace("{threadName}", log.ManagedThreadName ?? "");
        }
    }
}
