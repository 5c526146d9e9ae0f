// Stand-in for Microsoft.SharePoint.SPFieldLink: the link of a content type to a column.
using System;

namespace Microsoft.SharePoint
{
    public class SPFieldLink
    {
        public SPFieldLink(SPField field)
        {
            Id = field.Id;
            Name = field.InternalName;
            DisplayName = field.Title;
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public bool Required { get; set; }
        public bool Hidden { get; set; }
    }
}
