/*
 * Web API authorization filter that admits a request only when it carries the API header and
 * Details1.ValidateAction accepts the header's first value.
 */
using System;
using System.Linq;
using System.Web;
using Belvovan.SPAccessAdmin;
using Belvovan.Core.Logic.Details;
using System.Web.Http;
using System.Net.Http;
using System.Security.Cryptography;
using Belvovan.Core.Logic;

namespace xcAdmin.Logic
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class ApiAuthorizeAttribute : AuthorizeAttribute
    {
        protected override bool IsAuthorized(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            HttpRequestMessage request = actionContext.Request;
            
            // No Api key header - reject
            if (!request.Headers.Contains(RESTClientBase.APIHEADER))
                return false;

            // When the header is repeated, only its first value is checked. A false result makes
            // Web API answer 401.
            return Details1.ValidateAction(request.Headers.GetValues(RESTClientBase.APIHEADER).FirstOrDefault());

        }
    }
}
