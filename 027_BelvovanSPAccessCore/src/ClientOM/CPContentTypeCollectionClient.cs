using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPObjects;

using Microsoft.SharePoint.Client;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// To handle content type collection on SharePoint 2010.
    /// </summary>
    public class CPContentTypeCollectionClient : IxcCPContentTypeCollection, IEnumerable<IxcCPContentType>
    { 
        /// <summary>
        /// The content type collection.
        /// </summary>
        private ContentTypeCollection contentTypeCollection;

        /// <summary>
        /// The context.
        /// </summary>
        private ClientContext context;

        /// <summary>
        /// The web.
        /// </summary>
        private Web web;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPContentTypeCollectionClient"/> class.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="contentTypeCollection">
        /// The content type collection.
        /// </param>
        public CPContentTypeCollectionClient(ClientContext context, ContentTypeCollection contentTypeCollection)
        {
            this.context = context;
            this.contentTypeCollection = contentTypeCollection;
        }

        /// <summary>
        /// The this.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The <see cref="IxcCPContentType"/>.
        /// </returns>
        public IxcCPContentType this[int index]
        {
            get
            {
                // Each access constructs a new wrapper and triggers a server load for that content
                // type.
                return new CPContentTypeClient(this.context, this.contentTypeCollection[index]);

            }
        }

        /// <summary>
        /// The this.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The <see cref="IxcCPContentType"/>.
        /// </returns>
        public IxcCPContentType this[string name]
        {
            get
            {
                // Needs the collection already loaded; SingleOrDefault throws if two content types
                // share the name and returns null when none does.
                ContentType ct = this.contentTypeCollection.SingleOrDefault(c => c.Name == name);
                if (ct != null)
                { 
                    return new CPContentTypeClient(this.context, ct); 
                }
                else
                {
                    return null;
                }
            }
            
        }

        /// <summary>
        /// The get enumerator.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/>.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// The get enumerator.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/>.
        /// </returns>
        public IEnumerator<IxcCPContentType> GetEnumerator()
        {
            // Every yielded item triggers its own server query in the wrapper constructor, so
            // enumerating N types costs N round trips.
            foreach (ContentType contentType in this.contentTypeCollection)
            {
                yield return new CPContentTypeClient(this.context, contentType);
            }
        }


        /// <summary>
        /// The get by id.
        /// </summary>
        /// <param name="Id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="IxcCPContentType"/>.
        /// </returns>
        public IxcCPContentType GetById(object Id)
        {
            // Anything that is not a ContentTypeId, including null, yields null instead of
            // throwing.
            ContentTypeId contentTypeID = Id as ContentTypeId;
            if (contentTypeID != null)
            {
                // The lookup takes the string form of the id.
                ContentType contentType = this.contentTypeCollection.GetById(contentTypeID.ToString());
                if (contentType != null)
                { 
                    return new CPContentTypeClient(this.context, contentType);
                }
            }

            return null;
            
        }
    }
}
