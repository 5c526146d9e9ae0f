/*
 * Duplicates a permission level from a source node. The custom levels are read from the first node
 * of the master selection when first needed, cached with that node in instance fields, and sent to
 * the view. The levels must be loaded, for example through SetPermissionLevels, before SetData or
 * GetLevelsURL. Otherwise the source node is still null, so the source fields stay empty strings
 * and the URL is empty. The model data can be serialized to XML, restored into the view from XML,
 * and validated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Core.OuterModel.Operations;
using cpPresenter.IView;
using galsaRio.Logic;
using Belvovan.AdminBridge.Logic.Operations;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CommonCore;

namespace cpPresenter.Presenter
{
    public class xcDuplicatePermLevelsController : xcBaseController
    {
        #region fields
        private IDuplicatePermLevelsView view;
        private CPDuplicatePermLevelsModel model;
        #endregion

        #region statics
        /// <summary>
        /// Instance fields: the loaded levels and the source node are kept per controller
        /// until InitView runs on a first load.
        /// </summary>
        private List<string> _cpCustomPermLevels = null;
        private PTTreeNode _nd = null;
        #endregion

        public xcDuplicatePermLevelsController(IDuplicatePermLevelsView iview, xcAdminActionsCtrlr MasterCtrlr)
            : base(iview, MasterCtrlr)
        {
            view = iview;
            model = new CPDuplicatePermLevelsModel();
        }

        public void InitView(bool isPostback)
        {
            if(!isPostback)
            {
                // Clearing the list makes the next CPCustomPermLevels read load again from the
                // current selection. _nd is not cleared, so it keeps the earlier node until that
                // reload.
                _cpCustomPermLevels = null;
                view.InitControls();
                view.SetSourceLabel();
            }
        }

        public List<string> CPCustomPermLevels
        {
            get
            {
                // A null source node leaves the list null, so the next read tries the load again.
                if (_cpCustomPermLevels == null)
                {
                    _nd = this.MasterCtrlr.Selection[0];
                    if (_nd != null)
                        _cpCustomPermLevels = model.LoadCustomLevels(_nd);
                }
                return _cpCustomPermLevels;
            }
        }

        public void SetPermissionLevels()
        {
            view.SetPermLevels(CPCustomPermLevels);
        }

        public string GetLevelsURL()
        {
            if (_nd != null)
            {
                // With a node url of "/sites/a" this gives
                // "/sites/a/_layouts/role.aspx?Source=/sites/a/_layouts/user.aspx".
                return _nd.url + "/_layouts/role.aspx?Source=" + _nd.url + "/_layouts/user.aspx";
            }
            // Empty when no source node has been loaded yet.
            return "";
        }

        /// <summary>
        /// Sets Data Parameters on UI screen to model
        /// </summary>
        /// <param name="data"></param>
        public void SetData(DuplicatePermLevelsData data)
        {
            model.Data.Override = data.Override;
            model.Data.PermissionLevelName = data.PermissionLevelName;
            model.Data.InheritBehavior = data.InheritBehavior;
            // Source fields come from the source node; before any levels are loaded they are all
            // empty strings.
            model.Data.sourceType =   (_nd == null)? "" : _nd.type.ToString();
            model.Data.SiteGuid =      (_nd == null)? "" : _nd.SITEGUID.ToString();
            model.Data.WebGuid =       (_nd == null)? "" : _nd.guid.ToString();
            model.Data.sourceName =    (_nd == null)? "" : _nd.name;
            model.Data.sourceUrl =     (_nd == null)? "" : _nd.url;
        }

        public void setSourceLabel()
        {
            view.SetSourceLabel();
        }

        /// <summary>
        /// Deserializes the data.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public void DeserializeData(string xml)
        {
            this.model.Data = CoreCommon.DeserializeXMLToObject<DuplicatePermLevelsData>(xml);
            // The deserialized data replaces model.Data and is then pushed to the view's controls.
            view.SetControls(this.model.Data);
        }

        /// <summary>
        /// Serializes the data.
        /// </summary>
        /// <returns></returns>
        public string SerializeData()
        {
            return CoreCommon.SerializeObjectToXML(this.model.Data, typeof(DuplicatePermLevelsData));
        }

        /// <summary>
        /// Valid model
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // This method adds to model.Errors and never clears it. Errors already in the list
            // count against the result.
            List<string> errors = model.Data.Validate();
            if (errors != null && errors.Count > 0)
                model.Errors.AddRange(errors);

            // True only when the error list is empty after the data's own errors have been added.
            return model.Errors.Count <= 0;
        }
    }
}
