using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace galsaRio.Logic
{
    /// <summary>
    /// Binary serialization stores the auto-property backing fields, so renaming a property breaks
    /// previously saved data.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WorkflowMigrationSettings
    {
        public string sourceWebUrl { get; set; }

        /// <summary>
        /// No constructor fills these lists, so they stay null until assigned.
        /// </summary>
        public List<WorkflowAssociationMigrationData> workflowMigrationData { get; set; }

        public string srcFarmUrl { get; set; }

        public List<string> ReusableWFNames { get; set; }
    }
}
