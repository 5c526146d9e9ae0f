using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace ConfigFrameWork
{
    /// <summary>
    /// Reads and writes a service's XML file, which lies beside the service's program under the
    /// same name (CPCAUploadService.exe -> CPCAUploadService.xml), and gives the trace switch
    /// tables the setup form binds.
    /// </summary>
    public class ServiceConfiguration
    {
        public enum TraceSwitches
        {
            General,
            CPSP,
            DataLayer,
            CPProcessing,
            GeneralTrace,
            DatabaseTiming
        }

        /// <summary>
        /// The settings of the program at path. An empty path, a missing or an unreadable file give
        /// the defaults.
        /// </summary>
        public static ServiceConfig GetXmlConfig(string path)
        {
            string fileName = GetXmlFileName(path);
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(ServiceConfig));
                    using (TextReader reader = new StreamReader(fileName))
                    {
                        ServiceConfig cfg = xs.Deserialize(reader) as ServiceConfig;
                        if (cfg != null) return cfg;
                    }
                }
                catch (Exception)
                {
                    // an unreadable file counts as no file
                }
            }
            return new ServiceConfig();
        }

        public static void updateXmlConfig(ServiceConfig cfg, string path)
        {
            XmlSerializer xs = new XmlSerializer(typeof(ServiceConfig));
            using (TextWriter writer = new StreamWriter(GetXmlFileName(path), false))
            {
                xs.Serialize(writer, cfg);
            }
        }

        /// <summary>
        /// The trace levels a switch can take: SourceValue 0 to 4, SourceText the level's name.
        /// </summary>
        public static DataTable GetSwitchValues()
        {
            DataTable dt = new DataTable("Switches");
            dt.Columns.Add("SourceValue", typeof(int));
            dt.Columns.Add("SourceText", typeof(string));
            foreach (TraceLevel tl in Enum.GetValues(typeof(TraceLevel)))
            {
                dt.Rows.Add((int)tl, tl.ToString());
            }
            return dt;
        }

        /// <summary>
        /// One row a switch of sc: SwitchText its name, SwitchValue its level. The CA services have
        /// no switch of their own for the hosted (O365) mode, so isO365 adds no row.
        /// </summary>
        public static DataTable GetTraceSwitchValues(ServiceConfig sc, bool isO365)
        {
            DataTable dt = new DataTable("TraceSwitches");
            dt.Columns.Add("SwitchText", typeof(string));
            dt.Columns.Add("SwitchValue", typeof(int));
            dt.Rows.Add(TraceSwitches.GeneralTrace.ToString(), sc.Switches.GeneralTrace);
            dt.Rows.Add(TraceSwitches.DatabaseTiming.ToString(), sc.Switches.DatabaseTiming);
            return dt;
        }

        private static string GetXmlFileName(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            // A service's PathName may carry arguments after the program name.
            int exeIndex = path.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exeIndex >= 0 ? path.Substring(0, exeIndex) + ".xml" : Path.ChangeExtension(path, ".xml");
        }
    }
}
