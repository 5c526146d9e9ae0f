using System.Data;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;

using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPObjects;

namespace Belvovan.Core.Logic.Operations.Analysis
{
        public partial class SharedWithDocumentsOperation
        {
            /// <summary>Documents read per library.</summary>
            private const int MaxDocumentsPerLibrary = 5000;

            /// <summary>A role that sharing gives: exactly Read or Contribute (localized names do not match).</summary>
            private static bool GrantsSharing(string roleName)
            {
                return roleName == "Read" || roleName == "Contribute";
            }

            /// <summary>
            /// Counts the documents of a library and, among them, the ones shared (unique permissions
            /// that grant Read or Contribute, see IsShared), through the client object model or, for a
            /// server library, from its items' own permissions. Other lists add nothing.
            /// </summary>
            private void ProcessDocumentLibray(IxcCPList iList, ref DataRow workRow, ref int sharedItemsCount, ref int totalItemsCount)
            {
                CPListClient cpList = iList as CPListClient;
                if (cpList == null)
                {
                    CPList serverList = iList as CPList;
                    if (serverList == null)
                        return;
                    foreach (SPListItem document in serverList.GetList().Items.Cast<SPListItem>().Where(i => i.FileSystemObjectType == SPFileSystemObjectType.File).Take(MaxDocumentsPerLibrary))
                    {
                        totalItemsCount++;
                        if (document.HasUniqueRoleAssignments && document.RoleAssignments.Cast<SPRoleAssignment>()
                                .Any(a => a.RoleDefinitionBindings.Cast<SPRoleDefinition>().Any(rol => GrantsSharing(rol.Name))))
                            sharedItemsCount++;
                    }
                    return;
                }

                ClientContext context = cpList.GetContext();
                ListItemCollection items = cpList.GetList().GetItems(CamlQueryListItems(MaxDocumentsPerLibrary, 0, "FileLeafRef"));
                context.Load(items);
                context.ExecuteQuery();

                foreach (ListItem item in items)
                {
                    totalItemsCount++;
                    context.Load(item, i => i.HasUniqueRoleAssignments);
                    context.Load(item.RoleAssignments, r => r.Include(a => a.RoleDefinitionBindings));
                    context.ExecuteQuery();
                    if (item.HasUniqueRoleAssignments && IsShared(item))
                        sharedItemsCount++;
                }
            }
        }
}
