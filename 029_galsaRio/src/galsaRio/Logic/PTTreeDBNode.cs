/*
 * Holds a tree node as a flat record with one property per value. It covers the ids and parent id,
 * type and name, display flags, action, URL, image, one GUID for each level from farm to item, and
 * an aux string. PTTreeNode keeps its level GUIDs and names inside an aux dictionary instead.
 */
using System;
using System.Linq;
using Belvovan.CommonCore;

namespace galsaRio.Logic
{
    /// <summary>
    /// This class is used to store the data and restore the data from the database
    /// </summary>
    public class PTTreeDBNode
    {
        public int NodeId { get; set; }
        public int Id { get; set; }
        public String Name { get; set; }
        public String Type { get; set; }
        public Guid _Guid { get; set; }
        public int ParentId { get; set; }

        public bool ShowCheckBox { get; set; }
        public bool IsAccessible { get; set; }
        public bool AllEditable { get; set; }
        public bool ChooseItems { get; set; }
        public bool AllChildren { get; set; }

        public String Action { get; set; }
        public String Url { get; set; }
        public String Image { get; set; }

        public Guid FarmGuid { get; set; }
        public Guid WapGuid { get; set; }
        public Guid SiteGuid { get; set; }
        public Guid WebGuid { get; set; }
        public Guid ListGuid { get; set; }
        public Guid ItemGuid { get; set; }

        public String Aux { get; set; }

        public PTTreeDBNode()
        {

        }

       

    }
}
