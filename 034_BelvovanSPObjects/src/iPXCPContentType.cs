/*
 * Content types with a name, fields, a parent and a sealed flag. Field links are fetched by Guid
 * and added as untyped objects, and Update is told whether to include children. The collection
 * looks content types up by position, name or untyped id.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPContentType
    {
        string Name { get; }
        IxcCPFieldCollection Fields { get; }

        IxcCPContentType Parent { get; }

        Boolean Sealed { get; }
        Object GetFieldLink(Guid guid);
        void AddFieldLink(Object lnk);
        /// <summary>
        /// updateChildren decides whether the change is also pushed to content types derived from
        /// this one.
        /// </summary>
        void Update(bool updateChildren);
    }

    public interface IxcCPContentTypeCollection : IEnumerable<IxcCPContentType>
    {
        IxcCPContentType this[int index] { get; }
        IxcCPContentType this[string name] { get; }
        /// <summary>
        /// The id is untyped, matching IxcCPChangeContentType.ContentTypeId.
        /// </summary>
        IxcCPContentType GetById(Object Id);
    }
}
