// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.Formatters.TextFormatter: fills a template's tokens
// ({timestamp}, {message}, {category}, ... , {dictionary({key} - {value})}) from an entry.
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    public class TextFormatter : ILogFormatter
    {
        private readonly string template;

        public TextFormatter(string template)
        {
            this.template = template ?? "{message}";
        }

        public string Format(LogEntry log)
        {
            string text = Regex.Replace(template, @"\{dictionary\((.*?)\)\}", m =>
            {
                StringBuilder pairs = new StringBuilder();
                foreach (var property in log.ExtendedProperties)
                    pairs.Append(m.Groups[1].Value.Replace("{key}", property.Key).Replace("{value}", System.Convert.ToString(property.Value)));
                return pairs.ToString();
            });
            return text
                .Replace("{timestamp}", log.TimeStamp.ToString(CultureInfo.CurrentCulture))
                .Replace("{message}", System.Convert.ToString(log.Message))
                .Replace("{category}", string.Join(", ", log.Categories.ToArray()))
                .Replace("{priority}", log.Priority.ToString(CultureInfo.InvariantCulture))
                .Replace("{eventid}", log.EventId.ToString(CultureInfo.InvariantCulture))
                .Replace("{severity}", log.Severity.ToString())
                .Replace("{title}", log.Title)
                .Replace("{machine}", log.MachineName)
                .Replace("{appDomain}", log.AppDomainName)
                .Replace("{processId}", log.ProcessId)
                .Replace("{processName}", log.ProcessName)
                .Replace("{win32ThreadId}", log.Win32ThreadId)
                .Replace("{threadName}", log.ManagedThreadName);
        }
    }
}
