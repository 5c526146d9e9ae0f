/*
 * Builds tree nodes for existing SharePoint alerts and works out an alert mode code for a
 * selection of tree nodes. The update and delete operations are passed straight to SPAlertsCommon.
 * GetAlertNode and CheckSelectionTypes both do their SharePoint reads inside
 * xcSecurity.RunWithElevatedPrivileges. The lambda cannot return a value or use ref parameters, so
 * each method writes its results to captured locals and hands them back after the elevated call
 * returns. GetEmailString reads the outbound e-mail settings from the configuration root site.
 */
using System;
using System.Collections.Generic;

using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;

using Microsoft.SharePoint;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.OuterModel.Operations
{
    public class CPSPAlerts
    {
        /// <summary>
        /// Opens the site and web by GUID and looks up the alert. It returns a list node when the
        /// alert's type string equals SPAlertType.List, and otherwise an item node for the alert's
        /// item. For item alerts it also sets blnPropagate2Lists on the passed-in spAlrt, so the
        /// caller's alert object is changed too.
        /// </summary>
        public static galsaRio.Logic.PTTreeNode GetAlertNode(galsaRio.Logic.xcSharePointAlert spAlrt, Guid siteGuid, Guid webGuid, Guid alertGuid, Guid listGuid)
        {
            galsaRio.Logic.PTTreeNode thisNode = null;
            // thisNode is captured by the lambda, so the node built inside the elevated block is
            // the one returned afterwards.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
            using (SPSite objsite = new SPSite(siteGuid))
            {
                using (SPWeb objweb = objsite.OpenWeb(webGuid))
                {
                    SPAlert objAlert = objweb.Alerts[alertGuid];

                    if (spAlrt.sAlertType == SPAlertType.List.ToString())
                    {
                        // listGuid only seeds the constructor; the node's guid is replaced two
                        // lines down by the ID of the alert's own list.
                        thisNode = new galsaRio.Logic.PTTreeNode(-1, listGuid, "LIST", string.Empty, string.Empty, -1);
                        thisNode.name = objAlert.List.Title;
                        thisNode.guid = objAlert.List.ID;
                        thisNode.auxRsc = SelectionCommon.populateAuxRes(objweb);
                        thisNode.AllChildren = false;
                        thisNode.WAPGUID = objsite.WebApplication.Id;
                    }
                    else
                    {
                        // The item node is built from the alert's list and ItemID, then marked as
                        // not editable and limited to chosen items.
                        thisNode = ListItemsCommon.CreateNode4Item(objAlert.List, objAlert.ItemID, null);
                        thisNode.allEditable = new bool?(false);
                        thisNode.chooseItems = new bool?(true);
                        spAlrt.blnPropagate2Lists = true;
                    }        
                    // These settings apply to both list nodes and item nodes.
                    thisNode.AllChildren = false;
                    thisNode.SITEGUID = siteGuid;
                    thisNode.WEBGUID = webGuid;
                    // This return only leaves the lambda; the method's result is returned after
                    // the elevated block ends.
                    return;
                }
            }
            });

            return thisNode;
        }

        public static string GetEmailString()
        {
            return galsaRio.Logic.Common.checkForOutboundEmailSettings(SPAccessC.GetCPConfigurationRootSite().Site);
        }

        /// <summary>
        /// Returns an alert mode code for the selection and sets two flags. bOnlyItems stays true
        /// only when the selection is empty or its first node is not a list, because a non-list
        /// node ends the loop and any opened list clears the flag. bIncludeDiscussion stays true
        /// unless some list sets it false. An empty selection returns an empty string.
        /// </summary>
        public static string CheckSelectionTypes(List<galsaRio.Logic.PTTreeNode> sel, ref bool bOnlyItems, ref bool bIncludeDiscussion)
        {
            string rtn = "";
            string holdMode = "";
            bool bList = true;
            bOnlyItems = true;
            bIncludeDiscussion = true;
            // The ref parameters are copied into locals because C# does not allow ref parameters
            // to be used inside a lambda; the locals are written back after the elevated block.
            bool onlyItems = bOnlyItems;
            bool includeDiscussion = bIncludeDiscussion;

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                foreach (galsaRio.Logic.PTTreeNode node in sel)
                {
                    // A node that is not a list goes to the else branch, which picks alert2 and
                    // stops the loop.
                    bList = node.isList();

                    if (bList)
                    {
                        using (IxcCPSite objSite = SPAccessA.GetSite(node.SITEGUID))
                        {
                            using (IxcCPWeb objweb = objSite.GetWeb(node.WEBGUID))
                            {
                                // Opening any list clears onlyItems. A template that matches none
                                // of the branches below leaves rtn unchanged and moves on to the
                                // next node.
                                IxcCPList objCPList = objweb.GetListByID(node.guid);
                                onlyItems = false;
                                // Any of these general templates settles the result as alert2 at
                                // once; only a document library keeps discussion included.
                                if (objCPList.BaseTemplate == SPListTemplateType.DocumentLibrary
                                    || objCPList.BaseTemplate == SPListTemplateType.IssueTracking
                                    || objCPList.BaseTemplate == SPListTemplateType.GenericList
                                    || objCPList.BaseTemplate == SPListTemplateType.Links
                                    || objCPList.BaseTemplate == SPListTemplateType.DiscussionBoard
                                    || objCPList.BaseTemplate == SPListTemplateType.Survey
                                    || objCPList.BaseTemplate == SPListTemplateType.PictureLibrary
                                    || objCPList.BaseTemplate == SPListTemplateType.WebPageLibrary
                                    || objCPList.BaseTemplate == SPListTemplateType.XMLForm
                                    || objCPList.BaseTemplate == SPListTemplateType.DataConnectionLibrary)
                                {
                                    //provide a link to a list
                                    rtn = "alert2";
                                    if (objCPList.BaseTemplate != SPListTemplateType.DocumentLibrary) { includeDiscussion = false; }
                                    // break ends the foreach, and the using blocks still dispose
                                    // the web and the site.
                                    break;
                                }
                                else if (objCPList.BaseTemplate == SPListTemplateType.Tasks)
                                {
                                    rtn = "alert8";
                                    includeDiscussion = false;
                                    // holdMode keeps the code of the first Tasks, Events or
                                    // Announcements list, so a later list of a different kind
                                    // among these falls back to alert2. Example: Tasks then Events
                                    // gives alert8 first; then alert4 differs from alert8 with two
                                    // nodes selected, so the result is alert2. Tasks then Tasks
                                    // stays alert8.
                                    if (string.IsNullOrEmpty(holdMode)) { holdMode = rtn; }
                                    if (rtn != holdMode && sel.Count > 1)
                                    {
                                        //provide a link to a list
                                        rtn = "alert2";
                                        break;
                                    }
                                }
                                else if (objCPList.BaseTemplate == SPListTemplateType.Events)
                                {
                                    rtn = "alert4";
                                    includeDiscussion = false;
                                    if (string.IsNullOrEmpty(holdMode)) { holdMode = rtn; }
                                    if (rtn != holdMode && sel.Count > 1)
                                    {
                                        //provide a link to a list
                                        rtn = "alert2";
                                        break;
                                    }
                                }
                                else if (objCPList.BaseTemplate == SPListTemplateType.Announcements)
                                {
                                    rtn = "alert3";
                                    includeDiscussion = false;
                                    if (string.IsNullOrEmpty(holdMode)) { holdMode = rtn; }
                                    if (rtn != holdMode && sel.Count > 1)
                                    {
                                        //provide a link to a list
                                        rtn = "alert2";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //provide a link to a list
                        rtn = "alert2";
                        break;
                    }
                }
            });

            // Copies the flags computed inside the lambda back into the caller's ref arguments.
            bOnlyItems = onlyItems;
            bIncludeDiscussion = includeDiscussion;
            return rtn;
        }

        public static string UpdateMultipleAlerts(List<galsaRio.Logic.xcSharePointAlert> alrtList, string sTaskId, string sUser, bool isFromScheduler, List<galsaRio.Logic.PTTreeNode> sel)
        {
            return galsaRio.Logic.SPAlertsCommon.UpdateMultipleAlerts(alrtList, sTaskId, sUser, isFromScheduler, sel);
        }

        public static string DeleteMultipleAlerts(List<galsaRio.Logic.xcSharePointAlert> alrtList, string sTaskId, string sUser)
        {
            return galsaRio.Logic.SPAlertsCommon.DeleteMultipleAlerts(alrtList, sTaskId, sUser);
        }  
    }
}
