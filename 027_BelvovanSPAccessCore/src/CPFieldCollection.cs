using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Client.Taxonomy;
namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Wrapper class for SPFieldCollection
    /// </summary>
    public class CPFieldCollection : IxcCPFieldCollection
    {
        /// <summary>
        /// Each indexer and enumeration builds a new CPField around the current SPField, so two
        /// lookups never return the same wrapper object.
        /// </summary>
        SPFieldCollection spFieldCollection;
        /// <summary>
        /// Initialize the CPFieldCollection
        /// </summary>
        /// <param name="spFieldCollection"></param>
        public CPFieldCollection(SPFieldCollection spFieldCollection)
        {
            this.spFieldCollection = spFieldCollection;
        }
        /// <summary>
        /// Get field from SPFieldCollection with index
        /// </summary>
        /// <param name="iIndex">index</param>
        /// <returns>wrapper object for SPField</returns>
        public IxcCPField this[int iIndex]
        {
            // Only the lookups by id, display name or internal name check for null; this one wraps
            // whatever the collection returns for the index.
            get { return new CPField(spFieldCollection[iIndex]); }
        }
        /// <summary>
        /// Get field from SPFieldCollection with id
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>wrapper object of SPField</returns>
        public IxcCPField this[Guid id]
        {
            get
            {
                SPField field = this.spFieldCollection[id];
                if (field != null)
                    return new CPField(field);
                else
                    return null;
            }
        }
        /// <summary>
        /// Get field from SPFieldCollection with name
        /// </summary>
        /// <param name="displayName">name</param>
        /// <returns>wrapper object of SPField</returns>
        public IxcCPField this[string displayName]
        {
            get
            {
                SPField field = this.spFieldCollection[displayName];
                if (field != null)
                    return new CPField(field);
                else
                    return null;
            }
        }
        /// <summary>
        /// Indicate if SPFieldCollection has SPField with the specified name
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public bool ContainsField(string fieldName)
        {
            return this.spFieldCollection.ContainsField(fieldName);
        }
        /// <summary>
        /// Get SPField with the specified name from SPFieldCollection
        /// </summary>
        /// <param name="strName"></param>
        /// <returns>Wrapper object for SPField</returns>
        public IxcCPField GetField(string strName)
        {
            SPField field = this.spFieldCollection.GetField(strName);
            if (field != null)
                return new CPField(field);
            else
                return null;
        }
        /// <summary>
        /// Delete SPField with the specified name
        /// </summary>
        /// <param name="strName"></param>
        public void Delete(string strName)
        {
            spFieldCollection.Delete(strName);
        }
        /// <summary>
        /// Create SPFiled from xml and add it to the end of SPFieldCollection
        /// </summary>
        /// <param name="schemaXml">xml</param>
        /// <param name="addToDefaultView">flag</param>
        /// <param name="op"></param>
        /// <returns>InternalName</returns>
        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            return spFieldCollection.AddFieldAsXml( schemaXml,  addToDefaultView, op);
        }
        /// <summary>
        /// Create SPFiled from xml and add it to the end of SPFieldCollection
        /// </summary>
        /// <param name="strXml">xml</param>
        /// <returns>InternalName</returns>
        public string AddFieldAsXml(string strXml)
        {
            return spFieldCollection.AddFieldAsXml(strXml);
        }
        /// <summary>
        /// Get the count for SPFieldCollection
        /// </summary>
        public int Count
        {
            get 
            {
                return spFieldCollection.Count;
            }
        }
        /// <summary>
        /// Get the Enumerator for SPFieldCollection
        /// </summary>
        /// <returns>Enumerator</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<IxcCPField>)this).GetEnumerator();
        }

        /// <summary>
        /// Yields lazily, so the collection is read while the caller iterates; the non-generic
        /// GetEnumerator above goes through this method.
        /// </summary>
        IEnumerator<IxcCPField> IEnumerable<IxcCPField>.GetEnumerator()
        {
            foreach (SPField field in spFieldCollection)
            {
                yield return new CPField(field);
            }
        }
        public IxcCPWeb Web { get { return new CPWeb(this.spFieldCollection.Web); } }

        /// <summary>
        /// Create new type SPField 
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="displayName"></param>
        /// <returns>Wrapper class for SPField</returns>
        public IxcCPField CreateNewField(string typeName, string displayName)
        {
            // The new field is only a template until it is added; Add returns the internal
            // name it is stored under, which can differ from the display name. Any failure while
            // creating, adding or saving is passed on to the caller.
            SPField newField = spFieldCollection.CreateNewField(typeName, displayName);
            string internalName = spFieldCollection.Add(newField);
            // Saves the parent list so the new field is persisted when the collection
            // belongs to a list.
            if (spFieldCollection.List != null)
                spFieldCollection.List.Update();
            // The field is looked up again by the name Add returned, rather than the unsaved
            // template being returned.
            SPField field = spFieldCollection.GetFieldByInternalName(internalName);
            if (field != null)
            {
                return new CPField(field);
            }
            else
                return null;
        }
        public void Add(IxcCPTaxonomyField field)
        {
            // Only CPTaxonomyField instances are unwrapped here; other implementations of the
            // interface are not handled.
            spFieldCollection.Add((field as CPTaxonomyField).GetTaxonomyField() as SPField);            
        }

        public bool Exists(IxcCPTaxonomyField field)
        {
            // Checks by the wrapped field's internal name, so a different field with the same name
            // also counts as existing.
            return spFieldCollection.ContainsField(field.InternalName);
        }

        /// <summary>
        /// Add a SPField to the end of field collection
        /// </summary>
        /// <param name="field">SPField</param>
        public void Add(IxcCPField field)
        {
            // Wrappers that are not CPField are ignored with no error.
            CPField cpfield = field as CPField;
            if (cpfield != null)
                spFieldCollection.Add(cpfield.GetField());
        }
        /// <summary>
        /// Get the SPField from the SPFieldCollection
        /// </summary>
        /// <param name="strName">internalname</param>
        /// <returns>Wrapper class of SPField</returns>
        public IxcCPField GetFieldByInternalName(string strName)
        {
            SPField field = spFieldCollection.GetFieldByInternalName(strName);
            if (field != null)
                return new CPField(field);
            else
                return null;
        }        
    }
    
    
}
