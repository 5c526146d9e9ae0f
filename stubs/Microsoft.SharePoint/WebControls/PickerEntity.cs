// Stand-in for Microsoft.SharePoint.WebControls.PickerEntity: one entry of a people picker, typed or
// resolved against the farm's users.
using System;
using System.Collections;

namespace Microsoft.SharePoint.WebControls
{
    [Serializable]
    public class PickerEntity
    {
        private readonly Hashtable entityData = new Hashtable();

        public string Key { get; set; }
        public string DisplayText { get; set; }
        public string Description { get; set; }
        public string EntityType { get; set; }
        public bool IsResolved { get; set; }
        public Hashtable EntityData { get { return entityData; } }
    }
}
