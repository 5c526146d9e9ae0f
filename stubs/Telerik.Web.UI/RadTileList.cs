// Stand-in for Telerik.Web.UI.RadTileList (Telerik UI for ASP.NET AJAX): a list of tiles in groups; it renders its groups and tiles and raises TileClick.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadTileList : WebControl, INamingContainer
    {
        private readonly TileGroupCollection groups;

        public RadTileList()
            : base(HtmlTextWriterTag.Div)
        {
            groups = new TileGroupCollection(this);
            groups.Add(new TileGroup());
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TileGroupCollection Groups { get { return groups; } }

        public string Skin { get; set; }
        public bool AutoPostBack { get; set; } = true;
        /// <summary>
        /// TileRows and SelectionMode are only stored here: groups render one after another with
        /// their tiles in order, whereas Telerik's tile list lays tiles out in TileRows rows.
        /// </summary>
        public int TileRows { get; set; }
        public TileListSelectionMode SelectionMode { get; set; }
        public string OnClientTileClicking { get; set; }

        public event TileListEventHandler TileClick;

        internal void AttachTile(RadBaseTile tile)
        {
            if (tile.Parent == null) Controls.Add(tile);
        }

        internal void RaiseTileClick(RadBaseTile tile)
        {
            if (TileClick != null) TileClick(this, new TileListEventArgs(tile));
        }

        public IList<RadBaseTile> GetAllTiles()
        {
            return groups.SelectMany(g => g.Tiles).ToList();
        }

        public RadBaseTile GetTileByName(string name)
        {
            return GetAllTiles().FirstOrDefault(t => t.Name == name);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (TileGroup group in groups)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtlGroup");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                if (!string.IsNullOrEmpty(group.Title))
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.H3);
                    writer.WriteEncodedText(group.Title);
                    writer.RenderEndTag();
                }
                foreach (RadBaseTile tile in group.Tiles) tile.RenderControl(writer);
                writer.RenderEndTag();
            }
        }
    }
}
