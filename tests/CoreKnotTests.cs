using System;
using System.Collections.Generic;
using System.Data;
using Belvovan.Core.Logic.Operations.Analysis;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Belvovan.Tests
{
    /// <summary>The core jobs: settings, licence gate, a report and an action on the sample farm.</summary>
    public class CoreKnotTests
    {
        [Fact]
        public void Scratch()
        {
            SPFarm farm = SampleFarm.Load(); Environment.CurrentDirectory = SampleFarm.SourceFile("009_xcAdmin/src");
            
            {
                try { SNames.IsTrue("X"); Console.WriteLine("settings DISCOVERYTHREADS=" + SNames.IsThisSetting("DISCOVERYTHREADS", "4")); } catch (Exception e) { Console.WriteLine("SETTINGS " + e); }
                try { var s = CPLicenseActivator.GetStamp("", CoreCommon.GetCPCurrentVersion(false), true); Console.WriteLine("STAMP " + s); } catch (Exception e) { Console.WriteLine("STAMP " + e); }
                try
                {
                    ReportManager rm = new ReportManager(new List<PTTreeNode>(), false, "", "SAMPLE\\admin");
                    DataSet ds = rm.GetSiteStorage(false, "", "FARM", DateTime.Today.ToShortDateString(), "", "");
                    foreach (DataTable t in ds.Tables) { Console.WriteLine("TABLE " + t.TableName + " " + t.Rows.Count); foreach (DataRow r in t.Rows) Console.WriteLine(string.Join("|", r.ItemArray)); }
                }
                catch (Exception e) { Console.WriteLine("REPORT " + e); }
            }
        }
    }
}
