namespace Belvovan.AdminBridge.Logic.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represent audit log application setting.
    /// </summary>
    [Serializable]
    public class AuditLogAppSettings
    {
        /// <summary>
        /// Initializes a new instance of the AuditLogAppSettings class.
        /// </summary>
        public AuditLogAppSettings()
        {
            this.IncludedWebApplications = new List<string>();
        }

        /// <summary>
        /// Gets the included web applications.
        /// </summary>
        public List<string> IncludedWebApplications { get; set; }

        /// <summary>
        /// Gets or sets the connection string of audit log transfer database.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets the processing interval in seconds.
        /// </summary>
        public int ProcessInterval { get; set; }

        /// <summary>
        /// Loads the application settings.
        /// </summary>
        /// <param name="includedWebApplications">Included web application Ids.</param>
        /// <param name="connectionString">Datbase connection string.</param>
        /// <param name="processInterval">Processing interval in seconds.</param>
        public void Load(string includedWebApplications, string connectionString, string processInterval)
        {
            try
            {
                if (!string.IsNullOrEmpty(includedWebApplications))
                {
                    // Entries are appended, not replaced, so calling Load twice duplicates them;
                    // empty entries such as from "a,,b" are kept as empty strings after trimming.
                    this.IncludedWebApplications.AddRange(includedWebApplications.Split(new[] { ',' }));
                    for (int i = 0; i < this.IncludedWebApplications.Count; i++)
                    {
                        this.IncludedWebApplications[i] = this.IncludedWebApplications[i].Trim();
                    }
                }
                else
                {
                    //If included web application IDs are not found, include all the web applications.
                    foreach (Microsoft.SharePoint.Administration.SPWebApplication webApp in Belvovan.SPAccessCore.SPAccessC.GetWebApplications())
                    {
                        if (!webApp.IsAdministrationWebApplication)
                        {
                            this.IncludedWebApplications.Add(webApp.Id.ToString());
                        }
                    }
                }
                
                this.ConnectionString = connectionString;
                if (!string.IsNullOrEmpty(processInterval))
                {
                    // Only plain digit strings are accepted; "-5", " 30" or "1.5" leave
                    // ProcessInterval unchanged, 0 by default.
                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"^\d+$"); // New RegEx instance.
                    if (re.IsMatch(processInterval))
                    {
                        // Conversion is to a 32-bit value, so digits above 2147483647
                        // throw OverflowException and end up in the trace from the catch block.
                        this.ProcessInterval = Convert.ToInt32(processInterval);
                    }
                }
            }
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(
                   System.Diagnostics.TraceLevel.Error, 
                   ex.ToString(), 
                   Belvovan.Core.Logic.AuditTransfer.AuditTransferSwitch, 
                   10);
            }
        }
    }
}
