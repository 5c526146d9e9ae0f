/*
 * Wraps one XML row returned by a SharePoint list web service and exposes it as a list item,
 * reading field values from the row's "ows_"-prefixed attributes. Every field read (the string
 * indexer, the object indexer, GetFieldValue and GetValueAsString) goes through the one string
 * indexer, so all of them return the same trimmed text. The wrapped node is fixed at construction
 * and is only read, never written, so the item acts as a snapshot of the row as the service
 * returned it. GetParentFolderPath hands the wrapper itself to SPAccessC, which works out the path
 * from it.
 */
using System;
using Microsoft.SharePoint;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore.People;
using System.Web.Services.Protocols;
using Belvovan.CPCommon;
using System.Xml;
using Belvovan.SPAccessCore;
using Microsoft.SharePoint.Workflow;
using Belvovan.SPObjects;


namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPListItemWS : IxcCPListItem, IxcSecurableObject
    {
        /// <summary>
        /// The row this item reads from. Only the constructor assigns it, so every read in the
        /// class sees the same node.
        /// </summary>
        private System.Xml.XmlNode listItem;

        /// <summary>
        /// The node should be an XML element: XmlNode.Attributes is null for other node kinds, and
        /// the indexer would then throw NullReferenceException on its first lookup.
        /// </summary>
        public CPListItemWS(System.Xml.XmlNode xmlNode)
        {
            this.listItem = xmlNode;
        }

        /// <summary>
        /// Retuns the value of field with given name
        /// </summary>
        public string this[string fieldName]
        {
            get
            {
                // The attribute name is built by prefixing the field name, so "Title" reads the
                // attribute "ows_Title". The lookup is case-sensitive, and a field absent from the
                // row gives null.
                System.Xml.XmlAttribute fieldAttribute = listItem.Attributes["ows_" + fieldName];
                string retVal = fieldAttribute != null ? fieldAttribute.Value : null;

                // Null and empty values skip the prefix stripping, so a missing field returns null
                // and an empty attribute returns "".
                if (!string.IsNullOrEmpty(retVal))
                {
                    // Lookup, user and computed values arrive as "id;#text" or "type;#text", so
                    // everything after the first ";#" is returned. For example "12;#Jane" gives
                    // "Jane". A plain value that holds a '#' alone is returned whole.
                    int index = retVal.IndexOf(";#");
                    if (index > -1)
                    {
                        // The offset is index + 2 to step past both characters of ";#". A value
                        // that ends in ";#" therefore returns "".
                        return retVal.Substring(index + 2);
                    }
                }

                return retVal;
            }
        }

        #region not implemented

        public IxcCPTaxonomyFieldValue this[Guid guid]
        {
            get { throw new System.NotImplementedException(); }
        }

        #endregion

        public Microsoft.SharePoint.Workflow.SPWorkflowCollection Workflows
        {
            get;
            private set;
        }

        public object GetItem()
        {
            throw new System.NotImplementedException();
        }

        public string Name
        {
            get { throw new System.NotImplementedException(); }
        }

        public int Id
        {
            get { throw new System.NotImplementedException(); }
        }

        public int VersionCount
        {
            get { throw new System.NotImplementedException(); }
        }

        public string Title
        {
            get { throw new System.NotImplementedException(); }
        }

        public Microsoft.SharePoint.SPFileSystemObjectType FileSystemObjectType
        {
            get { throw new System.NotImplementedException(); }
        }

        public string FileSystemObjectTypeAsString
        {
            get { throw new System.NotImplementedException(); }
        }

        public string Url
        {
            get { throw new System.NotImplementedException(); }
        }

        public IxcCPList ParentList
        {
            get { throw new System.NotImplementedException(); }
        }

        public IxcCPFolder Folder
        {
            get { throw new System.NotImplementedException(); }
        }

        public IxcCPFile File
        {
            get { throw new System.NotImplementedException(); }
        }

        public IxcCPFieldCollection Fields
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        public bool HasUniqueRoleAssignments
        {
            get { throw new System.NotImplementedException(); }
        }

        public object WrappedObject
        {
            get { throw new System.NotImplementedException(); }
        }

        public IxcCPContentType ContentType
        {
            get { throw new System.NotImplementedException(); }
        }

        public IxcCPWeb GetParentWeb()
        {
            throw new System.NotImplementedException();
        }

        public bool DoesUserHavePermissions(IxcCPUser user, Microsoft.SharePoint.SPBasePermissions permissionMask)
        {
            throw new System.NotImplementedException();
        }

        public void SystemUpdate(bool icrementListItemVersion)
        {
            throw new System.NotImplementedException();
        }

        public void SetFieldValue(string fieldName, object value)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The value comes back as the indexer's string, boxed as object, so callers never receive
        /// typed values such as numbers or dates, only text with any "id;#" prefix removed.
        /// </summary>
        public object GetFieldValue(string fieldName)
        {
            return this[fieldName];
        }

        #region IxcCPListItem Members

        /// <summary>
        /// Same lookup as GetFieldValue, but typed as string so callers need no cast.
        /// </summary>
        public string GetValueAsString(string fieldName)
        {
            return this[fieldName];
        }

        #endregion

        #region IxcCPListItem Members


        /// <summary>
        /// Does nothing and sends nothing back to the server, so a call here never persists
        /// anything.
        /// </summary>
        public void Update()
        {
        }

        #endregion

        bool IxcSecurableObject.HasUniqueRoleAssignments
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool DoesUserHavePermissions(Microsoft.SharePoint.SPBasePermissions permissionMask)
        {
            throw new NotImplementedException();
        }

        public IxcRoleAssignmentCollection RoleAssignments
        {
            get { throw new NotImplementedException(); }
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            throw new NotImplementedException();
        }

        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            throw new NotImplementedException();
        }

        public void ResetRoleInheritance()
        {
            throw new NotImplementedException();
        }

        public IxcRoleAssignment GetAssignmentByPrincipal(IxcPrincipal principalToFind)
        {
            throw new NotImplementedException();
        }

        public void AddRoleAssignment(IxcPrincipal principal, IxcRoleDefinition roleDefinition)
        {
            throw new NotImplementedException();
        }

        public string DisplayName
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Passes this wrapper to the shared SPAccessC helper, so the path is computed from the
        /// item's own members rather than from the raw XML.
        /// </summary>
        public string GetParentFolderPath()
        {
            return SPAccessC.GetParentFolderPath(this);
        }

        public void DeleteObject()
        {
            throw new NotImplementedException();
        }

        #region IxcCPListItem Members

        object IxcCPListItem.this[string fieldName]
        {
            get
            {
                // Reads through the public string indexer, so interface callers get the same
                // stripped text as direct callers.
                return this[fieldName];
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IxcCPListItem Members

        public IxcCPAttachmentCollection Attachments
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IxcCPListItem Members


        public DateTime TimeLastModifiedOrMinimum
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IxcCPListItem Members

        public string Author
        {
            get { throw new NotImplementedException(); }
        }

        public string Editor
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        #region IxcCPListItem Members


        public object GetTaxonomyFieldValue(string internalFieldName)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
