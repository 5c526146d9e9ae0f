/*
 * Wraps a client object model View behind the IxcCPView interface. The constructor loads the ID,
 * query, row limit, scope, title, hidden flag, view fields and server-relative URL in a single
 * round trip. It also builds the view field wrapper once, so the getters that follow read those
 * values without a server call. Update is the only member that sends changes, and it sends them at
 * once.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.Security.Permissions;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.Web_Services;

namespace Belvovan.SPAccessCore.ClientOM
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class CPViewClient : Belvovan.SPObjects.IxcCPView
    {
        private View view;
        private CPViewFieldCollectionClient viewFields;

        public CPViewClient(View v)
        {
            view = v;
            // Each new CPViewClient costs one server round trip here.
            LoadView(view);
        }

        private void LoadView(View view)
        {
            // Property selectors keep the request to the listed properties instead of the whole
            // view.
            view.Context.Load(view, v => v.Id, v => v.ViewQuery, v => v.RowLimit, v => v.Scope, v => v.Title, v => v.Hidden, v => v.ViewFields, v => v.ServerRelativeUrl);
            view.Context.ExecuteQuery();
            // The field wrapper is created after the load, so it is built on the loaded ViewFields
            // collection.
            viewFields = new CPViewFieldCollectionClient(view.ViewFields);
        }

        #region IxcCPView Members

        public Guid Id
        {
            get { return view.Id; }
        }

        /// <summary>
        /// Get CAML Query, use for view
        /// </summary>
        public string ViewQuery
        {
            get { return view.ViewQuery; }
        }

        public uint RowLimit
        {
            get { return view.RowLimit; }
        }

        public string Title
        {
            get { return view.Title; }
        }

        public Belvovan.SPObjects.IxcCPViewFieldCollection ViewFields
        {
            get { return viewFields; }
        }

        /// <summary>
        /// Get Attribute Hidden for View
        /// </summary>
        public bool Hidden
        {
            get { return view.Hidden; }
        }

        public bool DefaultView
        {
            get { return view.DefaultView; }
        }

        public string Url
        {
            get { return view.ServerRelativeUrl; }
        }

        public string Query
        {
            // Returns the same CAML text as ViewQuery.
            get
            {
                return view.ViewQuery;
            }
        }

        public string Joins
        {
            get { return view.ViewJoins; }
        }

        public string ProjectedFields
        {
            get { return view.ViewProjectedFields; }
        }

        public bool Paged
        {
            get { return view.Paged; }
        }

        public string ViewType
        {
            get { return view.ViewType; }
        }

        /// <summary>
        /// Get attribute PersonalView for View
        /// </summary>
        public bool PersonalView
        {
            get { return view.PersonalView; }
        }

        public System.Collections.Specialized.StringCollection FieldsStringCollection
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Queues the update and sends it in one request, so changes made to the view are saved
        /// when this call returns.
        /// </summary>
        public void Update()
        {
            view.Update();
            view.Context.ExecuteQuery();
        }

        public Belvovan.SPObjects.IxcCPView Clone()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
