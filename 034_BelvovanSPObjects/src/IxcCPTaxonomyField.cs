/*
 * Taxonomy field wrapper: it binds to a term set through TermSetId, AnchorId and SspId and writes
 * item values in several forms. It also carries the usual field flags, a default value and Update.
 * The underlying field is available untyped, or as IxcCPField through GetTaxonomyFieldAsField.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPTaxonomyField
    {
        /// <summary>
        /// TextField is typed as a Guid, not a string.
        /// </summary>
        Guid TextField { get; }
        Guid TermSetId { get; set; }
        Guid AnchorId { get; set; }

        bool AllowMultipleValues { get; set; }
        bool Required { get; set; }

        /// <summary>
        /// An item value is written from a value collection, from a formatted string of term
        /// values, from a single value or from a term name.
        /// </summary>
        void SetFieldValue(IxcCPListItem cpListItem, IxcCPTaxonomyFieldValueCollection cpTaxonomyFieldValueCollection);
        void SetFieldValueByValueCollection(IxcCPListItem cpListItem, string formattedTermValues);
        void SetFieldValue(IxcCPListItem cpListItem, IxcCPTaxonomyFieldValue cpTaxonomyFieldValue);
        void SetFieldValueByTermName(IxcCPListItem item, string termName);

        object WrappedObject { get; }
        string Title { get; }
        Guid Id { get; }
        bool Open { get; set; }
        /// <summary>
        /// Builds a single taxonomy value from term text, which can then be passed to
        /// SetFieldValue.
        /// </summary>
        IxcCPTaxonomyFieldValue GetFieldValueAsTaxonomyFieldValue(string termText);

        Guid SspId { get; set; }

        string DefaultValueTyped { get; }
        /// <summary>
        /// Like WrappedObject, this returns an untyped object that callers must cast.
        /// </summary>
        object GetTaxonomyField();
        IxcCPField GetTaxonomyFieldAsField();
        bool Indexed { get; set; }
        /// <summary>
        /// Nullable, matching IxcCPField.AllowDeletion.
        /// </summary>
        bool? AllowDeletion { get; set; }
        bool NoCrawl { get; set; }
        string Description { get; set; }
        bool EnforceUniqueValues { get; set; }
        string DefaultValue { get; set; }
        bool UserCreated { get; set; }
        void Update();
        string InternalName { get; }
    }
}
