// Stand-in for Microsoft.SharePoint.Administration.SPService: a farm service with its timer jobs.
namespace Microsoft.SharePoint.Administration
{
    public class SPService : SPPersistedObject
    {
        private readonly SPJobDefinitionCollection jobDefinitions;

        protected SPService()
        {
            jobDefinitions = new SPJobDefinitionCollection(this);
        }

        internal SPService(string name, SPFarm farm) : base(name, farm)
        {
            jobDefinitions = new SPJobDefinitionCollection(this);
        }

        public SPJobDefinitionCollection JobDefinitions { get { return jobDefinitions; } }

        private readonly SPServiceApplicationCollection applications = new SPServiceApplicationCollection();
        public SPServiceApplicationCollection Applications { get { return applications; } }

        private readonly System.Collections.Generic.List<SPServiceInstance> instances = new System.Collections.Generic.List<SPServiceInstance>();

        /// <summary>The servers' instances of this service.</summary>
        public System.Collections.Generic.ICollection<SPServiceInstance> Instances { get { return instances; } }
    }
}
