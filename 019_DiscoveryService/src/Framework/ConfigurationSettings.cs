namespace DiscoveryService.Framework
{
    /// <summary>
    /// Defines properties for when the discovery process will be executed.
    /// </summary>
    public class DiscoveryRunSettings
    {
        /// <summary>
        /// The scheduler reads H, D, W or M. Any other value leaves a zero offset in hourly mode.
        /// The default is D.
        /// </summary>
        public string runmode { get; set; }
        public HourlySettings Hourly { get; set; }
        public DailySettings Daily { get; set; }
        public WeeklySettings Weekly { get; set; }
        public MonthlySettings Monthly { get; set; }

        public DiscoveryRunSettings()
        {
            runmode = "D";
            Hourly = new HourlySettings();
            Daily = new DailySettings();
            Weekly = new WeeklySettings();
            Monthly = new MonthlySettings();            
        }
    }
    /// <summary>
    /// The hour must look like "hh AM" or "hh PM", because ToTimeSpan takes characters 0-1 as the
    /// hour and 3-4 as the designator. For example, "01 AM" with "30" becomes 01:30.
    /// </summary>
    public class runbytime
    {
        public string runbyHour { get; set; }
        public string runbyMin { get; set; }

        public runbytime()
        {
            runbyHour = "12 AM";
            runbyMin = "00";
        }
    }

    public class HourlySettings
    {
        public int startbymins { get; set; }

        public HourlySettings()
        {
            startbymins = 0;
        }
    }

    public class DailySettings
    {
        public runbytime startby { get; set; }

        public DailySettings()
        {
            startby = new runbytime();
            startby.runbyHour = "01 AM";
            startby.runbyMin = "00";
        }
    }

    public class WeeklySettings
    {
               
        public runbytime startby{ get; set;}
        public string startDayOfWeek { get; set; }

        public WeeklySettings()
        {
            startby = new runbytime();
            // Added to the weekly run time as whole days, so "7" with the default time gives an
            // offset of 7 days 12:00 AM.
            startDayOfWeek = "7";
        }
    }

    public class MonthlySettings
    {
        /// <summary>
        /// 0 schedules by day of month. Any other value schedules by week number and day number.
        /// </summary>
        public int byDateOrDay { get; set; }
        public string ByDateDayOfMonth { get; set; }
        public runbytime ByDateTime { get; set; }
        public string byDayDayNum { get; set; }
        public string byDayWeekNum { get; set; }
        public runbytime ByDayTime { get; set; }

        public MonthlySettings()
        {
            byDateOrDay = 0;
            ByDateTime = new runbytime();
            ByDateDayOfMonth = "1";
            byDayDayNum = "7";
            // Index into the week list from DateScheduler.GetWeeks. 4 selects the last week. Other
            // values must be below the list count.
            byDayWeekNum = "0";
            ByDayTime = new runbytime();
        }
    }    
        
    /// <summary>
    /// Defines the Levels of Trace on the specific tasks
    /// </summary>
    public class TraceConfigSwitches
    {
        //Level of trace for traversing SharePoint Hierarchy
        public int TraverseHierarchy { get; set; }

        //Level of trace when extracting Site Information
        public int TraverseSiteInfo { get; set; }

        //Level of trace when extracting User Right Assigments                
        public int TraverseUserRights { get; set; }

        //Level of trace when extracting WAP Right Assigments                
        public int TraverseWapRights { get; set; }
        
        //Level of trace applied to general execution information
        public int GeneralTrace {get;set;}

        //Level of Trace applied to database timing
        public int DatabaseTiming { get; set; }

        //Level of Trace applied to getting statistical information
        public int Statistics { get; set; }

        //Level of Trace applied to Control Point User Extraction
        public int ControlPointUsers { get; set; }
               
        //Level of Trace applied to Business Admin Info Extraction
        public int BusinessAdminUsers { get; set; }

        /// <summary>
        /// Every area defaults to Error (1). The reader accepts only 0-4. Values outside that range
        /// turn the area off.
        /// </summary>
        public TraceConfigSwitches()
        {
            TraverseHierarchy = (int)System.Diagnostics.TraceLevel.Error;
            TraverseSiteInfo = (int)System.Diagnostics.TraceLevel.Error;            
            TraverseUserRights = (int)System.Diagnostics.TraceLevel.Error;
            TraverseWapRights = (int)System.Diagnostics.TraceLevel.Error;
            GeneralTrace = (int)System.Diagnostics.TraceLevel.Error;
            DatabaseTiming = (int)System.Diagnostics.TraceLevel.Error;
            Statistics = (int)System.Diagnostics.TraceLevel.Error;
            ControlPointUsers = (int)System.Diagnostics.TraceLevel.Error;
            BusinessAdminUsers = (int)System.Diagnostics.TraceLevel.Error;
        }
    }  
}
