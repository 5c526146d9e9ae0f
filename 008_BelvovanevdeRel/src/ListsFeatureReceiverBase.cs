/*
 * Sets up the menu lists when a web-scoped feature is activated. FeatureActivated looks for a
 * ListTemplates folder under the feature's root, and only when that folder exists does it
 * continue. On a farm with major build 12 it first replaces any same-named .stp files in the
 * site's list template gallery, using BatchDelete and then an upload. It then calls CreateMenus,
 * which makes sure the ControlPoint Menus list exists, loads menu XML files from the layouts
 * App_Data folder into it, moves matching items out of a Belvovan Menus list and creates the
 * settings, statistics and Custom Properties lists. UploadTemplates, CreateMenus, UploadFiles and
 * CopyBelvovanMenus log and swallow their own exceptions, so activation throws only for failures
 * outside them. AllowUnsafeUpdates lives on the one shared SPWeb, and several of these methods set
 * it true on entry and false on exit, so a reset inside a callee also holds for its caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using TalvoNex.SharePoint.Diagnostics;
using Belvovan.CPCommon;

namespace Belvovan.evdeRel
{
    /// <summary>
    /// Install, uninstall and deactivation only write a log line; all list work happens on
    /// activation.
    /// </summary>
    public class ListsFeatureReceiverBase : SPFeatureReceiver
    {
        private const string MENUS_JOB_NAME = "BelvovanLists";

        /// <summary>
        /// Name of the list that is created, filled with menu files and kept; BELVOVAN_MENU_NAME
        /// names both the list whose items are copied into it and then deleted, and the custom
        /// template used to create it on build 12.
        /// </summary>
        private const string CONTROLPOINT_MENU_NAME = "ControlPoint Menus";
        private const string BELVOVAN_MENU_NAME = "Belvovan Menus";

        public const string MENUS_LIST_DESCRIPTION = "Menus for ControlPoint";

        public const string MENUS_LIST_DEFINITION_NAME = "BelvovanMenus";
        /// <summary>
        /// In CopyBelvovanMenus a view with this title on the ControlPoint Menus list is renamed to
        /// CONTROLPOINT_VIEW.
        /// </summary>
        public const string BELVOVAN_VIEW = "Belvovan Original Menus";
        public const string CONTROLPOINT_VIEW = "ControlPoint Original Menus";
        

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            Logging.LogMessage("BelvovanLog", "Warning", "Enter FeatureInstalled");
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            Logging.LogMessage("BelvovanLog", "Warning", "Enter FeatureUninstalling");
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logging.LogMessage("BelvovanLog", "Warning", "Enter FeatureActivated");
                // Major build number of the farm; 12 selects the branch that uploads .stp
                // templates and creates the menu list from the "Belvovan Menus" custom template,
                // any other value goes through ConfSetMethods.
                int VersionNumber = SPFarm.Local.BuildVersion.Major;

                // The feature parent is an SPWeb only for a web-scoped feature; for any other
                // scope this cast yields null.
                SPWeb spweb = properties.Feature.Parent as SPWeb;
                Logging.SetLogLocation(spweb.Site.WebApplication);

                string sSite = spweb.Url;
                Logging.LogMessage("BelvovanLog", "Warning", "list Feature Activation Started");
                Logging.LogMessage("BelvovanLog", "Warning", "CPConfig Website URL is : " + sSite);

                if (spweb != null)
                {
                    try
                    {
                        spweb.AllowUnsafeUpdates = true;

                        // The backslash is added only when missing, so a root of either C:\Feature
                        // or C:\Feature\ becomes C:\Feature\ListTemplates.
                        string templateDirectory = properties.Definition.RootDirectory;
                        if (!templateDirectory.EndsWith("\\"))
                            templateDirectory += "\\";
                        templateDirectory += "ListTemplates";

                        Logging.LogMessage("BelvovanLog", "Warning", "ListTemplates directory: " + templateDirectory.ToString());
                        // When this folder is absent nothing else runs: no template upload and no
                        // CreateMenus, so the menu lists are neither created nor filled.
                        if (Directory.Exists(templateDirectory))
                        {
                            // Only .stp files directly in the folder are taken; subfolders are
                            // ignored.
                            string[] templateFiles = Directory.GetFiles
                                (templateDirectory, "*.stp", SearchOption.TopDirectoryOnly);
                            // The gallery belongs to the site collection, not the web; if the
                            // catalog is not an SPDocumentLibrary the cast gives null, which
                            // UploadTemplates logs and skips.
                            SPDocumentLibrary templateGallery = spweb.Site.GetCatalog
                                (SPListTemplateType.ListTemplateCatalog) as SPDocumentLibrary;

                            if (VersionNumber == 12)
                            {
                                //Upload the list templates
                                UploadTemplates(templateGallery, templateFiles);
                            }

                            CreateMenus(spweb, VersionNumber);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logging.LogException("BelvovanLog", exc);
                        // Throwing makes activation fail; the wrapped exception is caught again by
                        // the outer handler, so an inner failure is logged twice and reaches the
                        // platform wrapped twice.
                        throw new Exception("BelvovanListFeature-Activation: failed", exc);
                    }
                    finally
                    {
                        // Runs on success and failure alike, so the web is reset even when
                        // activation throws. The web is the feature's parent, which the platform
                        // owns, so it is not disposed here.
                        spweb.AllowUnsafeUpdates = false;
                    }
                }
            }
            catch (Exception exc)
            {
                Logging.LogException("BelvovanLog", exc);
                throw new Exception("BelvovanListFeature-Activation: failed", exc);
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            Logging.LogMessage("BelvovanLog", "Warning", "Enter FeatureDeactivating");
        }

        public void WriteMessageToLogs(string sMessage)
        {
            Logging.LogMessage("BelvovanLog", "Warning", sMessage);
        }

        /// <summary>
        /// Each template replaces any gallery file with the same leaf name: matching items are
        /// deleted in one batch, then the bytes are added under that name. The first exception
        /// stops the remaining files and is only logged, so FeatureActivated goes on to
        /// CreateMenus.
        /// </summary>
        private void UploadTemplates(SPDocumentLibrary templateGallery, string[] templateFiles)
        {
            Logging.LogMessage("BelvovanLog", "Warning", "Enter UploadTemplates");
            try
            {
                if (templateGallery != null)
                {
                    foreach (string path in templateFiles)
                    {
                        FileInfo fileInfo = new FileInfo(path);

                        SPQuery query = new SPQuery();
                        // SecurityElement.Escape keeps the file name valid inside the CAML XML;
                        // for example a&b.stp becomes a&amp;b.stp.
                        query.Query = string.Format("<Where><Eq><FieldRef Name='FileLeafRef'/><Value Type='Text'>{0}</Value></Eq></Where>", SecurityElement.Escape(fileInfo.Name));
                        // At most 2000 matching items are fetched, and so deleted, per template
                        // file.
                        query.RowLimit = 2000;

                        BatchDelete(templateGallery.GetItems(query));

                        byte[] bytes = File.ReadAllBytes(path);
                        templateGallery.RootFolder.Files.Add(fileInfo.Name, bytes);
                        Logging.LogMessage("BelvovanLog", "Warning", "Template " + fileInfo.Name + " uploaded");
                    }
                }
                else
                    Logging.LogMessage("BelvovanLog", "Warning", "templateGallery is null"); 
            }
            catch (Exception e)
            {
                Logging.LogMessage("BelvovanLog", "Error", "UploadTemplates exception: " + e.ToString());           
            }
            Logging.LogMessage("BelvovanLog", "Warning", "Leaving UploadTemplates");

        }

        /// <summary>
        /// Builds one ProcessBatchData request with a Delete method per item. The list ID is joined
        /// into the format string; a Guid's default text has no braces, so AppendFormat sees only
        /// {0}, the running method number, and {1}, the item ID. For items with IDs 7 and 9 this
        /// gives Method ID 1 deleting item 7 and Method ID 2 deleting item 9, inside one Batch
        /// element.
        /// </summary>
        private static StringBuilder buildBatchDeleteCommand(SPListItemCollection Items, SPList spList)
        {
            var sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?><Batch>");
            string batch = @"<Method  ID=""{0}""><SetList Scope=""Request"">" + spList.ID + 
                @"</SetList><SetVar Name=""ID"">{1}</SetVar><SetVar Name=""Cmd"">Delete</SetVar></Method>";
            Logging.LogMessage("BelvovanLog", "Warning", "Enter buildBatchDeleteCommand - Command: " + batch);
            var index = 1;
            foreach (SPListItem item in Items)
                sb.AppendFormat(batch, index++, item.ID.ToString());
            sb.Append("</Batch>");
            return sb;
        }

        /// <summary>
        /// A null or empty collection returns at once without a request; otherwise every item is
        /// deleted in one batch call through the web of the list taken from the collection itself.
        /// </summary>
        public static void BatchDelete(SPListItemCollection Items)
        {
            Logging.LogMessage("BelvovanLog", "Warning", "Enter BatchDelete "); 
            if ((Items == null) || (Items.Count == 0)) return;
            SPList spList = Items.List;
            var sb = buildBatchDeleteCommand(Items, spList);
            spList.ParentWeb.ProcessBatchData(sb.ToString());
        }

        /// <summary>
        /// Steps run in a fixed order: the menu list must exist before UploadFiles looks up its
        /// folder and before CopyBelvovanMenus copies into it. An exception that reaches the outer
        /// catch ends the remaining steps and is only logged, so FeatureActivated still succeeds.
        /// </summary>
        private void CreateMenus(SPWeb spweb, int VersionNumber)
        {
            Logging.LogMessage("BelvovanLog", "Warning", "Enter new CreateMenus ");
            spweb.AllowUnsafeUpdates = true;
            try
            {

                if (VersionNumber == 12) //Only in wss3.0, obsolete in moss2010
                {
                    SPList spList = null;
                    try
                    {
                        // The Lists name indexer throws when no list has this name, so the catch
                        // block below is the create path and an existing list is left as it is.
                        spList = spweb.Lists[CONTROLPOINT_MENU_NAME];
                    }
                    catch (System.Exception)
                    {
                        Logging.LogMessage("BelvovanLog", "Warning", "CreateMenus: List 'ControlPoint Menus' does not exist - attempt to create it");
                        // Custom templates come from the site's list template gallery, which is
                        // where UploadTemplates has just put the .stp files.
                        SPListTemplateCollection listTemplates = spweb.Site.GetCustomListTemplates(spweb);
                        Logging.LogMessage("BelvovanLog", "Warning", "CreateMenus: after listTemplates:" + (listTemplates == null ? "empty" : "count:" + listTemplates.Count.ToString()));
                        // The list is created from the "Belvovan Menus" template but named
                        // "ControlPoint Menus".
                        SPListTemplate listTemplate = listTemplates[BELVOVAN_MENU_NAME];
                        Logging.LogMessage("BelvovanLog", "Warning", "CreateMenus: after listTemplates["+ CONTROLPOINT_MENU_NAME + "]");

                        spweb.Lists.Add(CONTROLPOINT_MENU_NAME,
                                            "List to store ControlPoint Menus and Actions", listTemplate);
                        Logging.LogMessage("BelvovanLog", "Warning", "CreateMenus: ControlPoint Menus List Created");
                        spweb.Update();
                    }
                }
                else
                {
                    Logging.LogMessage("BelvovanLog", "Warning", "CreateMenus: calling COnfigSetMethods.InstantiateMenuList");
                    ConfSetMethods.InstantiateMenuList(spweb);
                }

                try
                {
                    // UploadFiles catches its own exceptions, so this handler only sees what
                    // escapes it; either way the copy and list creation below still run.
                    UploadFiles(spweb);
                }
                catch (Exception exh) 
                {
                    Logging.LogMessage("BelvovanLog", "Error", "CreateMenus (from UploadFiles) exception: " + exh.ToString());
                }

                //Copy the menus into ControlPoint
                CopyBelvovanMenus(spweb);

                //Instantiate the Configuration Setting List for both MOSS and WSS
                ConfSetMethods.InstantiateConfigSettingList(spweb);

                //Statistics - create only when installed on CP WAP
                ConfSetMethods.InstantiateAllStatsLists(spweb, VersionNumber == 12, VersionNumber);

                Guid guidCustomProperties = ConfSetMethods.CreateCustomList(spweb, "Custom Properties",
                    "ControlPoint list for Custom Properties.", SPListTemplateType.GenericList);

                if (spweb != null && guidCustomProperties != Guid.Empty)
                {
                    SPList list = spweb.Lists[guidCustomProperties];
                }

            }
            catch (Exception ex)
            {
                // Logged, not rethrown, so the lines below always run after a failure here.
                Logging.LogMessage("BelvovanLog", "Error", "CreateMenus exception: " + ex.ToString());
            }
            // Runs after the catch as well, since the catch does not rethrow, leaving the flag
            // false before FeatureActivated's finally does the same.
            spweb.AllowUnsafeUpdates = false;
            Logging.LogMessage("BelvovanLog", "Warning", "Exit CreateMenus ");
        }

        /// <summary>
        /// Puts one menu XML file from the setup folder into the list folder. An existing file of
        /// that name is overwritten and keeps its list fields; only when the overwrite throws,
        /// which includes the name not being in the folder, is the file added with Origin,
        /// Description and Target set. A file that cannot be read is skipped after a log line.
        /// </summary>
        private void UploadMenuListFile(SPFolder folder, string path, string sMenuName)
        {
            Logging.LogMessage("BelvovanLog", "Warning", "Enter UploadMenuListFile: UploadFiles Opening file: path: " + path + ", sMenuName: " + sMenuName);
            byte[] btContents = null;
            //Read the file from disk
            try
            {
                FileStream fs = new FileStream(Path.Combine(path, sMenuName), FileMode.Open, FileAccess.Read);
                btContents = new byte[fs.Length];
                fs.Read(btContents, 0, Convert.ToInt32(fs.Length));
                fs.Close();
            }
            catch (Exception exfile)
            {
                Logging.LogMessage("BelvovanLog", "Warning", "**Enter UploadMenuListFile: exception reading file: RETURN " + exfile.ToString());
                return; //Couldnt open it?
            }
            //Try to save, if it doesnt already exist add it
            try
            {
                // The Files name indexer throws when the folder has no such file, which sends
                // control to the add path below.
                SPFile spFile = folder.Files[sMenuName];
                spFile.SaveBinary(btContents);
                spFile.Update();
                Logging.LogMessage("BelvovanLog", "Warning", sMenuName + " file updated.");
            }
            catch (Exception exnew) //If update fails, maybe new file?
            {
                Logging.LogMessage("BelvovanLog", "Warning", "UploadFiles exception (ok?): " + exnew.ToString());
                SPListItem item = folder.Files.Add(sMenuName, btContents).Item;
                item["Origin"] = "ControlPoint";
                item["Description"] = sMenuName;
                Logging.LogMessage("BelvovanLog", "Warning", sMenuName + " file uploading.");
                // Target is the name up to the earlier of the first "_" and the first ".":
                // Tools_Extra.xml has "_" at 5 and "." at 11, giving Tools; FARMActions.xml has no
                // "_", so the "." at 11 gives FARMActions. With no "." the length ends at -1 and
                // the whole name is kept, and a "_" at index 0 falls through to the "." branch.
                int targetLength = sMenuName.IndexOf("_");
                if (targetLength > 0)
                {
                    targetLength = Math.Min(targetLength, sMenuName.IndexOf(".")); //Target is "Tools" for example
                }
                else
                {
                    targetLength = sMenuName.IndexOf(".");
                }
                string sTarget = sMenuName;
                Logging.LogMessage("BelvovanLog", "Warning", sMenuName+"ps=" + targetLength.ToString() + " file uploaded.");
                if (targetLength > 0)
                    sTarget = sMenuName.Substring(0, targetLength);
                item["Target"] = sTarget;
                //Group, Target, Background, Action, Parameters, Function, Status, DisplayText, Icon, Help, Version, SortOrder, SecurityGroup
                item.Update(); //Required, otherwise the "Target" doesnt seem to get set properly.
                Logging.LogMessage("BelvovanLog", "Warning", sMenuName + " file uploaded.");
            }
        }

        /// <summary>
        /// For each mask the base file, such as FARMActions.xml, goes first, then every file
        /// matching FARMActions.*.xml in the same folder. The folder is looked up by the list name,
        /// so the ControlPoint Menus list must already exist. The first exception stops the
        /// remaining masks and is only logged.
        /// </summary>
        public void UploadFiles(SPWeb spweb)
        {
            Logging.LogMessage("BelvovanLog", "Warning", "Enter UploadFiles ");
            // Each mask ends in "." so that both the base "X.xml" and extra "X.*.xml" files are
            // matched. This list must match the one in CopyBelvovanMenus.
            string[] saxMenuName = new string[] { "FARMActions.", "WAPActions.", "SITEActions.", "WEBActions.", "USERActions.", "LISTActions.", "Tools.", "ManageCP.", "SiteAdminActions." };

            try
            {
                spweb.AllowUnsafeUpdates = true;

                // Menu files are read from the Belvovan App_Data folder under LAYOUTS, resolved
                // through the versioned setup path.
                string path = SPUtility.GetVersionedGenericSetupPath("TEMPLATE\\LAYOUTS\\Belvovan\\App_Data", 15);

                Logging.LogMessage("BelvovanLog", "Warning", "UploadFiles Opening  Path: " + path);


                SPFolder folder = spweb.Folders["ControlPoint Menus"];
                foreach (string sFileMask in saxMenuName)
                {
                    string sMenuName;
                    //Save the xml config (no "_"
                    sMenuName = sFileMask + "xml";
                    // The base file is passed on even when it is not on disk; UploadMenuListFile
                    // then logs the read failure and returns.
                    UploadMenuListFile(folder, path, sMenuName);
                    //Next, load all files with the "_" in them
                    foreach (string sFile in Directory.GetFiles(path, sFileMask + "*.xml"))
                    {
                        sMenuName = Path.GetFileName(sFile);
                        UploadMenuListFile(folder, path, sMenuName);
                    }
                }
                // This reset is inside the try, so after an exception the flag stays as set until
                // CreateMenus resets it.
                spweb.AllowUnsafeUpdates = false;
            }
            catch (Exception e)
            {
                Logging.LogMessage("BelvovanLog", "Error", "Exception UploadFiles: " + e.ToString());         
            }
           
            Logging.LogMessage("BelvovanLog", "Warning", "Leave UploadFiles: ");
        }

        /// <summary>
        /// Copies the items from "Belvovan Menus" into "ControlPoint Menus", renames the old view
        /// and then deletes the old list. It runs only when both lists exist.
        /// </summary>
        private static void CopyBelvovanMenus(SPWeb spweb)
        {
            try
            {
                SPList SPBelvovanMenuList = null;
                SPList SPControlPointMenuList = null;

                spweb.AllowUnsafeUpdates = true;

                // TryGetList returns null for a missing list instead of throwing, which the check
                // below relies on.
                SPBelvovanMenuList = spweb.Lists.TryGetList(BELVOVAN_MENU_NAME);
                SPControlPointMenuList = spweb.Lists.TryGetList(CONTROLPOINT_MENU_NAME);

                if (SPBelvovanMenuList != null && SPControlPointMenuList != null)
                {
                    Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: Attempt to copy items from Belvovan Menus to ControlPoint Menus ");

                    List<string> axMenuList = new List<string>() { "FARMActions.", "WAPActions.", "SITEActions.", "WEBActions.", "USERActions.", "LISTActions.", "Tools.", "ManageCP.", "SiteAdminActions." };

                    foreach (SPListItem item in SPBelvovanMenuList.Items)
                    {
                        // An item is copied when its title, ignoring case, is part of a mask:
                        // wapactions is inside WAPActions. and is copied, WAPActions.xml is inside
                        // no mask and is skipped, and an empty title is inside every mask and is
                        // copied.
                        var values = axMenuList.Where(x => x.ToLower().Contains(item.Title.ToLower())).ToList();
                        if (values != null && values.Count > 0)
                        {
                            SPListItem SPListCopyItem = SPControlPointMenuList.Items.Add();
                            // Writable fields are copied by field ID; read-only ones such as ID
                            // are left for the platform to set when the copy is saved.
                            foreach (SPField field in item.Fields)
                            {
                                if (!field.ReadOnlyField)
                                {
                                    SPListCopyItem[field.Id] = item[field.Id];
                                }
                            }
                            // Origin is changed only when it is "belvovan"; every copy is saved,
                            // whatever its Origin, including none.
                            if (Convert.ToString(SPListCopyItem["Origin"]).ToLower() == "belvovan")
                            {
                                Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: changing 'Origin' from 'Belvovan'");
                                SPListCopyItem["Origin"] = "ControlPoint";
                            }
                            SPListCopyItem.Update();
                            Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: item: name: " + SPListCopyItem.Name + " title: " + SPListCopyItem.Title);
                        }
                    }

                    if (SPControlPointMenuList != null)
                    {
                        spweb.AllowUnsafeUpdates = true;
                        try
                        {
                            // The Views name indexer throws when no view has this title; the catch
                            // only logs, and the quick launch change and list deletion below still
                            // run.
                            SPView oview = SPControlPointMenuList.Views[BELVOVAN_VIEW];
                            if (oview != null)
                            {
                                oview.Title = CONTROLPOINT_VIEW;
                            }
                            oview.Update();
                        }
                        catch (System.Exception xxview)
                        {
                            Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: view 'Belvovan Original Menus' not found? ex:" + xxview.ToString());
                        }
                        Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: Add ControlPoint Menus to quicklaunch ");
                        SPControlPointMenuList.OnQuickLaunch = true;
                        Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: update ControlPoint Menus after copy");
                        SPControlPointMenuList.Update();
                        Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: Delete Belvovan Menus after copy ");
                        // Reached only after the copy loop finished without an exception, since
                        // any throw there jumps to the outer catch and the list is kept.
                        SPBelvovanMenuList.Delete();
                        spweb.Update();
                    }
                }

                else
                {
                    Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: copy not done: "+
                        (SPBelvovanMenuList == null ? "BelvovanMenulist is null; " : "")+
                        (SPControlPointMenuList == null ? " ControlPointMenuList is null;" : ""));
                }
            }
            catch(System.Exception exx)
            {
                Logging.LogMessage("BelvovanLog", "Warning", "copyBelvovanMenus: exception: " + exx.ToString());
            }
            finally
            {
                // Resets the shared web flag whether the copy ran, was skipped or threw; this also
                // leaves it false for the rest of CreateMenus.
                spweb.AllowUnsafeUpdates = false;
            }
        }
    }
}
