// Part of the Enterprise Library logging stand-in: one configured listener: a custom listener type or a flat file,
// with its text formatter template.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class ListenerSettings
    {
        public string Name { get; set; }
        public Type CustomType { get; set; }
        public string FileName { get; set; }
        public string Template { get; set; }
    }
}
