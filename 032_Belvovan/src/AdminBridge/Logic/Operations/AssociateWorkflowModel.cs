/*
 * Builds the choices for copying a workflow association. It turns a tree node either into the URL
 * of a workflow-settings page or into a dictionary of associations keyed by association Id, found
 * on a site root web, a web, or a list and its content types. LoadWorkflows opens the SharePoint
 * objects the node names and hands them to one of the two GetWorkflowNames overloads. Those
 * overloads clear the dictionary and keep only associations that CanDuplicateWorkflowAssociation
 * accepts. That check matches the association's BaseId against a known GUID list or against
 * workflow config files stored in the web. Data and Errors create their backing objects on first
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPAccessAdmin;
using galsaRio.Logic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;
using Belvovan.CommonCore;
using System.Xml;
using System.IO;

namespace Belvovan.AdminBridge.Logic.Operations
{
    public class AssociateWorkflowModel
    {
        private galsaRio.Logic.AssociateWorkflowData _data;
        public galsaRio.Logic.AssociateWorkflowData Data
        {
            get
            {
                if (_data == null)
                    _data = new galsaRio.Logic.AssociateWorkflowData();
                return _data;
            }
            set { _data = value; }
        }
        private List<string> errors;
        public List<String> Errors
        {
            get
            {
                if (errors == null)
                    errors = new List<String>();
                return errors;
            }
        }
        /// <summary>
        /// Returns null when the node's farm is not the home farm. Otherwise the node's guid is
        /// taken as the list ID inside the web given by WEBGUID. The result is assigned inside the
        /// delegate and read after RunWithElevatedPrivileges returns.
        /// </summary>
        public string GetListWrkSetngURL(PTTreeNode nd)
        {
            string urlWorkflowSettings = null;

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                Guid farmGUID = nd.guid;
                // With Client OM implementation Home Farm doesn't exist.
                if (SPAccessA.IsHomeFarm(nd.FARMGUID))
                {
                    using (SPSite site = new SPSite(nd.SITEGUID))
                    {
                        using (SPWeb web = site.OpenWeb(nd.WEBGUID))
                        {
                            SPList list = web.Lists[nd.guid];
                            urlWorkflowSettings = web.Url.Trim();

                            string bitsPageName = "_layouts/wrksetng.aspx?List=" + list.ID.ToString();

                            // It is possible that "web.Url" returned value already contains "/" in the end or not.
                            urlWorkflowSettings = (urlWorkflowSettings.EndsWith("/")) ? urlWorkflowSettings + bitsPageName : urlWorkflowSettings + "/" + bitsPageName;
                        }
                    }
                }
            });
            return urlWorkflowSettings;
        }
        /// <summary>
        /// The returned dictionary is empty when the farm is not the home farm or the node type is
        /// not SITE, WEB, LIST or LIB.
        /// </summary>
        public Dictionary<Guid, WorkflowAssociationIdentity> LoadWorkflows(PTTreeNode nd)
        {
            Dictionary<Guid, WorkflowAssociationIdentity> dropdownDict = new Dictionary<Guid, WorkflowAssociationIdentity>();

            string wfConfigFilePath = string.Empty;

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // With Client OM implementation Home Farm doesn't exist.
                if (SPAccessA.IsHomeFarm(nd.FARMGUID))
                {
                    // Node type decides the scope. A SITE node reads the root web of the site, and
                    // a WEB node opens the web whose ID is the node's own guid. A LIST or LIB node
                    // opens WEBGUID and looks up the list by the node's guid.
                    if (nd.type == "SITE")
                    {
                        Guid siteGuid = nd.SITEGUID;
                        using (SPSite site = new SPSite(nd.SITEGUID))
                        {
                            GetWorkflowNames(site.RootWeb, dropdownDict);

                        }
                    }
                    else if (nd.type == "WEB")
                    {
                        Guid webGUID = nd.guid;
                        using (SPSite spSite = new SPSite(nd.SITEGUID))
                        {
                            using (SPWeb web = spSite.OpenWeb(nd.guid))
                            {
                                    GetWorkflowNames(web, dropdownDict);
                            }
                        }
                    }
                    else if (nd.type == "LIST" || nd.type == "LIB")
                    {
                        Guid listGUID = nd.guid;
                        using (SPSite site = new SPSite(nd.SITEGUID))
                        {
                            using (SPWeb web = site.OpenWeb(nd.WEBGUID))
                            {
                                SPList list = web.Lists[nd.guid];
                                    GetWorkflowNames(list, dropdownDict, web);
                            }
                        }
                    }
                }
            });
            return dropdownDict;
        }
        /// <summary>
        /// Clears the dictionary first, so a call replaces earlier results rather than adding to
        /// them. Associations come from VersionCompatible.GetSiteWorkflowAssociations before
        /// elevation, and a null collection leaves the dictionary empty.
        /// </summary>
        public void GetWorkflowNames(SPWeb web, Dictionary<Guid, WorkflowAssociationIdentity> dropdownDict)
        {
            string wfConfigFilePath = string.Empty;
            dropdownDict.Clear();
            SPWorkflowAssociationCollection wfas = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.GetSiteWorkflowAssociations(web);

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                if (wfas != null)
                {
                    foreach (SPWorkflowAssociation wf in wfas)
                    {
                        // The ContainsKey check keeps the first association per Id and stops Add
                        // from throwing on a repeated key.
                        if (!(dropdownDict.ContainsKey(wf.Id))  && CanDuplicateWorkflowAssociation(wf, web))
                        {
                            dropdownDict.Add(wf.Id, new WorkflowAssociationIdentity(wf.Name, wf.BaseId));
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Clears the dictionary, then adds list associations before content type associations.
        /// Because the first entry for an Id wins, a list-level association keeps its plain name.
        /// </summary>
        public void GetWorkflowNames(SPList list, Dictionary<Guid, WorkflowAssociationIdentity> dropdownDict, SPWeb web)
        {
            string wfConfigFilePath = string.Empty;
            dropdownDict.Clear();

            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Add all List-scoped workflows
                foreach (SPWorkflowAssociation wf in list.WorkflowAssociations)
                    if (!(dropdownDict.ContainsKey(wf.Id)) &&CanDuplicateWorkflowAssociation(wf, web))
                        dropdownDict.Add(wf.Id, new WorkflowAssociationIdentity(wf.Name, wf.BaseId));

                // Add all List-scoped content type workflows
                foreach (SPContentType ct in list.ContentTypes)
                    foreach (SPWorkflowAssociation wf in ct.WorkflowAssociations)
                        if (!(dropdownDict.ContainsKey(wf.Id))  && CanDuplicateWorkflowAssociation(wf, web))
                            dropdownDict.Add(wf.Id, new WorkflowAssociationIdentity(wf.Name + " (" + ct.Name + ")", wf.BaseId));
            });
        }
        /// <summary>
        /// Decides whether an association is offered for copying. Any exception yields false, for
        /// example a config file with no WorkflowConfig/Template node or no BaseID attribute.
        /// </summary>
        public bool CanDuplicateWorkflowAssociation(SPWorkflowAssociation workflowAssociation,SPWeb web)
        {
            bool rc=false;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // The BaseId is upper-cased in Guid.ToString()'s default form, without braces,
                    // so entries in OOTB_Workflow_Guids match only in that form.
                    if (WorkflowAssociationMigrationData.OOTB_Workflow_Guids.Contains(workflowAssociation.BaseId.ToString().ToUpper()))
                    {
                        rc = true;
                    }
                    else
                    {
                        // Names containing PreviousVersionText are rejected before any file is
                        // read.
                        if (!workflowAssociation.Name.Contains(xcAdminResources.PreviousVersionText))
                        {
                            // First looks for the config file at Workflows/<template
                            // name>/<template name>.xoml.wfconfig.xml. The subfolders of Workflows
                            // are scanned only if that file is missing.
                            if (web.GetFile("Workflows/" + workflowAssociation.BaseTemplate.Name + "/" + workflowAssociation.BaseTemplate.Name + ".xoml.wfconfig.xml").Exists)
                            {
                                rc = true;
                            }
                            else
                            {
                                foreach (SPFolder folder in web.Folders["Workflows"].SubFolders)
                                {
                                    foreach (SPFile file in folder.Files)
                                    {
                                        if (file.Name.Contains(".xoml.wfconfig.xml"))
                                        {


                                            XmlDocument config = new XmlDocument();
                                            // With XmlResolver set to null, the loaded document
                                            // does not resolve external resources such as DTDs.
                                            config.XmlResolver = null;
                                            using (Stream str = file.OpenBinaryStream())
                                            {
                                                config.Load(str);
                                                XmlNode xmlTemplateNode = config.SelectSingleNode("WorkflowConfig/Template");
                                                XmlAttribute baseidAttribute = xmlTemplateNode.Attributes["BaseID"];
                                                // Here the BaseId is wrapped in braces and
                                                // upper-cased, and the comparison with the BaseID
                                                // attribute is an exact, case-sensitive string
                                                // match.
                                                string baseid = "{" + workflowAssociation.BaseId.ToString().ToUpper() + "}";

                                                if (baseidAttribute.Value == baseid)
                                                {
                                                    rc = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }



                                }
                            }
                        }
                    }
                });

            }
            catch(Exception)
            {
                rc = false;
            }
            return rc;
        }
    }
}
