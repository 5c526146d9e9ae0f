/*
 * Plain configuration classes that group the service's settings: name, connection string, script
 * path and trace switches, plus nested sections for timers, permissions discovery, analytics
 * discovery, run settings and hosted settings. The nested classes set their defaults in their
 * constructors, so a section created without explicit values starts from those defaults.
 */
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Configuration.Install;
using System.Security.Principal;
using System.ServiceProcess;
using System.Xml;
using System.Xml.Serialization;

namespace DiscoveryService.Framework
{
    public class ServiceConfig
    {
        /// <summary>
        /// The attribute applies to ServiceName, the next member, so XML serialization writes it as
        /// an attribute rather than an element.
        /// </summary>
        [XmlAttribute]

        public string ServiceName;
        public TimerSettings timersettings
        {
            get ;
            set ;
        }
        public int ServiceInteractionType { get; set; }

        public string ConnectionString { get; set; }

        public string PowershellScript { get; set; }

        public PermissionsSettings PermsSettings { get; set; }

        public AnalyticsSettings AnalSettings { get; set; }

        public DiscoveryRunSettings RunSettings { get; set; }

        public TraceConfigSwitches Switches { get; set; }

        public HostedSettings O365Settings { get; set; }
    }



    /// <summary>
    /// Every string starts as an empty string rather than null, so readers can use the values
    /// without null checks.
    /// </summary>
    public class HostedSettings
    {
        public string HostedFarmGuid { get; set; }
        public string HostedConfigUrl { get; set; }
        public string HostedCentralUrl { get; set; }
        public string HostedUserCredentials { get; set; }
        public string HostedUserPassword { get; set; }

         public HostedSettings() {
          HostedFarmGuid = "";
          HostedConfigUrl = "";
          HostedCentralUrl = "";
          HostedUserCredentials = "";
          HostedUserPassword = "";
        }

    }


    public class PermissionsSettings
    {
        /// <summary>
        /// Controls discovery of all permissions and business admins
        /// </summary>
        public int DiscoverPerms { get; set; }
        public int DiscoverBA { get; set; }

        /// <summary>
        /// Permission discovery defaults to 1, and business admin discovery defaults to the
        /// enumeration's Yes value.
        /// </summary>
        public PermissionsSettings()
        {
            DiscoverPerms = 1;
            DiscoverBA = (int)Enumerations.DiscoverBusinessAdmin.Yes;
        }
    }

    public class AnalyticsSettings
    {
        public int DiscoverStorage { get; set; }
        public int DiscoverActivity { get; set; }
        public int DiscoverStatistics { get; set; }
        public int DiscoverFarmStatistics { get; set; }
        public int DiscoverWAPStatistics { get; set; }
        public int DiscoverSiteStatistics { get; set; }
        public int DiscoverWebParts { get; set; }
  
        /// <summary>
        /// All seven discovery flags default to 1.
        /// </summary>
        public AnalyticsSettings()
        {
            DiscoverStorage = 1;
            DiscoverActivity = 1;
            DiscoverStatistics = 1;
            DiscoverFarmStatistics = 1;
            DiscoverWAPStatistics = 1;
            DiscoverSiteStatistics = 1;
            DiscoverWebParts = 1;
        }

    }

    public class TimerSettings
    {
        public int TimeCheckCycle { get; set; }
        public int TimeStartDelay { get; set; }
        public int TimeStopTimeout { get; set; }
     
        /// <summary>
        /// Defaults are 300 for the check cycle and 3 each for the start delay and the stop
        /// timeout.
        /// </summary>
        public TimerSettings()
        {
            TimeCheckCycle = 300;
            TimeStartDelay = 3;
            TimeStopTimeout = 3;
           

        }
    }

}
