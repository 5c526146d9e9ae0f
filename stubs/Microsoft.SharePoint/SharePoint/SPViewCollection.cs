// Stand-in for Microsoft.SharePoint.SPViewCollection: a list's views, by title; a missing title
// throws.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPViewCollection : SPBaseCollection, IEnumerable<SPView>
    {
        private readonly List<SPView> views = new List<SPView>();

        internal SPViewCollection()
        {
        }

        public int Count { get { return views.Count; } }
        public SPView this[int index] { get { return views[index]; } }

        public SPView this[string strDisplayName]
        {
            get
            {
                SPView view = views.Find(v => string.Equals(v.Title, strDisplayName, StringComparison.OrdinalIgnoreCase));
                if (view == null) throw new ArgumentException("Value does not fall within the expected range. View '" + strDisplayName + "' does not exist.");
                return view;
            }
        }

        internal void AddView(SPView view)
        {
            views.Add(view);
        }

        public IEnumerator<SPView> GetEnumerator() { return views.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public SPView this[Guid guid]
        {
            get
            {
                SPView view = views.Find(v => v.ID == guid);
                if (view == null) throw new ArgumentException("Value does not fall within the expected range.");
                return view;
            }
        }

        /// <summary>The kinds of view Add can create.</summary>
        public enum SPViewType
        {
            Html,
            Grid,
            Calendar,
            Recurrence,
            Chart,
            Gantt
        }

        internal SPList ParentList { get; set; }

        public void Delete(Guid viewId)
        {
            if (views.RemoveAll(v => v.ID == viewId) == 0) throw new ArgumentException("Value does not fall within the expected range.");
        }

        /// <summary>Adds a view with the given columns, query and paging; a default view goes first.</summary>
        public SPView Add(string strViewName, System.Collections.Specialized.StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault, SPViewType type, bool bPersonalView)
        {
            SPView view = new SPView(ParentList, strViewName);
            view.Query = strQuery ?? "";
            view.RowLimit = iRowLimit;
            view.Paged = bPaged;
            view.Type = type.ToString().ToUpperInvariant();
            view.SetPersonal(bPersonalView);
            if (strCollViewFields != null)
                foreach (string field in strCollViewFields) view.ViewFields.Add(field);
            if (bMakeViewDefault) views.Insert(0, view);
            else views.Add(view);
            return view;
        }
    }
}
