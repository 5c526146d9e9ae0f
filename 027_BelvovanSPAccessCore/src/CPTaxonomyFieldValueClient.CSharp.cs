/*
 * Client object model counterparts of the server value wrappers, exposing CSOM taxonomy values
 * through the same Ixc interfaces. A value created from a field keeps that field and its
 * ClientContext, which it needs to parse label/GUID text through a temporary collection. The
 * collection wrapper grows by re-parsing its own text form with the added value appended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;


namespace Belvovan.SPAccessCore
{
    public class CPTaxonomyFieldValueClient : IxcCPTaxonomyFieldValue
    {
        /// <summary>
        /// PopulateFromLabelGuidPair replaces this reference, so a WrappedObject obtained before
        /// parsing no longer follows this wrapper.
        /// </summary>
        private Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValue spTaxonomyFieldValue;
        /// <summary>
        /// Set only by the field constructor; with the other constructor this and the context stay
        /// null and are passed as null when parsing.
        /// </summary>
        private Microsoft.SharePoint.Client.Taxonomy.TaxonomyField taxonomyField = null;
        private Microsoft.SharePoint.Client.ClientContext context = null;

        public CPTaxonomyFieldValueClient(Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValue taxonomyFieldValue)
        {
            spTaxonomyFieldValue = taxonomyFieldValue;
        }

        public CPTaxonomyFieldValueClient(IxcCPTaxonomyField field)
        {
            spTaxonomyFieldValue = new Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValue();

            // The new value holds no term yet: its term GUID is the empty GUID, and the argument
            // must be a client field wrapper for the context below to be found.
            spTaxonomyFieldValue.TermGuid = Guid.Empty.ToString();
            taxonomyField = field.GetTaxonomyField() as Microsoft.SharePoint.Client.Taxonomy.TaxonomyField;
            // The context comes from the field, so parsing runs against the same site as the
            // field.
            context = taxonomyField.Context as Microsoft.SharePoint.Client.ClientContext;

        }

        public string Label
        {
            get
            {
                return spTaxonomyFieldValue.Label;
            }
        }

        public string TermGuid
        {
            get
            {
                return spTaxonomyFieldValue.TermGuid;
            }
        }

        public object WrappedObject
        {
            get
            {
                return this.spTaxonomyFieldValue;
            }
        }

        /// <summary>
        /// Parses into a separate collection and takes its first value as this value's label and
        /// GUID; any parse error is ignored.
        /// </summary>
        public void PopulateFromLabelGuidPair(string text)
        {
            try
            {
                // The text is handed to the constructor and parsed again by
                // PopulateFromLabelGuidPairs.
                var taxonomyFieldValueColl = new Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValueCollection(context, text, taxonomyField);

                taxonomyFieldValueColl.PopulateFromLabelGuidPairs(text);
                // The first parsed value replaces the wrapped one, so Label, TermGuid and WssId
                // now come from the parse.
                spTaxonomyFieldValue = taxonomyFieldValueColl[0];
            }
            catch (Exception ex)
            {
            }
        }

        public int WssId
        {
            get
            {
                return spTaxonomyFieldValue.WssId;
            }
            set
            {
                spTaxonomyFieldValue.WssId = value;
            }
        }
    }


    public class CPTaxonomyFieldValueCollectionClient : IxcCPTaxonomyFieldValueCollection
    {
        Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValueCollection tFieldValueCollection;
        public CPTaxonomyFieldValueCollectionClient(Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValueCollection tFieldValueColl)
        {
            tFieldValueCollection = tFieldValueColl;
        }

        public IEnumerator<IxcCPTaxonomyFieldValue> GetEnumerator()
        {
            // A null collection yields nothing; each value gets a new wrapper.
            if (tFieldValueCollection == null)
                yield break;
            foreach (TaxonomyFieldValue fieldValue in tFieldValueCollection)
                yield return new CPTaxonomyFieldValueClient(fieldValue);
        }

        public int Count
        {
            get
            {
                // A null collection counts as empty.
                if (tFieldValueCollection != null)
                    return tFieldValueCollection.Count;
                else
                    return 0;
            }
        }

        public object WrappedObject
        {
            get
            {
                return tFieldValueCollection;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IxcCPTaxonomyFieldValue>)this).GetEnumerator();
        }

        public IxcCPTaxonomyFieldValue this[int iIndex]
        {
            get
            {
                // A null item is returned as null rather than wrapped.
                TaxonomyFieldValue returnValue = this.tFieldValueCollection[iIndex];
                if (returnValue != null)
                    return new CPTaxonomyFieldValueClient(returnValue);
                else
                    return null;
            }
        }

        public void PopulateFromLabelGuidPairs(string termText)
        {
            tFieldValueCollection.PopulateFromLabelGuidPairs(termText);
        }

        public object GetTaxonomyFieldValueCollection()
        {
            return tFieldValueCollection;
        }

        public void AddTaxonomyFieldValue(IxcCPTaxonomyFieldValue ixcCPTaxonomyFieldValue)
        {
            // The client collection is filled from its text form: the values it has, then the added one.
            string text = tFieldValueCollection.ToString();
            string added = ((TaxonomyFieldValue)ixcCPTaxonomyFieldValue.WrappedObject).ToString();
            // An empty collection is re-parsed from the added text alone; otherwise existing text
            // and added text are joined by the pair separator, so existing values come first.
            tFieldValueCollection.PopulateFromLabelGuidPairs(string.IsNullOrEmpty(text) ? added : text + ";#" + added);
        }
    }
}
