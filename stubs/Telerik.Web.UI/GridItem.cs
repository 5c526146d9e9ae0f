// Stand-in for Telerik.Web.UI.GridItem (Telerik UI for ASP.NET AJAX): one row of a RadGrid table, an HTML
// table row that is also a naming container for the controls in its cells.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class GridItem : TableRow, INamingContainer
    {
        private readonly GridTableView ownerTableView;
        private readonly int itemIndex;
        private readonly GridItemType itemType;
        private readonly Dictionary<string, TableCell> namedCells = new Dictionary<string, TableCell>();

        protected GridItem(GridTableView ownerTableView, int itemIndex, GridItemType itemType)
        {
            this.ownerTableView = ownerTableView;
            this.itemIndex = itemIndex;
            this.itemType = itemType;
            if (itemType == GridItemType.Header)
            {
                TableSection = TableRowSection.TableHeader;
            }
            else if (itemType == GridItemType.Pager || itemType == GridItemType.Footer)
            {
                TableSection = TableRowSection.TableFooter;
            }
        }

        public GridTableView OwnerTableView { get { return ownerTableView; } }

        public int ItemIndex { get { return itemIndex; } }

        /// <summary>
        /// Always the plain ItemIndex in this stub; in Telerik, an item of a detail table also
        /// carries the indexes of its parent items in this value.
        /// </summary>
        public string ItemIndexHierarchical { get { return itemIndex.ToString(); } }

        public GridItemType ItemType { get { return itemType; } }

        public object DataItem { get; set; }

        public virtual bool IsDataBound { get { return DataItem != null; } }

        public GridItemSelectableMode SelectableMode
        {
            get { object o = ViewState["SelectableMode"]; return o == null ? GridItemSelectableMode.ServerAndClientSide : (GridItemSelectableMode)o; }
            set { ViewState["SelectableMode"] = value; }
        }

        public bool Display
        {
            get { object o = ViewState["Display"]; return o == null || (bool)o; }
            set { ViewState["Display"] = value; }
        }

        public bool Expanded
        {
            get { object o = ViewState["Expanded"]; return o != null && (bool)o; }
            set { ViewState["Expanded"] = value; }
        }

        public virtual bool Selected
        {
            get
            {
                CheckBox box = SelectCheckBox;
                if (box != null)
                {
                    return box.Checked;
                }
                object o = ViewState["Selected"];
                return o != null && (bool)o;
            }
            set
            {
                if (value && SelectableMode == GridItemSelectableMode.None)
                {
                    return;
                }
                ViewState["Selected"] = value;
                CheckBox box = SelectCheckBox;
                if (box != null)
                {
                    box.Checked = value;
                }
            }
        }

        private CheckBox SelectCheckBox
        {
            get { return FindControl(GridClientSelectColumn.CheckBoxId) as CheckBox; }
        }

        /// <summary>True while the row shows its edit form.</summary>
        public virtual bool Edit
        {
            get { return IsInEditMode; }
            set
            {
                SetEditFlag(value);
                if (ownerTableView != null)
                {
                    ownerTableView.SetEditIndex(itemIndex, value);
                }
            }
        }

        public virtual bool IsInEditMode
        {
            get { object o = ViewState["Edit"]; return o != null && (bool)o; }
        }

        internal void SetEditFlag(bool value)
        {
            ViewState["Edit"] = value;
        }

        internal void AddNamedCell(string uniqueName, TableCell cell)
        {
            if (!string.IsNullOrEmpty(uniqueName))
            {
                namedCells[uniqueName] = cell;
            }
        }

        internal TableCell GetNamedCell(string uniqueName)
        {
            TableCell cell;
            if (uniqueName != null && namedCells.TryGetValue(uniqueName, out cell))
            {
                return cell;
            }
            throw new GridException("Cannot find a cell bound to column name '" + uniqueName + "'");
        }

        public virtual void FireCommandEvent(string commandName, object commandArgument)
        {
            RaiseBubbleEvent(this, new GridCommandEventArgs(this, this, new CommandEventArgs(commandName, commandArgument)));
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs command = args as CommandEventArgs;
            if (command != null && !(args is GridCommandEventArgs))
            {
                RaiseBubbleEvent(this, new GridCommandEventArgs(this, source, command));
                return true;
            }
            return false;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!Display)
            {
                Style["display"] = "none";
            }
            if (string.IsNullOrEmpty(CssClass))
            {
                CssClass = CssClassFor(itemType);
            }
            if (Selected)
            {
                CssClass = (CssClass + " rgSelectedRow").Trim();
            }
            base.Render(writer);
        }

        private static string CssClassFor(GridItemType type)
        {
            switch (type)
            {
                case GridItemType.Item: return "rgRow";
                case GridItemType.AlternatingItem: return "rgAltRow";
                case GridItemType.Header: return "";
                case GridItemType.Pager: return "rgPager";
                case GridItemType.NoRecordsItem: return "rgNoRecords";
                case GridItemType.CommandItem: return "rgCommandRow";
                case GridItemType.EditItem: return "rgEditRow";
                default: return "";
            }
        }
    

        /// <summary>The cell of the column with this UniqueName.</summary>
        public TableCell this[string columnUniqueName]
        {
            get { return GetNamedCell(columnUniqueName); }
        }

        public TableCell this[GridColumn column]
        {
            get { return GetNamedCell(column.UniqueName); }
        }
    }
}
