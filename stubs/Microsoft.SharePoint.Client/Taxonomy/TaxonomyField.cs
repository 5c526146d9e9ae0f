// Stands in for Microsoft.SharePoint.Client.Taxonomy.TaxonomyField of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyField : Field
    {
        public Guid SspId { get { return Get<Guid>(); } set { Set(value); } }
        public Guid TermSetId { get { return Get<Guid>(); } set { Set(value); } }
        public Guid AnchorId { get { return Get<Guid>(); } set { Set(value); } }
        public bool AllowMultipleValues { get { return Get<bool>(); } set { Set(value); } }
        public bool Open { get { return Get<bool>(); } set { Set(value); } }
        public Guid TextField { get { return Get<Guid>(); } }
        public bool UserCreated { get { return Get<bool>(); } set { Set(value); } }
        public bool IsPathRendered { get { return Get<bool>(); } }
        public ClientResult<TaxonomyFieldValue> GetFieldValueAsTaxonomyFieldValue(string fieldValue)
        {
            ClientResult<TaxonomyFieldValue> result = new ClientResult<TaxonomyFieldValue>();
            Queue(() => result.Value = TaxonomyFieldValue.Parse(fieldValue));
            return result;
        }
        /// <summary>
        /// The lcid argument is ignored in this stub, and the label is always the term's Name; the
        /// SharePoint client library uses lcid to pick the term's label in that language.
        /// </summary>
        public void SetFieldValueByTerm(ListItem item, Term term, int lcid)
        {
            Queue(delegate
            {
                FarmTaxonomy.SetValue(item.Server, Server, new[] { new TaxonomyFieldValue { Label = (string)ServerValues.Read(term.Server, "Name"), TermGuid = ServerValues.Read(term.Server, "Id").ToString(), WssId = -1 } });
            });
        }
        public void SetFieldValueByValue(ListItem item, TaxonomyFieldValue taxValue)
        {
            Queue(() => FarmTaxonomy.SetValue(item.Server, Server, new[] { taxValue }));
        }
        public void SetFieldValueByValueCollection(ListItem item, TaxonomyFieldValueCollection taxValueCollection)
        {
            Queue(() => FarmTaxonomy.SetValue(item.Server, Server, taxValueCollection.ToList()));
        }
        public ClientResult<bool> ValidateSetValue(ListItem item, TaxonomyFieldValue value)
        {
            ClientResult<bool> result = new ClientResult<bool>();
            Queue(() => result.Value = FarmTaxonomy.Validate(item.Server, Server, value));
            return result;
        }
    }
}
