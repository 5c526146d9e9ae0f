// Stand-in for Microsoft.SharePoint.Administration.SPJobDefinitionCollection: the timer jobs of a web
// application or service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly List<SPJobDefinition> jobs = new List<SPJobDefinition>();

        internal SPJobDefinitionCollection(SPPersistedObject parent)
        {
            Parent = parent;
        }

        public SPPersistedObject Parent { get; private set; }
        public int Count { get { return jobs.Count; } }
        public SPJobDefinition this[Guid id] { get { return jobs.Find(j => j.Id == id); } }

        public T GetValue<T>(string name) where T : SPJobDefinition
        {
            foreach (SPJobDefinition j in jobs)
                if (j is T && string.Equals(j.Name, name, StringComparison.OrdinalIgnoreCase)) return (T)j;
            return null;
        }

        internal void Save(SPJobDefinition job)
        {
            if (!jobs.Contains(job))
            {
                if (jobs.Exists(j => string.Equals(j.Name, job.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new SPDuplicateObjectException("A timer job named " + job.Name + " already exists.");
                jobs.Add(job);
            }
        }

        public void Remove(Guid id)
        {
            jobs.RemoveAll(j => j.Id == id);
        }

        /// <summary>Runs every job that is not disabled (a pass of the timer service).</summary>
        internal void RunAll()
        {
            foreach (SPJobDefinition job in jobs.ToArray())
                if (!job.IsDisabled) job.RunNow();
        }

        public IEnumerator<SPJobDefinition> GetEnumerator() { return jobs.ToArray().AsEnumerable().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
