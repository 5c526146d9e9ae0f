/*
 * Restores or breaks SharePoint permission inheritance on the webs, lists and list items reached
 * by a traversal, and writes task log entries describing each outcome. The traverse calls the web,
 * list and item handlers, and each handler copies the operation flags from trv.ActionData into the
 * shared data field. It then calls the instance ManagePermissionsIneritance, which forwards to a
 * static worker that resets or breaks inheritance. One set of handlers, marked obsolete, takes raw
 * SPWeb, SPList and SPListItem objects, and a parallel set takes the IxcCP wrapper interfaces. The
 * list handlers set listNode, let the item handler count changed items in itemCounter, then write
 * one summary and clear both fields, with writeTasklog muting the per-object messages in between.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.SharePoint;
using galsaRio.Logic;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using Action = System.Action;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.Logic.Selection;
using Belvovan.CPCommon;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Operation whose handlers are driven by a Traverse (trv) and act on the flags in
    /// xcPermissionsInheritanceData: blnRestore takes precedence over blnBreak, and blnCopy only
    /// matters when breaking.
    /// </summary>
    public class PermissionsInheritanceOperation : OperationBase
    {
        #region Attributes

        /// <summary>
        /// Assigned at the start of every handler; the instance ManagePermissionsIneritance
        /// overloads read it, so they rely on a handler having run first.
        /// </summary>
        private xcPermissionsInheritanceData data;
        #region String messages for logging

        /// <summary>
        /// These texts are combined with suffixes such as " for list" or " including lists and
        /// items" to build the task log messages.
        /// </summary>
        const string strRestore = "Permissions inheritance has been restored";
        const string strBrkCopy = "Permissions inheritance has been broken and the parent's permissions have been copied";
        const string strBrkLeave = "Permissions inheritance has been broken and permissions have been left empty";
        /// <summary>
        /// Logged when a restore meets a web that already inherits: the worker first gives the web
        /// unique copied permissions and then resets it.
        /// </summary>
        const string strBrkWeb = "Permissions inheritance has been broken and will be restored in the next step to restore lists and items permissions inheritance";
        const string strNCRestore = "Inherits permissions from its parent, no changes made";
        const string strNCBreak = "Has unique permissions, no changes made";

        #endregion
        /// <summary>
        /// Number of items whose inheritance changed in the current list; it only grows while
        /// listNode selects all children, and the list handlers zero it when they finish.
        /// </summary>
        int itemCounter;
        /// <summary>
        /// Selection node of the list being processed; when it is non-null with AllChildren set,
        /// the item handlers skip items whose state already matches the requested one.
        /// </summary>
        private PTTreeNode listNode;
        /// <summary>
        /// When false, the private WriteTaskDetail drops messages, including those from the static
        /// worker, so a list and its items yield one summary instead of one entry per object.
        /// </summary>
        bool writeTasklog = true;
        #endregion

        /// <summary>
        /// On version 15 or later the operation requests unsafe updates, and item permissions
        /// processing is always turned on.
        /// </summary>
        public PermissionsInheritanceOperation()
            : base()
        {
            this.ProcessItemsPermissions = true;
            if (SPVersion.Version >= SPVersion.SPV15)
                this.ReqAllowUnsafeUpdates = true;
        }

        #region Methods
        #region SPAccess Object Processing Methods
        #region Legacy API
        [Obsolete]
        public override void ProcessWebAction(SPWeb web, ref bool continueToNext)
        {
            data = (trv.ActionData as xcPermissionsInheritanceData);
            // With blnChildsOnly set, the web that is the current selection is left as it is, and
            // only its children are handled.
            if (data.blnChildsOnly && trv.currentSelection.WEBGUID == web.ID)
                return;

            // A root web has no parent web to inherit from, so a restore only walks its visible
            // lists and items, and a break leaves the root web untouched.
            if (web.IsRootWeb)
            {
                if (data.blnRestore)
                    ProcessRootSiteContent(web);
                return;
            }

            web.Update();
            this.ManagePermissionsIneritance(web, trv);
        }

        [Obsolete]
        private void ProcessRootSiteContent(SPWeb web)
        {
            // Logging is muted for the whole loop; a single summary for the web is written after
            // it.
            writeTasklog = false;
            foreach (SPList list in web.Lists)
                if (!list.Hidden)
                {
                    // Only lists with unique permissions are reset; lists that already inherit are
                    // skipped without any message.
                    if (list.HasUniqueRoleAssignments)
                    {
                        ManagePermissionsIneritance(list, trv);
                        list.Update();
                    }
                    // On version 14 or later outside hosted mode, item restores go through
                    // VersionCompatible. Otherwise every item under the root folder goes through
                    // ProcessListItemAction, where the worker returns false for items that already
                    // inherit.
                    if (VersionCompatible.VersionNumber >= SPVersion.SPV14 && !SPAccessC.isHosted)
                        VersionCompatible.RestoreInheritanceOfUniqueListItems(this, list);
                    else
                        SPAccess.GetFolderItems(list, list.RootFolder, (coll) => ListItemsCommon.ProcessListFolderItems(new CPListItemCollection(coll), null, trv, null, true, false, ProcessListItemAction));
                }
            writeTasklog = true;
            WriteTaskDetail(strRestore + " for lists and list items", web, CPAuditEventType.SecRoleBindInherit);
        }

        [Obsolete]
        public override void ProcessListItemAction(SPListItem item, SPUser spuser, Traverse trv, List<object> Additions)
        {
            data = (trv.ActionData as xcPermissionsInheritanceData);
            // Example: restoring a fully selected list skips an item that inherits, and breaking
            // skips an item that already has unique permissions, so only items that actually
            // change reach the worker.
            if (listNode != null && listNode.AllChildren)
            {
                if (data.blnRestore)
                {
                    if (!item.HasUniqueRoleAssignments)
                        return;
                }
                else if (item.HasUniqueRoleAssignments)
                    return;
            }

            // Only successful changes made while the whole list is selected are counted, because
            // that count feeds the list summary.
            if (ManagePermissionsIneritance(item, trv))
                if (listNode != null && listNode.AllChildren)
                    itemCounter++;

            try
            {
                // Update failures are only traced, so one bad item does not stop the traversal of
                // the rest.
                item.Update();
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, Common.GetExceptionString(e), Traverse.TraverseTimingSwitch, 380);
            }
        }

        [Obsolete]
        public override void ProcessListAction(SPList list)
        {
            // Logging stays muted while the list and its items are changed, and is switched back
            // on just before the summary is written.
            writeTasklog = false;
            data = (trv.ActionData as xcPermissionsInheritanceData);

            ManagePermissionsIneritance(list, trv);
            // Unsafe updates are allowed on the parent web before the list is saved.
            list.ParentWeb.AllowUnsafeUpdates = true;
            list.Update();


            // A document library may have been selected as either LIB or LIST, so a failed LIB
            // lookup is retried as LIST.
            var listType = "LIST";
            if (list is SPDocumentLibrary)
                listType = "LIB";
            listNode = SelectionCommon.IsNodeInSelection(trv.selection, listType, list.ID, list.ParentWeb.ID, list.ParentWeb.Site.ID, trv.FarmId);
            if (listNode == null && listType == "LIB")
                listNode = SelectionCommon.IsNodeInSelection(trv.selection, "LIST", list.ID, list.ParentWeb.ID, list.ParentWeb.Site.ID, trv.FarmId);


            if (listNode != null)
            {
                if (listNode.AllChildren)
                {
                    // Example: restoring a fully selected list in which 5 items changed logs
                    // "Permissions inheritance has been restored for list and 5 list items".
                    if (data.blnRestore && VersionCompatible.VersionNumber >= SPVersion.SPV14 && !SPAccessC.isHosted)
                        itemCounter = VersionCompatible.RestoreInheritanceOfUniqueListItems(this, list);
                    else
                        SPAccess.GetFolderItems(list, list.RootFolder, (coll) => ListItemsCommon.ProcessListFolderItems(new CPListItemCollection(coll), null, trv, null, true, false, ProcessListItemAction));
                }
                writeTasklog = true;
                WriteTaskDetail((data.blnRestore ? strRestore : data.blnCopy ? strBrkCopy : strBrkLeave) + " for list" + (listNode.AllChildren ? " and " + itemCounter + " list items" : ""), list, CPAuditEventType.SecRoleBindInherit);
            }

            // Clearing these keeps the count and the item filter from leaking into the next list.
            itemCounter = 0;
            listNode = null;
        }

        #endregion

        #region CPObjects Processing Methods

        /// <summary>
        /// Uses the flags from data and passes this, so messages go through WriteTaskDetail and
        /// respect writeTasklog.
        /// </summary>
        public bool ManagePermissionsIneritance(object srcHost, Traverse trv)
        {
            return ManagePermissionsIneritance(srcHost, trv, data.blnRestore, data.blnCopy, data.blnBreak, this);
        }

        /// <summary>
        /// Returns true when a change was made, and also when neither blnRestore nor blnBreak is
        /// set, because then nothing is tried. Returns false when the object is already in the
        /// requested state or an exception occurs. The list handlers use false to decide their
        /// summary, and the item handlers use true to count an item.
        /// </summary>
        public static bool ManagePermissionsIneritance(object srcHost, Traverse trv, bool blnRestore, bool blnCopy, bool blnBreak, PermissionsInheritanceOperation op)
        {
            // Wraps the raw SharePoint object so that webs, lists and items share one set of
            // inheritance calls.
            CPSecurableObject host = new CPSecurableObject(srcHost);

            try
            {
                if (blnRestore)
                {
                    // A web is always reset, even when it already inherits: in that case it is
                    // first broken with copied permissions, so the reset below still runs and the
                    // call returns true.
                    if (host.SPSecurableObject is SPWeb)
                    {
                        if (!host.HasUniqueRoleAssignments)
                        {
                            host.BreakRoleInheritance(true);
                            host.AllowUnsafeUpdates = true;
                            if (op != null)
                                op.WriteTaskDetail(strBrkWeb, host, CPAuditEventType.SecRoleBindBreakInherit);
                        }
                    }
                    else if (!host.HasUniqueRoleAssignments)
                    {
                        if (op != null)
                            op.WriteTaskDetail(strNCRestore, host);
                        return false;
                    }
                    host.ResetRoleInheritance();

                    if (op != null)
                        op.WriteTaskDetail((strRestore) + (host.SPSecurableObject is SPWeb ? " including lists and items" : string.Empty), host, CPAuditEventType.SecRoleBindInherit);
                }
                else if (blnBreak)
                {
                    if (host.HasUniqueRoleAssignments)
                    {
                        if (op != null)
                            op.WriteTaskDetail(strNCBreak, host);
                        return false;
                    }
                    // Breaking with true copies the parent's role assignments to the object; with
                    // false it starts with no assignments.
                    if (blnCopy)
                        host.BreakRoleInheritance(true);
                    else
                        host.BreakRoleInheritance(false);

                    if (op != null)
                        op.WriteTaskDetail(blnCopy ? strBrkCopy : strBrkLeave, host, CPAuditEventType.SecRoleBindBreakInherit);
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and, when an operation is present, written as an error task
                // entry directly through TaskWriter, which ignores writeTasklog.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, Common.GetExceptionString(ex), Traverse.TraverseTimingSwitch, 381);
                if (op != null)
                    TaskWriter.WriteTaskDetail(trv.taskID, null, host, Common.GetExceptionString(ex), true, trv);
                return false;
            }

            // List items are saved here; a failed save is only traced, and the call still returns
            // true.
            var item = srcHost as SPListItem;
            if (item != null)
                try
                {
                    item.Update();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, Common.GetExceptionString(ex), Traverse.TraverseTimingSwitch, 382);

                }
            return true;
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Writes nothing while writeTasklog is false; the audit event is left null for "no
        /// changes" messages.
        /// </summary>
        private void WriteTaskDetail(string msg, object host, CPAuditEventType? aduitEvent = null)
        {
            if (writeTasklog)
                TaskWriter.WriteTaskDetail(trv.taskID, null, host, msg, false, trv, aduitEvent);
        }
        #endregion

        #region ProcessJob Method
        /// <summary>
        /// Scheduled job entry point: reads the parameters from the job XML, adds the job's
        /// selection to them, runs the whole operation through ActionManager on the common node,
        /// and copies any warnings into the job status.
        /// </summary>
        public override void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, PTTreeNode common)
        {
            ActionManager objAM = new ActionManager();
            xcPermissionsInheritanceData objData =
                CoreCommon.DeserializeXMLToObject<xcPermissionsInheritanceData>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, objData);
            objAM.ManagePermissionsInheritance(TaskID, job.sUser, objData, common.guid.ToString(), common.type, true);
            job.sStatus = objData.sWarnings;
        }
        #endregion
        #endregion

        #region IxcCP Object Processing Methods

        public override void ProcessWebAction(IxcCPWeb web, ref bool blnContinue)
        {
            data = (trv.ActionData as xcPermissionsInheritanceData);
            if (data.blnChildsOnly && trv.currentSelection.WEBGUID == web.ID)
                return;

            // Unlike the legacy handler, a break on a root web falls through to the worker, and a
            // restore saves the root web after its contents are processed.
            if (web.IsRootWeb && data.blnRestore)
            {
                ProcessRootSiteContent(web);
                web.Update();
                return;
            }
            
            this.ManagePermissionsIneritance(web, trv);

        }


        public override void ProcessListAction(IxcCPList list)
        {
            bool isItemSelected = false;

            writeTasklog = false;
            data = (trv.ActionData as xcPermissionsInheritanceData);
            CPAuditEventType auditEvent = data.blnRestore ? CPAuditEventType.SecRoleBindInherit : CPAuditEventType.SecRoleBindBreakInherit;
            // 39-reset, 40-break

            if (!ManagePermissionsIneritance(list, trv))
            {
                // An unchanged or failed list is marked here; when the first selection node does
                // not include children, the handler logs one message and returns without touching
                // items.
                isItemSelected = true;
                if (data.selection != null && !data.selection.First().AllChildren)
                {
                    writeTasklog = true;
                    WriteTaskDetail((data.blnRestore ? strNCRestore : data.blnCopy ? strBrkCopy : strBrkLeave) + " for the list ", list, auditEvent);
                    return;
                }
            }


            // Only a concrete CPList exposes the underlying SPList, which is needed for unsafe
            // updates and for the VersionCompatible restore path.
            CPList splist = list as CPList;
            SPList spList = null;
            if (splist != null)
            {
                spList = splist.GetList();
                spList.ParentWeb.AllowUnsafeUpdates = true;
            }


            list.Update();

            var listType = "LIST";
            if (list.BaseType == SPBaseType.DocumentLibrary)
                listType = "LIB";
            listNode = SelectionCommon.IsNodeInSelection(trv.selection, listType, list.ID, list.ParentWeb.ID, list.ParentWeb.Site.ID, trv.FarmId);
            if (listNode == null && listType == "LIB")
                listNode = SelectionCommon.IsNodeInSelection(trv.selection, "LIST", list.ID, list.ParentWeb.ID, list.ParentWeb.Site.ID, trv.FarmId);

            // Starts as the restored text, or the unchanged text when the list needed no change;
            // changed items switch it back to restored.
            string traceMessage = strRestore;
            if (isItemSelected)
                traceMessage = strNCRestore;

            if (listNode != null)
            {
                if (listNode.AllChildren)
                {
                    // During a restore, the item walk is limited to items with unique permissions.
                    list.ProcessOnlyItemsWithUniquePermissions = data.blnRestore;

                    // This path checks SPAccessC.isOnline rather than isHosted and needs the
                    // SPList obtained above; otherwise the items are walked through the wrapper.
                    if (data.blnRestore && VersionCompatible.VersionNumber >= SPVersion.SPV14 && !SPAccessC.isOnline && spList != null)
                        itemCounter = VersionCompatible.RestoreInheritanceOfUniqueListItems(this, spList);
                    else
                        SPAccess.GetFolderItems(list, list.RootFolder,
                                            (IxcCPListItemCollection coll) => ListItemsCommon.ProcessListFolderItems(coll, null, trv, null, true, false, ProcessListItemAction));
                }

                writeTasklog = true;

                string strChildItems = string.Empty;

                if (listNode.AllChildren && itemCounter > 0)
                {
                    traceMessage = strRestore;
                    // Example: if 3 items changed during a restore, the suffix names those 3 list
                    // items and describes them as having had unique permissions; for a break it
                    // says inherited.
                    strChildItems = string.Format("and the {0} list items that had {1} permissions", itemCounter.ToString(),
                        data.blnRestore ? "unqiue" : "inherited");
                }

                WriteTaskDetail((data.blnRestore ? traceMessage : data.blnCopy ? strBrkCopy : strBrkLeave) + " for the list " + strChildItems, list, auditEvent);
            }
            else
            {
                // A list that is not a selection node with its own node still gets one summary
                // entry, without an item count.
                writeTasklog = true;
                WriteTaskDetail((data.blnRestore ? traceMessage : data.blnCopy ? strBrkCopy : strBrkLeave) + " for the list", list, auditEvent);
            }

            // Reset so that the next list starts with no count and no item filter.
            itemCounter = 0;
            listNode = null;
        }

        /// <summary>
        /// Same filtering, counting and save steps as the legacy item handler, applied to the
        /// wrapper item.
        /// </summary>
        public override void ProcessListItemAction(IxcCPListItem item, IxcCPUser spuser, Traverse trv, List<object> Additions)
        {
            data = (trv.ActionData as xcPermissionsInheritanceData);
            if (listNode != null && listNode.AllChildren)
            {
                if (data.blnRestore)
                {
                    if (!item.HasUniqueRoleAssignments)
                        return;
                }
                else if (item.HasUniqueRoleAssignments)
                    return;
            }

            if (ManagePermissionsIneritance(item, trv))
                if (listNode != null && listNode.AllChildren)
                    itemCounter++;

            try
            {
                item.Update();
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, Common.GetExceptionString(e), Traverse.TraverseTimingSwitch, 1242);
            }
        }

        public bool ManagePermissionsIneritance(IxcSecurableObject srcHost, Traverse trv)
        {
            return ManagePermissionsIneritance(srcHost, trv, data.blnRestore, data.blnCopy, data.blnBreak, this);
        }

        /// <summary>
        /// Same decisions as the raw-object worker, except that a web is saved before its
        /// inheritance is broken, on both the restore and the break path. A web is recognised by
        /// the concrete CPWeb type, while the " including lists and items" suffix uses the IxcCPWeb
        /// interface.
        /// </summary>
        public static bool ManagePermissionsIneritance(IxcSecurableObject securableObject, Traverse trv, bool blnRestore, bool blnCopy, bool blnBreak, PermissionsInheritanceOperation op)
        {
            IxcSecurableObject host = securableObject;
            // Kept so that a list item can be saved once the inheritance change has succeeded.
            IxcCPListItem item = securableObject as IxcCPListItem;
            CPWeb webObject = securableObject as CPWeb;

            try
            {
                if (blnRestore)
                {
                    if (webObject != null)
                    {
                        if (!host.HasUniqueRoleAssignments)
                        {
                            webObject.Update();
                            host.BreakRoleInheritance(true);
                            if (webObject != null)
                                webObject.AllowUnsafeUpdates = true;
                            if (op != null)
                                op.WriteTaskDetail(strBrkWeb, host, CPAuditEventType.SecRoleBindBreakInherit);
                        }
                    }
                    else if (!host.HasUniqueRoleAssignments)
                    {
                        if (op != null)
                            op.WriteTaskDetail(strNCRestore, host);
                        return false;
                    }
                    host.ResetRoleInheritance();

                    if (op != null)
                        op.WriteTaskDetail((strRestore) + (host is IxcCPWeb ? " including lists and items" : string.Empty), host, CPAuditEventType.SecRoleBindInherit);
                }
                else if (blnBreak)
                {
                    if (host.HasUniqueRoleAssignments)
                    {
                        if (op != null)
                            op.WriteTaskDetail(strNCBreak, host);
                        return false;
                    }

                    if (webObject != null)
                    {
                        webObject.Update();
                    }

                    if (blnCopy)
                        host.BreakRoleInheritance(true);
                    else
                        host.BreakRoleInheritance(false);

                    if (op != null)
                        op.WriteTaskDetail(blnCopy ? strBrkCopy : strBrkLeave, host, CPAuditEventType.SecRoleBindBreakInherit);
                }
            }
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(TraceLevel.Error, Common.GetExceptionString(ex), Traverse.TraverseTimingSwitch, 1243);
                if (op != null)
                    TaskWriter.WriteTaskDetail(trv.taskID, null, host, Common.GetExceptionString(ex), true, trv);
                return false;
            }

            if (item != null)
                try
                {
                    item.Update();
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, Common.GetExceptionString(ex), Traverse.TraverseTimingSwitch);

                }
            return true;
        }

        /// <summary>
        /// Wrapper version of the root web walk: the VersionCompatible restore needs a concrete
        /// CPList, and any other list walks its root folder items through the wrapper.
        /// </summary>
        private void ProcessRootSiteContent(IxcCPWeb web)
        {
            writeTasklog = false;
            foreach (IxcCPList list in web.Lists)
                if (!list.Hidden)
                {
                    if (list.HasUniqueRoleAssignments)
                    {
                        ManagePermissionsIneritance(list, trv);
                        list.Update();
                    }
                    CPList cpObject = list as CPList;
                    if (VersionCompatible.VersionNumber >= SPVersion.SPV14 && !SPAccessC.isHosted && cpObject != null)
                    {
                        var spObject = cpObject.GetList();
                        VersionCompatible.RestoreInheritanceOfUniqueListItems(this, spObject);
                    }
                    else
                        list.GetFolderItems(list.RootFolder,
                                            (coll) => ListItemsCommon.ProcessListFolderItems(coll, null, trv, null, true, false, ProcessListItemAction));
                }

            // Logging is switched back on so that exactly one summary covers all the lists and
            // items of the root web.
            writeTasklog = true;
            WriteTaskDetail(strRestore + " for lists and list items", web, CPAuditEventType.SecRoleBindInherit);
        }
        #endregion
        #endregion
    }
}
