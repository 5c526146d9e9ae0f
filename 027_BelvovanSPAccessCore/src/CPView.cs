/*
 * Captures an SPView's ID, XML, query, row limit, title, fields, flags, URL, joins, projected
 * fields, type and personal flag at construction and serves them through read-only IxcCPView
 * properties. The cached values are a snapshot: edits made later on the SPView, even through
 * GetView, do not show in these properties. Clone takes a fresh snapshot of the current SPView
 * into a new CPView.
 */
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using System;
using System.Collections.Specialized;

namespace Belvovan.SPAccessCore
{
    public class CPView : IxcCPView
    {
        /// <summary>
        /// The live SharePoint view; GetView and Update work on it, while every other property
        /// reads the cached copies below.
        /// </summary>
        private SPView view;
        private Guid id;
        private string viewQuery;
        private uint rowLimit;
        private string title;
        IxcCPViewFieldCollection viewFields;
        private bool hidden;
        private bool defaultView;
        private string url;
        private string query;
        private string joins;
        private string projectedFields;
        private bool paged;
        private string viewType;
        private bool personalView;
        private StringCollection fieldsStringCollection;


        public CPView(SPView spView)
        {
            view = spView;
            id = view.ID;
            // The view XML comes from CoreSPCompatible.GetViewXml rather than from a direct SPView
            // property.
            viewQuery = CoreSPCompatible.GetViewXml(view);
            query = view.Query;
            rowLimit = view.RowLimit;
            title = view.Title;
            // Fields are kept twice: as a wrapper over the live SPViewFieldCollection and as a
            // StringCollection copied at this moment.
            viewFields = new CPViewFieldCollection(view.ViewFields);
            fieldsStringCollection = view.ViewFields.ToStringCollection();
            hidden = view.Hidden;
            defaultView = view.DefaultView;
            url = view.ServerRelativeUrl;
            joins = view.Joins;
            projectedFields = view.ProjectedFields;
            paged = view.Paged;
            viewType = view.Type;
            personalView = view.PersonalView;
        }

        /// <summary>
        /// Used only by Clone, which fills the fields through an object initializer.
        /// </summary>
        private CPView()
        {
        }

        #region IxcCPView Members

        public SPView GetView()
        {
            return view;
        }

        public Guid Id
        {
            get { return id; }
        }

        public string ViewQuery
        {
            get { return viewQuery; }
        }

        public uint RowLimit
        {
            get { return rowLimit; }
        }

        public string Title
        {
            get { return title; }
        }

        public IxcCPViewFieldCollection ViewFields
        {
            get { return viewFields; }
        }

        public bool Hidden
        {
            get { return hidden; }
        }

        public bool DefaultView
        {
            get { return defaultView; }
        }

        public string Url
        {
            get { return url; }
        }

        public string Query
        {
            get { return query; }
        }

        public string Joins
        {
            get { return joins; }
        }

        public string ProjectedFields
        {
            get { return projectedFields; }
        }

        public bool Paged
        {
            get { return paged; }
        }

        public string ViewType
        {
            get { return viewType; }
        }

        public bool PersonalView
        {
            get { return personalView; }
        }

        public StringCollection FieldsStringCollection
        {
            get { return fieldsStringCollection; }
        }

        #endregion

        /// <summary>
        /// Saves the live SPView; the cached properties have no setters, so changes must be made
        /// through GetView before calling this, and the cache is not refreshed afterwards.
        /// </summary>
        public void Update()
        {
            view.Update();
        } 

        /// <summary>
        /// Re-reads the current SPView rather than copying this object's cache, so the clone
        /// reflects edits made to the view since construction; each string is checked for null
        /// before Clone is called on it. The view field is not set, so the clone's GetView returns
        /// null.
        /// </summary>
        public IxcCPView Clone()
        {
            return new CPView
                       {
                           id = view.ID,
                           viewQuery = CoreSPCompatible.GetViewXml(view),
                           query = view.Query != null ? view.Query.Clone() as string : null,
                           rowLimit = view.RowLimit,
                           title = view.Title != null ? view.Title.Clone() as string : null,
                           viewFields = new CPViewFieldCollection(view.ViewFields),
                           fieldsStringCollection = view.ViewFields.ToStringCollection(),
                           hidden = view.Hidden,
                           defaultView = view.DefaultView,
                           url = view.ServerRelativeUrl != null ? view.ServerRelativeUrl.Clone() as string : null,
                           joins = view.Joins != null ? view.Joins.Clone() as string : null,
                           projectedFields = view.ProjectedFields != null ? view.ProjectedFields.Clone() as string : null,
                           paged = view.Paged,
                           viewType = view.Type != null ? view.Type.Clone() as string : null,
                           personalView = view.PersonalView,
                       };
        }
    }
}
