/*
 * Builds the action data object for an operation from preset options and the selected tree nodes.
 * Each concrete factory captures its settings in a constructor and applies them when FactoryMethod
 * is given the node list: one prepares site deletion with optional backup, the other prepares user
 * permission data, including replication to destination users and mapping a permission name to a
 * role.
 */
using System.Collections.Generic;
using galsaRio.Logic;
using PT = Belvovan.CommonCore.xcAdminResources;

namespace Belvovan.Core.Logic.Operations
{
    public abstract class ActionDataFactory
    {
        public abstract ActionDataHolder FactoryMethod(List<PTTreeNode> nodes);
    }

    public sealed class SiteDeleteFactory : ActionDataFactory
    {
        /// <summary>
        /// Stored by the constructor and copied unchanged onto each SiteDelete built by
        /// FactoryMethod.
        /// </summary>
        private bool _compress;
        private bool _doBackup;
        private string _exportPath;
        private SiteDelete.SecurityLevel _securityLevel;

        public SiteDeleteFactory(bool compress, bool doBackup, string exportPath, SiteDelete.SecurityLevel securityLevel)
        {
            _compress = compress;
            _doBackup = doBackup;
            _exportPath = exportPath;
            _securityLevel = securityLevel;
        }
        public override ActionDataHolder FactoryMethod(List<PTTreeNode> nodes)
        {
            var actionData = new SiteDelete();
            actionData.compress = _compress;
            actionData.DoBackup = _doBackup;
            actionData.path = _exportPath;

            foreach (var item in nodes)
            {
                // Every selected node is marked editable, and the same list instance becomes the
                // selection, so callers see the flag on their nodes too.
                item.allEditable = true;
            }
            actionData.BackupSecurityLvl = _securityLevel;

            actionData.selection = nodes;

            return actionData;
        }
    }

    public sealed class UserActionDataFactory : ActionDataFactory
    {
        private IList<string> _users;
        private IList<string> _destinationUsers;
        private string _permissionsType;

        public UserActionDataFactory(IList<string> users)
        {
            // Without destination users replication stays off; with no permission name the role is
            // left unset.
            _users = users;
            _permissionsType = string.Empty;
        }

        public UserActionDataFactory(IList<string> users, IList<string> destinationUsers)
        {
            _users = users;
            _destinationUsers = destinationUsers;
            _permissionsType = string.Empty;
        }

        public UserActionDataFactory(IList<string> users, string permissionsType)
        {
            _users = users;
            _permissionsType = permissionsType;

        }

        /// <summary>
        /// The single model user becomes the only source whose permissions are applied to the
        /// destination users.
        /// </summary>
        public UserActionDataFactory(IList<string> destinationUsers, string modelUser, string permissionsType )
        {
            _users = new List<string> { modelUser };
            _destinationUsers = destinationUsers;
            _permissionsType = permissionsType;
        }

        public sealed override ActionDataHolder FactoryMethod(List<PTTreeNode> nodes)
        {
            var actionData = new UsrMgrData();

            // Defaults: no replication, full scope, run now; replication is switched on only below
            // when destination users exist.
            actionData.blnReplicate = false;
            actionData.blnFullScope = true;
            actionData.blnRun = true;

            actionData.selection = nodes;
            
            // Copies the source list so later changes to the factory's list do not reach the built
            // data.
            actionData.usersfrom = new List<string>(_users);
            
            if (_destinationUsers != null)
            {
                List<CPUserEntity> entity = new List<CPUserEntity>();
                foreach (var destinationUser in _destinationUsers)
                {
                    // Only logins are known here, so each login also serves as its display name.
                    entity.Add(new CPUserEntity { Login = destinationUser, DisplayName = destinationUser });
                }
                
                actionData.blnReplicate = true;
                actionData.usersto = entity;
            }

            // Propagation to lists is enabled as soon as one node is a library or list.
            foreach (var item in nodes)
            {
                if (item.type == "LIB" || item.type == "LIST")
                {
                    actionData.blnPropagate2Lists = true; break;
                }
            }

            actionData.sPermission = _permissionsType;

            // The comparison ignores case, so a name differing from PT.Read only in case maps to
            // CPRoleType.Read; a name matching none of the five, including an empty one, leaves
            // role at its default.
            if (_permissionsType.ToUpper() == PT.FullControl.ToUpper())
            {
                actionData.role = CPRoleType.FullControl;
            }
            else if (_permissionsType.ToUpper() == PT.Design.ToUpper())
            {
                actionData.role = CPRoleType.Design;

            }
            else if (_permissionsType.ToUpper() == PT.Contribute.ToUpper())
            {
                actionData.role = CPRoleType.Contribute;
            }
            else if (_permissionsType.ToUpper() == PT.Read.ToUpper())
            {
                actionData.role = CPRoleType.Read;
            }
            else if (_permissionsType.ToUpper() == PT.Edit.ToUpper())
            {
                actionData.role = CPRoleType.Edit;
            }
            return actionData;
        }
    }
}
