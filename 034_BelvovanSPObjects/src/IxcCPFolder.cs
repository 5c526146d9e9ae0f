/*
 * Folder in a list: its identity, name and URL, navigation up to the parent folder, web and list,
 * and down to its subfolders either as a list or by index. Existence, user-folder status, the
 * backing list item and the containing library Guid are also exposed.
 */
using System;
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPFolder
    {
        Guid ParentListId { get; }
        string Name { get; }
        string URL { get; }
        /// <summary>
        /// UniqueId is a string here, unlike the Guid ids used elsewhere in these types.
        /// </summary>
        string UniqueId { get; }
        IxcCPFolder GetParentFolder();
        IxcCPWeb GetParentWeb();
        IxcCPList GetParentList();
        /// <summary>
        /// Subfolders are available both from GetSubFolders() and from the SubFolders property.
        /// </summary>
        List<IxcCPFolder> GetSubFolders();
        IxcCPFolder GetSubFolderById(int i);
        Boolean IsUserFolder();
        Boolean Exists { get; }
        IxcCPListItem Item { get; }
        Guid ContainingDocumentLibrary { get; }
        List<IxcCPFolder> SubFolders { get; }
    }
}
