// Stand-in for Telerik.Web.UI.RadDataPager (Telerik UI for ASP.NET AJAX): a pager built on ASP.NET's CompositeControl: it asks for the row count (TotalRowCountRequest), makes one link button a page for each button field (raising FieldCreated) and raises PageIndexChanged when one is clicked.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadDataPager : CompositeControl
    {
        private readonly List<RadDataPagerButtonField> fields = new List<RadDataPagerButtonField>();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadDataPagerButtonField> Fields { get { return fields; } }

        public int PageSize { get { object o = ViewState["PageSize"]; return o == null ? 1 : (int)o; } set { ViewState["PageSize"] = value; } }
        public int CurrentPageIndex { get { object o = ViewState["CurrentPageIndex"]; return o == null ? 0 : (int)o; } set { ViewState["CurrentPageIndex"] = value; } }
        /// <summary>
        /// PagedControlID is only stored here and pages nothing, whereas Telerik's pager uses it to
        /// find and page the named control.
        /// </summary>
        public string PagedControlID { get; set; }
        public string Skin { get; set; }

        public event EventHandler<RadDataPagerPageIndexChangeEventArgs> PageIndexChanged;
        public event EventHandler<RadDataPagerTotalRowCountRequestEventArgs> TotalRowCountRequest;
        public event EventHandler<RadDataPagerFieldCreatedEventArgs> FieldCreated;

        public int TotalRowCount
        {
            get
            {
                RadDataPagerTotalRowCountRequestEventArgs request = new RadDataPagerTotalRowCountRequestEventArgs();
                if (TotalRowCountRequest != null) TotalRowCountRequest(this, request);
                return request.TotalRowCount;
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (fields.Count == 0) fields.Add(new RadDataPagerButtonField { FieldType = PagerButtonFieldType.Numeric });
            int pages = Math.Max(1, (TotalRowCount + Math.Max(1, PageSize) - 1) / Math.Max(1, PageSize));
            foreach (RadDataPagerButtonField field in fields)
            {
                RadDataPagerFieldItem item = new RadDataPagerFieldItem(field);
                Controls.Add(item);
                // Every field gets one numbered button per page here, whatever its FieldType,
                // unlike Telerik's pager, where the field type decides between numeric,
                // next/previous and other buttons.
                for (int p = 0; p < pages; p++)
                {
                    LinkButton button = new LinkButton { ID = "p" + p, CommandName = "Page", CommandArgument = p.ToString(), Text = (p + 1).ToString(), Enabled = p != CurrentPageIndex };
                    item.Controls.Add(button);
                }
                if (FieldCreated != null) FieldCreated(this, new RadDataPagerFieldCreatedEventArgs(item));
            }
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs command = args as CommandEventArgs;
            if (command == null || command.CommandName != "Page") return false;
            CurrentPageIndex = int.Parse(Convert.ToString(command.CommandArgument));
            if (PageIndexChanged != null) PageIndexChanged(this, new RadDataPagerPageIndexChangeEventArgs(CurrentPageIndex));
            ChildControlsCreated = false;
            return true;
        }
    }
}
