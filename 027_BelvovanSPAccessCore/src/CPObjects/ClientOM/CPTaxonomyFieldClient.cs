/*
 * Wraps a SharePoint client object model taxonomy field behind IxcCPTaxonomyField, reading field
 * properties from the server on demand and writing taxonomy values into list items. The
 * constructor loads the field once. After that, each lazily loading getter checks
 * IsPropertyAvailable, and only when the value is missing does it load that single property and
 * run ExecuteQuery, so a first read can cost a round trip. Setters change only the client-side
 * object and reach the server through Update. The SetFieldValue-style calls queue their work on
 * the shared ClientContext without executing it themselves, so a later ExecuteQuery by the caller
 * sends them.
 */
using System;
using System.Linq;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client;
using Belvovan.SPAccessCore.ClientOM;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPTaxonomyFieldClient : IxcCPTaxonomyField
    {
        /// <summary>
        /// The wrapped field. Its Context is the ClientContext that every load, cast and
        /// ExecuteQuery in this class goes through.
        /// </summary>
        private TaxonomyField sptField;

        /// <summary>
        /// Loads the field's default properties in one round trip before storing it, so getters
        /// whose property came with that load skip the extra query.
        /// </summary>
        public CPTaxonomyFieldClient(TaxonomyField taxonomyField)
        {
            taxonomyField.Context.Load(taxonomyField);
            taxonomyField.Context.ExecuteQuery();
            sptField = taxonomyField;
        }

        #region IxcCPWrapper Members

        public object WrappedObject
        {
            get { return sptField; }
        }

        #endregion

        public Microsoft.SharePoint.Client.ClientContext GetContext()
        {
            return (Microsoft.SharePoint.Client.ClientContext)sptField.Context;
        }

        public Guid TextField
        {
            get
            {
                // This is the lazy-load step the getters repeat: request just the one property and
                // execute. A second read of the same property is then served from the client
                // object with no further round trip.
                if (!sptField.IsPropertyAvailable("TextField"))
                {
                    sptField.Context.Load(sptField, tf => tf.TextField);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.TextField;
            }
        }

        public Guid TermSetId
        {
            get
            {
                if (!sptField.IsPropertyAvailable("TermSetId"))
                {
                    sptField.Context.Load(sptField, tf => tf.TermSetId);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.TermSetId;
            }
            // Only the client-side value changes here; Update must run before the server sees it.
            set { sptField.TermSetId = value; }
        }

        public Guid AnchorId
        {
            get
            {
                if (!sptField.IsPropertyAvailable("AnchorId"))
                {
                    sptField.Context.Load(sptField, tf => tf.AnchorId);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.AnchorId;
            }
            set { sptField.AnchorId = value; }
        }

        public bool AllowMultipleValues
        {
            get
            {
                if (!sptField.IsPropertyAvailable("AllowMultipleValues"))
                {
                    sptField.Context.Load(sptField, tf => tf.AllowMultipleValues);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.AllowMultipleValues;
            }
            set { sptField.AllowMultipleValues = value; }
        }

        /// <summary>
        /// Both arguments are unwrapped with as-casts, so a wrapper holding some other type passes
        /// null to the client call.
        /// </summary>
        public void SetFieldValue(IxcCPListItem cpListItem, IxcCPTaxonomyFieldValueCollection cpTaxonomyFieldValueCollection)
        {
            sptField.SetFieldValueByValueCollection(cpListItem.WrappedObject as ListItem, cpTaxonomyFieldValueCollection.WrappedObject as TaxonomyFieldValueCollection);
        }

        public void SetFieldValueByValueCollection(IxcCPListItem cpListItem, string formattedTermValues)
        {
            // The formatted string becomes a value collection bound to this field and its context;
            // nothing is sent until the batch is executed.
            TaxonomyFieldValueCollection SPTaxonomyFieldValueCollection = new TaxonomyFieldValueCollection(GetContext(), formattedTermValues, sptField);
            sptField.SetFieldValueByValueCollection(cpListItem.WrappedObject as ListItem, SPTaxonomyFieldValueCollection);
        }

        public void SetFieldValue(IxcCPListItem cpListItem, IxcCPTaxonomyFieldValue cpTaxonomyFieldValue)
        {
            // Single-value counterpart of the collection overload, with the same as-cast
            // unwrapping.
            sptField.SetFieldValueByValue(cpListItem.WrappedObject as ListItem, cpTaxonomyFieldValue.WrappedObject as TaxonomyFieldValue);
        }

        public void SetFieldValueByTermName(IxcCPListItem item, string termName)
        {
            // Null or empty clears the value: ValidateSetValue is queued with null and the method
            // returns before any term set is opened.
            if (string.IsNullOrEmpty(termName))
            {
                sptField.ValidateSetValue(item.WrappedObject as ListItem, null);
                return;
            }

            // Finding the term needs TermSetId, which may cost a round trip on its first read.
            CPTaxonomySessionClient cptaxonmySession = new CPTaxonomySessionClient(this.GetContext());

            // Matching is an exact, case-sensitive comparison against the term's Name; with
            // duplicate names the first term returned wins, and a name with no match is refused.
            var term = cptaxonmySession.GetTermSet(this.TermSetId).GetAllTerms().FirstOrDefault(t => t.Name == termName);
            // An unmatched name stops here with ArgumentException, before anything is queued
            // against the item.
            if (term == null)
            {
                throw new ArgumentException("No term named '" + termName + "' is in the term set of the field.", "termName");
            }

            this.SetFieldValueByTerm(item, term);
        }

        private void SetFieldValueByTerm(IxcCPListItem cpListItem, IxcCPTerm cpTerm)
        {
            // Queues the assignment and passes a fixed 1033 as the lcid argument.
            sptField.SetFieldValueByTerm(cpListItem.WrappedObject as ListItem, cpTerm.WrappedObject as Term, 1033);
        }

        public Microsoft.SharePoint.Client.Taxonomy.TaxonomyField GetSPTaxonomyField()
        {
            return this.sptField;
        }

        public string Title
        {
            get
            {
                if (!sptField.IsPropertyAvailable("Title"))
                {
                    sptField.Context.Load(sptField, tf => tf.Title);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.Title;
            }
        }

        public Guid Id
        {
            get
            {
                if (!sptField.IsPropertyAvailable("Id"))
                {
                    sptField.Context.Load(sptField, tf => tf.Id);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.Id;
            }
        }

        public bool Open
        {
            get
            {
                if (!sptField.IsPropertyAvailable("Open"))
                {
                    sptField.Context.Load(sptField, tf => tf.Open);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.Open;
            }
            set { sptField.Open = value; }
        }

        public bool Required
        {
            get
            {
                if (!sptField.IsPropertyAvailable("Required"))
                {
                    sptField.Context.Load(sptField, tf => tf.Required);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.Required;
            }
            set { sptField.Required = value; }
        }

        public IxcCPTaxonomyFieldValue GetFieldValueAsTaxonomyFieldValue(string termText)
        {
            // Value is read only after ExecuteQuery has brought the server result back, so this call
            // costs one round trip.
            var fieldValueResult = sptField.GetFieldValueAsTaxonomyFieldValue(termText);
            sptField.Context.ExecuteQuery();
            return new CPTaxonomyFieldValueClient(fieldValueResult.Value);
        }

        public Guid SspId
        {
            get
            {
                if (!sptField.IsPropertyAvailable("SspId"))
                {
                    sptField.Context.Load(sptField, tf => tf.SspId);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.SspId;
            }
            set { sptField.SspId = value; }
        }

        /// <summary>
        /// Same result as DefaultValue, including the empty-string substitution for null.
        /// </summary>
        public string DefaultValueTyped
        {
            get { return DefaultValue; }
        }

        public object GetTaxonomyField()
        {
            return sptField;
        }

        /// <summary>
        /// CastTo gives a plain Field view over the same server object, so the new wrapper shares
        /// this field's context.
        /// </summary>
        public IxcCPField GetTaxonomyFieldAsField()
        {
            return new CPFieldClient(sptField.Context.CastTo<Field>(sptField));
        }

        public bool Indexed
        {
            get
            {
                if (!sptField.IsPropertyAvailable("Indexed"))
                {
                    sptField.Context.Load(sptField, tf => tf.Indexed);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.Indexed;
            }
            set { sptField.Indexed = value; }
        }

        public bool? AllowDeletion
        {
            get
            {
                // The interface's AllowDeletion is read from the field's CanBeDeleted property.
                if (!sptField.IsPropertyAvailable("CanBeDeleted"))
                {
                    sptField.Context.Load(sptField, tf => tf.CanBeDeleted);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.CanBeDeleted;
            }
            set { }
        }


        public bool NoCrawl
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string Description
        {
            get
            {
                if (!sptField.IsPropertyAvailable("Description"))
                {
                    sptField.Context.Load(sptField, tf => tf.Description);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.Description;
            }
            set{ sptField.Description= value; }
        }

        public bool EnforceUniqueValues
        {
            get
            {
                if (!sptField.IsPropertyAvailable("EnforceUniqueValues"))
                {
                    sptField.Context.Load(sptField, tf => tf.EnforceUniqueValues);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.EnforceUniqueValues;
            }
            set { sptField.EnforceUniqueValues = value; }
        }


        public string DefaultValue
        {
            get
            {
                if (!sptField.IsPropertyAvailable("DefaultValue"))
                {
                    sptField.Context.Load(sptField, tf => tf.DefaultValue);
                    sptField.Context.ExecuteQuery();
                }
                // A field with no default yields null here; callers get string.Empty instead and
                // need no null check.
                if (sptField.DefaultValue == null)
                    return string.Empty;
                return sptField.DefaultValue;
            }
            set { sptField.DefaultValue = value; }
        }

        public bool UserCreated
        {
            get
            {
                if (!sptField.IsPropertyAvailable("UserCreated"))
                {
                    sptField.Context.Load(sptField, tf => tf.UserCreated);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.UserCreated;
            }
            set
            {
                sptField.UserCreated = value;
            }
        }

        /// <summary>
        /// Queues the pending setter changes and sends them in one round trip; without this call
        /// every setter change stays local.
        /// </summary>
        public void Update()
        {
            this.sptField.Update();
            this.sptField.Context.ExecuteQuery();
        }

        public string InternalName
        {
            get
            {
                // Read-only through this wrapper, like Title, Id and TextField.
                if (!sptField.IsPropertyAvailable("InternalName"))
                {
                    sptField.Context.Load(sptField, tf => tf.InternalName);
                    sptField.Context.ExecuteQuery();
                }
                return sptField.InternalName;
            }
        }

    }
}
