/*
 * Client for the navigation service. Each supported call posts its data contract, or null when it
 * has none, to a matching api/Navigation route and returns the Result of the posted message. The
 * two farm cache refresh calls set CallAsync before posting and do not read a result. Three user
 * profile and web application lookups are not offered by this client and throw
 * NotSupportedException. GetFarm fills in the local farm ID when no guid is given.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

using Belvovan.CommonCore.DataContracts.REST;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.DataContract;
using Belvovan.SPAccessCore;
using Belvovan.Services;

using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;

using galsaRio.Logic;

namespace Belvovan.AdminBridge.Logic.ServiceContract.REST
{
    public class NavigationClientREST : RESTClientBase, INavigationService
    {
        public NavigationClientREST() : base() { }

        public NavigationClientREST(string BaseUri)
            : base(BaseUri)
        {
        }

        public string BuildXmlTree(NavigationDataContract contract)
        {
            return PostMessage<string, NavigationDataContract>("api/Navigation/BuildXmlTree", contract).Result;
        }

        public string BuildXmlTree2(SearchDataContract contract)
        {
            return PostMessage<string, SearchDataContract>("api/Navigation/BuildXmlTree2", contract).Result;
        }

        public string PopulateNode(NavigationDataContract contract)
        {
            return PostMessage<string, NavigationDataContract>("api/Navigation/PopulateNode", contract).Result;
        }

        public bool CheckPermissionsToRun(NavigationDataContract contract)
        {
            // The service answers with a string, and only the exact lower-case text true counts;
            // True or any other reply gives false.
            if (PostMessage<string, NavigationDataContract>("api/Navigation/CheckPermissionsToRun", contract).Result == "true")
            {
                return true;
            }

            return false;
        }

        public PTTreeNode[] GetParentNodes(SelectionDataContract contract)
        {
            return PostMessage<PTTreeNode[], SelectionDataContract>("api/Navigation/GetParentNodes", contract).Result;
        }

        public PTTreeNode GetFarmNode()
        {
            // Calls without input post a null string body.
            return PostMessage<PTTreeNode, string>("api/Navigation/GetFarmNode", null).Result;
        }

        public PTTreeNode GetSelectionNode(SelectionDataContract contract, string type, string guid, string siteguid, string webguid)
        {
            PTTreeNode selectionNode = new PTTreeNode(new Guid(guid), type, "N/A", "N/A", new Dictionary<string, string>());

            if (!string.IsNullOrEmpty(siteguid))
            {
                selectionNode.SITEGUID = new Guid(siteguid);
            }
            if (!string.IsNullOrEmpty(webguid))
            {
                selectionNode.WEBGUID = new Guid(webguid);
            }

            selectionNode.url = selectionNode.image = selectionNode.name = selectionNode.WEBNAME = selectionNode.SITENAME = selectionNode.FARMNAME = "a";

            return PostMessage<PTTreeNode, SelectionDataContract>("api/Navigation/GetSelectionNode", contract).Result;
        }

        public FarmPropertiesDataContract GetFarmProperties(FarmPropertiesDataContract contract)
        {
            return PostMessage<FarmPropertiesDataContract, FarmPropertiesDataContract>("api/Navigation/GetFarmProperties", contract).Result;
        }

        public void UpdateFarmCache()
        {
            // CallAsync is set on this client before posting, and whatever PostMessage returns is
            // discarded.
            CallAsync = true;
            PostMessage<string, string>("api/Navigation/UpdateFarmCache", null);
        }

        public void UpdateFarmCacheConditionally()
        {
            CallAsync = true;
            PostMessage<string, string>("api/Navigation/UpdateFarmCacheConditionally", null);
        }

        public List<FarmDataContract> GetFarms()
        {
            return PostMessage<List<FarmDataContract>, string>("api/Navigation/GetFarms", null).Result;
        }

        public FarmDataContract GetFarm(string guid)
        {
            // A null guid becomes the local farm's ID from SPAccessC, so GetFarm(null) asks for
            // the current farm, while an empty string is sent as given.
            if (guid == null)
            {
                guid = SPAccessC.GetFarmId().ToString();
            }
            RESTStringWrapper param = new RESTStringWrapper { String1 = guid };
            return PostMessage<FarmDataContract, RESTStringWrapper>("api/Navigation/GetFarm", param).Result;
        }

        public string GetLocalVersion()
        {
            return PostMessage<string, string>("api/Navigation/GetLocalVersion", null).Result;
        }

        public Dictionary<string, UserProfileProperty> GetUserProfileProperties(List<Guid> wapguids, Dictionary<string, UserProfileProperty> properties)
        {
            throw new NotSupportedException();
        }

        public List<String> GetUserProfiles(List<String> users, List<Guid> wapguids, string userProfilePropertyName, string userProfilePropertyValue)
        {
            throw new NotSupportedException();
        }

        public Dictionary<Guid, List<Guid>> GetWapGuids(Dictionary<Guid, List<Guid>> distinctWaps, Guid guid)
        {
            throw new NotSupportedException();
        }

        public bool CheckChrucken(string User, string Chruken)
        {
            // User and Chruken are posted as a two-element list, User first.
            List<string> param = new List<string>() { User, Chruken };
            return PostMessage<bool, List<string>>("api/Navigation/CheckChrucken", param).Result;
        }

        public string GetCentralAdminURL()
        {
            return PostMessage<string, string>("api/Navigation/GetCentralAdminURL", null).Result;
        }
    }
}
