// Stands in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.FormatterBuilder: a named text formatter
// and its template.
namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class FormatterBuilder
    {
        public string Name { get; private set; }
        public string Template { get; private set; }

        public FormatterBuilder TextFormatterNamed(string formatterName)
        {
            Name = formatterName;
            return this;
        }

        public FormatterBuilder UsingTemplate(string template)
        {
            Template = template;
            return this;
        }
    }
}
