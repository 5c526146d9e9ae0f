/*
 * Gathers the settings for associating or removing a workflow, taking the first node selected in
 * the master controller as the source. The source workflow associations are loaded lazily on first
 * read of CPSourceWorkflowsAssocs, and that getter is also the only place that sets the source
 * node _nd. SetInvalidSource, SetData, GetWorkflowsURL and ShowFilters therefore depend on it
 * having been read first. SetData copies the form values and source details into model.Data,
 * IsValid adds its findings to model.Errors, and the data travels between requests as XML through
 * SerializeData and DeserializeData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.AdminBridge.Logic.Operations;
using cpPresenter.IView;
using galsaRio.Logic;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web;
using Belvovan.Core.Logic;
using Belvovan.SPAccessCore;
using System.Runtime.InteropServices;
using Belvovan.Core.OuterModel.CommonProcessing;

namespace cpPresenter.Presenter
{
    public class xcAssociateWorkflowController : xcBaseController
    {
        private IAssociateWorkflowView view;

        /// <summary>
        /// These fields belong to this controller instance, so each request keeps its own source
        /// and workflows; InitView clears the workflow caches on the first load of the page.
        /// </summary>
        private galsaRio.Logic.PTTreeNode _nd;

        private Dictionary<Guid, WorkflowAssociationIdentity> _cpSourceWFAssocs;
        /// <summary>
        /// Loads only while the dictionary is null; if the first selected node is null, nothing is
        /// loaded and the getter keeps returning null.
        /// </summary>
        public Dictionary<Guid, WorkflowAssociationIdentity> CPSourceWorkflowsAssocs
        {
            get
            {
                if (_cpSourceWFAssocs == null)
                {
                    _nd = this.MasterCtrlr.Selection[0];
                    if (_nd != null)
                        _cpSourceWFAssocs = model.LoadWorkflows(_nd);
                }
                return _cpSourceWFAssocs;
            }
        }
        private List<WorkflowAssociationIdentity> _cpWFAList;
        /// <summary>
        /// Built once from the dictionary's values in its enumeration order; later changes to the
        /// dictionary are not reflected until InitView clears both caches.
        /// </summary>
        public List<WorkflowAssociationIdentity> CPSourceWFAlst
        {
            get
            {
                if (_cpWFAList == null)
                {
                    Dictionary<Guid, WorkflowAssociationIdentity> wfAssocs = this.CPSourceWorkflowsAssocs;
                    // This checks the instance field that was just filled through the property, so a
                    // null load leaves the list null.
                    if (_cpSourceWFAssocs != null)
                    {
                        _cpWFAList = new List<WorkflowAssociationIdentity>();
                        foreach (var item in wfAssocs.Values)
                        {
                            _cpWFAList.Add(item);
                        }
                    }

                }
                return _cpWFAList;
            }
        }
        public void SetSourceWorkflowAssocs()
        {
            this.view.SetWorkflowsAssocs(this.CPSourceWorkflowsAssocs);
        }

        public void SetInvalidSource()
        {
            // Does nothing until the source node has been resolved by the workflows getter.
            if (_nd != null)
            {
                List<string> errors = new List<string>();
                errors.Add(xcAdminResources.GetWFAFromHomeFarmOnly);
                // Errors accumulate in the model, so this message also makes any later IsValid
                // call return false.
                model.Errors.AddRange(errors);
                this.view.SetInvalidSource();
            }
        }
        AssociateWorkflowModel model;
 
      
        /// <summary>
        /// Overwrites the match and remove flags every time, but the association id and base
        /// template id change only when WorkflowGuid matches a loaded key.
        /// </summary>
        public void SetData(string WorkflowName, string WorkflowGuid, string ListType, string ListName, string ContentType, bool bNameAndTemplate, bool bNameOnly, bool bTemplateOnly, bool bRemoveWorkflowOperation, bool bRemoveWorkflowAndTemplate)
        {
            // Set Workflow  Name in the Model

            model .Data.WorkflowAssociationName = WorkflowName;
            // Set Match name reusable worflow
            model.Data.bMatchNameTemplate = bNameAndTemplate;
            model.Data.bMatchNameOnly = bNameOnly;
            model.Data.bMatchTemplateOnly = bTemplateOnly;
            model.Data.bRemoveWorkflowAndTemplate = bRemoveWorkflowAndTemplate;
            model.Data.bRemoveOperation = bRemoveWorkflowOperation;

            // Set Base Template Id  and Asocciation ID
            foreach (Guid key in this.CPSourceWorkflowsAssocs.Keys)
            {
                // Compares the GUIDs as lower-case strings, so any letter case in WorkflowGuid
                // matches; if none matches, the previous id and template values stay in place.
                if (key.ToString().ToLower() == WorkflowGuid.ToLower())
                {
                    model.Data.WorkflowAssociationId = key.ToString();
                    model.Data.srcBaseTemplateId = _cpSourceWFAssocs[key].WorkflowBaseTemplateId;
                    break;
                }
            }
            // Set List Name and List Type
            model.Data.ListType = ListType;
            model.Data.ListNameContains = ListName;

            // Set Content Type
            model.Data.ContentType = ContentType;


            // Set Source type
            string srcName = _nd.name.Trim();
            // A trailing parenthesised part is cut off, e.g. "Docs (Team)" becomes "Docs"; a name
            // ending in " - root site" with no "(" leaves srcName unchanged, because pos is -1.
            if (srcName.Trim().EndsWith(")") || srcName.ToLower().Trim().EndsWith(" - root site"))
            {
                int pos = srcName.LastIndexOf("(");
                if (pos > 0)
                    model.Data.srcName = srcName.Substring(0, pos).Trim();
            }
            else
            {
                model.Data.srcName = _nd == null ? "" : _nd.name.Trim();
            }
            model.Data.srcUrl = _nd == null ? "" : _nd.url;
            model.Data.srcType = _nd == null ? "" : _nd.type.ToString();
            model.Data.srcFarmGuid = _nd == null ? Guid.Empty : _nd.FARMGUID;
            model.Data.srcFarmUrl = _nd == null ? "" : CPCommonA.GetFarmUrl(model.Data.srcFarmGuid.ToString());

            // For a web or site node, the node's own guid is the web guid and the list guid is
            // cleared; for a list or library, the node guid is the list guid and the web guid
            // comes from WEBGUID. Any other type leaves all three unchanged.
            if (_nd.type == "WEB" || _nd.type == "SITE")
            {
                model.Data.srcSiteGuid = _nd == null ? Guid.Empty : _nd.SITEGUID;
                model.Data.srcWebGuid = _nd == null ? Guid.Empty : _nd.guid;
                model.Data.srcListGuid = Guid.Empty;
            }
            else if (_nd.type == "LIST" || _nd.type == "LIB")
            {
                model.Data.srcSiteGuid = _nd == null ? Guid.Empty : _nd.SITEGUID;
                model.Data.srcWebGuid = _nd == null ? Guid.Empty : _nd.WEBGUID;
                model.Data.srcListGuid = _nd == null ? Guid.Empty : _nd.guid;
            }
            // The source workflow details are filled in only when the source belongs to the home
            // farm.
            if (SPAccessA.IsHomeFarm(_nd.FARMGUID))
            {
                Belvovan.Core.Logic.Operations.AssociationWorkflowsOperation.getSourceWFA(model.Data);
            }
            
        }

        public string GetSourceType()
        {
            // Returns "" after ResetData has cleared the data.
            if (this.model.Data!= null)
                return this.model.Data.srcType;
            return "";
        }

        public void setSourceLabel()
        {
            this.view.SetSourceLabel();
        }
        public string GetWorkflowsURL()
        {
            // Stays null when there is no source node or the node is not a web, list or library.
            string url = null;
            if (_nd != null)
            {
                if (_nd.type == "WEB")
                {
                    // For a node URL U this builds U + "/_layouts/WrkSetng.aspx?Source=" + U +
                    // "/_layouts/user.aspx".
                    url = (_nd.url + @"/_layouts/WrkSetng.aspx?Source=" + _nd.url + @"/_layouts/user.aspx");
                }
                else if (_nd.type == "LIST" || _nd.type == "LIB")
                {
                    url = this.model.GetListWrkSetngURL(_nd);
                }
            }
            return url;
        }

        public void ResetData()
        {
            this.model.Data = null;
        }

        public void DeserializeData(string xml)
        {
            this.model.Data = CoreCommon.DeserializeXMLToObject<AssociateWorkflowData>(xml);
            this.view.SetControls(this.model.Data);
        }
        public string SerializeData()
        {
            return CoreCommon.SerializeObjectToXML(this.model.Data, typeof(AssociateWorkflowData));
        }
        // Constructor
        public xcAssociateWorkflowController(IAssociateWorkflowView iview, xcAdminActionsCtrlr MasterCtrlr)
            : base(iview, MasterCtrlr)
        {
            this.view = iview;
            model = new AssociateWorkflowModel();
        }

        /// <summary>
        /// On postbacks the loaded workflows are kept, so later calls reuse the same data.
        /// </summary>
        public void InitView(bool isPostback)
        {
            if (!isPostback)
            {
                _cpSourceWFAssocs = null;
                _cpWFAList = null;
                this.view.InitControls();
                this.view.SetSourceLabel();
            }
        }

        /// <summary>
        /// Picks which target filters to show. The list filter appears only when adding to a source
        /// that is not a web. The site filter appears, for a source that is not a web, once any
        /// target is something other than a list or library; e.g. a LIST source with targets [LIST,
        /// WEB] gives listFilter true and siteFilter true.
        /// </summary>
        public void ShowFilters(List<galsaRio.Logic.PTTreeNode> destNodes, string Taskname)
        {
            bool siteFilter = false;
            bool listFilter = false;
            bool isRemove = false;

            if (Taskname == "RemoveWorkflow")
            {
                isRemove = true;
                listFilter = false;

                if (_nd != null && _nd.type == "WEB")
                {
                    siteFilter = false;

                }
                else
                {
                    // When removing from a source that is not a web, a single target that is
                    // neither list nor library is enough to show the site filter.
                    foreach (var nItem in destNodes)
                    {
                        if (nItem.type != "LIST" && nItem.type != "LIB")
                        {
                            siteFilter = true;
                            break;

                        }
                    }
                }
            }
            else
            {
                if (_nd != null && _nd.type == "WEB")
                {
                    siteFilter = false;
                    listFilter = false;
                }
                else
                {
                    listFilter = true;

                    foreach (var nItem in destNodes)
                    {
                        if (nItem.type != "LIST" && nItem.type != "LIB")
                        {
                            siteFilter = true;
                            break;

                        }
                    }
                }
            }

            this.view.ShowListFilters(listFilter, siteFilter, isRemove);
        }

        /// <summary>
        /// Starts from the data's own validation, adds the template-removal checks, and returns
        /// true only if model.Errors, including errors added by earlier calls, is empty.
        /// </summary>
        public bool IsValid(List<galsaRio.Logic.PTTreeNode> destNodes, String listname, string listtype)
        {
            List<string> errors = new List<string>();
            errors = this.model.Data.Validate();

            if (this.model.Data.bRemoveWorkflowAndTemplate)
            {

                // Removing the template requires at least one designer workflow association, and
                // each must be reusable; the first non-reusable one adds an error and stops the
                // checks.
                if (this.model.Data.SPD_WorkflowAssociations.Count <= 0)
                {
                    errors.Add("'Delete workflow template from site' can only be selected for a reusable workflow");
                }
                else
                {
                    foreach (WorkflowAssociationMigrationData childObj in this.model.Data.SPD_WorkflowAssociations)
                    {
                        if (!childObj.IsReusableDesignerWorkflow)
                        {
                            errors.Add("'Delete workflow template from site' can only be selected for a reusable workflow");
                            break;
                        }
                        else
                        { 
                            // A list or library target means the scope is below website level,
                            // which rules out removing the template.
                            foreach (var nItem in destNodes)
                            {
                                if (nItem.type == "LIB" || nItem.type == "LIST")
                                {
                                    errors.Add("'Delete workflow template from site' can only be selected if the target scope is website or greater and there are no target list filters selected.");
                                    break;
                                }
                            }
                        }
                    }
                }
                // Validate List Name and List Types
                if (!string.IsNullOrEmpty(listname) || !string.IsNullOrEmpty(listtype) && !listtype.ToLower().Contains("all"))
                {
                    errors.Add("'Delete workflow template from site' can only be selected if the target scope is website or greater and there are no target list filters selected.");
                }
            }

            if (errors != null && errors.Count > 0)
            {
                this.model.Errors.AddRange(errors);
            }

            return (this.model.Errors.Count <= 0);
        }

        public List<string> GetErrors()
        {
            return this.model.Errors;
        }

    }
}
