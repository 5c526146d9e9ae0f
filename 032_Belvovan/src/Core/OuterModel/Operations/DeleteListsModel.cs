/*
 * Backs the delete-lists operation. It holds the DeleteListsData and an error list, runs the
 * delete action synchronously through ActionManager, and checks the selection beforehand: whether
 * its Web Applications have the Recycle Bin enabled, and whether the user and the application pool
 * account may use the export location. It also saves and loads a per-user export location. Both
 * validators return an empty string on success and a message otherwise.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.CommonCore;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.Lib;
using Belvovan.SPAccessCore;


namespace Belvovan.Core.OuterModel.Operations
{
    public class DeleteListsModel
    {
        private DeleteListsData _data;

        public DeleteListsData Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new DeleteListsData();
                }
                return _data;
            }
            set { _data = value; }
        }

        private List<string> errors;

        public List<string> Errors
        {
            get
            {
                if (errors == null)
                {
                    errors = new List<string>();
                }
                return errors;
            }
        }

        /// <summary>
        /// Passes the backing field rather than the Data property, so nothing is created here. The
        /// action receives whatever Data last held, or null if Data was never read or set. The
        /// result is the action data left on the manager's traversal object once the call returns.
        /// </summary>
        public ActionDataHolder ExecuteActionSync(string taskID, string guid, string type, bool isFromScheduler)
        {
            ActionManager actionManager = new ActionManager();
            actionManager.DeleteListsAction(taskID, _data, guid, type, isFromScheduler); //synchronously execute.
            return actionManager.TraverseObj.ActionData;
        }

        /// <summary>
        /// Returns an empty string when every selected Web Application keeps its Recycle Bin. For
        /// example, if two applications "A" and "B" have it disabled, their names are joined as "A,
        /// B" into the message. Any exception gives a generic message instead of an error.
        /// </summary>
        public string ValidateRecycleBinStatus(List<PTTreeNode> selection)
        {
            string errorMessage=string.Empty;

            try
            {
                

                List<string> webApplicationsWithRecycleBinDisabled = CPCommonA.WebApplicationsWithRecycleBinDisabled(selection);
                if (webApplicationsWithRecycleBinDisabled != null && webApplicationsWithRecycleBinDisabled.Count > 0)
                {
                    string webApplicationsString = string.Join(", ", webApplicationsWithRecycleBinDisabled.ToArray());
                    errorMessage = string.Format("You have choosen to send to RecycleBin.  However, the following Web Applications have RecycleBin disabled: {0}, as a result can not proceed.", webApplicationsString);
                }
            }
            catch (Exception)
            {
                errorMessage = "Could not determine if Recycle Bin is enabled for all Web Applications.";
            }
            return errorMessage;
        }


        /// <summary>
        /// Reads the location saved by SetPersonalExportLocation under the current user and the
        /// "DELETELISTLOCATION" key, taking the Path attribute of the root element. If nothing is
        /// stored or the path is empty, it falls back to the TEMPLOCATION app setting.
        /// </summary>
        public string GetPersonalExportLocation()
        {
            string location = string.Empty;
            XmlDocument doc = CommonC.GetPersonalInfo(SPAccessC.GetUserName(), "DELETELISTLOCATION");
            if (doc != null)
            {
                location = doc.DocumentElement.Attributes["Path"].Value;
            }
            if (string.IsNullOrEmpty(location))
            {
                location = LibCommon.getAppSettings("TEMPLOCATION");
            }

            return location;
        }

        /// <summary>
        /// Stores a single-element document, &lt;Location Path="..."&gt;, under the same key that
        /// GetPersonalExportLocation reads.
        /// </summary>
        public void SetPersonalExportLocation(string loc)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement elem = doc.CreateElement("Location");
            elem.SetAttribute("Path", loc);
            doc.AppendChild(elem);
            CommonC.SetPersonalInfo(doc, SPAccessC.GetUserName(), "", null, "DELETELISTLOCATION");
        }

        public string ValidateUserSecurity(List<PTTreeNode> selection)
        {
            string errorMessage = string.Empty;
            
            try
            {
                // Checks the export location twice, first for the signed-in Windows identity and
                // then for the SharePoint application pool account. If either check throws, the
                // permission check is skipped and the exception message is returned.
                Belvovan.AdminBridge.Logic.Operations.CPCopyMove.ValidateSecurityCopyLocation(System.Security.Principal.WindowsIdentity.GetCurrent().Name, Data.ExportLocation, false);
                Belvovan.AdminBridge.Logic.Operations.CPCopyMove.ValidateSecurityCopyLocation(Microsoft.SharePoint.SPContext.Current.Site.WebApplication.ApplicationPool.Username, Data.ExportLocation, false);

                // Runs only after both location checks have passed without throwing.
                if (!Belvovan.AdminBridge.Logic.Operations.CPCopyMove.ValidatePermission(selection))
                {
                    errorMessage = xcAdminResources.NotaValidPath;
                }
            }
            catch (Exception e)
            {
                // The exception is logged in full, while only its message goes back to the caller.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, e.ToString(), CPCopyMove.SiteActionsSwitch,
                     180);
                errorMessage = e.Message;
            }
            return errorMessage;
        }

    }
   
}
