/*
 * Drives SharePoint alert maintenance and supplies the option lists and helpers the alert screens
 * use. The delete, update and insert entry points each set up a Traverse and point its ActionData
 * and selection at the alert being processed. Each then runs a WEB-level farm traversal under
 * elevated privileges, starting from the common scope node of that alert's selection, and writes
 * one task record for the whole run. The other static helpers stand alone: they map UI strings
 * onto SPAlert event types and frequencies, build label/value DataTables, compute the next run
 * time for an hour or a weekday, and build CAML filter queries with their matching filter indexes.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Data;
using System.Web.Configuration;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Selection;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Operations;
using quaveRex.Logic.CommonProcessing;

namespace galsaRio.Logic
{
    /// <summary>
    /// Holds static methods only; nothing is shared between calls except what the passed Traverse
    /// and alert objects carry.
    /// </summary>
    public class SPAlertsCommon
    {
        /// <summary>
        /// Deletes a batch of alerts through one Traverse built from the first alert, so an empty
        /// list throws at alrtList[0] before anything runs. A single task record is written after
        /// the loop, and the returned string is whatever the last DeleteSPAlert call gave, which is
        /// empty on success.
        /// </summary>
        public static string DeleteMultipleAlerts(List<xcSharePointAlert> alrtList, string sTaskId, string sUser)
        {
            // The TASKLOG admin connection is used only for the task record written after the
            // loop.
            Belvovan.Lib.WebDataManager AdminDBManager = CommonC.OpenAdminConnection("TASKLOG");
            string strReturn = "";
            string sUserData = "<UserData><TopInfo><operation>Delete SharePoint Alerts</operation></TopInfo></UserData>";
            Traverse trv = ProtoActions.InitializeTraverse(alrtList[0], sTaskId,false);
            foreach (xcSharePointAlert thisAlert in alrtList)
            {
                // The shared Traverse keeps whatever was set last, so ActionData and selection
                // must be reassigned on every pass before DeleteSPAlert runs.
                trv.ActionData = thisAlert;
                trv.selection = thisAlert.selection;
                strReturn = DeleteSPAlert(thisAlert, sTaskId, trv);
            }
            Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskInfo(sTaskId, sUserData, sUser, AdminDBManager, "DeleteSPAlerts");
            return (strReturn);
        }
        /// <summary>
        /// Deletes one alert by running the traversal with operation DELETESPALERTS over the FARM,
        /// WAP, SITE and WEB scopes at WEB level. The traversal is rooted at the node that
        /// getCommonScope picks from the alert's selection, and the Traverse must already carry
        /// this alert as ActionData. Returns an empty string on success or the exception message if
        /// the traversal throws, so callers see failures as text rather than as exceptions.
        /// </summary>
        public static string DeleteSPAlert(xcSharePointAlert alrt, string sTaskId, Traverse trv)
        {
            string strReturn = "";
            string[] arScope = { "FARM", "WAP", "SITE", "WEB" };
            string sOperation = "DELETESPALERTS";
            galsaRio.Logic.SPLevel thisLvl = galsaRio.Logic.SPLevel.WEB;
            PTTreeNode thisNode = SelectionCommon.getCommonScope(alrt.selection);
            try
            {
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    trv.TraverseFarmbyTypeGuid(thisLvl, sOperation, arScope, "", thisNode.guid.ToString(), thisNode.type, false);
                });
            }
            catch (Exception ex)
            {
                strReturn = ex.Message;
            }
            return (strReturn);
        }
        /// <summary>
        /// Updates a batch of alerts inside a using block, so the Traverse is disposed even if an
        /// alert throws. The whole list shares one Traverse initialised from the first alert, so an
        /// empty list throws at alrtList[0]. Alerts that arrive without a selection get one built
        /// by MakeNodeForAlert, and that list is stored back on the caller's alert object.
        /// </summary>
        public static string UpdateMultipleAlerts(List<xcSharePointAlert> alrtList, string sTaskId, string sUser,bool isFromScheduler,List<PTTreeNode> sel)
        {
            Belvovan.Lib.WebDataManager AdminDBManager = CommonC.OpenAdminConnection("TASKLOG");
            string strReturn = "";
            string sUserData = "<UserData><TopInfo><operation>Update SharePoint Alerts</operation></TopInfo></UserData>";
            using (Traverse trv = ProtoActions.InitializeTraverse(alrtList[0], sTaskId, isFromScheduler))
            {
                PTTreeNode thisNode = null;
                foreach (xcSharePointAlert thisAlert in alrtList)
                {
                    trv.ActionData = thisAlert;
                    // A null or empty selection falls through to the else branch, which gives the
                    // alert a selection holding the node built for it.
                    if ((thisAlert.selection!=null)&&(thisAlert.selection.Count > 0))
                    {
                        trv.selection = thisAlert.selection;
                    }
                    else
                    {
                        thisNode = SPAlertsCommon.MakeNodeForAlert(thisAlert, null);
                        if (thisAlert.selection == null)
                            thisAlert.selection = new List<PTTreeNode>();
                        thisAlert.selection.Add(thisNode);
                        trv.selection = thisAlert.selection;
                    }
                   // A fresh Items dictionary is created for each alert, so list and folder
                   // entries gathered for one alert are not carried into the next alert's
                   // traversal.
                   trv.Items = new Dictionary<Guid, Dictionary<Guid, List<xcListFolder>>>();
                   UpdateSPAlert(thisAlert, sTaskId, isFromScheduler, trv);
                }
                // One task record for the whole batch is written under the ChangeSPAlerts label,
                // after every alert has been processed.
                Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskInfo(sTaskId, sUserData, sUser, AdminDBManager, "ChangeSPAlerts");
                return (strReturn);
            }
        }
        /// <summary>
        /// Builds the selection node that stands for an alert when the caller supplied none. The
        /// four GUID strings are parsed first, so a malformed value throws before SharePoint is
        /// touched. When myAlert is null, the alert is looked up by its id in the web's Alerts
        /// collection. Site and web GUIDs are stamped on the node after the elevated block.
        /// </summary>
        public static PTTreeNode MakeNodeForAlert(xcSharePointAlert spAlrt, SPAlert myAlert)
        {
            PTTreeNode thisNode = null;
            Guid siteGuid = new Guid(spAlrt.sSiteGuid);
            Guid webGuid = new Guid(spAlrt.sWebGuid);
            Guid alertGuid = new Guid(spAlrt.sAlertId);
            Guid listGuid = new Guid(spAlrt.sListGuid);

            // SPSite and SPWeb are opened and disposed inside the elevated delegate, so every read
            // of myAlert.List happens while the web is still open.
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                 using (SPSite oSite = new SPSite(siteGuid))
                {
                    using (SPWeb oWeb = oSite.OpenWeb(webGuid))
                    {
                        if (myAlert == null)
                            myAlert = oWeb.Alerts[alertGuid];

                        // List-type alerts get a LIST node, while everything else gets a node for
                        // the single item the alert watches and turns on propagation to lists. The
                        // branch compares against the SPAlertType enum name, so sAlertType must
                        // hold that exact text.
                        if (spAlrt.sAlertType == SPAlertType.List.ToString())
                        {
                              thisNode = new PTTreeNode(-1, listGuid, "LIST", string.Empty, string.Empty, -1);
                            thisNode.name = myAlert.List.Title;
                            // The node's guid is replaced by the list's own ID read from
                            // SharePoint, not the parsed sListGuid.
                            thisNode.guid = myAlert.List.ID;
                              thisNode.auxRsc = SelectionCommon.populateAuxRes(oWeb);
                            thisNode.AllChildren = false;
                              thisNode.WAPGUID = oSite.WebApplication.Id;
                        }
                        else
                        {
                            thisNode = ListItemsCommon.CreateNode4Item(myAlert.List, myAlert.ItemID, null);
                            thisNode.allEditable = false;
                            thisNode.chooseItems = true;
                            // Setting this changes the caller's alert object, not only the
                            // returned node.
                            spAlrt.blnPropagate2Lists = true;
                        }
                    }
                }
            });
            // AllChildren is forced false for both node kinds. The site and web GUIDs come from
            // the parsed strings, not from SharePoint.
            thisNode.AllChildren = false;
            thisNode.SITEGUID = siteGuid;
            thisNode.WEBGUID = webGuid;

            return (thisNode);
        }
        /// <summary>
        /// Runs the same traversal as DeleteSPAlert but with operation UPDATESPALERTS. The alert
        /// comes from trv.ActionData, which UpdateMultipleAlerts sets before each call, along with
        /// selection and a fresh Items. Returns an empty string on success or the exception message
        /// on failure.
        /// </summary>
        public static string UpdateSPAlert(xcSharePointAlert alrt, string sTaskId, bool isFromScheduler, Traverse trv)
        {
            string strReturn = "";
            string[] arScope = { "FARM", "WAP", "SITE", "WEB" };
            string sOperation = "UPDATESPALERTS";
            galsaRio.Logic.SPLevel thisLvl = galsaRio.Logic.SPLevel.WEB;
            PTTreeNode thisNode = SelectionCommon.getCommonScope(alrt.selection);
            try
            {
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    trv.TraverseFarmbyTypeGuid(thisLvl, sOperation, arScope, "", thisNode.guid.ToString(), thisNode.type, false);
                });
            }
            catch (Exception ex)
            {
                strReturn = ex.Message;
            }
            return (strReturn);
        }
        /// <summary>
        /// Sets alerts for a single request with operation SETSPALERTS. Unlike the update and
        /// delete paths, no try/catch surrounds the traversal, so exceptions reach the caller. The
        /// task record uses the Traverse's own current user and DB manager instead of opening a
        /// TASKLOG connection.
        /// </summary>
        public static void InsertSPAlert(xcSharePointAlert xcAlertStuff, string sTaskId,bool isFromScheduler)
        {
            using (Traverse trv = ProtoActions.InitializeTraverse(xcAlertStuff, sTaskId, isFromScheduler))
            {
                PTTreeNode thisNode = null;
                // Propagation to lists is switched on before the traversal, on the object the
                // Traverse holds as ActionData.
                trv.ActionData.blnPropagate2Lists = true;
                string[] arScope = { "FARM", "WAP", "SITE", "WEB" };
                string sOperation = "SETSPALERTS";
                galsaRio.Logic.SPLevel thisLvl = galsaRio.Logic.SPLevel.WEB;
                thisNode = SelectionCommon.getCommonScope(xcAlertStuff.selection);
                xcSecurity.RunWithElevatedPrivileges(() =>
                {
                    trv.TraverseFarmbyTypeGuid(thisLvl, sOperation, arScope, "", thisNode.guid.ToString(), thisNode.type, false);
                });
                string sUserData = "<UserData><TopInfo><operation>Set SharePoint Alerts</operation></TopInfo></UserData>";
                Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskInfo(sTaskId, sUserData, trv.sCurrentUser, trv.DBManager, "SetSPAlerts");
            }
        }
        /// <summary>
        /// Maps an event name to SPEventType and records a matching eventtypeindex property, giving
        /// All 0, Add 1, Modify 2, Delete 3 and Discussion 4. The key is added when absent and
        /// overwritten otherwise, so a repeat call never throws on a duplicate key. An unrecognised
        /// name such as none leaves the alert untouched. No Update is called here, so the change
        /// stays on the in-memory SPAlert until the caller saves it.
        /// </summary>
        public static void SetEventType(string sEvent, SPAlert myAlert)
        {
            if (myAlert.AlertType != SPAlertType.List) // not list means item
            {
                if (sEvent == "All")
                {
                    myAlert.EventType = SPEventType.All;
                    if (myAlert.Properties.ContainsKey("eventtypeindex"))
                        myAlert.Properties["eventtypeindex"] = "0";
                    else
                        myAlert.Properties.Add("eventtypeindex", "0");
                }
                else if (sEvent == "Add")
                {
                    myAlert.EventType = SPEventType.Add;
                    if (myAlert.Properties.ContainsKey("eventtypeindex"))
                        myAlert.Properties["eventtypeindex"] = "1";
                    else
                        myAlert.Properties.Add("eventtypeindex", "1");
                }
                else if (sEvent == "Delete")
                {
                    myAlert.EventType = SPEventType.Delete;
                    if (myAlert.Properties.ContainsKey("eventtypeindex"))
                        myAlert.Properties["eventtypeindex"] = "3";
                    else
                        myAlert.Properties.Add("eventtypeindex", "3");
                }
                else if (sEvent == "Discussion")
                {
                    myAlert.EventType = SPEventType.Discussion;
                    if (myAlert.Properties.ContainsKey("eventtypeindex"))
                        myAlert.Properties["eventtypeindex"] = "4";
                    else
                        myAlert.Properties.Add("eventtypeindex", "4");
                }
                else if (sEvent == "Modify")
                {
                    myAlert.EventType = SPEventType.Modify;
                    if (myAlert.Properties.ContainsKey("eventtypeindex"))
                        myAlert.Properties["eventtypeindex"] = "2";
                    else
                        myAlert.Properties.Add("eventtypeindex", "2");
                }
            }
            else
            {
                // List alerts always get All with index 0, whatever sEvent says.
                myAlert.EventType = SPEventType.All;
                if (myAlert.Properties.ContainsKey("eventtypeindex"))
                    myAlert.Properties["eventtypeindex"] = "0";
                else
                    myAlert.Properties.Add("eventtypeindex", "0");
            }
        }
        /// <summary>
        /// Accepts the sValue strings from GetFrequencyTypes. Anything else, including the none and
        /// ANY placeholder values, leaves AlertFrequency unchanged. Like SetEventType, this does
        /// not save the alert.
        /// </summary>
        public static void SetFrequency(string sFrequency, SPAlert myAlert)
        {
            if (sFrequency == "Immediate")
                myAlert.AlertFrequency = SPAlertFrequency.Immediate;
            else if (sFrequency == "Daily")
                myAlert.AlertFrequency = SPAlertFrequency.Daily;
            else if (sFrequency == "Weekly")
                myAlert.AlertFrequency = SPAlertFrequency.Weekly;

        }
        /// <summary>
        /// Builds a two-column label/value table for a frequency picker. Search mode puts an ANY
        /// row first and MultiUpdate mode puts a none row first, meaning unchanged; any other mode
        /// gives just the three frequencies. Those values are the strings SetFrequency accepts.
        /// Example: mode Search gives four rows, ANY, Immediate, Daily and Weekly.
        /// </summary>
        public static DataTable GetFrequencyTypes(string mode)
        {
            DataTable frequencyTable = new DataTable();
            frequencyTable.Columns.Add("sLabel", Type.GetType("System.String"));
            frequencyTable.Columns.Add("sValue", Type.GetType("System.String"));
            DataRow frequencyRow = frequencyTable.NewRow();
            if (mode == "Search")
            {
                frequencyRow = frequencyTable.NewRow();
                frequencyRow["sLabel"] = xcAdminResources.ALL;
                frequencyRow["sValue"] = "ANY";
                frequencyTable.Rows.Add(frequencyRow);
            }
            else if (mode == "MultiUpdate")
            {
                frequencyRow = frequencyTable.NewRow();
                frequencyRow["sLabel"] = xcAdminResources.Unchanged;
                frequencyRow["sValue"] = "none";
                frequencyTable.Rows.Add(frequencyRow);
            }
            frequencyRow = frequencyTable.NewRow();
                frequencyRow["sLabel"] = xcAdminResources.Immediate;
                frequencyRow["sValue"] = "Immediate";
                frequencyTable.Rows.Add(frequencyRow);
                frequencyRow = frequencyTable.NewRow();
                frequencyRow["sLabel"] = xcAdminResources.Daily;
                frequencyRow["sValue"] = "Daily";
                frequencyTable.Rows.Add(frequencyRow);
                frequencyRow = frequencyTable.NewRow();
                frequencyRow["sLabel"] = xcAdminResources.Weekly;
                frequencyRow["sValue"] = "Weekly";
                frequencyTable.Rows.Add(frequencyRow);

            return frequencyTable;
        }
        /// <summary>
        /// Uses the same layout as GetFrequencyTypes, and its values are the names SetEventType
        /// handles. The Discussion row is added only when bSuppressDiscussion is false. Example:
        /// mode MultiUpdate with bSuppressDiscussion true gives none, All, Add, Delete and Modify.
        /// </summary>
        public static DataTable GetSPEventTypes(string mode, bool bSuppressDiscussion)
        {
            DataTable eventTable = new DataTable();
            eventTable.Columns.Add("sLabel", Type.GetType("System.String"));
            eventTable.Columns.Add("sValue", Type.GetType("System.String"));
            DataRow alertRow = eventTable.NewRow();
            if (mode == "Search")
            {
                alertRow = eventTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.ALL;
                alertRow["sValue"] = "ANY";
                eventTable.Rows.Add(alertRow);
            }
            else if (mode == "MultiUpdate")
            {
                alertRow = eventTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.Unchanged;
                alertRow["sValue"] = "none";
                eventTable.Rows.Add(alertRow);
            }
            alertRow = eventTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.SPAlertChangeAll;
                alertRow["sValue"] = "All";
                eventTable.Rows.Add(alertRow);
                alertRow = eventTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.SPAlertChangeNew;
                alertRow["sValue"] = "Add";
                eventTable.Rows.Add(alertRow);
                alertRow = eventTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.SPALertChangeDelete;
                alertRow["sValue"] = "Delete";
                eventTable.Rows.Add(alertRow);
                alertRow = eventTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.SPAlertChangeModify;
                alertRow["sValue"] = "Modify";
                eventTable.Rows.Add(alertRow);
                if (!bSuppressDiscussion)
                {
                    alertRow = eventTable.NewRow();
                    alertRow["sLabel"] = xcAdminResources.SPChangeDiscussion;
                    alertRow["sValue"] = "Discussion";
                    eventTable.Rows.Add(alertRow);
                }
            return eventTable;
        }
        /// <summary>
        /// Gives alert type rows List and Item, with an ANY row first in Search mode; MultiUpdate
        /// adds no extra row here. The List value equals SPAlertType.List.ToString(), the text
        /// MakeNodeForAlert compares against.
        /// </summary>
        public static DataTable GetSPAlertTypes(string mode)
        {
            DataTable alertTable = new DataTable();
            alertTable.Columns.Add("sLabel", Type.GetType("System.String"));
            alertTable.Columns.Add("sValue", Type.GetType("System.String"));

            DataRow alertRow = alertTable.NewRow();
            if (mode == "Search")
            {
                alertRow = alertTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.ALL;
                alertRow["sValue"] = "ANY";
                alertTable.Rows.Add(alertRow);
            }
                alertRow = alertTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.List;
                alertRow["sValue"] = "List";
                alertTable.Rows.Add(alertRow);
                alertRow = alertTable.NewRow();
                alertRow["sLabel"] = xcAdminResources.Item;
                alertRow["sValue"] = "Item";
                alertTable.Rows.Add(alertRow);

            return alertTable;
        }
        /// <summary>
        /// Returns the next moment at hour nHour counted from today's midnight: today if that is
        /// still ahead of now, otherwise tomorrow. Example: at 14:30 with nHour 9, today 09:00 has
        /// passed, so tomorrow 09:00 is returned; with nHour 18 it is today 18:00. An nHour above
        /// 23 rolls into later days.
        /// </summary>
        public static DateTime calcDateUsingHour(int nHour)
        {
            DateTime dtNow;
            DateTime dtReturn;
            dtNow = System.DateTime.Today;
            DateTime dtDoNotGoPast = System.DateTime.Now;
            //Past
            if (dtNow.AddHours(nHour) > dtDoNotGoPast)
                dtReturn = dtNow.AddHours(nHour);
            else
                dtReturn = dtNow.AddDays(1).AddHours(nHour);
            return (dtReturn);
        }
        /// <summary>
        /// Returns the next occurrence of weekday sDay at hour nHour. The loop walks forward from
        /// today one day at a time until the DayOfWeek enum name equals sDay. A later weekday is
        /// always in the future, so a week is added only when sDay is today and the hour has
        /// passed. Example: on a Wednesday with sDay Friday and nHour 8, the loop advances twice
        /// and returns Friday 08:00. If sDay matches no day name, the current time is returned.
        /// </summary>
        public static DateTime calcDateUsingHourAndDay(int nHour, string sDay)
        {
            DateTime dtDate;
            DateTime dtReturn;
            string sTemp;
            bool blnFlag = false;
            dtDate = System.DateTime.Today;
            DateTime dtDoNotGoPast = System.DateTime.Now;
            dtReturn = dtDoNotGoPast;
            sTemp = dtDate.DayOfWeek.ToString();

            for (int i = 0; i < 7; i++)
            {
                if ((sDay == sTemp) && (blnFlag == false))
                {
                    if (dtDate.AddHours(nHour) > dtDoNotGoPast)
                        dtReturn = dtDate.AddHours(nHour);
                    else
                        dtReturn = dtDate.AddDays(7).AddHours(nHour);
                    // Once blnFlag is set, dtDate stops moving and later passes only recompute
                    // sTemp.
                    blnFlag = true;
                }
                else if (blnFlag == false)
                    dtDate = dtDate.AddDays(1);
                sTemp = dtDate.DayOfWeek.ToString();


            }

            return dtReturn;
        }
        /// <summary>
        /// Builds a CAML Query string for an alert filter code. The value is XML-escaped first, so
        /// characters such as &lt; or &amp; cannot break the markup. Codes that compare against a
        /// person put the escaped value into every slot. Alerts_3, Alerts_4, Alerts_6, Alerts_7 and
        /// Alerts_View use fixed queries and ignore the value, and an unknown code returns an empty
        /// string.
        /// </summary>
        public static string CreateCamlFilterString(string sFilterValue, string sFilterType)
        {

            string strFilter = "";
            sFilterValue = System.Security.SecurityElement.Escape(sFilterValue);

            string PC1 = "<Query><Neq><Value type=\"string\">",
                PC2 = "</Value><FieldRef Name=\"Editor/New\"/></Neq></Query>",


            PC1_1 = "<Query><And><Or><Eq><Value type=\"string\">",
            PC2_2_2 = "</Value><FieldRef Name=\"Author/New\"/></Eq><Eq><Value type=\"string\">",
            PC3_3_3 = "</Value><FieldRef Name=\"Author/Old\"/></Eq></Or><Neq><Value type=\"string\">",
            PC4_4_4 = "</Value><FieldRef Name=\"Editor/New\"/></Neq></And></Query>",

            PC1_2 = "<Query><And><Eq><Value type=\"string\">",
            PC2_2_1 = "</Value><FieldRef Name=\"Editor/Old\"/></Eq><Neq><Value type=\"string\">",
            PC3_2_2 = "</Value><FieldRef Name=\"Editor/New\"/></Neq></And></Query>",

            expire = "<Query><Or><IsNotNull><FieldRef Name=\"Expires/New\"/></IsNotNull><IsNotNull><FieldRef Name=\"Expires/Old\"/></IsNotNull></Or></Query>",

            PC1_3 = "<Query><Or><Or><Neq><FieldRef Name=\"EventDate/New\"/><FieldRef Name=\"EventDate/Old\"/></Neq><Neq><FieldRef Name=\"EndDate/New\"/><FieldRef Name=\"EndDate/Old\"/></Neq></Or><Neq><FieldRef Name=\"Location/New\"/><FieldRef Name=\"Location/Old\"/></Neq>",
            PC2_3 = "</Or></Query>",

            PC1_4 = "<Query><And><Eq><Value type=\"string\">",
            PC2_4_4 = "</Value><FieldRef Name=\"AssignedTo/New\"/></Eq><Neq><Value type=\"string\">",
            PC3_4_4 = "</Value><FieldRef Name=\"AssignedTo/Old\"/></Neq></And></Query>",

            PC1_5 = "<Query><And><Eq><Value type=\"string\">completed</Value><FieldRef Name=\"Status/New\"/></Eq><Neq><Value type=\"string\">completed</Value>",
            PC2_5 = "<FieldRef Name=\"Status/Old\"/></Neq></And></Query>",

            PC1_6 = "<Query><Or><Eq><Value type=\"string\">(1) high</Value><FieldRef Name=\"Priority/New\"/></Eq><Eq><Value type=\"string\">(1) high</Value><FieldRef Name=\"Priority/Old\"/>",
            PC2_6 = "</Eq></Or></Query>",

            PC1_7 = "<Query><And><Or><Eq><Value type=\"string\">",
            PC2_7_7 = "</Value><FieldRef Name=\"AssignedTo/New\"/></Eq><Eq><Value type=\"string\">",
            PC3_5_5 = "</Value><FieldRef Name=\"AssignedTo/Old\"/></Eq></Or><Neq><Value type=\"string\">",
            PC4_5_5 = "</Value><FieldRef Name=\"Editor/New\"/></Neq></And></Query>",

            viewfirst = "<Query><Neq><FieldRef Name=\"Status\"/><Value type=\"string\">completed</Value></Neq></Query>";

            if (sFilterType == "Alerts_anything")
            {
                // Example: the value a&b is escaped to a&amp;b and placed between PC1 and PC2,
                // giving one Neq test of that value against Editor/New.
                strFilter = PC1 + sFilterValue + PC2;
            }
            else if (sFilterType == "Alerts_1")
            {
                // The value fills three slots: equal to Author/New or Author/Old, and not equal to
                // Editor/New.
                strFilter = PC1_1 + sFilterValue + PC2_2_2 + sFilterValue + PC3_3_3 + sFilterValue + PC4_4_4;

            }
            else if (sFilterType == "Alerts_2")
            {
                // Equal to Editor/Old and not equal to Editor/New.
                strFilter = PC1_2 + sFilterValue + PC2_2_1 + sFilterValue + PC3_2_2;

            }
            else if (sFilterType == "Alerts_3")
            {
                strFilter = expire;
            }
            else if (sFilterType == "Alerts_4")
            {
                // Fixed query that matches when EventDate, EndDate or Location differs between new
                // and old; PC2_3 closes the outer Or that PC1_3 opens.
                strFilter = PC1_3 + PC2_3;
            }
            else if (sFilterType == "Alerts_5")
            {
                // Equal to AssignedTo/New and not equal to AssignedTo/Old.
                strFilter = PC1_4 + sFilterValue + PC2_4_4 + sFilterValue + PC3_4_4;

            }
            else if (sFilterType == "Alerts_6")
            {
                // Fixed query: Status/New is completed while Status/Old is not.
                strFilter = PC1_5 + PC2_5;
            }
            else if (sFilterType == "Alerts_7")
            {
                // Fixed query: either the new or the old Priority equals (1) high.
                strFilter = PC1_6 + PC2_6;
            }
            else if (sFilterType == "Alerts_8")
            {
                // Equal to AssignedTo/New or AssignedTo/Old, and not equal to Editor/New.
                strFilter = PC1_7 + sFilterValue + PC2_7_7 + sFilterValue + PC3_5_5 + sFilterValue + PC4_5_5;
            }
            else if (sFilterType == "Alerts_View")
            {
                strFilter = viewfirst;
            }
            return strFilter;
        }

        /// <summary>
        /// Maps a filter code to an index returned as text. For Alerts_anything, Alerts_1 and
        /// Alerts_2, the result depends on sTemplateName being the literal text
        /// SPAlertTemplateType.Tasks; for example, Alerts_1 gives 6 for that text and 2 otherwise.
        /// Some codes share an index, as Alerts_3, Alerts_4 and Alerts_8 all give 4. An unknown
        /// code returns an empty string.
        /// </summary>
        public static string GetFilterIndex(string sFilterCode,string sTemplateName)
        {
            string filterIndex = "";
            if (sFilterCode == "Alerts_anything")
            {
                if (sTemplateName == "SPAlertTemplateType.Tasks")
                    filterIndex = "5";
                else
                    filterIndex = "1";
            }
            else if (sFilterCode == "Alerts_1")
            {
                if (sTemplateName == "SPAlertTemplateType.Tasks")
                    filterIndex = "6";
                else
                    filterIndex = "2";
            }
            else if (sFilterCode == "Alerts_2")
            {
                if (sTemplateName == "SPAlertTemplateType.Tasks")
                    filterIndex = "7";
                else
                    filterIndex = "3";
            }
            else if (sFilterCode == "Alerts_4")
                filterIndex = "4";
            else if (sFilterCode == "Alerts_3")
                filterIndex = "4";
            else if (sFilterCode == "Alerts_5")
                filterIndex = "1";
            else if (sFilterCode == "Alerts_6")
                filterIndex = "2";
            else if (sFilterCode == "Alerts_7")
                filterIndex = "3";
            else if (sFilterCode == "Alerts_8")
                filterIndex = "4";
            else if (sFilterCode == "Alerts_View")
                filterIndex = "8";
            else if (sFilterCode == "Alerts_0")
                filterIndex = "0";
            return filterIndex;
        }
    }
}
