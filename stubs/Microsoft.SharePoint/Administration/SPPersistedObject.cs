// Stand-in for Microsoft.SharePoint.Administration.SPPersistedObject: a named object of the farm's
// configuration with an id, a parent and a property bag.
using System;
using System.Collections;

namespace Microsoft.SharePoint.Administration
{
    public class SPPersistedObject
    {
        private Hashtable properties = new Hashtable();

        protected SPPersistedObject()
        {
            Id = Guid.NewGuid();
        }

        protected SPPersistedObject(string name, SPPersistedObject parent) : this()
        {
            Name = name;
            Parent = parent;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public virtual string DisplayName { get { return Name; } }
        public SPPersistedObject Parent { get; internal set; }
        public Hashtable Properties { get { return properties; } }

        public SPFarm Farm
        {
            get
            {
                for (SPPersistedObject o = this; o != null; o = o.Parent)
                    if (o is SPFarm) return (SPFarm)o;
                return SPFarm.Local;
            }
        }

        /// <summary>
        /// Update and Delete do nothing in this stub, while SharePoint's save the object to, or
        /// remove it from, the configuration database.
        /// </summary>
        public virtual void Update()
        {
        }

        public virtual void Delete()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
