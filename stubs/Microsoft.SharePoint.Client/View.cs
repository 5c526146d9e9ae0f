// Stands in for Microsoft.SharePoint.Client.View of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class View : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Title { get { return Get<string>(); } set { Set(value); } }
        public bool DefaultView { get { return Get<bool>(); } }
        public bool Hidden { get { return Get<bool>(); } set { Set(value); } }
        public bool Paged { get { return Get<bool>(); } set { Set(value); } }
        public bool PersonalView { get { return Get<bool>(); } }
        public uint RowLimit { get { return Get<uint>(); } set { Set(value); } }
        [ServerName("Url")]
        public string ServerRelativeUrl { get { return Get<string>(); } }
        [ServerName("Query")]
        public string ViewQuery { get { return Get<string>(); } set { Set(value); } }
        [ServerName("Joins")]
        public string ViewJoins { get { return Get<string>(); } set { Set(value); } }
        [ServerName("ProjectedFields")]
        public string ViewProjectedFields { get { return Get<string>(); } set { Set(value); } }
        [ServerName("Type")]
        public string ViewType { get { return Get<string>(); } }
        public ViewScope Scope { get { return Get<ViewScope>(); } set { Set(value); } }
        public ViewFieldCollection ViewFields { get { return Child<ViewFieldCollection>("ViewFields"); } }
        internal override void OnRefresh(object server)
        {
            Microsoft.SharePoint.SPView view = server as Microsoft.SharePoint.SPView;
            if (view != null)
                SetLoaded("DefaultView", view == view.ParentList.DefaultView);
        }
        public void Update() { QueueUpdate(); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
    }
}
