/*
 * A stored file's path, name, size and type, its created and updated times in both local and UTC
 * forms, and streams to read, write or create its content.
 */
using System;
using System.IO;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IStorageFile
    {
        string GetPath();
        string GetName();
        long GetSize();
        DateTime GetLastUpdated();
        DateTime GetCreated();
        DateTime GetLastUpdatedUtc();
        DateTime GetCreatedUtc();
        string GetFileType();
        Stream OpenRead();
        Stream OpenWrite();
        Stream CreateFile();
    }
}
