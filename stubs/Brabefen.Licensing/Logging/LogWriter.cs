// Stand-in for the licence vendor's SDK: one level of the SDK's log; lines go to System.Diagnostics.Trace.
using System.Diagnostics;

namespace Brabefen.Licensing.Logging
{
    public class LogWriter
    {
        private readonly string _level;

        internal LogWriter(string level)
        {
            _level = level;
        }

        public void Write(string message)
        {
            Trace.WriteLine(message, "Brabefen.Licensing " + _level);
        }

        public void WriteFormat(string format, params object[] args)
        {
            Write(string.Format(format, args));
        }
    }
}
