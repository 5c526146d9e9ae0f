/*
 * Wraps a client-object-model Field behind the IxcCPField interface and fetches each property from
 * the server only when it is first read. Each getter checks whether its property is already
 * available on the wrapped Field. If not, it loads just that property and runs ExecuteQuery, so
 * reading several unloaded properties costs one round trip each; the loading constructor or
 * InitializeProperties can fetch many at once instead. Setters change only the local client
 * object, and nothing reaches the server until Update is called. GetTaxonomyField re-reads the
 * same Field as a taxonomy field for taxonomy-typed columns.
 */
using System;
using System.Linq.Expressions;
using System.Security.Permissions;

using Microsoft.SharePoint.Client;

using Belvovan.CPCommon;
using Belvovan.SPObjects;

using CPTaxClient = Belvovan.SPAccessCore.CPObjects.ClientOM;

namespace Belvovan.SPAccessCore.ClientOM
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class CPFieldClient : IxcCPField, IxcCPClientObject<Field>
    {
        /// <summary>
        /// The wrapped client object; every member reads from or writes to it, and its Context is
        /// used for all loads and queries.
        /// </summary>
        private Field field;

        /// <summary>
        /// Class to store Property name used for Load query to optimize server calls.
        /// </summary>
        public static class Property
        {
            /// <summary>
            /// Linq Expression to load field Title
            /// </summary>
            public static Expression<Func<Field, object>> Title = (f => f.Title);

            /// <summary>
            /// Linq Expression to load field Id
            /// </summary>
            public static Expression<Func<Field, object>> Id = (f => f.Id);

            /// <summary>
            /// Linq Expression to load field InternalName
            /// </summary>
            public static Expression<Func<Field, object>> InternalName = (f => f.InternalName);

            /// <summary>
            /// Linq Expression to load field TypeAsString
            /// </summary>
            public static Expression<Func<Field, object>> TypeAsString = (f => f.TypeAsString);

            /// <summary>
            /// Linq Expression to load field type
            /// </summary>
            public static Expression<Func<Field, object>> FieldTypeKind = (f => f.FieldTypeKind);

            /// <summary>
            /// Linq Expression to load field Description
            /// </summary>
            public static Expression<Func<Field, object>> Description = (f => f.Description);

            /// <summary>
            /// Linq Expression to load field TypeShortDescription
            /// </summary>
            public static Expression<Func<Field, object>> TypeShortDescription = (f => f.TypeShortDescription);

            /// <summary>
            ///Linq Expression to load  SchemaXml
            /// </summary>
            public static Expression<Func<Field, object>> SchemaXml = (f => f.SchemaXml);

            /// <summary>
            ///Linq Expression to load  Sealed
            /// </summary>
            public static Expression<Func<Field, object>> Sealed = (f => f.Sealed);

            /// <summary>
            ///Linq Expression to load  Hidden
            /// </summary>
            public static Expression<Func<Field, object>> Hidden = (f => f.Hidden);

            /// <summary>
            ///Linq Expression to load  ReadOnlyField
            /// </summary>
            public static Expression<Func<Field, object>> ReadOnlyField = (f => f.ReadOnlyField);
        }

        /// <summary>
        /// Initializes a new instance of the CPFieldClient class.
        /// </summary>
        public CPFieldClient(Field spField, bool loadFieldProps)
        {
            field = spField;

            // With loadFieldProps true, the whole Field is loaded in one round trip, so later
            // getters for its default properties find them available and skip their own queries;
            // with false, no server call happens here and each getter fetches its property on
            // first read.
            if (loadFieldProps)
            {
                field.Context.Load(field);
                field.Context.ExecuteQuery();
            }
        }

        /// <summary>
        /// Initializes a new instance of the CPFieldClient class.
        /// </summary>
        public CPFieldClient(Field field)
            : this(field, true)
        {
            // Chains to the loading overload with true, so building a CPFieldClient this way
            // always costs one server round trip.
            this.field = field;
        }

        public Guid Id
        {
            get
            {
                // Loads only Id when it is absent; once loaded, later reads of Id and SourceId
                // make no server call.
                if (!this.field.IsPropertyAvailable("Id"))
                {
                    this.field.Context.Load(this.field, spField => spField.Id);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.Id;
            }
        }

        public string SourceId
        {
            get
            {
                if (!this.field.IsPropertyAvailable("Id"))
                {
                    this.field.Context.Load(this.field, spField => spField.Id);
                    this.field.Context.ExecuteQuery();
                }

                // SourceId is the same Guid as Id in its default string form, 32 hex digits
                // grouped by hyphens.
                return this.field.Id.ToString();
            }
        }

        public string Title
        {
            get
            {
                if (!this.field.IsPropertyAvailable("Title"))
                {
                    this.field.Context.Load(this.field, spField => spField.Title);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.Title;
            }

            // Only the local client object changes; call Update to send the new Title to the
            // server.
            set
            {
                this.field.Title = value;
            }
        }

        public string InternalName
        {
            get
            {
                if (!this.field.IsPropertyAvailable("InternalName"))
                {
                    this.field.Context.Load(this.field, spField => spField.InternalName);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.InternalName;
            }
        }

        public string TypeAsString
        {
            get
            {
                if (!this.field.IsPropertyAvailable("TypeAsString"))
                {
                    this.field.Context.Load(this.field, spField => spField.TypeAsString);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.TypeAsString;
            }
        }

        public Microsoft.SharePoint.SPFieldType FieldType
        {
            get
            {
                if (!this.field.IsPropertyAvailable("FieldTypeKind"))
                {
                    this.field.Context.Load(this.field, spField => spField.FieldTypeKind);
                    this.field.Context.ExecuteQuery();
                }

                // FieldTypeKind is mapped to the server-side SPFieldType by member name:
                // FieldTypeKind.Text becomes "Text", which parses to SPFieldType.Text; a name with
                // no matching SPFieldType member makes Enum.Parse throw ArgumentException.
                return (Microsoft.SharePoint.SPFieldType)Enum.Parse(typeof(Microsoft.SharePoint.SPFieldType), this.field.FieldTypeKind.ToString());
            }
        }
        
        /// <summary>
        /// Constant: reports true without consulting the field.
        /// </summary>
        public bool? ShowInListSettings
        {
            get
            {
                return true;
            }
        }

        public bool ReadOnlyField
        {
            get
            {
                if (!this.field.IsPropertyAvailable("ReadOnlyField"))
                {
                    this.field.Context.Load(this.field, spField => spField.ReadOnlyField);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.ReadOnlyField;
            }
        }

        public bool Reorderable
        {
            get 
            {
                return true;
            }
        }
        
        public bool Hidden
        {
            get
            {
                if (!this.field.IsPropertyAvailable("Hidden"))
                {
                    this.field.Context.Load(this.field, spField => spField.Hidden);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.Hidden;
            }
        }

        public bool Sealed
        {
            get
            {
                if (!this.field.IsPropertyAvailable("Sealed"))
                {
                    this.field.Context.Load(this.field, spField => spField.Sealed);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.Sealed;
            }
            set
            {
                this.field.Sealed = value;
            }
        }

        /// <summary>
        /// Whether the field may be deleted, as its schema says (no AllowDeletion attribute: null).
        /// </summary>
        public bool? AllowDeletion
        {
            get
            {
                // Reading SchemaXml may itself trigger a round trip; the root element is the Field
                // element whose attributes are checked. Example: AllowDeletion="true" yields true
                // because the comparison ignores case, while "FALSE" or any other text yields
                // false.
                System.Xml.XmlElement schema = new System.Xml.XmlDocument() { InnerXml = SchemaXml }.DocumentElement;
                if (!schema.HasAttribute("AllowDeletion"))
                    return null;
                return string.Equals(schema.GetAttribute("AllowDeletion"), "TRUE", StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                // Setting null removes the attribute instead of writing a value; the rewritten
                // schema is assigned back through SchemaXml, so the change stays local until
                // Update is called.
                System.Xml.XmlElement schema = new System.Xml.XmlDocument() { InnerXml = SchemaXml }.DocumentElement;
                if (value.HasValue)
                    schema.SetAttribute("AllowDeletion", value.Value ? "TRUE" : "FALSE");
                else
                    schema.RemoveAttribute("AllowDeletion");
                SchemaXml = schema.OuterXml;
            }
        }
        
        /// <summary>
        /// Hands out the wrapped Field itself, so changes made through it and through this wrapper
        /// affect the same client object.
        /// </summary>
        public Field GetField()
        {
            return this.field;
        }

        public IxcCPTaxonomyField GetTaxonomyField()
        {
            // Only the two taxonomy type names go on; the first TypeAsString read may load the
            // property, and the second uses the value already loaded.
            if (TypeAsString != "TaxonomyFieldType" && TypeAsString != "TaxonomyFieldTypeMulti")
            {
                return null;
            }

            IxcCPTaxonomyField taxonomyField = null;
            try
            {
                // CastTo gives a TaxonomyField view of the same server object; its anchor, text
                // field, term set, multi-value and required properties are fetched together in one
                // query before the wrapper is built.
                Microsoft.SharePoint.Client.Taxonomy.TaxonomyField tf = this.field.Context.CastTo<Microsoft.SharePoint.Client.Taxonomy.TaxonomyField>(this.field); 
                this.field.Context.Load(tf, f => f.AnchorId, f =>  f.TextField, f => f.TermSetId, f => f.AllowMultipleValues, f => f.Required);
                this.field.Context.ExecuteQuery();
                
                taxonomyField = new CPTaxClient.CPTaxonomyFieldClient(tf);
            }
            catch (Exception ex)
            {
                // Any failure in the cast, load or query is logged and turned into null, the same
                // result as for a non-taxonomy field; reading Title here can itself call the
                // server.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error to cast Field : " + this.Title + " to TaxonomyField. Error Message : " + ex.Message, SPAccessC.SPAccessSwitch);
                return null;
            }

            return taxonomyField;
        }

        public void Update()
        {
            // Queues the update of all pending local changes, such as Title, Description, Sealed
            // or SchemaXml, and sends it immediately with ExecuteQuery.
            this.field.Update();
            this.field.Context.ExecuteQuery();
        }

        public string SchemaXml
        {
            get
            {
                if (!this.field.IsPropertyAvailable("SchemaXml"))
                {
                    this.field.Context.Load(this.field, spField => spField.SchemaXml);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.SchemaXml;
            }
            set
            {
                // Replaces the full field definition locally; the AllowDeletion setter relies on
                // this to apply its edited schema.
                this.field.SchemaXml = value;
            }
        }

        public string TypeShortDescription
        {
            get
            {
                if (!this.field.IsPropertyAvailable("TypeShortDescription"))
                {
                    this.field.Context.Load(this.field, spField => spField.TypeShortDescription);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.TypeShortDescription;
            }
        }

        public string Description
        {
            get
            {
                if (!this.field.IsPropertyAvailable("Description"))
                {
                    this.field.Context.Load(this.field, spField => spField.Description);
                    this.field.Context.ExecuteQuery();
                }

                return this.field.Description;
            }

            set
            {
                this.field.Description = value;
            }
        }

        /// <summary>
        /// Batches several Property expressions into a single Load and one round trip, e.g.
        /// InitializeProperties(Property.Title, Property.Hidden), after which the Title and Hidden
        /// getters skip their own queries.
        /// </summary>
        public void InitializeProperties(params Expression<Func<Field, object>>[] retrievals)
        {
            this.field.Context.Load(this.field, retrievals);
            this.field.Context.ExecuteQuery();
        }

        public ClientContext GetContext()
        {
            // Direct cast: throws InvalidCastException if the field's context is not a
            // ClientContext.
            return (ClientContext)this.field.Context;
        }

        #region Private Methods

        private void EnsureProperty(string propertyName, Expression<Func<Field, object>> propExpression)
        {
            // Loads the given expression only when the named property is not yet instantiated on
            // the field, then runs the query at once.
            if (!this.field.IsObjectPropertyInstantiated(propertyName))
            {
                this.field.Context.Load(this.field, propExpression);
                this.field.Context.ExecuteQuery();
            }
        }

        #endregion
    }
}
