using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Class Provides implementation for <see cref="CPFieldCollection" />.
    /// </summary>
    public class CPFieldCollectionClient : IxcCPFieldCollection
    {
        /// <summary>
        /// Client-side field collection; members read from it need it loaded on its context before
        /// use.
        /// </summary>
        private FieldCollection fields;

                /// <summary>
                /// Lookups by title, id and internal name search this list, not fields, so a field
                /// added later is not found here unless the list is refilled.
                /// </summary>
                private List<Field> fieldList;

        public CPFieldCollectionClient(FieldCollection fields)
        {
            this.fields = fields;
            this.context = (ClientContext)fields.Context;
            context.Load(fields);
            context.ExecuteQuery();
            this.fieldList = fields.ToList();
        }

        /// <summary>
        /// Deletes the field with this title or internal name; no match does nothing.
        /// </summary>
        public void Delete(string strName)
        {
            Field field = fieldList.FirstOrDefault(f => f.Title == strName || f.InternalName == strName);
            if (field != null)
            {
                field.DeleteObject();
                context.ExecuteQuery();
                fieldList.Remove(field);
            }
        }

        /// <summary>
        /// to <see cref="CPFieldClient"/>
        /// </summary>
        /// <param name="iIndex">Index Value</param>
        /// <returns>Instance of <see cref="CPFieldClient"/></returns>
        public IxcCPField this[int iIndex]
        {
            // Index is passed straight to the client collection, so an out-of-range index fails
            // there rather than returning null.
            get { return new CPFieldClient(fields[iIndex],false); }
        }

        /// <summary>
        /// to <see cref="CPFieldClient"/>
        /// </summary>
        /// <param name="displayName">Display name of field</param>
        /// <returns>Instance of <see cref="CPFieldClient"/></returns>
        public IxcCPField this[string displayName]
        {
            get
            {
                // Match on Title is exact and case-sensitive; with duplicate titles the first in
                // list order wins, and no match gives null.
                Field spField = fieldList.FirstOrDefault(f => f.Title == displayName);

                if (spField != null)
                {
                    return new CPFieldClient(spField);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// to <see cref="CPFieldClient"/>
        /// </summary>
        /// <param name="id">Id of field</param>
        /// <returns>Instance of <see cref="CPFieldClient"/></returns>
        public IxcCPField this[Guid id]
        {
            get
            {
                CPFieldClient fld = null;

                // No match gives null rather than throwing.
                Field spField = fieldList.FirstOrDefault(f => f.Id == id);
                
                
                if (spField != null)
                    fld = new CPFieldClient(spField);
                return fld;

            }

        }
        /// <summary>
        /// Determines whether the specified field name contains field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>
        /// 	<c>true</c> if the specified field name contains field; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsField(string fieldName)
        {
            bool result = false;
            // Matches on InternalName, not the display title used by the string indexer.
            Field spField = fieldList.FirstOrDefault(f => f.InternalName == fieldName);

            if (spField != null)
                result = true;
            
            return result;
        }

        /// <summary>
        /// to <see cref="CPFieldClient"/>
        /// </summary>
        /// <param name="strName">Name of field</param>
        /// <returns>Instance of <see cref="CPFieldClient"/></returns>
        public IxcCPField GetField(string strName)
        {
            Field spField = fieldList.FirstOrDefault(f => f.InternalName == strName);

            if (spField != null)
            {                
                return new CPFieldClient(spField);
            }
            return null;
        }

        /// <summary>
        /// to <see cref="CPFieldClient"/>
        /// </summary>
        /// <param name="schemaXml">Schema of field in XML </param>
        /// <param name="addToDefaultView">true if this column must be added to the views </param>
        /// <param name="op">Options <see cref="SPAddFieldOptions"/> to add field</param>
        /// <returns>Schema of added Field</returns>
        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            // Queues the add; nothing reaches the server until ExecuteQuery runs below.
            Field field = fields.AddFieldAsXml(schemaXml, addToDefaultView, (AddFieldOptions)(int)op);

            // SchemaXml is loaded in the same round trip so the returned schema is the one the
            // server stored.
            fields.Context.Load(field, fl => fl.SchemaXml);
            fields.Context.ExecuteQuery();
            return field.SchemaXml;
        }

        /// <summary>
        /// to <see cref="CPFieldClient"/>
        /// </summary>
        /// <param name="strXml">Schema of field in XML</param>
        /// <returns>Schema of added Field</returns>
        public string AddFieldAsXml(string strXml)
        {
            // Defaults to adding the column to the default view with default add options.
            return AddFieldAsXml(strXml, true, SPAddFieldOptions.Default);
        }

        public IxcCPWeb Web
        {
            get
            {
                // Reads context, which nothing in this class assigns, so a null context fails
                // here.
                return new CPWebClient(context, context.Web);
            }
        }

        public int Count
        {
            get
            {
                return fields.Count;
            }
        }

        public IEnumerator GetEnumerator()
        {
            // Non-generic enumeration goes through the generic one so both yield the same
            // wrappers.
            return ((IEnumerable<IxcCPField>)this).GetEnumerator();
        }

        private ClientContext context;
        public void Add(IxcCPField field)
        {
            
            // The as cast gives null for any other IxcCPField implementation, and the GetField
            // call then throws.
            Field clientField = (field as CPFieldClient).GetField();
            if (clientField != null)
            {
                // Only queued on the client context; the caller must run ExecuteQuery for it to
                // reach the server.
                fields.Add(clientField);
            }
        }

        public IxcCPField GetFieldByInternalName(string strName)
        {
            Field spField = fieldList.FirstOrDefault(f => f.InternalName == strName);

            if (spField != null)
            { 
                return new CPFieldClient(spField,false);
            }
            return null;
        }

        #region IEnumerable<IxcCPField> Members

        IEnumerator<IxcCPField> IEnumerable<IxcCPField>.GetEnumerator()
        {
            foreach (Field field in fields)
            {
                // Each step builds a new wrapper, so wrappers are not shared across enumerations.
                yield return new CPFieldClient(field,false);
            }
        }

        #endregion

        public IxcCPField CreateNewField(string typeName, string displayName)
        {
            // Escaping stops quotes or angle brackets in the names from breaking the single-quoted
            // attributes; "A'B" becomes "A&apos;B".
            string safeTypeName = System.Security.SecurityElement.Escape(typeName);
            string safeDisplayName = System.Security.SecurityElement.Escape(displayName);
            // The display name is also used as Name, so the server derives the internal name from
            // it.
            string fieldDefinition = "<Field Type='" + safeTypeName + "' DisplayName='" + safeDisplayName + "' Name='" + safeDisplayName + "' />";
            Field field = fields.AddFieldAsXml(fieldDefinition, true, AddFieldOptions.DefaultValue);
            fields.Context.Load(field, fl => fl.SchemaXml);
            fields.Context.ExecuteQuery();

            // A second round trip loads the field's default properties on top of SchemaXml for the
            // returned wrapper.
            context.Load(field);
            context.ExecuteQuery();

            return new CPFieldClient(field);
        }

        public void Add(IxcCPTaxonomyField field)
        {
            // Only CPTaxonomyFieldClient instances work; any other type fails the cast and throws.
            fields.Add((field as Belvovan.SPAccessCore.CPObjects.ClientOM.CPTaxonomyFieldClient).GetTaxonomyField() as Microsoft.SharePoint.Client.Field);
            // Runs at once, unlike Add(IxcCPField), which leaves ExecuteQuery to the caller.
            fields.Context.ExecuteQuery();            
        }

        public bool Exists(IxcCPTaxonomyField field)
        {
            foreach (Microsoft.SharePoint.Client.Field f in fields)
            {
                // Walks the live collection, so InternalName must be loaded on every field; Equals
                // is ordinal and case-sensitive.
                if (f.InternalName.Equals(field.InternalName))
                    return true;
            }            
            return false;
        }
    }
}
