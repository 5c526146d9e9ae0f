/*
 * Keeps the delete-site task's state in the page's Properties and its view and model in fields.
 * The task name and the chosen selection both live in Properties. On a first load the view's
 * controls are set up, and postbacks leave them alone.
 */
using System.Collections.Generic;
using Belvovan.Core.OuterModel.Operations;
using cpPresenter.IView;
using Belvovan.CommonCore;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using galsaRio.Logic;

namespace cpPresenter.Presenter
{
    public class xcDeleteSiteController : xcBaseController
    {
        #region Fields
        /// <summary>
        /// The view
        /// </summary>
        private IDeleteSiteView view;
        /// <summary>
        /// The model
        /// </summary>
        private DeleteSiteModel model;
        #endregion
        #region Properties
        public string TaskName
        {
            get
            {
                // The name is stored on first read, so every later read returns the stored value,
                // even if something else has replaced it.
                if (Properties["TaskName"] == null)
                    Properties["TaskName"] = "DeleteList";
                return (string)Properties["TaskName"];
            }
        }

        public xcDeleteSiteController(IDeleteSiteView iview, xcAdminActionsCtrlr MasterCtrlr)
            : base(iview, MasterCtrlr)
        {
            view = iview;
            model = new DeleteSiteModel();
        }

        public void InitView(bool isPostback)
        {
            if (!isPostback)
            {
                view.InitControls();
            }
        }

        /// <summary>
        /// Gets or sets the delete site selection.
        /// </summary>
        /// <value>
        /// The delete site selection.
        /// </value>
        public List<PTTreeNode> DeleteSiteSelection
        {
            get
            {
                // Returns null until a non-null list has been assigned.
                if (Properties["DeleteSiteSelection"] == null)
                    return null;
                else
                    return (List<PTTreeNode>)Properties["DeleteSiteSelection"];
            }
            set
            {
                // A null assignment is ignored, so this property can replace the stored selection
                // but never clear it.
                if (value != null)
                {
                    if (value != null)
                        Properties["DeleteSiteSelection"] = value;
                }
            }
        }
        #endregion //Properties
    }
}
