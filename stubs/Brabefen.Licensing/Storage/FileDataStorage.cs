// Stand-in for the licence vendor's SDK: named values kept in a file (the licence file product.lic, the
// proxy settings file). Reads and writes are serialised within the process. The access rule and lock name are
// kept; the file gets the folder's default rights.
using System;
using System.IO;
using System.Security.AccessControl;

namespace Brabefen.Licensing.Storage
{
    public class FileDataStorage : IDataStorage, IDisposable
    {
        private static readonly object FileLock = new object();
        private readonly string _path;
        private readonly bool _secure;
        private readonly FileSystemAccessRule _access;
        private readonly string _lockName;
        private StringDataStorage _data;

        public FileDataStorage(string path, bool secure, FileSystemAccessRule access) : this(path, secure, access, null)
        {
        }

        public FileDataStorage(string path, bool secure, FileSystemAccessRule access, string lockName)
        {
            _path = path;
            _secure = secure;
            _access = access;
            _lockName = lockName;
            _data = new StringDataStorage(secure);
        }

        public bool Exists
        {
            get { return File.Exists(_path); }
        }

        public bool Changed
        {
            get { return _data.Changed; }
        }

        public void Load()
        {
            lock (FileLock)
            {
                if (!File.Exists(_path))
                    throw new LicenseDoesntExistException("No licence data at " + _path + ".");
                _data = new StringDataStorage(_secure, File.ReadAllText(_path));
            }
            _data.Load();
        }

        public string GetValue()
        {
            return _data.GetValue();
        }

        public string GetValue(string name)
        {
            return _data.GetValue(name);
        }

        public void SetValue(string name, string value)
        {
            _data.SetValue(name, value);
        }

        public void Save()
        {
            lock (FileLock)
            {
                File.WriteAllText(_path, _data.Value);
            }
            _data.Save();
        }

        public void Dispose()
        {
            _data.Dispose();
        }
    }
}
