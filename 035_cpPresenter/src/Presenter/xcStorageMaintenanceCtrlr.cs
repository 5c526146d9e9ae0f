using System;
using System.Collections.Generic;
using cpPresenter.IView;
using Belvovan.CommonCore;
using galsaRio.Logic;
using Belvovan.AdminBridge.Logic.Operations;

namespace cpPresenter.Presenter
{
    /// <summary>
    /// Presenter for farm storage maintenance; it holds the task data in its model, saves it as
    /// XML, and runs the purge under the master controller's task ID.
    /// </summary>
    public class xcStorageMaintenanceCtrlr : xcBaseController
    {
        /// <summary>
        /// Constructor to initialize objects
        /// </summary>
        /// <param name="View">View Interface Object</param>
        /// <param name="MasterCtrlr">Admin Actions Controller</param>
        public xcStorageMaintenanceCtrlr(IStorageMaintenanceView View, xcAdminActionsCtrlr MasterCtrlr)
            : base(View, MasterCtrlr)
        {
            this.view = View;
            this.model = new StorageMaintenanceModel();
        }

        private IStorageMaintenanceView view;
        private StorageMaintenanceModel model;

        /// <summary>
        /// This method to initialize view
        /// </summary>
        /// <param name="isPostBack">Indicating PostBack or not</param>
        public void InitView(bool isPostBack)
        {
            // On a postback nothing is reloaded, so the farm list and control state stay as the
            // view keeps them.
            if (!isPostBack) {
                view.SetFarms(model.GetFarms());
                view.InitControls(isPostBack);
            }
        }

        /// <summary>
        /// This method to set storage data 
        /// </summary>
        /// <param name="data">StorageMaintenanceData Object</param>
        public void SetData(StorageMaintenanceData data)
        {
            this.model.Data = data;
        }

        /// <summary>
        /// This method to reset StorageMaintenanceData object
        /// </summary>
        public void ResetData()
        {
            this.model.Data = null;
        }

        /// <summary>
        /// This method to verify StorageMaintenanceData object
        /// </summary>
        /// <returns></returns>
        private bool IsDataSet()
        {
            return (this.model.Data != null);
        }

        /// <summary>
        /// This method to purge data using model
        /// </summary>
        public void PurgeData()
        {
            // The data must be set by SetData or DeserializeData first, otherwise this throws
            // instead of running with no data.
            if (IsDataSet())
            {
                this.model.ExecuteAction(MasterCtrlr.TaskID, this.model.Data);
                // The controls are reset only after the action returns; if it throws, the entered
                // values stay.
                this.view.ResetControls();
            }
            else
            {
                throw new InvalidOperationException("Data is not set in the model");
            }
        }


        /// <summary>
        /// This method deserialize XML to Object
        /// </summary>
        /// <param name="xml">XML as String</param>
        public void DeserializeData(string xml)
        {
            // The loaded data replaces any data already in the model and is pushed into the
            // controls at once.
            this.model.Data = CoreCommon.DeserializeXMLToObject<StorageMaintenanceData>(xml);
            this.view.SetControls(this.model.Data);
        }

        /// <summary>
        /// This method serialized object to Xml
        /// </summary>
        /// <returns>serialized StorageMaintenanceData object to string</returns>
        public string SerializeData()
        {
            // Serializing with no data throws, so a task is never saved empty.
            if (IsDataSet())
            {
                return CoreCommon.SerializeObjectToXML(this.model.Data, typeof(StorageMaintenanceData));
            }
            else
            {
                throw new InvalidOperationException("Data is not set in the model");
            }
        }

        /// <summary>
        /// This method to validate data of StorageMaintenanceData Object
        /// </summary>
        /// <param name="data">StorageMaintenanceData Object</param>
        /// <returns>List of Errors</returns>
        public List<string> DataErrors(StorageMaintenanceData data)
        {
            return data.Validate();
        }
    }
}
