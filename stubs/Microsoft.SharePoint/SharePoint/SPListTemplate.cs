// Stand-in for Microsoft.SharePoint.SPListTemplate: a list definition a web can create lists from. A
// feature's element manifest declares one (<ListTemplate Name Type BaseType DisplayName
// Description/>); its columns come from <feature folder>/<Name>/schema.xml (//Fields/Field Name
// DisplayName Type Choices), as in SharePoint's own list definitions.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPListTemplate
    {
        internal SPListTemplate(string internalName, string name, SPListTemplateType type, SPBaseType baseType, string description)
        {
            InternalName = internalName;
            Name = name;
            Type = type;
            BaseType = baseType;
            Description = description ?? "";
            Fields = new List<string[]>();
        }

        public string InternalName { get; private set; }
        public string Name { get; private set; }
        public SPListTemplateType Type { get; private set; }
        public SPBaseType BaseType { get; private set; }
        public string Description { get; private set; }

        /// <summary>The columns of lists made from it: internal name, display name, type, choices.</summary>
        internal List<string[]> Fields { get; private set; }
    }
}
