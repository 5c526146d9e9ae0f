using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using DiscoveryService.Framework;

namespace DiscoverySetup
{
    /// <summary>
    /// Reads and writes the Discovery service's settings file (DiscoveryService.xml) and gives the
    /// choices the setup form's lists offer.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// The settings in the file at path; when the file is not there, the defaults the service
        /// itself runs with, so saving creates the file.
        /// </summary>
        public ServiceConfig getXmlConfig(string path)
        {
            ServiceConfig sc = new ServiceConfig();
            if (File.Exists(path))
            {
                XmlSerializer xs = new XmlSerializer(typeof(ServiceConfig));
                using (TextReader reader = new StreamReader(path))
                {
                    sc = (ServiceConfig)xs.Deserialize(reader);
                }
            }

            if (sc.timersettings == null) sc.timersettings = new TimerSettings();
            if (sc.PermsSettings == null) sc.PermsSettings = new PermissionsSettings();
            if (sc.AnalSettings == null) sc.AnalSettings = new AnalyticsSettings();
            if (sc.RunSettings == null) sc.RunSettings = new DiscoveryRunSettings();
            if (sc.Switches == null) sc.Switches = new TraceConfigSwitches();
            if (sc.O365Settings == null) sc.O365Settings = new HostedSettings();
            return sc;
        }

        public void updateXmlConfig(ServiceConfig sc, string path)
        {
            XmlSerializer xs = new XmlSerializer(typeof(ServiceConfig));
            using (TextWriter writer = new StreamWriter(path, false))
            {
                xs.Serialize(writer, sc);
            }
        }

        /// <summary>The service's run types (ServiceInteractionType): SourceValue, SourceText.</summary>
        public DataTable GetRunTypeValues()
        {
            DataTable dt = SourceTable();
            foreach (Enumerations.ExecuteType type in Enum.GetValues(typeof(Enumerations.ExecuteType)))
            {
                dt.Rows.Add((int)type, type.ToString());
            }
            return dt;
        }

        /// <summary>The trace levels a switch can take (Off 0 .. Verbose 4): SourceValue, SourceText.</summary>
        public DataTable GetSwitchValues()
        {
            DataTable dt = SourceTable();
            foreach (TraceLevel level in Enum.GetValues(typeof(TraceLevel)))
            {
                dt.Rows.Add((int)level, level.ToString());
            }
            return dt;
        }

        /// <summary>
        /// One row per trace switch of sc (SwitchText, SwitchValue). O365 has no web application
        /// policies, business admins or statistics lists, so their switches are left out there.
        /// </summary>
        public DataTable GetTraceSwitchValues(ServiceConfig sc, bool IsO365)
        {
            DataTable dt = new DataTable("Switches");
            dt.Columns.Add("SwitchText", typeof(string));
            dt.Columns.Add("SwitchValue", typeof(int));

            TraceConfigSwitches s = sc.Switches ?? new TraceConfigSwitches();
            dt.Rows.Add("TraverseHierarchy", s.TraverseHierarchy);
            dt.Rows.Add("TraverseSiteInfo", s.TraverseSiteInfo);
            dt.Rows.Add("TraverseUserRights", s.TraverseUserRights);
            if (!IsO365)
                dt.Rows.Add("TraverseWapRights", s.TraverseWapRights);
            dt.Rows.Add("GeneralTrace", s.GeneralTrace);
            dt.Rows.Add("DatabaseTiming", s.DatabaseTiming);
            if (!IsO365)
                dt.Rows.Add("Statistics", s.Statistics);
            dt.Rows.Add("ControlPointUsers", s.ControlPointUsers);
            if (!IsO365)
                dt.Rows.Add("BusinessAdminUsers", s.BusinessAdminUsers);
            return dt;
        }

        private static DataTable SourceTable()
        {
            DataTable dt = new DataTable("Values");
            dt.Columns.Add("SourceValue", typeof(int));
            dt.Columns.Add("SourceText", typeof(string));
            return dt;
        }
    }
}
