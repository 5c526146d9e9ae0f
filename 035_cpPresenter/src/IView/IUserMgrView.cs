/*
 * Declares the user-manager view contract a presenter reads from: group selections, profile
 * property values, site checks and web identifiers, on top of the shared base view interface.
 */
using System;
using System.Collections.Generic;

using galsaRio.Logic;


namespace cpPresenter.IView
{
    public interface IUserMgrView : Belvovan.CommonCore.xcIView
    {
        #region Properties
        bool isGroupPermOperation { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a boolean result for the UsrMgrData passed in.
        /// </summary>
        bool GetAndValidateSites(UsrMgrData data);
        string[] GetProfilePropertyValues();
        List<PTTreeNode> GetGroupSelection();
        List<PTTreeNode> GetMainGroupSelection();
        List<Guid> GetWebGuids(Dictionary<Guid, List<int>> groups);
        #endregion
    }
}
