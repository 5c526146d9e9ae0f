/*
 * Static helpers for a list-properties screen. Some parse selected dropdown values into enum
 * fields of ListPropertySettings. LoadDefaultColumnSettingsForLists fills a column dropdown and a
 * folder tree for a selected list under elevated privileges. The settings readers delegate to
 * SetListPropertiesOperation.
 */
using System;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations;
using System.Collections.Generic;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.CommonCore;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.SPAccessAdmin;
using Telerik.Web.UI;
using Belvovan.Lib;
using Belvovan.AdminBridge.Logic.CommonProcessing;

namespace Belvovan.Core.OuterModel.Operations
{
    public class CPListProperties
    {
        public static void LoadBrowserDocumentSettings(ListPropertySettings settings, string SelectedValue)
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not in
            // CPDefaultItemOpen. It also accepts numeric strings.
            settings.BrowserEnabledDocumentBehavior = (CPDefaultItemOpen)(Enum.Parse(typeof(CPDefaultItemOpen), SelectedValue));
        }

        /// <summary>
        /// Same parsing rules as above, applied to CPDraftVisibilityType and the draft visibility
        /// field.
        /// </summary>
        public static void LoadDraftItemSecurityValues(ListPropertySettings settings, string SelectedValue) { settings.DraftVisibilityType = (CPDraftVisibilityType)(Enum.Parse(typeof(CPDraftVisibilityType), SelectedValue)); }

        /// <summary>
        /// The web is opened from the node's site and web GUIDs and disposed when the using block
        /// ends. Column titles are appended, so items already in the dropdown stay. The folder tree
        /// is loaded and expanded only when the list has at least one folder.
        /// </summary>
        public static void LoadDefaultColumnSettingsForLists(PTTreeNode sel, xcDropDownList drpColumns, xcTreeView trvListFolders)
        {
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                using (IxcCPWeb web = SPAccessA.GetWeb(sel.SITEGUID, sel.WEBGUID))
                {
                    List<IxcCPField> siteColumns = galsaRio.Logic.SiteActions.PopulateFields(web.GetListByID(sel.guid));

                    foreach (IxcCPField field in siteColumns)
                    {
                        RadComboBoxItem itemNew = new RadComboBoxItem(field.Title);
                        drpColumns.Items.Add(itemNew);
                    }

                    if (web.GetListByID(sel.guid).Folders.Count > 0)
                    {
                        ListItemsCommonA.loadTree(web, sel.guid, trvListFolders);
                        trvListFolders.ExpandAllNodes();
                    }
                }
            });
        }

        /// <summary>
        /// The delegate assigns the captured local, which is returned after the elevated call.
        /// </summary>
        public static ListPropertySettings GetListPropertySettings(PTTreeNode selectionNode)
        {
            ListPropertySettings settings = null;
            xcSecurity.RunWithElevatedPrivileges(delegate
            {
                settings = SetListPropertiesOperation.GetListPropertySettings(selectionNode);
            });
            return settings;
        }
        
        /// <summary>
        /// Unlike GetListPropertySettings, this reads the list without running under elevated
        /// privileges.
        /// </summary>
        public static ListPropertySettings GetListPropertiesAction(IxcCPList list)
        {
            return SetListPropertiesOperation.GetListPropertiesAction(list);
        }
    }
}
