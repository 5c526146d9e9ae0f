/*
 * Wraps server-side SharePoint objects (list-item attachments, a managed-metadata field, its
 * values and value collections, and a member) behind the Ixc interfaces. Most members forward to
 * the wrapped object and expose it through WrappedObject. Methods that take other wrappers cast
 * each one's WrappedObject back to its server type. The main logic writes term text to a list
 * item: the text is parsed into a TaxonomyFieldValue bound to the field. If the parsed lookup id
 * is -1, the term is loaded from the field's term set, and its item id in the root web's hidden
 * taxonomy list is found or created. Only then is the value written.
 */
using System;
using System.IO;
using System.Data;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// CPAttachmentCollection CLASS dealing with List-Item Attachment wrapper
    /// </summary>
    public class CPAttachmentCollection : IxcCPAttachmentCollection
    {
        /// <summary>
        /// Every member forwards to this collection, and the constructor does not check it, so it
        /// must be non-null before any member is used.
        /// </summary>
        private SPAttachmentCollection spAttachmentCollection;

        public CPAttachmentCollection(SPAttachmentCollection spAttachmentCollection)
        {
            this.spAttachmentCollection = spAttachmentCollection;
        }

        /// <summary>
        /// Returns the attachment file name at the index, as the server collection gives it;
        /// out-of-range behaviour is the server collection's.
        /// </summary>
        public string this[int iIndex]
        {
            get
            {
                return this.spAttachmentCollection[iIndex];
            }
        }

        public string UrlPrefix
        {
            get
            {
                return this.spAttachmentCollection.UrlPrefix;
            }
        }

        public int Count
        {
            get
            {
                return this.spAttachmentCollection.Count;
            }
        }

        /// <summary>
        /// Routes through the explicit generic implementation, so both ways of enumerating yield
        /// the same sequence.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<string>)this).GetEnumerator();
        }

        /// <summary>
        /// Yields lazily: the server collection is read only once MoveNext is first called, not
        /// when the enumerator is created.
        /// </summary>
        System.Collections.Generic.IEnumerator<string> System.Collections.Generic.IEnumerable<string>.GetEnumerator()
        {
            foreach (string strFileName in this.spAttachmentCollection)
            {
                yield return strFileName;
            }
        }
    }


    public class CPTaxonomyField : IxcCPTaxonomyField
    {
        /// <summary>
        /// Setters below change only this field object in memory; Update persists them.
        /// </summary>
        TaxonomyField spTaxonomyField;
        public CPTaxonomyField(TaxonomyField tfield)
        {
            this.spTaxonomyField = tfield;
        }

        /// <summary>
        /// textField that stores the guid of the taxonomy field
        /// </summary>
        public Guid TextField
        {
            get
            {
                return spTaxonomyField.TextField;
            }
        }

        public Guid TermSetId
        {
            get
            {
                return spTaxonomyField.TermSetId;
            }
            set
            {
                spTaxonomyField.TermSetId = value;
            }
        }

        public Guid AnchorId
        {
            get
            {
                return spTaxonomyField.AnchorId;
            }
            set
            {
                spTaxonomyField.AnchorId = value;
            }
        }

        public bool AllowMultipleValues
        {
            get
            {
                return spTaxonomyField.AllowMultipleValues;
            }
            set
            {
                spTaxonomyField.AllowMultipleValues = value;
            }
        }

        public string Title
        {
            get
            {
                return spTaxonomyField.Title;
            }
        }

        public Guid Id
        {
            get
            {
                return spTaxonomyField.Id;
            }
        }

        public bool Open
        {
            get
            {
                return spTaxonomyField.Open;
            }
            set
            {
                spTaxonomyField.Open = value;
            }
        }

        public bool Required
        {
            get
            {
                return spTaxonomyField.Required;
            }
            set
            {
                spTaxonomyField.Required = value;
            }
        }

        public Guid SspId
        {
            get
            {
                return spTaxonomyField.SspId;
            }
            set
            {
                spTaxonomyField.SspId = value;
            }
        }

        public string DefaultValueTyped
        {
            get
            {
                // A null typed default gives an empty string instead of null; otherwise the result
                // is the value's ToString text.
                return spTaxonomyField.DefaultValueTyped != null ? spTaxonomyField.DefaultValueTyped.ToString() : string.Empty;
            }
        }

        public bool Indexed
        {
            get
            {
                return this.spTaxonomyField.Indexed;
            }
            set
            {
                this.spTaxonomyField.Indexed = value;
            }
        }

        private void SetFieldValueByTerm(IxcCPListItem cpListItem, IxcCPTerm cpTerm)
        {
            // Both wrappers must wrap a server SPListItem and Term, otherwise the casts throw
            // InvalidCastException.
            spTaxonomyField.SetFieldValue((SPListItem)cpListItem.WrappedObject, (Term)cpTerm.WrappedObject);
        }

        /// <summary>
        /// Builds one value bound to this field from label/GUID text and writes it to the wrapped
        /// item.
        /// </summary>
        private void SetFieldValueByValue(IxcCPListItem cpListItem, string termFormat)
        {
            SPListItem parentListItem = (SPListItem)cpListItem.WrappedObject;
            TaxonomyFieldValue fieldValue = new TaxonomyFieldValue(spTaxonomyField);
            fieldValue.WssId = parentListItem.ID;
            fieldValue.PopulateFromLabelGuidPair(termFormat);
            spTaxonomyField.SetFieldValue(parentListItem, fieldValue);
        }

        /// <summary>
        /// A null or empty name clears the field by writing an empty value bound to this field; any
        /// other text goes on as formatted term text, so it must be parseable as label/GUID pairs.
        /// </summary>
        public void SetFieldValueByTermName(IxcCPListItem item, string termName)
        {
            if (string.IsNullOrEmpty(termName))
            {
                spTaxonomyField.SetFieldValue((SPListItem)item.WrappedObject, new TaxonomyFieldValue(spTaxonomyField));

            }
            else
            {
                this.SetFieldValueByValueColl(item, termName);
            }
        }

        public object WrappedObject
        {
            get
            {
                return spTaxonomyField;
            }
        }

        public bool? AllowDeletion
        {
            get
            {
                return spTaxonomyField.AllowDeletion;
            }
            set
            {
                spTaxonomyField.AllowDeletion = value;
            }
        }

        public void SetFieldValue(IxcCPListItem cpListItem, IxcCPTaxonomyFieldValueCollection cpTaxonomyFieldValueCollection)
        {
            // The collection wrapper must wrap a server TaxonomyFieldValueCollection, or the cast
            // throws.
            spTaxonomyField.SetFieldValue((SPListItem)cpListItem.WrappedObject, (TaxonomyFieldValueCollection)cpTaxonomyFieldValueCollection.WrappedObject);
        }

        /// <summary>
        /// Writes only the first parsed value. Example: the text parses with lookup id -1, and the
        /// term has item 7 in the hidden list, so the value is written with WssId 7; a parsed id
        /// other than -1 is written unchanged.
        /// </summary>
        public void SetFieldValueByValueColl(IxcCPListItem cpListItem, string formattedTerm)
        {
            SPListItem parentListItem = (SPListItem)cpListItem.WrappedObject;
            TaxonomyFieldValue fieldValueColl = this.GetValueCollection(formattedTerm);
            if (fieldValueColl.WssId == -1)
            {
                // TermGuid must be GUID text, or the Guid constructor throws FormatException.
                IxcCPTerm taxonomyTerm = this.GetTerm(cpListItem, new Guid(fieldValueColl.TermGuid));

                // The hidden list is taken from the site collection's root web, not from the
                // item's own web.
                int wssId = this.GetWssIdByTermId(parentListItem.ParentList.ParentWeb.Site.RootWeb, taxonomyTerm.WrappedObject as Term);
                // If the hidden list is missing from the web or the entry could not be added, wssId
                // is -1 and the lookup id is left as -1 so the field resolves it.
                fieldValueColl.WssId = wssId;
            }

            spTaxonomyField.SetFieldValue(parentListItem, fieldValueColl);
        }

        /// <summary>
        /// Returns -1 without touching any list when the root web has no TaxonomyHiddenList
        /// property; otherwise looks the term up and adds an entry when the lookup gives -1.
        /// </summary>
        private int GetWssIdByTermId(SPWeb rootWeb, Term term)
        {
            int retWSSId = -1;
            Guid termId = term.Id;
            if (rootWeb.Properties.ContainsKey("TaxonomyHiddenList"))
            {
                // The property holds the hidden list's id as text; malformed text makes the Guid
                // constructor throw.
                Guid hiddenList = new Guid(rootWeb.Properties["TaxonomyHiddenList"]);
                SPList taxonomyHiddenList = rootWeb.Lists[hiddenList];
                retWSSId = this.GetIdFromHiddenList(taxonomyHiddenList, termId);

                // GetIdFromHiddenList gives -1 for no match and also for several matches, so in
                // both cases another entry is added.
                if (retWSSId == -1)
                    retWSSId = this.AddTermItemInfoToHiddenList(taxonomyHiddenList, term);
            }
            return retWSSId;
        }

        /// <summary>
        /// Returns the ID of the one item whose IdForTerm equals the term id; zero or several
        /// matches give -1.
        /// </summary>
        private int GetIdFromHiddenList(SPList taxonomyHiddenList, Guid termId)
        {
            int targetId = -1;

            SPQuery query = new SPQuery();

            // The Guid is formatted with its default format, lowercase with hyphens and no braces,
            // so the stored text must match that form.
            query.Query = string.Format("<Where><Eq><FieldRef Name='IdForTerm' /><Value Type='Text'>{0}</Value></Eq></Where>", termId);
            SPListItemCollection items = taxonomyHiddenList.GetItems(query);
            if (items.Count == 1)
                targetId = int.Parse(items[0]["ID"].ToString());

            return targetId;
        }

        /// <summary>
        /// Copies the term store, term set and term ids and the term's name into the hidden-list
        /// columns; Title, Path and the label columns all get the name. Saves with Update and
        /// returns the new item's ID, or -1 if any step throws.
        /// </summary>
        private int AddTermItemInfoToHiddenList(SPList taxonomyHiddenList, Term term)
        {
            int retWSSId = -1;
            try
            {
                SPListItem newItem = taxonomyHiddenList.AddItem();
                newItem["Title"] = term.Name;
                newItem["IdForTermStore"] = term.TermStore.Id;
                newItem["IdForTermSet"] = term.TermSet.Id;
                newItem["IdForTerm"] = term.Id;
                newItem["Term"] = term.Id;
                newItem["Path"] = term.Name;
                newItem["Term1033"] = term.Name;
                newItem["Path1033"] = term.Name;
                newItem.Update();
                // ID is read after Update, when the new item has been saved.
                retWSSId = newItem.ID;
            }
            catch (Exception ex)
            {
                retWSSId = -1;
            }
            return retWSSId;
        }

        /// <summary>
        /// Loads the term set named by this field's TermSetId, through the taxonomy session of the
        /// item's site, then the term with the given id from it.
        /// </summary>
        public IxcCPTerm GetTerm(IxcCPListItem cpListItem, Guid termId)
        {
            var oTermSet = SPAccessC.GetTaxonomySession(cpListItem.ParentList.ParentWeb.Site).GetTermSet(TermSetId);
            return oTermSet.GetTerm(termId);
        }

        /// <summary>
        /// Parses the text into a collection bound to this field and returns only its first value;
        /// later values in the text are dropped.
        /// </summary>
        private TaxonomyFieldValue GetValueCollection(string formattedTerm)
        {
            var valueCollection = new TaxonomyFieldValueCollection(spTaxonomyField);
            valueCollection.PopulateFromLabelGuidPairs(formattedTerm);

            TaxonomyFieldValue Label = valueCollection[0];
            string Id = string.Empty;
            try
            {
                Id = Label.ValidatedString;
            }
            catch
            {
            }
            return Label;
        }


        /// <summary>
        /// Writes every parsed value, and gives each one a lookup id of -1 so the field resolves
        /// its hidden-list entry.
        /// </summary>
        public void SetFieldValueByValueCollection(IxcCPListItem cpListItem, string formattedTerm)
        {
            var valueCollection = new TaxonomyFieldValueCollection(spTaxonomyField);
            valueCollection.PopulateFromLabelGuidPairs(formattedTerm);
            SPListItem item = (SPListItem)cpListItem.WrappedObject;
            foreach (TaxonomyFieldValue Label in valueCollection)
            {
                Label.WssId = -1;
            }

            // All parsed values go in one call; resetting the lookup ids discards any ids carried
            // in the text.
            spTaxonomyField.SetFieldValue(item, valueCollection);
        }

        public void SetFieldValue(IxcCPListItem cpListItem, IxcCPTaxonomyFieldValue cpTaxonomyFieldValue)
        {
            // The value wrapper must wrap a server TaxonomyFieldValue, or the cast throws.
            spTaxonomyField.SetFieldValue((SPListItem)cpListItem.WrappedObject, (TaxonomyFieldValue)cpTaxonomyFieldValue.WrappedObject);
        }

        public bool NoCrawl
        {
            get
            {
                return this.spTaxonomyField.NoCrawl;
            }
            set
            {
                this.spTaxonomyField.NoCrawl = value;
            }
        }

        public string Description
        {
            get
            {
                return this.spTaxonomyField.Description;
            }
            set
            {
                this.spTaxonomyField.Description = value;
            }
        }

        public bool EnforceUniqueValues
        {
            get
            {
                return this.spTaxonomyField.EnforceUniqueValues;
            }
            set
            {
                this.spTaxonomyField.EnforceUniqueValues = value;
            }
        }

        /// <summary>
        /// Returns the same object as WrappedObject.
        /// </summary>
        public object GetTaxonomyField()
        {
            return this.spTaxonomyField;
        }

        /// <summary>
        /// Each call makes a new CPField around the same field, so changes through either wrapper
        /// act on one field object.
        /// </summary>
        public IxcCPField GetTaxonomyFieldAsField()
        {
            return new CPField(this.spTaxonomyField);
        }

        public string DefaultValue
        {
            get
            {
                return this.spTaxonomyField.DefaultValue;
            }
            set
            {
                this.spTaxonomyField.DefaultValue = value;
            }
        }

        public bool UserCreated
        {
            get
            {
                return this.spTaxonomyField.UserCreated;
            }
            set
            {
                this.spTaxonomyField.UserCreated = value;
            }
        }


        public void Update()
        {
            // Passing true also pushes the field change to lists that use this field.
            this.spTaxonomyField.Update(true);
        }

        public string InternalName
        {
            get { return spTaxonomyField.InternalName; }
        }

        /// <summary>
        /// The parsed value is bound to this field but is not written to any item.
        /// </summary>
        public IxcCPTaxonomyFieldValue GetFieldValueAsTaxonomyFieldValue(string termText)
        {
            TaxonomyFieldValue value = new TaxonomyFieldValue(spTaxonomyField);
            value.PopulateFromLabelGuidPair(termText);
            return new CPTaxonomyFieldValue(value);
        }
    }


    public class CPTaxonomyFieldValue : IxcCPTaxonomyFieldValue
    {
        private TaxonomyFieldValue tFieldValue;
        public CPTaxonomyFieldValue(TaxonomyFieldValue taxonomyFieldValue)
        {
            tFieldValue = taxonomyFieldValue;
        }

        /// <summary>
        /// The argument must be a server CPTaxonomyField; any other implementation makes the
        /// as-cast null and the call throws NullReferenceException.
        /// </summary>
        public CPTaxonomyFieldValue(IxcCPTaxonomyField field)
        {
            tFieldValue = new Microsoft.SharePoint.Taxonomy.TaxonomyFieldValue((field as CPTaxonomyField).GetTaxonomyField() as SPField);
        }

        public string Label
        {
            get
            {
                return tFieldValue.Label;
            }
        }

        public string TermGuid
        {
            get
            {
                return tFieldValue.TermGuid;
            }
        }

        public object WrappedObject
        {
            get
            {
                return this.tFieldValue;
            }
        }

        public TaxonomyFieldValue GetFieldValue()
        {
            return tFieldValue;
        }

        /// <summary>
        /// Parses in place, so WrappedObject and GetFieldValue then return the updated label and
        /// GUID.
        /// </summary>
        public void PopulateFromLabelGuidPair(string text)
        {
            this.tFieldValue.PopulateFromLabelGuidPair(text);
        }

        public int WssId
        {
            get
            {
                return tFieldValue.WssId;
            }
            set
            {
                tFieldValue.WssId = value;
            }
        }
    }

    public class CPTaxonomyFieldValueCollection : IxcCPTaxonomyFieldValueCollection
    {
        TaxonomyFieldValueCollection tFieldValueCollection;
        public CPTaxonomyFieldValueCollection(TaxonomyFieldValueCollection tFieldValueColl)
        {
            tFieldValueCollection = tFieldValueColl;
        }

        /// <summary>
        /// Builds the collection from field-value text alone, with no field bound to it.
        /// </summary>
        public CPTaxonomyFieldValueCollection(string fieldValue)
        {
            tFieldValueCollection = new TaxonomyFieldValueCollection(fieldValue);
        }


        public int Count
        {
            get
            {
                // A null wrapped collection counts as empty rather than throwing.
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

        /// <summary>
        /// A null collection yields nothing; each item gets a new wrapper on every enumeration.
        /// </summary>
        public IEnumerator<IxcCPTaxonomyFieldValue> GetEnumerator()
        {
            if (tFieldValueCollection == null)
                yield break;
            foreach (TaxonomyFieldValue fieldValue in tFieldValueCollection)
                yield return new CPTaxonomyFieldValue(fieldValue);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IxcCPTaxonomyFieldValue>)this).GetEnumerator();
        }

        public IxcCPTaxonomyFieldValue this[int iIndex]
        {
            get
            {
                // Each access makes a new wrapper; a null item is returned as null.
                TaxonomyFieldValue returnValue = this.tFieldValueCollection[iIndex];
                if (returnValue != null)
                    return new CPTaxonomyFieldValue(returnValue);
                else
                    return null;
            }
        }

        public void Add(IxcCPTaxonomyFieldValue ixcCPTaxonomyFieldValue)
        {
            // Adds the underlying value object itself, so later changes through that wrapper show
            // in the collection; a non-server wrapper makes the as-cast null and throws
            // NullReferenceException.
            tFieldValueCollection.Add((ixcCPTaxonomyFieldValue as CPTaxonomyFieldValue).GetFieldValue());
        }


        public TaxonomyFieldValueCollection GetTaxonomyFieldValueCollection()
        {
            return tFieldValueCollection;
        }

        public void PopulateFromLabelGuidPairs(string termText)
        {
            tFieldValueCollection.PopulateFromLabelGuidPairs(termText);
        }

        public void AddTaxonomyFieldValue(IxcCPTaxonomyFieldValue ixcCPTaxonomyFieldValue)
        {
            // Interface entry point with the same behaviour as Add.
            Add(ixcCPTaxonomyFieldValue);
        }

        object IxcCPTaxonomyFieldValueCollection.GetTaxonomyFieldValueCollection()
        {
            return GetTaxonomyFieldValueCollection();
        }
    }

    public class CPMember : IxcCPMember
    {
        public SPMember spMember;

        public CPMember(SPMember spMember)
        {
            this.spMember = spMember;
        }

        public int ID
        {
            get
            {
                // Forwards to the wrapped member, which the constructor stores unchecked.
                return this.spMember.ID;
            }
        }
    }
}
