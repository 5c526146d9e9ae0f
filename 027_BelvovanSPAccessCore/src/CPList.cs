/*
 * Wraps one SharePoint list so the rest of the program can read and change it through the list
 * interfaces instead of the SharePoint object model. Most properties pass straight through to the
 * wrapped SPList, and a few go through CoreSPCompatible helpers. Navigation members (views,
 * folders, fields, items, parent web) hand back a freshly built wrapper around the related
 * SharePoint object on each call. Property setters only change the in-memory list, so Update must
 * be called afterwards to save them. Items come either from one query through GetItems or page by
 * page through GetFolderItems, which feeds each page to a caller-supplied callback. Role
 * assignments are wrapped once and cached per instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Diagnostics;
using Belvovan.CPCommon;
using System.Data;

namespace Belvovan.SPAccessCore
{
    public class CPList : CPBaseObject<SPList>, Belvovan.SPObjects.IxcCPList, Belvovan.SPObjects.IxcSecurableObject
    {
        /// <summary>
        /// The wrapped list; set once by the constructor and read by every member.
        /// </summary>
        SPList list;
        /// <summary>
        /// Overwritten by each GetItems call, so both overloads share it and it only ever holds the
        /// latest result.
        /// </summary>
        SPListItemCollection itemCollection;
        /// <summary>
        /// Backing store for XMLfolders; never filled from SharePoint, so it stays null until a
        /// caller sets it.
        /// </summary>
        string folders;
        /// <summary>
        /// Built on the first read of RoleAssignments and reused, so later reads on the same CPList
        /// return the same wrapper.
        /// </summary>
        CPRoleAssignmentCollection cachedRoleAssignments;

        public CPList(SPList alist)
        {
            this.list = alist;
        }

        public override SPList GetSharePointObject()
        {
            return this.list;
        }

        public SPList GetList()
        {
            return list;
        }

        public override string ToString()
        {
            // Uses the list title, so string conversions of the wrapper show the list's title.
            return this.Title;
        }

        public bool isLibrary()
        {

            // True only when the runtime type of the wrapped list is SPDocumentLibrary;
            // DocumentTemplateUrl uses the same test.
            return list is SPDocumentLibrary;

        }

        public Belvovan.SPObjects.IxcCPWeb GetParentWeb()
        {
            // Builds a new CPWeb on every call from the parent web and its site, so two calls
            // return distinct wrapper objects.
            return new CPWeb(list.ParentWeb.Site, list.ParentWeb);
        }

        #region AlCPList Memebers

        public int ItemCount
        {
            get
            {
                return list.ItemCount;
            }
        }

        public string Title
        {
            get
            {
                return list.Title;
            }

            set
            {
                list.Title = value;
            }
        }

        public string DefaultDisplayFormUrl
        {
            get
            {
                return list.DefaultDisplayFormUrl;
            }
        }

        public string Description
        {
            get
            {
                return list.Description;
            }

            set
            {
                list.Description = value;
            }
        }

        public bool HasUniqueRoleAssignments
        {
            get
            {
                return list.HasUniqueRoleAssignments;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool Hidden
        {
            get
            {
                return list.Hidden;
            }
        }

        public string ImageUrl
        {
            get
            {
                return list.ImageUrl;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string DefaultViewUrl
        {
            get
            {
                // Any exception from SharePoint is traced at Verbose level and turned into an
                // empty string, so callers must treat "" as meaning no default view URL rather
                // than expect an exception.
                try
                {
                    return list.DefaultViewUrl;
                }
                catch (Exception e)
                {
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Verbose, "Cannot find list:" + e.ToString(), SPAccessC.SPAccessSwitch);
                    return "";
                }
            }

            set
            {
                throw new NotImplementedException();

            }
        }

        public Guid ID
        {
            get
            {
                return list.ID;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Belvovan.SPObjects.IxcCPFolder RootFolder
        {
            get
            {
                // A new folder wrapper is built on every read.
                return new CPFolder(list.RootFolder);
            }
        }

        public bool AddFolder1()
        {
            // Delegates to SPAccessC with the raw list and returns its result unchanged.
            return SPAccessC.AddFolder1(this.list);
        }

        public Belvovan.SPObjects.IxcCPView GetDefaultView()
        {
            return new CPView(list.DefaultView);
        }

        public Belvovan.SPObjects.IxcCPView GetView(Guid Id)
        {
            return new CPView(list.GetView(Id));
        }

        public Belvovan.SPObjects.IxcCPListItemCollection GetItems(Belvovan.SPObjects.IxcCPQuery query)
        {

            // The query must be a CPQuery; any other IxcCPQuery implementation makes this cast
            // throw InvalidCastException.
            this.itemCollection = list.GetItems(((CPQuery)query).GetQuery());

            // A null result is passed on as null rather than as an empty wrapper.
            if (itemCollection != null)
            {
                return new CPListItemCollection(itemCollection); ;
            }
            return null;
        }

        public Belvovan.SPObjects.IxcCPListItemCollection GetItems(Belvovan.SPObjects.IxcCPQuery query, string viewName)
        {
            // Same as the one-argument overload, but the view name is passed to SharePoint
            // together with the query.
            this.itemCollection = list.GetItems(((CPQuery)query).GetQuery(), viewName);
            if (itemCollection != null)
            {
                return new CPListItemCollection(itemCollection); ;
            }
            return null;
        }

        #endregion

        public List<int> GetUniqueItemIds()
        {
            return CoreSPCompatible.GetUniqueItemIds(list);
        }

        public System.Data.DataTable GetDataTable(Belvovan.SPObjects.IxcCPListItemCollection items)
        {
            // A null collection gives an empty DataTable with no columns instead of an exception.
            if (items == null)
            {
                return new System.Data.DataTable();
            }
            // The collection must be a CPListItemCollection, whose raw SharePoint items supply the
            // table.
            SPListItemCollection listItems = ((CPListItemCollection)items).GetListItems();
            return listItems.GetDataTable();
        }

        public List<Belvovan.SPObjects.IxcCPView> GetViews()
        {
            // Copies every view into a new list at call time, unlike Views, which wraps the live
            // SharePoint view collection.
            List<Belvovan.SPObjects.IxcCPView> retVal = new List<Belvovan.SPObjects.IxcCPView>();
            foreach (SPView view in list.Views)
            {
                retVal.Add(new CPView(view));
            }
            return retVal;
        }

        public Belvovan.SPObjects.IxcCPListItem GetItemById(int id)
        {
            // There is no null check or exception handling here, so a failed lookup reaches the
            // caller.
            return new CPListItem(list.GetItemById(id));
        }

        public Belvovan.SPObjects.IxcCPListItemCollection Folders
        {
            get
            {
                return new CPListItemCollection(list.Folders);
            }
        }

        public Belvovan.SPObjects.IxcCPFieldCollection Fields
        {
            get
            {
                return new CPFieldCollection(list.Fields);
            }
        }

        public SPListTemplateType BaseTemplate
        {
            get
            {
                return list.BaseTemplate;
            }
        }

        public bool MultipleDataList
        {
            get
            {
                return list.MultipleDataList;
            }

            set
            {
                list.MultipleDataList = value;
            }
        }

        public Belvovan.SPObjects.IxcCPContentTypeCollection ContentTypes
        {
            get
            {
                return new CPContentTypeCollection(list.ContentTypes);
            }
        }

        public bool EnableAttachments
        {
            get
            {
                return list.EnableAttachments;
            }
            set
            {
                list.EnableAttachments = value;
            }
        }

        public bool EnableModeration
        {
            get
            {
                return list.EnableModeration;
            }

            set
            {
                list.EnableModeration = value;
            }
        }

        public bool EnableMinorVersions
        {
            get
            {
                return list.EnableMinorVersions;
            }
            set
            {
                list.EnableMinorVersions = value;
            }
        }

        public bool EnableVersioning
        {
            get
            {
                return list.EnableVersioning;
            }
            set
            {
                list.EnableVersioning = value;
            }
        }

        public int MajorVersionLimit
        {
            get
            {
                return list.MajorVersionLimit;
            }
            set
            {
                list.MajorVersionLimit = value;
            }
        }

        public int MajorWithMinorVersionsLimit
        {
            get
            {
                return list.MajorWithMinorVersionsLimit;
            }
            set
            {
                list.MajorWithMinorVersionsLimit = value;
            }
        }

        public DraftVisibilityType DraftVersionVisibility
        {
            get
            {
                return list.DraftVersionVisibility;
            }
            set
            {
                list.DraftVersionVisibility = value;
            }
        }

        public int ReadSecurity
        {
            get
            {
                return list.ReadSecurity;
            }
            set
            {
                list.ReadSecurity = value;
            }
        }

        public int WriteSecurity
        {
            get
            {
                return list.WriteSecurity;
            }
            set
            {
                list.WriteSecurity = value;
            }
        }

        public bool OnQuickLaunch
        {
            get
            {
                return list.OnQuickLaunch;
            }
            set
            {
                list.OnQuickLaunch = value;
            }
        }

        public bool ForceCheckout
        {
            get
            {
                return list.ForceCheckout;
            }
            set
            {
                list.ForceCheckout = value;
            }
        }

        public bool ContentTypesEnabled
        {
            get
            {
                return list.ContentTypesEnabled;
            }
            set
            {
                list.ContentTypesEnabled = value;
            }
        }

        public DefaultItemOpen DefaultItemOpen
        {
            get
            {
                return list.DefaultItemOpen;
            }
            set
            {
                list.DefaultItemOpen = value;
            }
        }

        public string SendToLocationName
        {
            get
            {
                return list.SendToLocationName;
            }
            set
            {
                list.SendToLocationName = value;
            }
        }

        public string SendToLocationUrl
        {
            get
            {
                return list.SendToLocationUrl;
            }
            set
            {
                list.SendToLocationUrl = value;
            }
        }

        public bool EnableFolderCreation
        {
            get
            {
                return list.EnableFolderCreation;
            }
            set
            {
                list.EnableFolderCreation = value;
            }
        }

        public bool NoCrawl
        {
            get
            {
                return list.NoCrawl;
            }
            set
            {
                list.NoCrawl = value;
            }
        }

        public bool EnableAssignToEmail
        {
            get
            {
                return list.EnableAssignToEmail;
            }
            set
            {
                list.EnableAssignToEmail = value;
            }
        }

        public string ValidationFormula
        {
            get
            {
                // The validation settings and the two flags below are read and written through
                // CoreSPCompatible helpers rather than through SPList members directly.
                return CoreSPCompatible.ValidationFormula(list);
            }
            set
            {
                CoreSPCompatible.SetValidationFormula(list, value);
            }
        }

        public string ValidationMessage
        {
            get
            {
                return CoreSPCompatible.ValidationMessage(list);
            }
            set
            {
                CoreSPCompatible.SetValidationMessage(list, value);
            }
        }

        public bool ExcludeFromOfflineClient
        {
            get
            {
                return CoreSPCompatible.ExcludeFromOfflineClient(list);
            }
            set
            {
                CoreSPCompatible.SetExcludeFromOfflineClient(list, value);
            }
        }

        public bool NavigateForFormsPages
        {
            get
            {
                return CoreSPCompatible.NavigateForFormsPages(list);
            }
            set
            {
                CoreSPCompatible.SetNavigateForFormsPages(list, value);
            }
        }

        public SPBaseType BaseType
        {
            get
            {
                return list.BaseType;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return list.DoesUserHavePermissions(permissionMask);
        }

        #region Securable Object
        public Belvovan.SPObjects.IxcRoleAssignmentCollection RoleAssignments
        {
            get
            {
                // Created on first access with this list as its owner, then reused by
                // AddRoleAssignment and by later reads.
                if (cachedRoleAssignments == null)
                {
                    cachedRoleAssignments = new CPRoleAssignmentCollection(this);
                }
                return cachedRoleAssignments;
            }
        }

        public bool DoesUserHavePermissions(Belvovan.SPObjects.IxcCPUser user, SPBasePermissions permissionMask)
        {
            // The user must be a CPUser; its underlying SharePoint user is checked against the
            // mask.
            return list.DoesUserHavePermissions(((CPUser)user).GetUser(), permissionMask);
        }

        #endregion
        public bool? DisableGridEditing
        {
            get
            {
                return CoreSPCompatible.DisableGridEditing(list);
            }
            set
            {
                // A null value is ignored and leaves the current grid-editing setting unchanged;
                // only true or false is passed on.
                if (value != null)
                {
                    CoreSPCompatible.SetDisableGridEditing(list, value.Value);
                }
            }
        }

        public string DocumentTemplateUrl
        {
            get
            {
                // Only document libraries have a template URL; any other list reads as an empty
                // string.
                if (list is SPDocumentLibrary)
                {
                    return ((SPDocumentLibrary)list).DocumentTemplateUrl;
                }
                return string.Empty;
            }
            set
            {
                // For lists that are not document libraries, the assignment is silently dropped.
                if (this.list is SPDocumentLibrary)
                {
                    ((SPDocumentLibrary)list).DocumentTemplateUrl = value;
                }
            }
        }


        public bool AllowContentTypes
        {
            get
            {
                return list.AllowContentTypes;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Belvovan.SPObjects.IxcCPWeb ParentWeb
        {
            get
            {
                return new CPWeb(list.ParentWeb.Site, list.ParentWeb);
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string ParentWebUrl
        {
            get
            {
                return list.ParentWebUrl;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void Update()
        {
            // Saves all property changes made through the setters above; without this call they
            // stay in memory only.
            list.Update();
        }

        public Belvovan.SPObjects.IxcCPView DefaultView
        {
            get
            {
                return new CPView(list.DefaultView);
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void GetFolderItems(Belvovan.SPObjects.IxcCPFolder folder, string queryString, Action<Belvovan.SPObjects.IxcCPListItemCollection> callback)
        {
            // Restricts the query to the given folder, which must be a CPFolder wrapper.
            SPQuery qry = new SPQuery();
            qry.Folder = ((CPFolder)folder).GetFolder();

            // The page size comes from the LISTITEMSPERPAGE app setting. A missing, empty, zero or
            // unparsable value (for example "-5", which does not fit a uint) leaves 0 and falls
            // back to 100, while "250" gives pages of 250 rows.
            uint caml_list_item_per_page = 0;
            if (!String.IsNullOrEmpty(galsaRio.Logic.CoreCommon.getAppSettings("LISTITEMSPERPAGE")))
            {
                uint.TryParse(galsaRio.Logic.CoreCommon.getAppSettings("LISTITEMSPERPAGE"), out caml_list_item_per_page);
            }
            uint list_item_num = caml_list_item_per_page > 0 ? caml_list_item_per_page : 100;
            qry.RowLimit = list_item_num;
            // With no query text the query has no filter, so every item in the folder is returned,
            // page by page.
            if (!string.IsNullOrEmpty(queryString))
            {
                qry.Query = queryString;
            }

            // Each pass fetches one page and hands it to the callback. With 230 matching items and
            // a page size of 100, the callback is called with 100, 100 and 30 items. Empty pages
            // are not passed on, so the callback may never run.
            do
            {
                SPListItemCollection items = list.GetItems(qry);
                if (items != null && items.Count > 0)
                {
                    Belvovan.SPObjects.IxcCPListItemCollection results = new CPListItemCollection(items);
                    callback(results);
                }
                // Copies the next-page position into the query so the following GetItems continues
                // where this page ended. When GetItems returned null, reading the position throws
                // and the loop stops.
                try
                {
                    qry.ListItemCollectionPosition = items.ListItemCollectionPosition;
                }
                catch (System.NullReferenceException)
                {
                    break;
                }

            } while (qry.ListItemCollectionPosition != null);

        }

        public void GetFolderItems(Belvovan.SPObjects.IxcCPFolder folder, Action<Belvovan.SPObjects.IxcCPListItemCollection> callback)
        {
            // Same paging as the overload above, with no query text.
            GetFolderItems(folder, string.Empty, callback);
        }

        public Belvovan.SPObjects.IxcCPListItem AddItem()
        {
            // Creation is delegated to CoreSPCompatible, and the result is wrapped without a null
            // check.
            return new CPListItem(CoreSPCompatible.AddListItem(this.list));
        }

        public Belvovan.SPObjects.IxcCPViewCollection Views
        {
            get
            {
                return new CPViewCollection(this.list.Views);
            }
        }

        public DateTime Created
        {
            get
            {
                return list.Created;
            }
        }



        public void ResetRoleInheritance()
        {
            list.ResetRoleInheritance();
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            // Keeps the parent web's AllowUnsafeUpdates value so it can be written back after the
            // inheritance change; the list is then saved with Update.
            bool oldAUU = list.ParentWeb.AllowUnsafeUpdates;
            list.BreakRoleInheritance(copyRoleAssignments);
            list.ParentWeb.AllowUnsafeUpdates = oldAUU;
            list.Update();
        }

        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            bool oldAUU = list.ParentWeb.AllowUnsafeUpdates;
            // Same sequence as the single-argument overload, with clearSubscopes passed through
            // the CoreSPCompatible helper.
            CoreSPCompatible.BreakRoleInheritance(this.list, copyRoleAssignments, clearSubscopes);
            list.ParentWeb.AllowUnsafeUpdates = oldAUU;
            list.Update();
        }

        public Belvovan.SPObjects.IxcCPListItemCollection GetItemsWithUniquePermissions()
        {
            return null;
        }

        public Belvovan.SPObjects.IxcRoleAssignment GetAssignmentByPrincipal(Belvovan.SPObjects.IxcPrincipal principalToFind)
        {
            // Principal resolution sits outside the try, so failures there reach the caller; only
            // a failed lookup on the list's role assignments becomes null.
            SPPrincipal principal = CPWeb.GetPrincipal(principalToFind);
            SPRoleAssignment sra;
            try
            {
                sra = this.list.RoleAssignments.GetAssignmentByPrincipal(principal);
            }
            catch (Exception)
            {
                sra = null;
            }
            if (sra != null)
            {
                return new CPRoleAssignment(sra);
            }
            return null;
        }

        public void AddRoleAssignment(Belvovan.SPObjects.IxcPrincipal principal, Belvovan.SPObjects.IxcRoleDefinition roleDefinition)
        {
            // Passes the cached RoleAssignments wrapper, creating it first if needed, so additions
            // go through the same collection that later reads return.
            CPWeb.AddRoleAssignment(principal, roleDefinition, RoleAssignments);
        }

        public Type GetListType()
        {
            // Returns the runtime type of the wrapped list, for example SPDocumentLibrary for a
            // library rather than SPList.
            return list.GetType();
        }

        /// <summary>
        /// A plain string slot stored on this wrapper only; it is neither read from nor written to
        /// SharePoint.
        /// </summary>
        public string XMLfolders
        {
            get
            {
                return folders;
            }
            set
            {
                folders = value;
            }
        }
        public bool ProcessOnlyItemsWithUniquePermissions { get; set; }
    }
}
