// Stand-in for Microsoft.SharePoint.SPRoleDefinitionCollection: the permission levels of a site
// collection; it starts with the built-in levels (Full Control, Design, Edit, Contribute, Read,
// Limited Access).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPRoleDefinitionCollection : IEnumerable<SPRoleDefinition>
    {
        private const SPBasePermissions ReadRights = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewVersions
            | SPBasePermissions.ViewFormPages | SPBasePermissions.Open | SPBasePermissions.ViewPages | SPBasePermissions.CreateSSCSite
            | SPBasePermissions.BrowseUserInfo | SPBasePermissions.UseClientIntegration | SPBasePermissions.UseRemoteAPIs | SPBasePermissions.CreateAlerts;
        private const SPBasePermissions ContributeRights = ReadRights | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems
            | SPBasePermissions.DeleteListItems | SPBasePermissions.DeleteVersions | SPBasePermissions.ManagePersonalViews
            | SPBasePermissions.BrowseDirectories | SPBasePermissions.AddDelPrivateWebParts | SPBasePermissions.UpdatePersonalWebParts
            | SPBasePermissions.EditMyUserInfo;

        private readonly List<SPRoleDefinition> definitions = new List<SPRoleDefinition>();
        private int nextId = 1073741830;

        internal SPRoleDefinitionCollection(SPSite site)
        {
            definitions.Add(new SPRoleDefinition(1073741829, "Full Control", SPRoleType.Administrator, SPBasePermissions.FullMask, "Has full control."));
            definitions.Add(new SPRoleDefinition(1073741828, "Design", SPRoleType.WebDesigner, ContributeRights | SPBasePermissions.ManageLists | SPBasePermissions.ApproveItems | SPBasePermissions.CancelCheckout | SPBasePermissions.AddAndCustomizePages | SPBasePermissions.ApplyThemeAndBorder | SPBasePermissions.ApplyStyleSheets, "Can view, add, update, delete, approve, and customize."));
            definitions.Add(new SPRoleDefinition(1073741830, "Edit", SPRoleType.Editor, ContributeRights | SPBasePermissions.ManageLists, "Can add, edit and delete lists; can view, add, update and delete list items and documents."));
            definitions.Add(new SPRoleDefinition(1073741827, "Contribute", SPRoleType.Contributor, ContributeRights, "Can view, add, update, and delete list items and documents."));
            definitions.Add(new SPRoleDefinition(1073741826, "Read", SPRoleType.Reader, ReadRights, "Can view pages and list items and download documents."));
            definitions.Add(new SPRoleDefinition(1073741825, "Limited Access", SPRoleType.Guest, SPBasePermissions.Open | SPBasePermissions.BrowseUserInfo | SPBasePermissions.UseClientIntegration, "Can view specific lists, document libraries, list items, folders, or documents when given permissions.") { Hidden = true });
        }

        public int Count { get { return definitions.Count; } }
        public SPRoleDefinition this[int index] { get { return definitions[index]; } }

        public SPRoleDefinition this[string name]
        {
            get
            {
                SPRoleDefinition d = definitions.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
                if (d == null) throw new SPException("Permission level cannot be found.");
                return d;
            }
        }

        public SPRoleDefinition GetById(int id)
        {
            SPRoleDefinition d = definitions.Find(r => r.Id == id);
            if (d == null) throw new SPException("Permission level cannot be found.");
            return d;
        }

        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            SPRoleDefinition d = definitions.Find(r => r.Type == roleType);
            if (d == null) throw new SPException("Permission level cannot be found.");
            return d;
        }

        public void Add(SPRoleDefinition role)
        {
            if (definitions.Exists(r => string.Equals(r.Name, role.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The permission level \"" + role.Name + "\" already exists.");
            role.Id = nextId = HighestId() + 1;
            definitions.Add(role);
        }

        public void Delete(string name)
        {
            definitions.Remove(this[name]);
        }

        public IEnumerator<SPRoleDefinition> GetEnumerator() { return definitions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    
        /// <summary>The levels a web that inherits them sees: the same list as its parent's.</summary>
        internal SPRoleDefinitionCollection(List<SPRoleDefinition> inherited, SPWeb web)
        {
            definitions = inherited;
            Web = web;
            foreach (SPRoleDefinition d in inherited)
                if (d.Id > nextId) nextId = d.Id;
        }

        internal SPWeb Web { get; private set; }
        internal List<SPRoleDefinition> Definitions { get { return definitions; } }

        /// <summary>Gives the web its own permission levels: copies of the inherited ones with
        /// copyRoleDefinitions, else none. A web that inherits its role assignments stops doing so,
        /// keeping copies of them with keepRoleAssignments.</summary>
        public void BreakInheritance(bool copyRoleDefinitions, bool keepRoleAssignments)
        {
            if (Web == null || Web.HasUniqueRoleDefinitions)
                return;
            if (!Web.HasUniqueRoleAssignments)
                Web.BreakRoleInheritance(keepRoleAssignments);
            List<SPRoleDefinition> own = new List<SPRoleDefinition>();
            if (copyRoleDefinitions)
                foreach (SPRoleDefinition d in definitions)
                    own.Add(new SPRoleDefinition(d.Id, d.Name, d.Type, d.BasePermissions, d.Description) { Hidden = d.Hidden, Order = d.Order });
            Web.OwnRoleDefinitions = new SPRoleDefinitionCollection(own, Web);
        }

        /// <summary>The highest id given so far, also by a web sharing the same levels.</summary>
        private int HighestId()
        {
            int highest = nextId;
            foreach (SPRoleDefinition d in definitions)
                if (d.Id > highest) highest = d.Id;
            return highest;
        }
    }
}
