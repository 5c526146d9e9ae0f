/*
 * Wraps a SharePoint file so callers reach its content, size, URL, checkout state and list item
 * through the IxcCPFile interface instead of the SPFile type. Each member reads or writes the one
 * SPFile passed to the constructor, and the author and modifier names fall back to the file's
 * property bag when the user object cannot be read.
 */
using System;
using System.IO;
using Microsoft.SharePoint;

namespace Belvovan.SPAccessCore
{
    public class CPFile : Belvovan.SPObjects.IxcCPFile
    {
        private SPFile spFile;
        public CPFile(SPFile spFile)
        {
            this.spFile = spFile;
        }
        public SPFile GetFile()
        {
            return this.spFile;
        }
        public Stream OpenBinaryStream()
        {
            return this.spFile.OpenBinaryStream();
        }
        public Byte[] OpenBinary()
        {
            return this.spFile.OpenBinary();
        }
        public bool Exists
        {
            get{return this.spFile.Exists;}
        }
        public string AuthorName
        {
            get
            {
                // Reading Author can throw; any exception is swallowed, so the name then comes
                // from the "vti_author" entry in the file's Properties, cast to string.
                SPUser user = null;
                try
                {
                    user = spFile.Author;
                }
                catch
                {
                }
                if (user != null)
                {
                    return user.Name;
                }
                else
                    return (string)spFile.Properties["vti_author"];
            }
        }
        public string ModifiedByName
        {
            get
            {
                // Same fallback as AuthorName, using ModifiedBy and the "vti_modifiedby" property.
                SPUser user = null;
                try
                {
                    user = spFile.ModifiedBy;
                }
                catch
                {
                }
                if (user != null)
                {
                    return user.Name;
                }
                else
                    return (string)spFile.Properties["vti_modifiedby"];
            }
        }
        public Belvovan.SPObjects.IxcCPListItem  Item
        {
            get
            {
                // Builds a new list item wrapper on every read, around whatever Item returns.
                return new CPListItem(spFile.Item);
            }
        }
        public string Name
        {
            get
            {
                return this.spFile.Name;
            }
        }
        public long Length
        {
            get
            {
                return this.spFile.Length;
            }
        }
        public DateTime TimeLastModifiedOrMinimum
        {
            get
            {
                // Starts from DateTime.MinValue and replaces it with the file's last modified
                // time.
                DateTime dt = DateTime.MinValue;
                if (this.spFile.TimeLastModified != null)
                {
                    dt = this.spFile.TimeLastModified;
                }
                return dt;
            }
        }
        public string Url
        {
            get { return this.spFile.Url; }
        }        
        public bool IsCheckOutRequired
        {
            get 
            {
                // Reports false when no file is wrapped, rather than throwing.
                if (this.spFile == null)
                    return false;
                return this.spFile.RequiresCheckout; 
            }
        }
        public string CheckOutStatus
        {
            // Gives the name of the enum value, as produced by ToString.
            get{return this.spFile.CheckOutStatus.ToString();}
        }
		

        public void SaveBinary(byte[] file)
        {
            this.spFile.SaveBinary(file);
        }
    }
}
