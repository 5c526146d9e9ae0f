/*
 * Field collection as exposed by content types, lists and list items. Fields are found by Guid,
 * position, display name or internal name, are added from a schema XML string, by type name or as
 * taxonomy fields, and are deleted by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Belvovan.SPObjects
{
    public interface IxcCPFieldCollection : IEnumerable<IxcCPField>
    {
        IxcCPField this[Guid id] { get; }
        IxcCPField this[int iIndex] { get; }
        /// <summary>
        /// The string indexer takes a display name, whereas GetFieldByInternalName matches the
        /// internal name, so the two can return different fields for the same text.
        /// </summary>
        IxcCPField this[string displayName] { get; }
        Boolean ContainsField(string fieldName);
        IxcCPField GetField(string strName);
        void Delete(string strName);
        int Count { get; }
        IxcCPWeb Web { get; }
        string AddFieldAsXml(string strXml);
        /// <summary>
        /// Same as the overload above, but it also sets whether the field goes into the default
        /// view and which SPAddFieldOptions apply.
        /// </summary>
        string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op);
        IxcCPField GetFieldByInternalName(string strName);
        IxcCPField CreateNewField(string typeName, string displayName);
        /// <summary>
        /// Taxonomy fields are added and checked through their own interface rather than as
        /// IxcCPField.
        /// </summary>
        void Add(IxcCPTaxonomyField field);
        bool Exists(IxcCPTaxonomyField field);
    }
}
