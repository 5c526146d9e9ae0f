/*
 * Carries one operation's data: a task ID, a job contract, the farm's ID and URL, a service URL, a
 * status string and a site GUID.
 */
using System;


namespace galsaRio.Logic
{
    public class MFOperation
    {
        public string TaskId { get; set; }
        public xcJobDataContract Job { get; set; }
        public string FarmId { get; set; }
        
        public string FarmUrl { get; set; }
        public string ServiceUrl { get; set; } // Attribute Service URL

        public string Status { get; set; } // Attribute Status
        public Guid SiteId { get; set; } // Attribute Site Id

    }    
}
