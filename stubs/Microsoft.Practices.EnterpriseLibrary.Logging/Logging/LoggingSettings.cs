// Part of the Enterprise Library logging stand-in: the settings the fluent builder makes: listeners by name, the
// listeners of each category and of the special sources, and the default category.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LoggingSettings
    {
        public LoggingSettings()
        {
            Listeners = new Dictionary<string, ListenerSettings>(StringComparer.OrdinalIgnoreCase);
            Categories = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            AllEvents = new List<string>();
            Unprocessed = new List<string>();
            ErrorsAndWarnings = new List<string>();
        }

        public string DefaultCategory { get; set; }
        public bool RevertImpersonation { get; set; }
        public Dictionary<string, ListenerSettings> Listeners { get; private set; }
        public Dictionary<string, List<string>> Categories { get; private set; }
        public List<string> AllEvents { get; private set; }
        public List<string> Unprocessed { get; private set; }
        public List<string> ErrorsAndWarnings { get; private set; }
    }
}
