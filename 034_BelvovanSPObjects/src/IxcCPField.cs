/*
 * Describes one field through its ids, names, type information, visibility and locking flags,
 * description and schema XML. The field can also hand back a taxonomy view of itself, and Update
 * is called after the settable values have been changed.
 */
using System;
using Microsoft.SharePoint;

namespace Belvovan.SPObjects
{
    public interface IxcCPField
    {
        Guid Id { get; }
        string SourceId { get; }
        string Title { get; set; }
        string InternalName { get; }
        /// <summary>
        /// FieldType gives the SharePoint enum value, while TypeAsString gives the type name as
        /// text.
        /// </summary>
        SPFieldType FieldType { get; }
        string TypeAsString { get; }
        /// <summary>
        /// Nullable, so a missing setting can be told apart from an explicit false.
        /// </summary>
        Boolean? ShowInListSettings { get; }
        Boolean ReadOnlyField { get; }
        Boolean Reorderable { get; }
        Boolean Hidden { get; }
        Boolean? AllowDeletion { get; set; }
        Boolean Sealed { get; set; }
        string SchemaXml { get; set; }
        string TypeShortDescription { get;  }
        string Description { get; set; }
        /// <summary>
        /// Returns the taxonomy form of this field; IxcCPTaxonomyField.GetTaxonomyFieldAsField
        /// converts in the other direction.
        /// </summary>
        IxcCPTaxonomyField GetTaxonomyField();
        void Update();
    }
}
