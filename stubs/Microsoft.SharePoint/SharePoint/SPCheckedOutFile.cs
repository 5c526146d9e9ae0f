// Stand-in for Microsoft.SharePoint.SPCheckedOutFile: a file of a library that is checked out.
using System;

namespace Microsoft.SharePoint
{
    public class SPCheckedOutFile
    {
        internal SPCheckedOutFile(SPFile file)
        {
            LeafName = file.Name;
            Url = file.Url;
            TimeLastModified = file.TimeLastModified;
            // Taken from the file's last editor here, not from the user holding the checkout as in
            // SharePoint.
            CheckedOutBy = file.ModifiedBy;
            Length = file.Length;
        }

        public string LeafName { get; private set; }
        public string Url { get; private set; }
        public DateTime TimeLastModified { get; private set; }
        public SPUser CheckedOutBy { get; private set; }
        public long Length { get; private set; }

        public int CheckedOutById { get { return CheckedOutBy == null ? 0 : CheckedOutBy.ID; } }
    }
}
