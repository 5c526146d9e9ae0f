// Stand-in for Microsoft.SharePoint.Taxonomy.TaxonomyField: a managed metadata column, whose values
// are terms of a term set (TermSetId, below AnchorId) of a term store (SspId).
using System;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyField : SPField
    {
        public TaxonomyField(SPFieldCollection fields, string fieldName)
            : base(fields, System.Xml.XmlConvert.EncodeLocalName(fieldName), fieldName, SPFieldType.Invalid)
        {
            TextField = Guid.NewGuid();
            Open = false;
            UserCreated = true;
        }

        public Guid SspId { get; set; }
        public Guid TermSetId { get; set; }
        public Guid AnchorId { get; set; }
        public Guid TextField { get; private set; }
        public bool AllowMultipleValues { get; set; }
        public bool Open { get; set; }
        public bool CreateValuesInEditForm { get; set; }
        public bool IsPathRendered { get; set; }
        public bool UserCreated { get; set; }
        public bool Indexed { get; set; }
        public bool NoCrawl { get; set; }
        public bool EnforceUniqueValues { get; set; }

        /// <summary>The default value read as a taxonomy value ("label|guid"), or null when there is none.</summary>
        public object DefaultValueTyped
        {
            get
            {
                if (string.IsNullOrEmpty(DefaultValue)) return null;
                if (AllowMultipleValues) return new TaxonomyFieldValueCollection(DefaultValue);
                return new TaxonomyFieldValue(DefaultValue);
            }
        }

        public void SetFieldValue(SPListItem item, Term term)
        {
            TaxonomyFieldValue value = new TaxonomyFieldValue(this) { Label = term.Name, TermGuid = term.Id.ToString() };
            SetFieldValue(item, value);
        }

        public void SetFieldValue(SPListItem item, TaxonomyFieldValue taxValue)
        {
            item[InternalName] = taxValue;
        }

        public void SetFieldValue(SPListItem item, TaxonomyFieldValueCollection taxValueCollection)
        {
            item[InternalName] = taxValueCollection;
        }

        /// <summary>Saves the column (with pushChangesToLists, the lists that use it get the change too).</summary>
        public void Update(bool pushChangesToLists)
        {
            Update();
        }

        /// <summary>The character between a term's label and its id in a field value ("label|id").</summary>
        public const char TaxonomyGuidLabelDelimiter = '|';
    }
}
