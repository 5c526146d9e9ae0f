/*
 * Gathers settings for an action that adds users according to site collection admins, owners
 * groups, a permission level and a CP security group. The settings are kept in a model's Data and
 * can be round-tripped through XML, which also refills the view's controls. Permission and group
 * lists are loaded once and cached; the groups are cached in a static field shared by every
 * instance and are reset on each first (non-postback) load. Validation first requires Full Control
 * on the current site and only then runs the model's own checks. The action runs synchronously
 * under the master controller's TaskID and the common scope of its selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.SPObjects;
using galsaRio.Logic;
using cpPresenter.IView;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.Core.OuterModel.Operations;

namespace cpPresenter.Presenter
{
    public class xcAutoAddUsersToCPController : xcBaseController
    {
        IAutoAddUsersToCPView view;

        AutoAddUsersToCPModel model;

        /// <summary>
        /// The groups field is static, so the loaded groups are shared by all users and sessions
        /// until they are reset. The loaded permissions are kept per controller instance.
        /// </summary>
        Dictionary<string, string> _permissions;
        static List<string> _cpSecurityGroups;

        /// <summary>
        /// Defaults to "AutoAddUsersToCP" on first read. It tests the indexer for null rather than
        /// ContainsKey.
        /// </summary>
        public string TaskName
        {
            get
            {
                if (Properties["TaskName"] == null)
                {
                    Properties["TaskName"] = "AutoAddUsersToCP";
                }
                return (string)Properties["TaskName"];
            }
        }

        /// <summary>
        /// MasterCtrlr supplies the TaskID and Selection that PerformAction and SetPermissions rely
        /// on.
        /// </summary>
        public xcAutoAddUsersToCPController(IAutoAddUsersToCPView iview, xcAdminActionsCtrlr MasterCtrlr)
            : base(iview, MasterCtrlr)
        {
            view = iview;
            model = new AutoAddUsersToCPModel();
        }

        public void InitView(bool isPostback)
        {
            if (isPostback == false)
            {
                // Clearing the static cache makes the getter reload the groups, and this affects
                // every session, not just the current one.
                _cpSecurityGroups = null;
                view.SetCPSecurityGroups(CPSecurityGroups);
                view.InitControls();
            }
        }

        public void SetData(bool IsSiteCollectionAdminsIncluded, bool IsOwnersGroupIncluded,
            bool IsPermissionLevelIncluded, string PermissionLevel, string PermissionValue, string CPSecurityGroup)
        {
            model.Data.IsSiteCollectionAdminsIncluded = IsSiteCollectionAdminsIncluded;
            model.Data.IsOwnersGroupIncluded = IsOwnersGroupIncluded;
            model.Data.IsPermissionLevelIncluded = IsPermissionLevelIncluded;
            // "SELECT" is compared literally here, while the two values below compare against the
            // localized Select text. Either placeholder becomes null, meaning no choice was made.
            model.Data.PermissionLevel = PermissionLevel == null || PermissionLevel == "SELECT" ? null : PermissionLevel;
            model.Data.PermissionValue = PermissionValue == null || PermissionValue == Belvovan.CommonCore.xcAdminResources.Select ? null : PermissionValue;
            model.Data.CPSecurityGroup = CPSecurityGroup == null || CPSecurityGroup == Belvovan.CommonCore.xcAdminResources.Select ? null : CPSecurityGroup;
            model.Data.IsUseParentPermissions = true;
        }

        public void ResetData()
        {
            model.Data = null;
        }

        public void PerformAction()
        {
            try
            {
                // The common scope of the master selection supplies the farm GUID and scope type
                // for the run.
                PTTreeNode CommonScope = SelectionCommonA.getCommonScope(MasterCtrlr.Selection);

                ActionDataHolder data = model.ExecuteActionSync(MasterCtrlr.TaskID, CommonScope.FARMGUID.ToString(), CommonScope.type, false);

                // The status is a timestamp plus the completion text, an optional warning line and
                // the REPORTGEN text.
                view.SetStatus(GetActionStatus(data) + " " + xcAdminResources.REPORTGEN);
            }
            catch (Exception ex)
            {
                view.SetStatus(CoreCommon.GetExceptionString(ex));
            }
        }

        public void ResetPermissions()
        {
            _permissions = null;
        }

        public void SetPermissions()
        {
            if (_permissions == null)
            {
                _permissions = model.LoadPermissions(view.SessionId, MasterCtrlr.Selection);
            }
            view.SetPermissions(_permissions);
        }

        public List<string> CPSecurityGroups
        {
            get
            {
                if (_cpSecurityGroups == null)
                {
                    _cpSecurityGroups = model.LoadCPSecurityGroups();
                }
                return _cpSecurityGroups;
            }
        }

        /// <summary>
        /// Example: with a non-empty sWarnings the result reads "&lt;now&gt;: &lt;done
        /// text&gt;&lt;/br&gt;&lt;warning text&gt;". With no warnings only the first part is
        /// returned.
        /// </summary>
        public static string GetActionStatus(ActionDataHolder data)
        {
            string WrkRes = DateTime.Now + ": " + xcAdminResources.FullDisoveryDone;

            if (!String.IsNullOrEmpty(data.sWarnings))
            {
                WrkRes += "</br>" + xcAdminResources.CHECKWARN;
            }

            return WrkRes;
        }

        public void DeserializeData(string xml)
        {
            // Replaces Data as a whole, so any values set earlier through SetData are discarded.
            model.Data = CoreCommon.DeserializeXMLToObject<AAUser2CPData>(xml);
            // update all fields of view from Data
            view.SetControls(model.Data);
        }

        public string SerializeData()
        {
            return CoreCommon.SerializeObjectToXML(model.Data, typeof(AAUser2CPData));
        }

        /// <summary>
        /// A missing permission returns false at once, before Data is checked. model.Errors is
        /// appended to and not cleared here, so the result reflects every error it holds.
        /// </summary>
        public bool IsValid()
        {
            List<string> errors = new List<string>();

            if (CanCurrentUserPeformAction() == false)
            {
                errors.Add(xcAdminResources.NoPermsForOperation);
            }

            if (errors != null && errors.Count > 0)
            {
                model.Errors.AddRange(errors);
                return false;
            }

            // Data must already be set through SetData or DeserializeData before validation.
            errors = model.Data.Validate();
            if (errors != null && errors.Count > 0)
            {
                model.Errors.AddRange(errors);
            }
            return model.Errors.Count <= 0;
        }

        public List<string> GetErrors()
        {
            return model.Errors;
        }

        /// <summary>
        /// The check is for "Full Control" on the current site's URL for the logged-in user name.
        /// </summary>
        public bool CanCurrentUserPeformAction()
        {
            string fullUserName = SPAccessA.GetUserName();
            IxcCPSite mainCrawledSite = SPAccessA.GetCurrentSite();
            return CPCommonA.DoesUserHavePermissionsOnCPSite(fullUserName, mainCrawledSite.Url, "Full Control");
        }
    }
}
