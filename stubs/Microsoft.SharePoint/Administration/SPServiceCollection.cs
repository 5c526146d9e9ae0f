// Stand-in for Microsoft.SharePoint.Administration.SPServiceCollection: the farm's services.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceCollection : IEnumerable<SPService>
    {
        private readonly List<SPService> services = new List<SPService>();
        private readonly SPFarm farm;

        internal SPServiceCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        internal void Add(SPService service)
        {
            service.Parent = farm;
            services.Add(service);
        }

        public int Count { get { return services.Count; } }

        public T GetValue<T>() where T : SPService
        {
            foreach (SPService s in services)
                if (s is T) return (T)s;
            return null;
        }

        public T GetValue<T>(string name) where T : SPService
        {
            foreach (SPService s in services)
                if (s is T && string.Equals(s.Name ?? "", name ?? "", StringComparison.OrdinalIgnoreCase)) return (T)s;
            return null;
        }

        public IEnumerator<SPService> GetEnumerator() { return services.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
