/*
 * Builds a CSOM CamlQuery from an editable XML view document. viewDoc holds the View element that
 * the setters change (row limit, query, attributes, view fields), and each change rewrites
 * query.ViewXml from viewDoc.OuterXml, so the query always matches the document. Setting ViewXml
 * replaces the document as a whole, while folder and paging position go straight onto the
 * CamlQuery. GetQuery returns the one CamlQuery instance that later setters keep changing.
 */
namespace Belvovan.SPAccessCore.ClientOM
{
    using System;

    using Belvovan.SPAccessCore.ClientOM;
    using Belvovan.SPObjects;

    using Microsoft.SharePoint.Client;

    /// <summary>
    /// <inheritdoc cref="IxcCPQuery" />
    /// </summary>
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class CPQueryClient : IxcCPQuery
    {
        #region Fields

        /// <summary>
        /// The CamlQuery handed out by GetQuery; every setter changes this single instance.
        /// </summary>
        CamlQuery query = new CamlQuery();

        private IxcCPFolder folder;

        /// <summary>
        /// Parsed view that the setters edit; its OuterXml is copied into query.ViewXml after each
        /// change.
        /// </summary>
        private System.Xml.XmlDocument viewDoc;

        /// <summary>
        /// The ViewFields element made through the ViewFields property; it is kept across ViewXml
        /// replacements and attached again the next time ViewFields is set.
        /// </summary>
        private System.Xml.XmlNode xmlViewFields;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CPQueryClient"/> class with a recursive view.
        /// </summary>
        public CPQueryClient()
        {
            // A Recursive scope makes the default query include items in subfolders.
            string strViewDefinition = @"<View Scope='Recursive'></View>";
            this.viewDoc = new System.Xml.XmlDocument();
            this.viewDoc.LoadXml(strViewDefinition);
            this.query.ViewXml = this.viewDoc.OuterXml;
        }

        public CPQueryClient(IxcCPView view)
        {
            // The view's query text is used as it is and must be well-formed XML, because LoadXml
            // throws otherwise.
            this.query.ViewXml = view.ViewQuery;
            this.viewDoc = new System.Xml.XmlDocument();
            this.viewDoc.LoadXml(this.query.ViewXml);
        }

        #endregion

        /// <summary>
        /// Gets caml query
        /// </summary>
        public CamlQuery GetQuery() => this.query;

        #region Public Properties

        /// <summary>
        /// <inheritdoc cref="IxcCPQuery.RowLimit" />
        /// </summary>
        public uint RowLimit
        {
            get
            {
                return this.GetRowLimit();
            }

            set
            {
                this.SetRowLimit(value);
            }
        }

        /// <summary>
        /// <inheritdoc cref="IxcCPQuery.Folder" />
        /// </summary>
        public IxcCPFolder Folder
        {
            get
            {
                return this.folder;
            }

            set
            {
                // The folder URL is copied into the query at once, and a null value throws here.
                this.query.FolderServerRelativeUrl = value.URL;
                this.folder = value;
            }
        }

        /// <summary>
        /// <inheritdoc cref="IxcCPQuery.ViewXml" />
        /// </summary>
        public string ViewXml
        {
            get => this.query.ViewXml;

            set
            {
                this.query.ViewXml = value;
                // Reparsing replaces the whole document, so earlier Query, RowLimit and attribute
                // edits are dropped, and the ViewFields element stays detached until ViewFields is
                // set again.
                this.viewDoc.LoadXml(value);
            }
        }

        /// <summary>
        /// <inheritdoc cref="IxcCPQuery.Query" />
        /// </summary>
        public string Query
        {
            get => this.query.ViewXml;

            set
            {
                string strQuery = value;
                // Only a Query element directly under the root is reused; otherwise a new one is
                // appended.
                var qxml = this.viewDoc.DocumentElement.SelectSingleNode("Query");
                if (qxml == null)
                {
                    qxml = this.viewDoc.CreateElement("Query");
                    this.viewDoc.DocumentElement.AppendChild(qxml);
                }

                qxml.InnerXml = strQuery;
                // Rewriting the current row limit regenerates query.ViewXml; when no RowLimit
                // exists one is added with 0, so an empty view gains <RowLimit>0</RowLimit>.
                this.SetRowLimit(this.GetRowLimit());
            }
        }

        /// <summary>
        /// <inheritdoc cref="IxcCPQuery.ViewAttributes" />
        /// </summary>
        public string ViewAttributes
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // The attributes are set on the internal document (a Scope given here replaces the
                // default one), so later regeneration of the view XML keeps them.
                System.Xml.XmlDocument attributes = new System.Xml.XmlDocument();
                // The text is parsed as attributes of a dummy element, for example
                // Scope='RecursiveAll'; malformed text makes LoadXml throw XmlException before
                // anything changes.
                attributes.LoadXml("<View " + value + " />");
                foreach (System.Xml.XmlAttribute attribute in attributes.DocumentElement.Attributes)
                {
                    this.viewDoc.DocumentElement.SetAttribute(attribute.Name, attribute.Value);
                }

                this.query.ViewXml = this.viewDoc.OuterXml;
            }
        }

        /// <summary>
        /// <inheritdoc cref="IxcCPQuery.ListItemCollectionPosition" />
        /// </summary>
        public IxcCPListItemCollectionPosition ListItemCollectionPosition
        {
            get
            {
                if (this.query.ListItemCollectionPosition != null)
                {

                    return new CPListItemCollectionPositionClient(this.query.ListItemCollectionPosition);
                }

                return null;
            }

            set
            {
                if (value == null)
                {
                    this.query.ListItemCollectionPosition = null;
                    return;
                }

                // Only this wrapper type carries a CSOM position that can be handed to the query.
                CPListItemCollectionPositionClient listItemCollectionPosition =
                    value as CPListItemCollectionPositionClient;

                this.query.ListItemCollectionPosition = listItemCollectionPosition.GetListItemCollectionPosition();
            }
        }

        /// <summary>
        /// Gets the RowLimit value of the query.
        /// </summary>
        private uint GetRowLimit()
        {
            try
            {
                System.Xml.XmlNode prop = this.viewDoc.DocumentElement.SelectSingleNode("RowLimit");
                if (prop != null)
                {
                    // Non-numeric, negative or too-large text throws and the catch returns 0, so
                    // "-1" gives 0.
                    return Convert.ToUInt32(prop.InnerText);
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets the RowLimit tag for a query.
        /// </summary>
        /// <param name="limit">The limit for query.</param> 
        private void SetRowLimit(uint limit)
        {
            // Reuses the first RowLimit child of the root or appends a new one, so repeated calls
            // do not add another element.
            var prop = this.viewDoc.DocumentElement.SelectSingleNode("RowLimit");
            if (prop == null)
            {
                prop = this.viewDoc.CreateElement("RowLimit");
                this.viewDoc.DocumentElement.AppendChild(prop);
            }

            prop.InnerText = limit.ToString();
            this.query.ViewXml = this.viewDoc.OuterXml;
        }

        /// <summary>
        /// <inheritdoc cref="IxcCPQuery.ViewFields" />
        /// </summary>
        public string ViewFields
        {
            get
            {
                if (this.xmlViewFields != null)
                {
                    // Reflects only fields set through this property, not a ViewFields element
                    // already present in the loaded view XML.
                    return this.xmlViewFields.InnerXml;
                }

                return "";
            }

            set
            {
                if (this.xmlViewFields == null)
                {
                    this.xmlViewFields = this.viewDoc.CreateElement("ViewFields");
                }

                this.xmlViewFields.InnerXml = value;
                this.SetViewFields();
            }
        }

        /// <summary>
        /// SetViewFields to IXcCPQuery parameters
        /// </summary>
        private void SetViewFields()
        {
            if (this.xmlViewFields != null)
            {
                var prop = this.viewDoc.SelectSingleNode("View");
                if (prop != null)
                {
                    // Appending is skipped while the element is already under View; after ViewXml
                    // reloads the document, the element is no longer under the new View element
                    // and is appended again.
                    if (this.xmlViewFields.ParentNode != prop)
                    {
                        prop.AppendChild(this.xmlViewFields);
                    }
                }

                this.query.ViewXml = this.viewDoc.OuterXml;
            }
        }

        #endregion
    }
}
