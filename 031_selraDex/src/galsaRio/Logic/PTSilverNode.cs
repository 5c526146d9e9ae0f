/*
 * Represents one node of a farm hierarchy built from a Telerik DataRow, and decides whether two
 * nodes denote the same item. The constructor copies whichever farm, site and web GUID columns the
 * row's table has, then picks the node's own guid from the column that matches its NodeType. isMe
 * compares nodes by type string, farm and guid, then adds checks that depend on the level.
 */
using Telerik.Data;

namespace galsaRio.Logic
{
    public class PTSilverNode
    {
        // some constants
        private string[] ColumnNames = new string[] { "FARMGUID", "WAPGUID", "SITEGUID", "WEBGUID", "LISTGUID", "USER" };

        // persistent values
        public string type;
        public string guid;
        public string FARMGUID;
        public string SITEGUID;
        public string WEBGUID;

        // updatable values
        public string name = "N/A";

        /// <summary>
        /// WAP and LIST nodes get a guid only when their column exists; otherwise it stays null.
        /// USER nodes reuse the web GUID and read their name from the USER column, which is read
        /// without checking that it exists.
        /// </summary>
        public PTSilverNode(DataRow row, NodeType type)
        {
            DataTable table = row.Table;

            // The type is stored as the enum name string, which is the form isMe compares against.
            this.type = type.ToString();

            if (table.ContainsColumn("FARMGUID") == true)
                FARMGUID = row["FARMGUID"].ToString();
            if (table.ContainsColumn("SITEGUID") == true)
                SITEGUID = row["SITEGUID"].ToString();
            if (table.ContainsColumn("WEBGUID") == true)
                WEBGUID = row["WEBGUID"].ToString();

            if (type == NodeType.FARM)
                guid = FARMGUID;
            else if (type == NodeType.WAP && table.ContainsColumn("WAPGUID") == true)
                guid = row["WAPGUID"].ToString();
            else if (type == NodeType.SITE)
                guid = SITEGUID;
            else if (type == NodeType.WEB || type == NodeType.USER)
                guid = WEBGUID;
            else if (type == NodeType.LIST && table.ContainsColumn("LISTGUID") == true)
                guid = row["LISTGUID"].ToString();


            if (type == NodeType.USER)
                name = row["USER"].ToString();
        }

        public bool isMe(PTSilverNode anotherNode)
        {
            if (this.type != anotherNode.type
                || this.FARMGUID != anotherNode.FARMGUID 
                || this.guid != anotherNode.guid)
                return false;

            if (this.type == NodeType.FARM.ToString() || this.type == NodeType.WAP.ToString()
                || this.SITEGUID != anotherNode.SITEGUID)
                return true;

            if (this.WEBGUID != anotherNode.WEBGUID)
                return false;

            if (this.type == NodeType.WEB.ToString() || this.type == NodeType.LIST.ToString())
                return true;

            // A user's guid is the web's GUID, so the name is what tells two users of the same web
            // apart.
            if (this.type == NodeType.USER.ToString()) // names must match for users only
                return (this.name == anotherNode.name);

            return true;
        }
    }
}
