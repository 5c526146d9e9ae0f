// Stand-in for Microsoft.SharePoint.Administration.SPDiagnosticsServiceBase: a ULS logging service.
// Areas come from ProvideAreas(); WriteTrace and WriteEvent append a line to the farm's ULS log
// (SPDiagnosticsService.Local.LogLocation, file <MACHINE>-<yyyyMMdd>.log): time, process, thread,
// area, category, id, level, message.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsServiceBase : SPService
    {
        private static readonly object fileLock = new object();
        private SPDiagnosticsAreaCollection areas;

        public SPDiagnosticsServiceBase()
        {
        }

        public SPDiagnosticsServiceBase(string name, SPFarm farm) : base(name, farm)
        {
        }

        public SPDiagnosticsAreaCollection Areas
        {
            get
            {
                if (areas == null) areas = new SPDiagnosticsAreaCollection(ProvideAreas());
                return areas;
            }
        }

        /// <summary>
        /// This stub returns no areas, while in SharePoint this method is abstract, so every
        /// derived service must supply its own.
        /// </summary>
        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            return new SPDiagnosticsArea[0];
        }

        /// <summary>
        /// Every call is written, whatever the category's TraceSeverity or EventSeverity, while
        /// SharePoint drops messages below the category's configured level.
        /// </summary>
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            WriteLine(id, category, severity.ToString(), output, data);
        }

        public void WriteEvent(ushort id, SPDiagnosticsCategory category, EventSeverity severity, string output, params object[] data)
        {
            WriteLine(id, category, severity.ToString(), output, data);
        }

        private static void WriteLine(uint id, SPDiagnosticsCategory category, string level, string output, object[] data)
        {
            string message = data != null && data.Length > 0 ? string.Format(CultureInfo.InvariantCulture, output, data) : output;
            string line = string.Join("\t", new string[] {
                DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ff", CultureInfo.InvariantCulture),
                Process.GetCurrentProcess().ProcessName,
                Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture),
                category == null || category.Area == null ? "" : category.Area.Name,
                category == null ? "" : category.Name,
                id.ToString("x", CultureInfo.InvariantCulture),
                level,
                (message ?? "").Replace("\r", " ").Replace("\n", " ") });
            lock (fileLock)
            {
                string file = SPDiagnosticsService.Local.CurrentLogFile;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, line + Environment.NewLine);
            }
        }
    }
}
