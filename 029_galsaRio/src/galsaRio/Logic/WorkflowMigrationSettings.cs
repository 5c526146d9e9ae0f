/*
 * Plain serializable holder of two URL strings and two lists; only members marked DataMember take
 * part in data contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace galsaRio.Logic
{
    [Serializable]
    [DataContract]
    public class WorkflowMigrationSettings
    {
        [DataMember]
        public string sourceWebUrl { get; set; }

        /// <summary>
        /// No initializer, so this list stays null until assigned or read back from serialized
        /// data.
        /// </summary>
        [DataMember]
        public List<WorkflowAssociationMigrationData> workflowMigrationData { get; set; }

        [DataMember]
        public string srcFarmUrl { get; set; }

        [DataMember]
        public List<string> ReusableWFNames { get; set; }
    }
}
