/*
 * Backs an alert settings screen. Friendly names for event types and item types are cached in
 * static dictionaries shared by every instance. SetCollectionData turns the alert types chosen in
 * Data.EventTypes into audit flags on a collection object. SetAuditSetting passes that object to
 * ActionManager.ManageCollections. SetCollectionData returns null when nothing is chosen, and
 * SetAuditSetting does nothing for null. So the two can be chained without a check in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Microsoft.SharePoint;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using galsaRio.Reports;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.CommonProcessing;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.SPAccessAdmin;
using Belvovan.OuterModel.Operations;
using CoreLogic = Belvovan.Core.Logic;
using CPCommonBLL = Belvovan.Core.OuterModel.CommonProcessing.CPCommonA;
using cpSData = galsaRio.Logic.CollectionData;

namespace Belvovan.Core.OuterModel.Operations
{
    public class CPAlertsMgrModel
    {
        private xcCPAlertsMgrData _data;

        public xcCPAlertsMgrData Data
        {
            get
            {
                // A fresh Data gets empty EventTypes and ItemTypes lists, so SetCollectionData can
                // read EventTypes.Count on a new model.
                if (_data == null)
                {
                    _data = new xcCPAlertsMgrData();
                    _data.EventTypes = new List<xcAlertType>();
                    _data.ItemTypes = new List<string>();
                }
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        /// <summary>
        /// Static fields are filled once per process. Entries removed by GetEventTypes stay removed
        /// for later instances too.
        /// </summary>
        private static Dictionary<xcAlertType, string> _localEventTypes;
        private static Dictionary<string, string> _localItemTypes;
        private List<string> _errors;

        public List<string> Errors
        {
            get
            {
                if (_errors == null)
                {
                    _errors = new List<string>();
                }
                return _errors;
            }
        }

        public CPAlertsMgrModel()
        {
            // Only the event-type names are loaded here. Item types wait for the first
            // GetItemTypes call because they depend on a culture.
            if (_localEventTypes == null)
            {
                _localEventTypes = Common.GetFriendlyNamesForAlertTypes(false);
            }

        }

        // Filter out types that we should not show based on the build
        private static AuditAlertRestrictions restrictions;

        /// <summary>
        /// Loads the restrictions once; the load is tried again on later calls while they are still
        /// null. Each disallowed restriction name is mapped to an alert type and removed from the
        /// shared dictionary. Removing a key that is already gone does nothing, so repeated calls
        /// are harmless. A restriction name that is missing from AlertTypesToAuditEventTypesMap
        /// makes the indexer throw KeyNotFoundException.
        /// </summary>
        public Dictionary<xcAlertType, string> GetEventTypes()
        {

            if (restrictions == null)
            {
                Common.GetAuditAlertRestrictions(out restrictions);
            }

            if (restrictions != null)
            {
                restrictions.Restrictions.ForEach(i =>
                {
                    if (!i.Allowed)
                    {
                        xcAlertType type = CoreCommon.AlertTypesToAuditEventTypesMap[i.Name];
                        _localEventTypes.Remove(type);
                    }
                });
            }

            return _localEventTypes;
        }

        public Dictionary<string, string> GetItemTypes(string culture)
        {
            // The dictionary is built for the culture of the first call only. Later calls with
            // another culture get the same cached dictionary.
            if (_localItemTypes == null)
            {
                _localItemTypes = ReportsCommon.GetEventTypeDictionary<SPAuditItemType>(culture);
            }

            return _localItemTypes;
        }

        public void UpdateEventType(string eventType, bool remove)
        {
        }

        public void SetAuditSetting(string taskId, string user, cpSData data, string guid, string rootType)
        {
            ActionManager actionManager = new ActionManager();
            try
            {
                // Works only with data from SetCollectionData that has setAudit true. Null, or a
                // collection with no audit change, is skipped.
                if ((data != null) && (data.setAudit == true))
                {
                    actionManager.ManageCollections(taskId, SPAccessA.GetUserName(), data, guid, rootType);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public cpSData SetCollectionData()
        {
            cpSData data = new cpSData();
            // With no chosen types the method returns null before any flag is set.
            if (Data.EventTypes.Count > 0)
            {
                data.setAudit = true;
                data.addAudit = true;
            }
            else
            {
                return null;
            }

            CPAudit.SetAuditFlags(data, "None", false);

            List<xcAlertType> copyOfEvents = new List<xcAlertType>();
            // Filling a separate list keeps Data.EventTypes unchanged by the removals below.
            // AdminDelete never reaches the flag logic.
            Data.EventTypes.ForEach(delegate(xcAlertType e) { if (e != xcAlertType.AdminDelete) { copyOfEvents.Add(e); } });
            if (copyOfEvents.Contains(xcAlertType.ChildDelete))
            {
                copyOfEvents.Remove(xcAlertType.ChildDelete);
                // ChildDelete sets the ChildDelete flag on versions before SPV14 and the Delete
                // flag from SPV14 on.
                if (VersionCompatible.VersionNumber < SPVersion.SPV14)
                {
                    CPAudit.SetAuditFlags(data, "ChildDelete", false);
                }
                else
                {
                    CPAudit.SetAuditFlags(data, "Delete", false);
                }
            }

            // The count is taken after AdminDelete and ChildDelete are dropped. For example, 30
            // chosen types that include ChildDelete leave 29 and take this branch.
            if (copyOfEvents.Count == 29)
            {
                //a setting with all the events includes unchecking the "delete" event
                CPAudit.SetAuditFlags(data, "All", true);
                return data;
            }

            List<xcAlertType> SecurityEvents = new List<xcAlertType>() 
            {xcAlertType.PermissionSP2010, xcAlertType.PermissionWSS3, 
                xcAlertType.RoleAssignment, xcAlertType.RoleDefinition,
                xcAlertType.WorkflowInstance, xcAlertType.WorkflowTask,xcAlertType.WorkflowTemplate,
                xcAlertType.Ownership,xcAlertType.CheckoutDiscard,
                xcAlertType.CheckoutOverride,xcAlertType.CheckoutOverrideDiscard
            };

            // Any one of the eleven security types sets the single SecurityChange flag. All eleven
            // are then removed, so none of them goes through the per-type mapping below.
            if (copyOfEvents.Any(e => SecurityEvents.Contains(e)))
            {
                CPAudit.SetAuditFlags(data, "SecurityChange", true);
                SecurityEvents.ForEach(delegate(xcAlertType i) { copyOfEvents.Remove(i); });
            }

            List<xcAlertType> RemoveTypes = new List<xcAlertType>() 
            {xcAlertType.Close, xcAlertType.Custom,xcAlertType.AdminDelete,xcAlertType.Update,xcAlertType.PropertyChange};

            // These types set no flag of their own. List.Remove drops only the first occurrence,
            // so a type listed twice in EventTypes keeps one copy.
            RemoveTypes.ForEach(delegate(xcAlertType i) { copyOfEvents.Remove(i); });

            // MoveCopy is replaced by Move, and Move is added only if it is not already present.
            if (copyOfEvents.Contains(xcAlertType.MoveCopy))
            {
                copyOfEvents.Remove(xcAlertType.MoveCopy);
                if (!copyOfEvents.Contains(xcAlertType.Move))
                {
                    copyOfEvents.Add(xcAlertType.Move);
                }
            }
            // Only the first audit event type mapped to each alert type becomes a flag. A null or
            // empty mapping sets nothing for that type.
            copyOfEvents.ForEach(delegate(xcAlertType evt)
            {
                List<SPAuditEventType> AuditEventTypes = Common.GetAuditEventTypesFromAlertType(evt);
                if (AuditEventTypes != null && AuditEventTypes.Count >= 1)
                {
                    CPAudit.SetAuditFlags(data, AuditEventTypes[0].ToString(), true);
                }
            });
            return data;
        }

    }
}
