/*
 * A stored folder's path, name, size, last update time and parent folder.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IStorageFolder
    {
        string GetPath();
        string GetName();
        long GetSize();
        DateTime GetLastUpdated();

        IStorageFolder GetParent();
    }
}
