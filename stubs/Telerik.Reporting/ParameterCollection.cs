// Stand-in for Telerik.Reporting.ParameterCollection (Telerik Reporting): the parameter values of a report source.
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Reporting
{
    public class ParameterCollection : Collection<Parameter>
    {
        public void Add(string name, object value) { Add(new Parameter(name, value)); }

        public Parameter this[string name] { get { return this.FirstOrDefault(p => p.Name == name); } }

        public bool Contains(string name) { return this.Any(p => p.Name == name); }
    }
}
