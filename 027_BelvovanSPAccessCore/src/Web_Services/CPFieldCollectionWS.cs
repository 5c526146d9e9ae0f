/*
 * Implements the IxcCPFieldCollection contract without any field support. Every indexer, property
 * and method throws NotSupportedException, and only the parameterless constructor completes. Code
 * that holds an IxcCPFieldCollection which may be this type must not read, enumerate or add fields
 * through it.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPFieldCollectionWS : SPObjects.IxcCPFieldCollection
    {
        #region InterfaceImplementation
        /// <summary>
        /// Stores nothing, so no member below has any data to return.
        /// </summary>
        public CPFieldCollectionWS()
        {
        }

        /// <summary>
        /// All three indexers throw instead of returning null, so a lookup by id, position or
        /// display name cannot serve as an existence test. ContainsField throws as well.
        /// </summary>
        public SPObjects.IxcCPField this[Guid id]
        {
            get { throw new NotSupportedException(); }
        }

        public SPObjects.IxcCPField this[int iIndex]
        {
            get { throw new NotSupportedException(); }
        }

        public SPObjects.IxcCPField this[string displayName]
        {
            get { throw new NotSupportedException(); }
        }

        public bool ContainsField(string fieldName)
        {
            throw new NotSupportedException();
        }

        public SPObjects.IxcCPField GetField(string strName)
        {
            throw new NotSupportedException();
        }

        public void Delete(string strName)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Both AddFieldAsXml overloads throw before reading their arguments, so no schema XML is
        /// parsed or sent and no field is created.
        /// </summary>
        public string AddFieldAsXml(string strXml)
        {
            throw new NotSupportedException();
        }

        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, Microsoft.SharePoint.SPAddFieldOptions op)
        {
            throw new NotSupportedException();
        }
 
        /// <summary>
        /// Enumeration fails at the GetEnumerator call itself, so even a foreach that expects an
        /// empty collection throws instead of running zero times.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            throw new NotSupportedException();
        }

        public void Add(SPObjects.IxcCPField field)
        {
            throw new NotSupportedException();
        }

        public void Add(SPObjects.IxcCPTaxonomyField field)
        {
            throw new NotSupportedException();
        }

        public bool Exists(SPObjects.IxcCPTaxonomyField field)
        {
            throw new NotSupportedException();
        }
 
        public SPObjects.IxcCPField GetFieldByInternalName(string strName)
        {
            throw new NotSupportedException();
        }

        public SPObjects.IxcCPField CreateNewField(string typeName, string displayName)
        {
            throw new NotSupportedException();
        }
        

        #endregion

        #region IEnumerable<IxcCPField> Members

        /// <summary>
        /// The generic enumerator reached through IEnumerable&lt;IxcCPField&gt; throws the same
        /// way, so LINQ operators such as Count() or Any() also fail.
        /// </summary>
        System.Collections.Generic.IEnumerator<SPObjects.IxcCPField> System.Collections.Generic.IEnumerable<SPObjects.IxcCPField>.GetEnumerator()
        {
            throw new NotSupportedException();
        }


        #endregion

        public SPObjects.IxcCPWeb Web
        {
            get { throw new NotSupportedException(); }
        }
    }
}
