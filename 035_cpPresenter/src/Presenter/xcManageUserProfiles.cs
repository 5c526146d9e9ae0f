/*
 * Fills a profile-properties view with the user profile properties of the web applications behind
 * the view's current selection. The constructor hooks the view's load event to Load, which calls
 * GetListProps and assigns its dictionary to the view. GetListProps groups the selection with
 * GetDistinctWAPs, keeps only groups whose key IsHomeFarm accepts, and has CPUserMgr merge each
 * web application's properties into one shared dictionary. Alerts from those calls, and the
 * message of any exception caught in Load, are added to the base controller's AlertMsgs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Belvovan.CommonCore;
using cpPresenter.IView;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
using Belvovan.Core.OuterModel.Operations;

namespace cpPresenter.Presenter
{

    public class xcManageUserProfiles : xcBaseController
    {
        private IProfilePropertiesView view;
        private string uniqueID;
        private string session;

        public xcManageUserProfiles(IProfilePropertiesView aview, string aUniqueID)
            : base(aview)
        {
            this.view = aview;
            view.LoadProfileProperties += new EventHandler(Load);
            uniqueID = aUniqueID;
        }

        public void InitController(string aSessionId)
        {
            session = aSessionId;
        }

        private void Load(object sender, EventArgs e)
        {
            try
            {
                // Any failure leaves ProfileProperties unset and is reported as an alert.
                view.ProfileProperties = GetListProps();
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), new TraceSwitch("GeneralTrace", "GeneralTrace"));
                base.AlertMsgs.Add(ex.Message);
            }
        }

        /// <summary>
        /// Every GetUserProfileProperties call writes into the same dictionary, so properties from
        /// several web applications end up in one map; an empty selection returns an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, UserProfileProperty> GetListProps()
        {
            List<string> alertMessages = new List<string>();
            Dictionary<string, UserProfileProperty> userProfileProperties = new Dictionary<string, UserProfileProperty>();

            foreach (KeyValuePair<Guid, List<Guid>> keyValuePair in UserProfilesCommon.GetDistinctWAPs(view.Selection))
            {
                // Groups that IsHomeFarm rejects add no properties and no alerts.
                if (SPAccessA.IsHomeFarm(keyValuePair.Key.ToString()))
                {
                    foreach (Guid webAppGuid in keyValuePair.Value)
                    {
                        // Each web application gets its own alert list, whose entries are then
                        // appended to the running list.
                        List<string> alertMsgs = new List<string>();
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Before GetUserProfileProperties", new TraceSwitch("GeneralTrace", "GeneralTrace"));
                        CPUserMgr.GetUserProfileProperties(webAppGuid, userProfileProperties, alertMsgs);
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "After GetUserProfileProperties", new TraceSwitch("GeneralTrace", "GeneralTrace"));
                        if (alertMsgs.Count > 0)
                            alertMessages.AddRange(alertMsgs);
                    }
                }
            }
            // Alerts are handed to the base controller only after the loops finish, so an
            // exception thrown partway drops the alerts gathered so far.
            if (alertMessages.Count > 0)
                base.AlertMsgs.AddRange(alertMessages);
            return userProfileProperties;
        }
    }
}
