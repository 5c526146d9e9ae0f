/*
 * Views: id, query strings, row limit, title and displayed fields, with flags for hidden, default,
 * paged and personal views. They also give URL, joins, projected fields and view type, plus Update
 * and Clone. The collection looks views up by Guid, index or title.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Belvovan.SPObjects
{
    public interface IxcCPView
    {
        Guid Id { get; }
        string ViewQuery { get; }
        uint RowLimit { get; }
        string Title { get; }
        IxcCPViewFieldCollection ViewFields { get; }
        bool Hidden { get; }
        bool DefaultView { get; }
        string Url { get; }
        string Query { get; }
        string Joins { get; }
        string ProjectedFields { get; }
        bool Paged { get; }
        string ViewType { get; }
        bool PersonalView { get; }
        /// <summary>
        /// The displayed field names again, as a System.Collections.Specialized.StringCollection.
        /// </summary>
        StringCollection FieldsStringCollection { get; }
        void Update();
        /// <summary>
        /// Returns a separate IxcCPView object.
        /// </summary>
        IxcCPView Clone();
    }

    public interface IxcCPViewCollection : IEnumerable<IxcCPView>
    {
        IxcCPView this[Guid guid] { get; }
        IxcCPView this[int iIndex] { get; }
        IxcCPView this[string strTitle] { get; }
    }
}
