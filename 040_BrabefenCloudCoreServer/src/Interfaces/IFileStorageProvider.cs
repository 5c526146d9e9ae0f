using System.Collections.Generic;
using System.IO;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// File and folder access within one storage scope; paths are relative to the provider's base.
    /// </summary>
    public interface IFileStorageProvider
    {
        bool FileExists(string path);
        IStorageFile GetFile(string path);
        IStorageFolder GetFolder(string path);
        /// <summary>
        /// A relative path where the caller wishes to obtain the listing of files within a certain storage scope
        /// </summary>
        /// <param name="path">A relative path.  If this value is an empty string, then the provider's base directory listing will be retrieved</param>
        /// <returns></returns>
        IEnumerable<IStorageFile> ListFiles(string path = "");
        bool FolderExists(string path);
        IEnumerable<IStorageFolder> ListFolders(string path = "");
        /// <summary>
        /// Try variants return false on failure; their counterparts have no result to report one.
        /// </summary>
        bool TryCreateFolder(string path);
        void CreateFolder(string path);
        void DeleteFolder(string path);
        void RenameFolder(string oldPath, string newPath);
        void DeleteFile(string path);
        void RenameFile(string oldPath, string newPath);
        IStorageFile CreateFile(string path);
        /// <summary>
        /// Returns false instead of throwing when the stream cannot be saved.
        /// </summary>
        bool TrySaveStream(string path, Stream inputStream);
        void SaveStream(string path, Stream inputStream);
        /// <summary>
        /// Combines two paths to create a fully qualified path.
        /// </summary>
        /// <param name="path1">The first path</param>
        /// <param name="path2">The second path</param>
        /// <returns>The two paths combined into one using the directory delimitters applicable for this storage type (for windows/unix files, host OS)</returns>
        string Combine(string path1, string path2);
    }
}
