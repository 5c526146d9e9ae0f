/*
 * Forwards claims and recycle-bin queries to ClaimsUtilityService. Each POST action wraps one call
 * in RunMethod, so it runs elevated and returns either a 200 with the result or a 500 with the
 * error text. ApiAuthorize on the class means every action needs a valid API header first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore.DataContracts.REST;
using Belvovan.Services;
using xcAdmin.Logic;

namespace xcAdmin.Controllers.api
{
    [ApiAuthorize]
    public class ClaimsUtilityController : BaseApiController
    {
        /// <summary>
        /// There is one service instance per controller. Web API normally builds a new controller
        /// for each request, so the instance is not shared across requests.
        /// </summary>
        ClaimsUtilityService claimsSvc;

        public ClaimsUtilityController()
            : base()
        {
            claimsSvc = new ClaimsUtilityService();
        }

        [HttpPostAttribute]
        public HttpResponseMessage IsWebApplicationClaimsEnabled(RESTStringWrapper wrpr)
        {
            return RunMethod<bool>(delegate()
            {
                // The wrapper is read inside the delegate, so a missing body surfaces as a 500
                // from RunMethod rather than as an unhandled exception.
                return claimsSvc.IsWebApplicationClaimsEnabled(wrpr.String1);
            }, "IsWebApplicationClaimsEnabled");
        }

        [HttpPostAttribute]
        public HttpResponseMessage IsWebApplicationClaimsEnabledEx(List<String> url)
        {
            return RunMethod<bool>(delegate()
            {
                return claimsSvc.IsWebApplicationClaimsEnabledEx(url.ToArray());
            }, "IsWebApplicationClaimsEnabledEx");
        }


        [HttpPostAttribute]
        public HttpResponseMessage GetNormalizedNameFromClaim(galsaRio.Logic.PTTreeNode userNode)
        {
            return RunMethod<String>(delegate()
            {
                return claimsSvc.GetNormalizedNameFromClaim(userNode);
            }, "GetNormalizedNameFromClaim");
        }

        [HttpPostAttribute]
        public HttpResponseMessage IsRecycleBinEnabled(RESTStringWrapper wrpr)
        {
            return RunMethod<bool>(delegate()
            {
                return claimsSvc.IsRecycleBinEnabled(wrpr.String1);
            }, "IsRecycleBinEnabled");
        }

    }
}
