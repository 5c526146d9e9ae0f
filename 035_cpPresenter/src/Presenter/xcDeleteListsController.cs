using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.OuterModel.Operations;
using cpPresenter.IView;
using galsaRio.Logic;
using Belvovan.CommonCore;
using System.Globalization;

namespace cpPresenter.Presenter
{
    /// <summary>
    /// Controller for the delete lists action.
    /// </summary>
    public class xcDeleteListsController : xcBaseController
    {
        #region Private Members
        /// <summary>
        /// The view
        /// </summary>
        private IDeleteListsView view;
        /// <summary>
        /// The model
        /// </summary>
        private DeleteListsModel model;
        #endregion
        #region Properties
        public string TaskName
        {
            get
            {
                // The task name is saved in Properties on first read.
                if (Properties["TaskName"] == null)
                    Properties["TaskName"] = "DeleteList";
                return (string)Properties["TaskName"];
            }
        }
        public List<PTTreeNode> DeleteListSelection
        {
            get
            {
                if (Properties["DeleteListSelection"] == null)
                    return null;
                else
                    return (List<PTTreeNode>)Properties["DeleteListSelection"];
            }
            set
            {
                // A null assignment is ignored, so once a selection is stored this property cannot
                // be cleared back to null.
                if (value != null)
                {
                    if (value != null)
                        Properties["DeleteListSelection"] = value;
                }
            }
        }
        #endregion //Properties
        /// <summary>
        /// Initializes a new instance of the <see cref="xcDeleteListsController"/> class.
        /// </summary>
        /// <param name="iview">The iview.</param>
        /// <param name="MasterCtrlr">The master ctrlr.</param>
        public xcDeleteListsController(IDeleteListsView iview, xcAdminActionsCtrlr MasterCtrlr)
            : base(iview, MasterCtrlr)
        {
            view = iview;
            model = new DeleteListsModel();
        }

        public void InitView(bool isPostback)
        {
            if (!isPostback)
            {
                view.InitControls();
            }
        }

        /// <summary>
        /// gets or sets personal export location.
        /// </summary>
        public string PersonalExportLocation
        {
            get
            {
                return model.GetPersonalExportLocation();
            }
            set
            {
                model.SetPersonalExportLocation(value);
            }
        }

        /// <summary>
        /// Sets Data Parameters on UI screen to model
        /// </summary>
        /// <param name="isExportLists"></param>
        /// <param name="isRecycleBin"></param>
        /// <param name="fileLocation"></param>
        /// <param name="compressFile"></param>
        /// <param name="includeVersion"></param>
        public void SetData(bool isExportLists, bool isRecycleBin, string fileLocation, bool compressFile, DeleteListsData.IncludeVersionType includeVersion)
        {
            // Only these five settings are copied; model.Data must already exist.
            model.Data.IsExportLists = isExportLists;
            model.Data.IsRecycleBin = isRecycleBin;
            model.Data.ExportLocation = fileLocation;
            model.Data.IsCompressFile = compressFile;
            model.Data.IncludeVersion = includeVersion;
        }
        /// <summary>
        /// Reset Data Parameter in Model
        /// </summary>
        public void ResetData()
        {
            model.Data = null;
        }

        /// <summary>
        /// Gets the action status.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static string GetActionStatus(ActionDataHolder data)
        {
            string sStatus = DateTime.Now + ": " + xcAdminResources.FullDisoveryDone;
            if (!string.IsNullOrEmpty(data.sWarnings))
                sStatus += "</br>" + xcAdminResources.CHECKWARN;
            return sStatus;
        }
        /// <summary>
        /// Deserializes the data.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public void DeserializeData(string xml)
        {
            this.model.Data = CoreCommon.DeserializeXMLToObject<DeleteListsData>(xml);
            view.SetControls(this.model.Data);
        }

        /// <summary>
        /// Serializes the data.
        /// </summary>
        /// <returns></returns>
        public string SerializeData()
        {
            return CoreCommon.SerializeObjectToXML(this.model.Data, typeof(DeleteListsData));
        }

        /// <summary>
        /// Valid model
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            List<string> errors = model.Data.Validate();
            if (errors != null && errors.Count > 0)
                model.Errors.AddRange(errors);

            string error = string.Empty;
            // The recycle-bin status is checked against the current selection only when
            // recycle-bin deletion is chosen.
            if (model.Data.IsRecycleBin)
            {
                error = model.ValidateRecycleBinStatus(MasterCtrlr.Selection);
                if (!string.IsNullOrEmpty(error))
                    model.Errors.Add(error);
            }

            error = string.Empty;
            // Export needs a separate security check of the user on the selection, run only when
            // export is on.
            if (model.Data.IsExportLists)
            {
                error = model.ValidateUserSecurity(MasterCtrlr.Selection);
                if (!string.IsNullOrEmpty(error))
                    model.Errors.Add(error);
            }

            // model.Errors keeps earlier entries, so a failure from a previous call still makes
            // the model invalid.
            return model.Errors.Count <= 0;
        }
        /// <summary>
        /// Enum instance of Include Version type to localize enum attribute names
        /// </summary>
        public Dictionary<string, int> IncludeVersionsList
        {
            get
            {
                // Keys are localized names. Two enum values with the same localized text would
                // make Add throw; a missing resource makes ToString throw.
                Dictionary<string, int> includeVersionList = new Dictionary<string, int>();
                foreach (DeleteListsData.IncludeVersionType value in Enum.GetValues(typeof(DeleteListsData.IncludeVersionType)))
                {
                    // Get the enum name and look up its localized name.
                    string englishName = value.ToString();
                    string localName = view.GetLocalResourceObject(englishName, CultureInfo.CurrentCulture).ToString();
                    // And put it in the list
                    int includeVersionValue = (int)value;
                    includeVersionList.Add(localName, includeVersionValue);
                }
                return includeVersionList;
            }
        }
        /// <summary>
        /// Gets the errors.
        /// </summary>
        /// <returns></returns>
        public List<string> GetErrors()
        {
            return model.Errors;
        }

        /// <summary>
        /// Calls model's execution
        /// </summary>
        public void PerformAction()
        {
            try
            {
                PTTreeNode ndCommon = Belvovan.AdminBridge.Logic.CommonProcessing.SelectionCommonA.getCommonScope(MasterCtrlr.Selection);
                model.Data.selection = MasterCtrlr.Selection;
                ActionDataHolder output = model.ExecuteActionSync(MasterCtrlr.TaskID, ndCommon.guid.ToString(), ndCommon.type, false);
                view.SetStatus(GetActionStatus(output) + " " + xcAdminResources.REPORTGEN);
            }
            catch (Exception ex)
            {
                view.SetStatus(CoreCommon.GetExceptionString(ex));
            }
        }

    }
}
