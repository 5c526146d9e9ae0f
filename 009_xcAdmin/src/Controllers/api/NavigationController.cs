/*
 * Web API front for NavigationService, covering tree building, node population, farm lookups and
 * caching, version and URL queries, and credential checks. Most actions forward one contract to
 * the service through RunMethod, which provides elevation and 200/500 wrapping. The two cache
 * updates return nothing and skip that wrapper. ApiAuthorize guards the whole class, but SaveSize
 * and ChildPageParameters carry AllowAnonymous and log their failures instead of reporting them.
 */
using Belvovan.CommonCore.DataContracts.REST;
using Belvovan.Core.Logic.DataContract;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using cpPresenter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Belvovan.Services;
using xcAdmin.Logic;
using galsaRio.Logic;
using Belvovan.Core.Logic.Navigation;

namespace xcAdmin.Controllers.api
{
    [ApiAuthorize]
    public class NavigationController : BaseApiController
    {
        NavigationService navSvc;

        public NavigationController()
            : base()
        {
            navSvc = new NavigationService();
        }

        [HttpPostAttribute]
        public HttpResponseMessage BuildXmlTree2(SearchDataContract contract)
        {
            // BuildXmlTree2 takes a SearchDataContract, while BuildXmlTree below takes a
            // NavigationDataContract. Both return the tree as a string.
            return RunMethod<string>(delegate()
            {
                return navSvc.BuildXmlTree2(contract);
            }, "BuildXmlTree2");
        }

        [HttpPostAttribute]
        public HttpResponseMessage PopulateNode(NavigationDataContract contract)
        {
            return RunMethod<string>(delegate()
            {
                return navSvc.PopulateNode(contract);
            }, "PopulateNode");
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetParentNodes(SelectionDataContract contract)
        {
            return RunMethod<PTTreeNode[]>(delegate()
            {
                return navSvc.GetParentNodes(contract);
            }, "GetParentNode");
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetFarmNode()
        {
            return RunMethod<PTTreeNode>(delegate()
            {
                return navSvc.GetFarmNode();
            }, "GetFarmNode");
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetFarmProperties(FarmPropertiesDataContract contract)
        {
            return RunMethod<FarmPropertiesDataContract>(delegate()
            {
                return navSvc.GetFarmProperties(contract);
            }, "GetFarmProperties");
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetFarm(RESTStringWrapper wrapper)
        {
            // The guid is copied out before the delegate, so a null wrapper fails outside
            // RunMethod's catch.
            string guid = wrapper.String1;
            return RunMethod<FarmDataContract>(delegate()
            {
                return navSvc.GetFarm(guid);
            }, "GetFarm");
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetLocalVersion()
        {
            return RunMethod<String>(delegate()
            {
                return navSvc.GetLocalVersion();
            }, "GetLocalVersion");
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetCentralAdminURL()
        {
            return RunMethod<String>(delegate()
            {
                return navSvc.GetCentralAdminURL();
            }, "GetCentralAdminURL");
        }

        /// <summary>
        /// It has no verb attribute and no verb prefix in its name, so Web API treats it as a POST
        /// action by default.
        /// </summary>
        public void UpdateFarmCacheConditionally() { navSvc.UpdateFarmCacheConditionally(); }

        [HttpPostAttribute]
        public void UpdateFarmCache() { navSvc.UpdateFarmCache(); }

        [HttpPostAttribute]
        public HttpResponseMessage GetFarms()
        {
            return RunMethod<List<FarmDataContract>>(delegate()
            {
                return navSvc.GetFarms();
            }, "GetFarms");
        }

        [HttpPostAttribute]
        public HttpResponseMessage GetSelectionNode(SelectionDataContract contract)
        {
            // Without an input node, the service is asked for type FARM with guid a and null site
            // and web ids.
            var type = "FARM";
            var guid = "a";
            string siteguid = null;
            string webguid = null;
            if (contract.NodeIn != null)
            {
                type = contract.NodeIn.type;
                guid = contract.NodeIn.guid.ToString();
                // A site or web GUID that is Guid.Empty is passed as null rather than as text.
                if (contract.NodeIn.SITEGUID != Guid.Empty)
                    siteguid = contract.NodeIn.SITEGUID.ToString();
                if (contract.NodeIn.WEBGUID != Guid.Empty)
                    webguid = contract.NodeIn.WEBGUID.ToString();
                // NodeIn is cleared after its values are copied. The contract therefore reaches
                // the service without the node, and the node's identity travels only in the
                // separate arguments.
                contract.NodeIn = null;
            }

            return RunMethod<PTTreeNode>(delegate()
            {
                return navSvc.GetSelectionNode(contract, type, guid, siteguid, webguid);
            }, "GetSelectionNode");
        }

        [HttpPostAttribute]
        public HttpResponseMessage CheckChrucken(List<string> parameters)
        {
            // Expects at least two entries, with the user first. Fewer entries throw before
            // RunMethod and escape its catch.
            var User = parameters[0];
            var Chruken = parameters[1];
            return RunMethod<bool>(delegate()
            {
                return navSvc.CheckChrucken(User, Chruken);
            }, "CheckChrucken");
        }

        [HttpPostAttribute]
        public HttpResponseMessage BuildXmlTree(NavigationDataContract contract)
        {
            return RunMethod<String>(delegate()
            {
                return navSvc.BuildXmlTree(contract);
            }, "BuildXmlTree");
        }

        [HttpPostAttribute]
        [AllowAnonymous]
        public void SaveSize(RESTSaveSizeContract contract)
        {
            try
            {
                // A null contract or a blank user name is ignored silently: nothing is saved and
                // nothing is logged.
                if (contract != null && !String.IsNullOrEmpty(contract.UserName))
                    cpPresenter.Presenter.MainCtrlr.SaveSize2Person(contract.UserName, contract.height, contract.width);
            }
            catch(Exception e)
            {
                // Failures are traced at Warning level and swallowed, so the caller never sees an
                // error from this action.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, 
                    String.Format("Error Saving Size for User {0}: {1}", contract.UserName, e.ToString()), 
                    Navigation.NavigationTimingSwitch);
            }
        }

        [HttpPostAttribute]
        [AllowAnonymous]
        public string ChildPageParameters(RESTChildPageParametersContract contract)
        {
            // Returns an empty string when the lookup fails, so callers cannot tell a failure
            // apart from an empty parameter set.
            String parameters = "";
            try 
            {
                parameters = navSvc.GetChildPageParameters(contract.CacheID);
            } 
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, 
                    String.Format("Error Getting ChildParameters for cacheID {0}: {1}",
                    contract.CacheID, e.ToString()), Navigation.NavigationTimingSwitch);
            }
            return parameters;
       }

    }


}
