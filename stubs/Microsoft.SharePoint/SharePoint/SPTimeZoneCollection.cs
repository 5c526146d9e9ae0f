// Stand-in for Microsoft.SharePoint.SPTimeZoneCollection: the time zones offered to a web.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPTimeZoneCollection : IEnumerable<SPTimeZone>
    {
        private readonly List<SPTimeZone> zones;

        internal SPTimeZoneCollection(List<SPTimeZone> zones)
        {
            this.zones = zones;
        }

        public int Count { get { return zones.Count; } }
        public SPTimeZone this[int index] { get { return zones[index]; } }
        public IEnumerator<SPTimeZone> GetEnumerator() { return zones.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
