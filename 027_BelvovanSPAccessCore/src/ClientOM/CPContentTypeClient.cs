using System;
using System.Linq.Expressions;

using Microsoft.SharePoint.Client;

using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Each instance loads its content type in the constructor, so creating one always costs a
    /// server round trip.
    /// </summary>
    public class CPContentTypeClient : IxcCPContentType
    {
        /// <summary>
        /// Class to store Property name used for Load query to optimize server calls.
        /// </summary>
        public static class Property
        {
            /// <summary>
            /// Linq Expression to load Fields
            /// </summary>
            public static Expression<Func<ContentType, object>> Fields = (c => c.Fields);
            /// <summary>
            /// Linq Expression to load Name
            /// </summary>
            public static Expression<Func<ContentType, object>> Name = (c => c.Name);
        }

        /// <summary>
        /// The context.
        /// </summary>
        private ClientContext context;

        /// <summary>
        /// The content type.
        /// </summary>
        private ContentType contentType;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPContentTypeClient"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="contentType">
        /// The content type.
        /// </param>
        public CPContentTypeClient(ClientContext context, ContentType contentType)
        {
            this.context = context;
            this.contentType = contentType;

            // Loads the default scalar properties up front; the property getters below only query
            // again for what is still missing.
            context.Load(contentType);
            context.ExecuteQuery();
        }

        public string Name
        {
            get
            {
                if (!contentType.IsPropertyAvailable("Name"))
                {
                    context.Load(this.contentType, SPAccessCore.ClientOM.CPContentTypeClient.Property.Name);
                    context.ExecuteQuery();
                }
                return contentType.Name;
            }
        }

        public IxcCPFieldCollection Fields
        {
            get
            {
                // Fields is a child collection, so instantiation is checked rather than
                // availability.
                if (!contentType.IsObjectPropertyInstantiated("Fields"))
                {
                    context.Load(this.contentType, SPAccessCore.ClientOM.CPContentTypeClient.Property.Fields);
                    context.ExecuteQuery();
                }

                return new CPFieldCollectionClient(contentType.Fields);
            }
        }

        public IxcCPContentType Parent
        {
            get
            {
                // Every read builds a new wrapper, and the constructor queries the server each
                // time.
                return new CPContentTypeClient(this.context, this.contentType.Parent);
            }
        }

        public bool Sealed
        {
            get
            {
                if (!contentType.IsPropertyAvailable("Sealed"))
                {
                    context.Load(contentType, term => term.Sealed);
                    context.ExecuteQuery();
                }
                return contentType.Sealed;
            }
        }

        /// <summary>
        /// The get field link.
        /// </summary>
        /// <param name="guid">
        /// The guid.
        /// </param>
        /// <returns>
        /// The get field link;
        /// </returns>
        public object GetFieldLink(Guid guid)
        {
            // Loaded once per wrapped content type; later reads reuse the cached FieldLinks.
            if (!contentType.IsPropertyAvailable("FieldLinks"))
            {
                context.Load(contentType, termStore => termStore.FieldLinks);
                context.ExecuteQuery();
            }
            foreach (FieldLink fieldLink in contentType.FieldLinks)
            {
                if (fieldLink.Id.Equals(guid))
                {
                    return fieldLink;
                }
            }

            return null;
        }

        /// <summary>
        /// The add field link.
        /// </summary>
        /// <param name="field">
        /// The field.
        /// </param>
        public void AddFieldLink(object field)
        {
            FieldLinkCreationInformation fieldLinkCreationInformation = new FieldLinkCreationInformation();
            // A non-Field argument turns into a null Field in the creation info.
            fieldLinkCreationInformation.Field = field as Field;

            // Only queued on the context; nothing reaches the server until Update or another
            // ExecuteQuery runs.
            this.contentType.FieldLinks.Add(fieldLinkCreationInformation);
        }

        public void Update(bool updateChildren)
        { 
            // Sends queued changes, including field links added by AddFieldLink, in one
            // ExecuteQuery.
            this.contentType.Update(updateChildren);
            this.context.ExecuteQuery();
        }
    }
}
