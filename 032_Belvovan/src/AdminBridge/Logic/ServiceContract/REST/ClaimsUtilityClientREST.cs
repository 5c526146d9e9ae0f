/*
 * Client for the claims utility service: each method posts to a fixed api/ClaimsUtility route
 * through RESTClientBase and returns the Result of what PostMessage gives back. Single URLs travel
 * in RESTStringWrapper.String1, a URL array is copied into a list, and a tree node is posted as
 * is.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

using Belvovan.CommonCore.DataContracts.REST;
using Belvovan.Core.Logic;
using Belvovan.Services;

using Microsoft.SharePoint.Client;

using galsaRio.Logic;

namespace Belvovan.AdminBridge.Logic.ServiceContract.REST
{
    public class ClaimsUtilityClientREST : RESTClientBase, IClaimsUtilityService
    {
        /// <summary>
        /// The parameterless constructor leaves the address to RESTClientBase, while the factory
        /// uses the BaseUri overload.
        /// </summary>
        public ClaimsUtilityClientREST() : base() { }

        public ClaimsUtilityClientREST(string BaseUri)
            : base(BaseUri)
        {
        }

        public bool IsWebApplicationClaimsEnabled(string url)
        {
            RESTStringWrapper param = new RESTStringWrapper { String1 = url };
            return PostMessage<bool, RESTStringWrapper>("api/ClaimsUtility/IsWebApplicationClaimsEnabled", param).Result;
        }

        public bool IsWebApplicationClaimsEnabledEx(string[] url)
        {
            List<string> param = new List<string>();
            // A null array throws in AddRange before any request is sent.
            param.AddRange(url);
            return PostMessage<bool, List<string>>("api/ClaimsUtility/IsWebApplicationClaimsEnabledEx", param).Result;
        }

        public string GetNormalizedNameFromClaim(PTTreeNode userNode)
        {
            return PostMessage<string, PTTreeNode>("api/ClaimsUtility/GetNormalizedNameFromClaim", userNode).Result;
        }

        public bool IsRecycleBinEnabled(string url)
        {
            RESTStringWrapper param = new RESTStringWrapper { String1 = url };
            return PostMessage<bool, RESTStringWrapper>("api/ClaimsUtility/IsRecycleBinEnabled", param).Result;
        }      
    }
}
