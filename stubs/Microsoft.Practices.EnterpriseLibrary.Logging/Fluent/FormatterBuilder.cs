// Stand-in for the Logging block's fluent FormatterBuilder: describes a text formatter and its template.
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class FormatterBuilder
    {
        /// <summary>
        /// Without UsingTemplate the formatter writes only the message, whereas the library's text
        /// formatter falls back to a fuller default template.
        /// </summary>
        private string template = "{message}";

        public string Name { get; private set; }

        public FormatterBuilder TextFormatterNamed(string formatterName)
        {
            Name = formatterName;
            return this;
        }

        public FormatterBuilder UsingTemplate(string templateString)
        {
            template = templateString;
            return this;
        }

        internal ILogFormatter Build()
        {
            return new TextFormatter(template);
        }
    }
}
