/*
 * Samples per-server health counters over WMI for a SharePoint farm report, lists each server's
 * online services, and builds site-activity report queries. When WMI display is on,
 * ServersOperation reads every enabled server twice, two seconds apart, through IterateServers and
 * LoadWMIData. The Win32_ helpers fill one WMIData per server through InitializeWMIObjects and
 * GetWMISampleData, and set its error flags when a query yields nothing. InsertWMIDataToTable
 * turns the two samples into rates and writes disk and server rows before the service rows are
 * appended. SiteActivityOperation keeps GetSiteHits' start date in a static field that
 * CheckForLogging reads later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Web.UI.WebControls;
using System.IO;
using System.Management;
using System.Diagnostics;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using galsaRio.Logic;
using galsaRio.Reports;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.SPObjects;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Holds one sample of a server's counters; InsertWMIDataToTable compares two of these per
    /// server. Raw counter values sit next to the timestamps they were read with. Each Error_ flag
    /// is set when its query could not run or returned no data, and a set flag turns the matching
    /// report cells into "N/A".
    /// </summary>
    public class WMIData
    {
        public WMIData(string serverName)
        {
            ServerName = serverName;
        }

        public string ServerName { get; set; }
        /// <summary>
        /// Already formatted text (days, hours, minutes, seconds) or "N/A", never a number.
        /// </summary>
        public string UpTime { get; set; }
        /// <summary>
        /// Win32_LogicalDisk sets this to a new list before any query runs, so it is empty rather
        /// than null when the disk query fails, and the disk loops can iterate it safely.
        /// </summary>
        public List<LogicalDisk> Disks { get; set; }
        /// <summary>
        /// Raw PagesPerSec counter; the per-second rate comes only from the difference between two
        /// samples.
        /// </summary>
        public decimal PageMemory { get; set; }
        public decimal ProcessTime { get; set; }

        /// <summary>
        /// Raw RequestsPerSec and ErrorEventsRaisedPerSec counters that are differenced.
        /// WebSrvConnAttempPerSec and WebSrvConn are stored as read and are not differenced.
        /// </summary>
        public decimal WebRequests { get; set; }
        public decimal WebSrvConnAttempPerSec { get; set; }
        public decimal WebSrvConn { get; set; }
        public decimal WebErrorEventPerSec { get; set; }

        /// <summary>
        /// PageMemory_TimeStamp and ProcessTime_TimeStamp hold Timestamp_Sys100NS ticks. The two
        /// web timestamps both receive the same Timestamp_PerfTime value.
        /// PageMemory_Frequency_PerfTime is also used as the divisor for the web rates.
        /// </summary>
        public decimal PageMemory_TimeStamp { get; set; }
        public decimal PageMemory_Frequency_PerfTime { get; set; }
        public decimal ProcessTime_TimeStamp { get; set; }
        public decimal WebRequests_TimeStamp { get; set; }
        public decimal WebErrorEventPerSec_TimeStamp { get; set; }

        // Error Flag 
        public bool Error_Win32_LogicalDisk { get; set; }
        public bool Error_Win32_PerfOSSystem { get; set; }
        public bool Error_Win32_PerfRaw_PerfOS_Memory { get; set; }
        public bool Error_Win32_PerfRaw_PerfOS_Processor { get; set; }
        public bool Error_Win32_PerfRaw_ASPNET_ASPNETApplications { get; set; }
        public bool Error_Win32_PerfFormattedData_W3SVC_WebService { get; set; }

        /// <summary>
        /// Each disk becomes one report row. Sizes are in GiB rounded to one decimal, and
        /// percentages run from 0 to 100.
        /// </summary>
        public class LogicalDisk
        {
            public string DiskName { get; set; }
            public decimal DiskSize { get; set; }
            public decimal DiskFreeSpace { get; set; }
            public decimal DiskUsedSpace { get; set; }
            public decimal DiskFreeSpacePercent { get; set; }
            public decimal DiskUsedSpacePercent { get; set; }
            /// <summary>
            /// Raw AvgDiskQueueLength from the physical-disk query, matched to this disk by name,
            /// with its timestamp stored below.
            /// </summary>
            public decimal DiskQueueLength { get; set; }

            public decimal DiskQueueLength_TimeStamp { get; set; }
            public decimal DiskQueueLength_Frequency_Sys100NS { get; set; }


            // Error Flag
            public bool Error_Win32_PerfRawData_PerfDisk_PhysicalDisk { get; set; }

        }
    }

    /// <summary>
    /// Supplies the "SERVERS" farm report: an optional WMI section of disk and server rows, then
    /// one row per online, displayable service on each server.
    /// </summary>
    public class ServersOperation : OperationBase
    {
        /// <summary>
        /// These are lookup keys that InitializeWMIObjects resolves to query text in the "WMI" data
        /// file; they are not WMI queries themselves.
        /// </summary>
        public const string QWIN32_PERFOS_MEMORY = "GET_WIN32_PERFOS_MEMORY";
        public const string QWIN32_PERFOSSYSTEM = "GET_WIN32_PERFOS_SYSTEM";
        public const string QWIN32_LOGICALDISK = "GET_WIN32_LOGICALDISK";
        public const string QWIN32_PERFDISK_PHYSICALDISK = "GET_WIN32_PERF_PHYSICAL_DISK";
        public const string QWIN32_PERFOS_PROCESSOR = "GET_WIN32_PERFOS_PROCESSOR";
        public const string QWIN32_ASPNETAPPLICATIONS = "GET_WIN32_ASPNETAPPLICATIONS";
        public const string QWIN32_W3SVC_WEBSERVICE = "GET_WIN32_W3SVC_WEBSERVICE";

        /// <summary>
        /// CIMROOT is the key of the namespace-path entry, and FILENAME is the data file that holds
        /// the path and all the query texts.
        /// </summary>
        public const string CIMROOT = "CIMROOT";
        public const string FILENAME = "WMI";
        /// <summary>
        /// Gates the two-sample WMI pass in GetServerSummary. It stays false unless
        /// ProcessAuxilliary parses a true value.
        /// </summary>
        public bool DisplayWMI = false;

        /// <summary>
        /// Fills the traverse table only when the server object model is in use, and reports false
        /// in every case.
        /// </summary>
        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            if (!SPAccessC.isClientOM)
            {
                GetServerSummary(traverseTable, SPFarm.Local);
            }

            return false;
        }

        /// <summary>
        /// Builds the column list for the "SERVERS" traverse and passes DisplayWMI as its text
        /// form, which bool.TryParse in ProcessAuxilliary accepts.
        /// </summary>
        public static DataSet GetServerSummary(List<galsaRio.Logic.PTTreeNode> selection, HttpContext Context, string sUser, bool isFromScheduler, bool DisplayWMI)
        {
            string[] sArray = {   "SERVER", 
                                "SERVICE", 
                                "SERVERCOUNT",
                                "CLASSNAME", // Required for delete service reference... 
                                "SERVICESETTINGS", 
                                "SERVICEPERMISSIONS", 
                                "ISCUSTOM", 
                                "IS2010", 
                                "ISSHARED", 
                                "DISKNAME", 
                                "DISKSIZE", 
                                "FREEDISKSPACE", 
                                "USEDDISKSPACE", 
                                "FREEDISKSPACEPERCENT", 
                                "USEDDISKSPACEPERCENT", 
                                "UPTIME", 
                                "AVGDISKQUELENG",
                                "PAGEPERMEMORY",
                                "PROCTIME",
                                "WEBREQUESTPERSEC",
                                "WEBSRVCONNATTEMPPERSEC",
                                "WEBSRVCONN",
                                "WEBERROREVENTSPERSEC"
                                };

            return ReportsCommon.GetTraverseDS(SPLevel.FARM, "SERVERS", sArray, DisplayWMI.ToString(), "a", "FARM", false, isFromScheduler, sUser, null, selection, "");
        }

        /// <summary>
        /// Reads the WMI switch from the first auxiliary string. An unparseable value makes
        /// TryParse set DisplayWMI to false, and a null or empty array leaves it unchanged.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            if ((sAuxilliary != null) && (sAuxilliary.Length != 0))
            {
                bool.TryParse(sAuxilliary[0], out DisplayWMI);
            }
            return null;
        }

        /// <summary>
        /// Appends the WMI rows first and then the service rows. This order means the server-level
        /// values written by InsertWMIDataToTable reach only the WMI rows.
        /// </summary>
        public void GetServerSummary(DataTable dt, SPFarm myFarm)
        {
            // Skipped during discovery and when WMI display is off; the table then holds only
            // service rows.
            if (!trv.isDiscovery && DisplayWMI == true)
            {
                List<WMIData> fristReadWMi = new List<WMIData>();    // Read 1
                List<WMIData> secondReadWMi = new List<WMIData>();   // Read 2
                IterateServers(myFarm, fristReadWMi);

                // The pause lets the raw counters move between the two reads. The rate formulas
                // divide by the timestamp difference and skip equal timestamps.
                System.Threading.Thread.Sleep(2000);

                IterateServers(myFarm, secondReadWMi);
                InsertWMIDataToTable(dt, fristReadWMi, secondReadWMi);
            }


            foreach (SPServer myServer in myFarm.Servers)
            {
                if (SPAccess.isServerEnabled(myServer))
                {
                    // The counter restarts for each server, so it tracks position only within that
                    // server's service rows.
                    int i = 0;
                    foreach (SPServiceInstance si in myServer.ServiceInstances)
                    {
                        int index = SPAccess.ServiceDisplayable(si);
                        if (si.Status == SPObjectStatus.Online && index >= 0)
                        {
                            DataRow workRow = dt.NewRow();
                            workRow["SERVER"] = myServer.DisplayName;
                            workRow["SERVICE"] = si.GetType().Name;
                            // Only the first listed service row of a server gets "1", so the
                            // column marks each server exactly once. An enabled server with no
                            // online, displayable services gets no row here.
                            if (i == 0)
                                workRow["SERVERCOUNT"] = "1";
                            else
                                workRow["SERVERCOUNT"] = "0";
                            workRow["CLASSNAME"] = si.Service.GetType().ToString();
                            dt.Rows.Add(workRow);
                            i++;
                        }
                    }
                }
                else
                {
                    // A server that is not enabled gets one placeholder row, with a resource text
                    // appended to its name, and counts as one server.
                    DataRow workRow = dt.NewRow();
                    workRow["SERVER"] = myServer.DisplayName + "(" + xcAdminResources.NoConfiguration + ")";
                    workRow["SERVERCOUNT"] = "1";
                    workRow["CLASSNAME"] = ".";
                    workRow["SERVICE"] = "...";
                    dt.Rows.Add(workRow);
                }

                // The extra services are added for every server, enabled or not, when the version
                // is 14 or later.
                if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
                {
                    VersionCompatible.Add2010Services(myFarm, myServer, dt);
                }
            }
        }

        /// <summary>
        /// Matches samples by server name and disks by disk name, so servers missing from the
        /// second read still get disk rows but no rates. Each disk adds one row, and server-wide
        /// values are then written into every row already present for that server.
        /// </summary>
        private void InsertWMIDataToTable(DataTable dt, List<WMIData> firstRead, List<WMIData> secondRead)
        {
            foreach (WMIData firstItem in firstRead)
            {
                DataRow workRow;
                // Fill 1 row for logical disk 
                foreach (WMIData.LogicalDisk dsk in firstItem.Disks)
                {
                    workRow = dt.NewRow();
                    workRow["SERVER"] = firstItem.ServerName;
                    // Uptime comes from the first sample only and is not differenced.
                    if (firstItem.Error_Win32_PerfOSSystem == true)
                        workRow["UPTIME"] = "N/A";
                    else
                        workRow["UPTIME"] = firstItem.UpTime;
                    workRow["DISKNAME"] = dsk.DiskName;
                    workRow["DISKSIZE"] = dsk.DiskSize.ToString();
                    workRow["FREEDISKSPACE"] = dsk.DiskFreeSpace.ToString();
                    workRow["USEDDISKSPACE"] = dsk.DiskUsedSpace.ToString();
                    workRow["FREEDISKSPACEPERCENT"] = dsk.DiskFreeSpacePercent.ToString();
                    workRow["USEDDISKSPACEPERCENT"] = dsk.DiskUsedSpacePercent.ToString();

                    // Scans every disk of every second sample; only the one with the same server
                    // and disk name affects this row.
                    foreach (WMIData secondItem in secondRead)
                    {
                        foreach (WMIData.LogicalDisk secondDisk in secondItem.Disks)
                        {
                            if (firstItem.ServerName == secondItem.ServerName && dsk.DiskName == secondDisk.DiskName)
                            {
                                try
                                {
                                    // The raw queue-length difference is divided by the timestamp
                                    // difference. When the timestamps are equal the cell is left
                                    // unset, which avoids a division by zero.
                                    if (secondDisk.DiskQueueLength_TimeStamp != dsk.DiskQueueLength_TimeStamp)
                                        workRow["AVGDISKQUELENG"] = Math.Round((secondDisk.DiskQueueLength - dsk.DiskQueueLength) / ((secondDisk.DiskQueueLength_TimeStamp - dsk.DiskQueueLength_TimeStamp)), 2).ToString();
                                }
                                catch (Exception ex)
                                {

                                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), PolicyActions.PolicyTraceSwitch, 580);
                                }

                            }
                        }
                    }
                    dt.Rows.Add(workRow);
                }

                // After a failed disk query, Disks is empty and the loop above added nothing, so
                // this single row stands in for the disks. Its UPTIME is left unset and is filled
                // below only if the system query also failed.
                if (firstItem.Error_Win32_LogicalDisk == true)
                {
                    workRow = dt.NewRow();
                    workRow["SERVER"] = firstItem.ServerName;
                    workRow["DISKNAME"] = "N/A";
                    workRow["DISKSIZE"] = "N/A";
                    workRow["FREEDISKSPACE"] = "N/A";
                    workRow["USEDDISKSPACE"] = "N/A";
                    workRow["FREEDISKSPACEPERCENT"] = "N/A";
                    workRow["USEDDISKSPACEPERCENT"] = "N/A";
                    workRow["AVGDISKQUELENG"] = "N/A";
                    dt.Rows.Add(workRow);
                }


                // Update Server Level information
                if (firstItem.Error_Win32_PerfOSSystem == true)
                {
                    // Scans the whole table, so every row already added for this server, including
                    // the placeholder, becomes "N/A".
                    foreach (DataRow item in dt.Rows)
                    {
                        if (item["SERVER"].ToString() == firstItem.ServerName)
                            item["UPTIME"] = "N/A";
                    }
                }

                // The web defaults never reach the table, because each is reassigned before use in
                // the matching branch. PAGEPERMEMORY and PROCTIME stay empty when their timestamps
                // are equal. With no matching second sample, no server-level cell is written at
                // all.
                string sPAGEPERMEMORY = "", sPROCTIME = "";
                string sWEBREQUESTPERSEC_String = "0"; string sWEBSRVCONNATTEMPPERSEC = "0"; string sWEBERROREVENTPERSEC = "0";

                // A server sampled only once has no match here, so its rows keep empty
                // server-level cells.
                foreach (WMIData secondItem in secondRead)
                {
                    if (firstItem.ServerName == secondItem.ServerName)
                    {
                        try
                        {
                            // Timestamps count 100 ns ticks, so dividing by 10,000,000 gives
                            // seconds. Example: PagesPerSec goes from 1,000 to 1,300 over a
                            // timestamp difference of 20,000,000, which is 2 s, so 300 / 2 =
                            // 150.00.
                            if (secondItem.PageMemory_TimeStamp != firstItem.PageMemory_TimeStamp)
                                sPAGEPERMEMORY = Math.Round((secondItem.PageMemory - firstItem.PageMemory) / ((secondItem.PageMemory_TimeStamp - firstItem.PageMemory_TimeStamp) / 10000000), 2).ToString();
                            // The counter difference is taken as a fraction of the elapsed
                            // timestamp and subtracted from 1. Example: a counter rise of
                            // 15,000,000 over a timestamp difference of 20,000,000 gives 1 − 0.75
                            // = 0.25, so 25.00.
                            if (secondItem.ProcessTime_TimeStamp != firstItem.ProcessTime_TimeStamp)
                                sPROCTIME = Math.Round((1 - ((secondItem.ProcessTime - firstItem.ProcessTime) / (secondItem.ProcessTime_TimeStamp - firstItem.ProcessTime_TimeStamp))) * 100, 2).ToString();
                            // Divides by the memory sample's PerfTime frequency; equal timestamps
                            // or a zero frequency give "N/A". Example: 50 more requests over a
                            // timestamp difference of 20,000,000 at a frequency of 10,000,000 is 2
                            // s, so 25.00.
                            if (secondItem.WebRequests_TimeStamp != firstItem.WebRequests_TimeStamp && firstItem.PageMemory_Frequency_PerfTime != 0)
                                sWEBREQUESTPERSEC_String = Math.Round((secondItem.WebRequests - firstItem.WebRequests) / ((secondItem.WebRequests_TimeStamp - firstItem.WebRequests_TimeStamp) / firstItem.PageMemory_Frequency_PerfTime), 2).ToString();
                            else
                                sWEBREQUESTPERSEC_String = "N/A";
                            // Takes the larger of the two readings; no difference or timestamp is
                            // involved.
                            sWEBSRVCONNATTEMPPERSEC = (secondItem.WebSrvConnAttempPerSec > firstItem.WebSrvConnAttempPerSec ? secondItem.WebSrvConnAttempPerSec : firstItem.WebSrvConnAttempPerSec).ToString();
                            // Uses the same frequency and the same timestamps as the request rate,
                            // because both values come from the one ASP.NET instance.
                            if (secondItem.WebErrorEventPerSec_TimeStamp != firstItem.WebErrorEventPerSec_TimeStamp && firstItem.PageMemory_Frequency_PerfTime != 0)
                                sWEBERROREVENTPERSEC = Math.Round((secondItem.WebErrorEventPerSec - firstItem.WebErrorEventPerSec) / ((secondItem.WebErrorEventPerSec_TimeStamp - firstItem.WebErrorEventPerSec_TimeStamp) / firstItem.PageMemory_Frequency_PerfTime), 2).ToString();
                            else
                                sWEBERROREVENTPERSEC = "N/A";

                            // Update Server Level information
                            foreach (DataRow serverRow in dt.Rows)
                            {
                                // Matches rows by exact server name across the whole table. Each
                                // value is replaced by "N/A" when its flag is set on the first
                                // sample; flags on the second sample are not read.
                                if (serverRow["SERVER"].ToString() == firstItem.ServerName)
                                {
                                    if (firstItem.Error_Win32_PerfRaw_PerfOS_Memory == true)
                                        serverRow["PAGEPERMEMORY"] = "N/A";
                                    else
                                        serverRow["PAGEPERMEMORY"] = sPAGEPERMEMORY;

                                    if (firstItem.Error_Win32_PerfRaw_PerfOS_Processor == true)
                                        serverRow["PROCTIME"] = "N/A";
                                    else
                                        serverRow["PROCTIME"] = sPROCTIME;

                                    if (firstItem.Error_Win32_PerfRaw_ASPNET_ASPNETApplications == true)
                                    {
                                        serverRow["WEBREQUESTPERSEC"] = "N/A";
                                        serverRow["WEBERROREVENTSPERSEC"] = "N/A";
                                    }
                                    else
                                    {
                                        serverRow["WEBREQUESTPERSEC"] = sWEBREQUESTPERSEC_String;
                                        serverRow["WEBERROREVENTSPERSEC"] = sWEBERROREVENTPERSEC;
                                    }


                                    if (firstItem.Error_Win32_PerfFormattedData_W3SVC_WebService == true)
                                    {
                                        serverRow["WEBSRVCONNATTEMPPERSEC"] = "N/A";
                                        serverRow["WEBSRVCONN"] = "N/A";
                                    }
                                    else
                                    {
                                        serverRow["WEBSRVCONNATTEMPPERSEC"] = sWEBSRVCONNATTEMPPERSEC;
                                        // The current connection count is taken from the second
                                        // sample as read.
                                        serverRow["WEBSRVCONN"] = secondItem.WebSrvConn.ToString();
                                    }

                                }
                            }

                        }
                        catch (Exception ex)
                        {

                            // Any exception while computing or writing is logged and stops the
                            // remaining updates for this server.
                            LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseDetailsSwitch, 581);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Appends one sample for each enabled server. If LoadWMIData throws, that server is
        /// skipped in this read only, so the two lists can differ, and matching later goes by name.
        /// </summary>
        private void IterateServers(SPFarm myFarm, List<WMIData> fristReadWMi)
        {
            foreach (SPServer myServer in myFarm.Servers)
            {
                if (SPAccess.isServerEnabled(myServer))
                {
                    try
                    {
                        // The sample is keyed by display name, which InitializeWMIObjects compares
                        // with the local machine name.
                        WMIData wmiData = LoadWMIData(myServer.DisplayName);
                        fristReadWMi.Add(wmiData);
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseDetailsSwitch, 582);
                    }
                }
            }
        }

        private WMIData LoadWMIData(string svrName)
        {
            WMIData wmi = new WMIData(svrName);
            // Logical disks must be read first, because the physical-disk loop walks the list this
            // call builds. The later queries are independent of each other.
            Win32_LogicalDisk(svrName, wmi);


            foreach (WMIData.LogicalDisk dsk in wmi.Disks)
            {
                Win32_PerfRawData_PerfDisk_PhysicalDisk(svrName, dsk);
            }

            Win32_PerfOSSystem(svrName, wmi);
            Win32_PerfRaw_PerfOS_Memory(svrName, wmi);
            Win32_PerfRaw_PerfOS_Processor(svrName, wmi);
            Win32_PerfRaw_ASPNET_ASPNETApplications(svrName, wmi);
            Win32_PerfFormattedData_W3SVC_WebService(svrName, wmi);


            return wmi;
        }

        private void Win32_LogicalDisk(string serverName, WMIData wmi)
        {
            decimal totalSize = 0;
            decimal totalFreeSpace = 0;
            decimal totalUsedSpace = 0;
            decimal freeSpacePercent = 0;
            decimal usedSpacePercent = 0;
            wmi.Disks = new List<WMIData.LogicalDisk>();
            // A null collection means the query could not be set up. The flag is set and Disks
            // stays empty.
            ManagementObjectCollection itemCol = InitializeWMIObjects(serverName, QWIN32_LOGICALDISK, "");
            if (itemCol == null)
            {
                wmi.Error_Win32_LogicalDisk = true;
                return;
            }
            try
            {


                foreach (ManagementObject item in itemCol)
                {
                    // Only items whose DriveType reads "3" become disks; every other item is
                    // skipped.
                    if (item["DriveType"].ToString().Equals("3"))
                    {
                        totalSize = galsaRio.Logic.Common.xc2decimal(item["Size"]);
                        totalFreeSpace = galsaRio.Logic.Common.xc2decimal(item["FreeSpace"]);
                        totalUsedSpace = totalSize - totalFreeSpace;

                        // A zero size would divide by zero, so both percentages become 0.
                        if (totalSize != 0)
                        {
                            freeSpacePercent = totalFreeSpace / totalSize;
                            usedSpacePercent = totalUsedSpace / totalSize;
                        }
                        else
                        {
                            freeSpacePercent = 0;
                            usedSpacePercent = 0;
                        }

                        WMIData.LogicalDisk dsk = new WMIData.LogicalDisk();
                        dsk.DiskName = item["Name"].ToString();
                        // 1073741824 is the number of bytes in a GiB. Example: Size 107374182400
                        // and FreeSpace 32212254720 give 100.0 GiB, 30.0 free, 70.0 used, 30.0%
                        // free and 70.0% used.
                        dsk.DiskSize = Math.Round(totalSize / 1073741824, 1);
                        dsk.DiskFreeSpace = Math.Round(totalFreeSpace / 1073741824, 1);
                        dsk.DiskUsedSpace = Math.Round(totalUsedSpace / 1073741824, 1);
                        dsk.DiskFreeSpacePercent = Math.Round(freeSpacePercent * 100, 1);
                        dsk.DiskUsedSpacePercent = Math.Round(usedSpacePercent * 100, 1);
                        wmi.Disks.Add(dsk);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseDetailsSwitch, 583);
                wmi.Error_Win32_LogicalDisk = true;

            }
        }

        private void Win32_PerfRawData_PerfDisk_PhysicalDisk(string serverName, WMIData.LogicalDisk dsk)
        {
            List<string> requestFields = new List<string>();
            requestFields.Add("AvgDiskQueueLength");
            requestFields.Add("Timestamp_Sys100NS");
            requestFields.Add("Frequency_Sys100NS");

            // Takes the first physical-disk instance whose Name contains the logical disk name,
            // such as "C:".
            Dictionary<string, decimal> result = GetWMISampleData(serverName, dsk.DiskName, requestFields, QWIN32_PERFDISK_PHYSICALDISK);
            // An empty result sets the flag. The loop then assigns nothing, so the counter and
            // timestamp stay 0.
            if (result.Count == 0)
            {
                dsk.Error_Win32_PerfRawData_PerfDisk_PhysicalDisk = true;
            }
            foreach (string key in result.Keys)
            {
                switch (key)
                {
                    case "AvgDiskQueueLength":
                        dsk.DiskQueueLength = result[key];
                        break;
                    case "Timestamp_Sys100NS":
                        dsk.DiskQueueLength_TimeStamp = result[key];
                        break;
                    case "Frequency_Sys100NS":
                        dsk.DiskQueueLength_Frequency_Sys100NS = result[key];
                        break;
                }
            }

        }

        /// <summary>
        /// Computes uptime text from the system counters. It stores "N/A" when the collection is
        /// empty or reading fails.
        /// </summary>
        private void Win32_PerfOSSystem(string serverName, WMIData wmi)
        {
            ManagementObjectCollection itemCol = InitializeWMIObjects(serverName, QWIN32_PERFOSSYSTEM, "");
            string sDisplayTime = "N/A";
            if (itemCol == null)
            {
                wmi.Error_Win32_PerfOSSystem = true;
                return;
            }
            try
            {
                foreach (ManagementObject item in itemCol)
                {

                    ulong day = 0;
                    int hours = 0;
                    int minutes = 0;
                    int seconds = 0;

                    string Timestamp_Object = item["Timestamp_Object"].ToString();
                    string Frequency_Object = item["Frequency_Object"].ToString();
                    string SystemUpTime = item["SystemUpTime"].ToString();

                    // Divides the object timestamp minus the boot-time counter by the frequency to
                    // get seconds. Example: a difference of 937,840,000,000 at a frequency of
                    // 10,000,000 gives 93,784 s.
                    ulong uptimeSeconds = Convert.ToUInt64((double.Parse(Timestamp_Object) - double.Parse(SystemUpTime)) / double.Parse(Frequency_Object));
                    ConvertSecondToDays(uptimeSeconds, out day, out hours, out minutes, out seconds);

                    // Labels come from resources and are lowercased. If the collection holds
                    // several items, the last one wins.
                    sDisplayTime = day + " " + xcAdminResources.Days.ToLower() + ", " + hours + " " + xcAdminResources.Hours.ToLower() + ", " + minutes + " " + xcAdminResources.Minutes.ToLower() + ", " + seconds + " " + xcAdminResources.Seconds.ToLower();
                }
            }
            catch (Exception ex)
            {

                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseDetailsSwitch, 584);
                wmi.Error_Win32_PerfOSSystem = true;

            }
            // Assigned even after a failure. InsertWMIDataToTable checks the flag rather than this
            // text.
            wmi.UpTime = sDisplayTime;
        }

        private void Win32_PerfRaw_PerfOS_Memory(string serverName, WMIData wmi)
        {
            List<string> requestFields = new List<string>();
            requestFields.Add("PagesPerSec");
            requestFields.Add("Timestamp_Sys100NS");
            requestFields.Add("Frequency_PerfTime");

            // No disk filter, so the first returned instance supplies every field.
            Dictionary<string, decimal> result = GetWMISampleData(serverName, "", requestFields, QWIN32_PERFOS_MEMORY);
            if (result.Count == 0)
            {
                wmi.Error_Win32_PerfRaw_PerfOS_Memory = true;
            }
            foreach (string key in result.Keys)
            {
                switch (key)
                {
                    case "PagesPerSec":
                        wmi.PageMemory = result[key];
                        break;
                    case "Timestamp_Sys100NS":
                        wmi.PageMemory_TimeStamp = result[key];
                        break;
                    // This frequency is later used as the divisor for the ASP.NET rates as well.
                    case "Frequency_PerfTime":
                        wmi.PageMemory_Frequency_PerfTime = result[key];
                        break;
                }
            }
        }

        private void Win32_PerfRaw_PerfOS_Processor(string serverName, WMIData wmi)
        {
            List<string> requestFields = new List<string>();
            requestFields.Add("PercentProcessorTime");
            requestFields.Add("Timestamp_Sys100NS");

            // The appended where clause restricts the query to the "_Total" instance.
            Dictionary<string, decimal> result = GetWMISampleData(serverName, "", requestFields, QWIN32_PERFOS_PROCESSOR, "Where Name=\"_Total\"");
            if (result.Count == 0)
            {
                wmi.Error_Win32_PerfRaw_PerfOS_Processor = true;
            }
            foreach (string key in result.Keys)
            {
                switch (key)
                {
                    case "PercentProcessorTime":
                        wmi.ProcessTime = result[key];
                        break;
                    case "Timestamp_Sys100NS":
                        wmi.ProcessTime_TimeStamp = result[key];
                        break;
                }
            }
        }

        private void Win32_PerfRaw_ASPNET_ASPNETApplications(string serverName, WMIData wmi)
        {
            List<string> requestFields = new List<string>();
            requestFields.Add("RequestsPerSec");
            requestFields.Add("Timestamp_PerfTime");
            requestFields.Add("ErrorEventsRaisedPerSec");

            Dictionary<string, decimal> result = GetWMISampleData(serverName, "", requestFields, QWIN32_ASPNETAPPLICATIONS, "Where Name=\"__Total__\"");
            if (result.Count == 0)
            {
                wmi.Error_Win32_PerfRaw_ASPNET_ASPNETApplications = true;
            }
            foreach (string key in result.Keys)
            {
                switch (key)
                {
                    case "RequestsPerSec":
                        wmi.WebRequests = result[key];
                        break;
                    // One timestamp is stored for both web counters, since they come from the same
                    // instance.
                    case "Timestamp_PerfTime":
                        wmi.WebRequests_TimeStamp = result[key];
                        wmi.WebErrorEventPerSec_TimeStamp = result[key];
                        break;
                    case "ErrorEventsRaisedPerSec":
                        wmi.WebErrorEventPerSec = result[key];
                        break;
                }
            }
        }

        /// <summary>
        /// These values are stored as read. InsertWMIDataToTable takes the larger or latest value
        /// and does not difference them.
        /// </summary>
        private void Win32_PerfFormattedData_W3SVC_WebService(string serverName, WMIData wmi)
        {
            List<string> requestFields = new List<string>();
            requestFields.Add("ConnectionAttemptsPerSec");
            requestFields.Add("CurrentConnections");

            Dictionary<string, decimal> result = GetWMISampleData(serverName, "", requestFields, QWIN32_W3SVC_WEBSERVICE, "Where Name=\"_Total\"");
            if (result.Count == 0)
            {
                wmi.Error_Win32_PerfFormattedData_W3SVC_WebService = true;
            }
            foreach (string key in result.Keys)
            {
                switch (key)
                {
                    case "ConnectionAttemptsPerSec":
                        wmi.WebSrvConnAttempPerSec = result[key];
                        break;
                    case "CurrentConnections":
                        wmi.WebSrvConn = result[key];
                        break;
                }
            }
        }


        /// <summary>
        /// Same as the overload below with no where clause appended.
        /// </summary>
        private static Dictionary<string, decimal> GetWMISampleData(string serverName, string diskName, List<string> fields, string query)
        {
            return GetWMISampleData(serverName, diskName, fields, query, "");
        }

        /// <summary>
        /// Returns field-to-value pairs, and the first item that supplies a field wins. A null
        /// collection gives an empty dictionary. A missing property or an unparseable value is
        /// logged, stops the scan and returns the fields gathered so far.
        /// </summary>
        private static Dictionary<string, decimal> GetWMISampleData(string serverName, string diskName, List<string> fields, string query, string append)
        {
            Dictionary<string, decimal> newDict = new Dictionary<string, decimal>();
            ManagementObjectCollection itemCol = InitializeWMIObjects(serverName, query, append);

            if (itemCol != null)
            {
                try
                {


                    foreach (ManagementObject item in itemCol)
                    {
                        // A substring match, so "C:" matches any instance name that contains it.
                        if (!string.IsNullOrEmpty(diskName))
                        {
                            if (item["Name"].ToString().Contains(diskName))
                            {
                                foreach (string field in fields)
                                {
                                    if (!newDict.Keys.Contains(field))
                                        newDict.Add(field, decimal.Parse(item[field].ToString()));
                                }
                            }
                        }
                        else
                        {
                            foreach (string field in fields)
                            {
                                if (!newDict.Keys.Contains(field))
                                    newDict.Add(field, decimal.Parse(item[field].ToString()));
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseDetailsSwitch, 585);
                }
            }

            return newDict;
        }

        /// <summary>
        /// Resolves the query text and the namespace path, picks a local or remote scope and runs
        /// the search. Any exception is logged and returns null, which callers treat as a failed
        /// query.
        /// </summary>
        private static ManagementObjectCollection InitializeWMIObjects(string serverName, string query, string append)
        {
            try
            {
                xcDataManager dtManger = new WebDataManager();
                // The local CIMROOT holds the path looked up from the data file; the constant of
                // the same name is only its key.
                string CIMROOT = dtManger.getSQL(FILENAME, ServersOperation.CIMROOT);
                query = dtManger.getSQL(FILENAME, query);
                // The where clause is appended after a space. With an empty append this leaves
                // only a trailing space.
                query = query + " " + append;
                ManagementScope scope;
                string localMachineName = System.Environment.MachineName;
                // An exact, case-sensitive comparison. A matching name uses the default local
                // scope, and any other name is reached remotely at \\server plus the looked-up
                // path.
                if (serverName == localMachineName)
                {
                    scope = new ManagementScope();
                }
                else
                {
                    scope = new ManagementScope("\\\\" + serverName + CIMROOT);
                }
                ObjectQuery objQuery = new ObjectQuery(query);
                ManagementObjectSearcher objSearch = new ManagementObjectSearcher(scope, objQuery);
                return objSearch.Get();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), Traverse.TraverseDetailsSwitch, 586);

                return null;
            }
        }

        /// <summary>
        /// Splits whole seconds into days, hours, minutes and seconds. Example: 93,784 gives 1 day,
        /// 2 hours, 3 minutes and 4 seconds.
        /// </summary>
        private void ConvertSecondToDays(ulong seconds, out ulong day, out int hours, out int minutes, out int second)
        {
            second = (int)(seconds) % 60;
            minutes = (int)(seconds / 60) % 60;
            hours = (int)((seconds / 3600) % 24);
            day = (seconds / 86400);
        }
    }


    /// <summary>
    /// Drives the site-activity report, in summary or detail form, over a date range.
    /// </summary>
    public class SiteActivityOperation : OperationBase
    {
        /// <summary>
        /// Static and shared by every instance. GetSiteHits sets it and CheckForLogging reads it,
        /// so it holds the date from the latest GetSiteHits call.
        /// </summary>
        static DateTime startDate;

        /// <summary>
        /// Turns on the storage, activity, date-range and discovery-offset handling in the base
        /// class for this report.
        /// </summary>
        public SiteActivityOperation()
        {
            ProcessStorage = true;
            ProcessSiteStorage = true;
            ProcessActivity = true;
            SCLevelReport = true;
            ProcessDatesParm = true;
            ProcessDatesParmRange = true;
            CalculateDiscoveryOffset = true;
        }

        /// <summary>
        /// Exceptions are logged at Info level and not rethrown, so the cached table is returned as
        /// it stands.
        /// </summary>
        public override void ProcessCachedReportData(ref DataTable dt)
        {
            try
            {

                ReportsCommon.PrependFarmName(ref dt, trv);
            }
            catch (Exception ex)
            {

                LoggingUtil.WriteTrace(TraceLevel.Info, "ProcessCachedReportData SiteActivityOperation exception: " + ex.ToString(), Traverse.TraverseTimingSwitch);
            }
        }


        /// <summary>
        /// DateTime.Parse throws on an unparseable asOfDate before any query is built.
        /// </summary>
        public static DataSet GetSiteHits(string guid, string RootType, string asOfDate, string asOfDateEnd, string upperLevel, List<galsaRio.Logic.PTTreeNode> selection, string sUser, bool isFromScheduler, string TaskID = null)
        {
            string targetTableName = "SITEACTIVITY";
            string isOffset = "false";
            string[] sParmsList = { asOfDate, asOfDateEnd, isOffset };
            startDate = DateTime.Parse(asOfDate);
            bool isRead = true;
            // A null or empty upperLevel selects the detail table and sets isRead to false;
            // otherwise the summary table is used with isRead true.
            if (string.IsNullOrEmpty(upperLevel))
            {
                targetTableName = "SITEACTIVITYDTL";
                isRead = false;
            }

            // The table name doubles as a column name, so the column list follows the table that
            // was chosen.
            string[] sArray = { "WAPINIT", "SITE", "WEB", "SITEURL", "WEBURL", "SITEGUID", "WEBGUID", targetTableName, "rowOrder", "LastAccessed", "isANL", "Experience" };

            return ReportsCommon.GetTraverseDS(SPLevel.SITE, targetTableName, sArray, sParmsList, guid, RootType, isRead, isFromScheduler, sUser, null, selection, TaskID);
        }
        /// <summary>
        /// Decides from the stored start date only.
        /// </summary>
        public override bool CheckForLogging(string sLoggingConnString)
        {
            return SPAccess.CheckForLogging(startDate);

        }

        /// <summary>
        /// Index 2 matches the position of isOffset in the list GetSiteHits builds. Only the exact
        /// text "false" turns off offset discovery; any other value leaves it as it is.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            if (sAuxilliary[2].ToString() == "false")
            {
                trv.blnOffsetDiscovery = false;
            }
            return null;
        }

        /// <summary>
        /// Does nothing before version 14 or when the check for installed MOSS fails.
        /// </summary>
        public override void PostProcessReportData(ref DataTable dt)
        {
            if (CoreSPCompatible.VersionNumber < SPVersion.SPV14) return;
            if (!SPAccess.isMossInstalled()) return;
            // The rows are copied out and the table cleared, so every row is re-imported with
            // isANL set to "2".
            DataTable dtShadowCopy = dt.Copy();
            dt.Clear();

            for (int i = 0, j = dtShadowCopy.Rows.Count; i < j; i++)
            {
                DataRow dr = dtShadowCopy.Rows[i];
                dr["isANL"] = "2";
                dt.ImportRow(dr);
            }
            dtShadowCopy.Clear();
            // Login names in the "Owner" column are cleaned after the re-import.
            UserNameCleaner.CleanLoginNames(ref dt, new System.Collections.Generic.List<string> { "Owner" }, false);
        }
    }
}
