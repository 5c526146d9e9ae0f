/*
 * Base class for the API controllers. The constructor fetches a token once per controller
 * instance, and RunMethod wraps a service call so it runs elevated and always yields an HTTP
 * response.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System;
using Belvovan.SPAccessAdmin;
using Belvovan.CommonCore.DataContracts.REST;
using Belvovan.CommonCore.DataContracts;
using Belvovan.Core.Logic.DataContract;

namespace xcAdmin.Controllers.api
{
    public class BaseApiController : ApiController
    {
        protected string token;
        public BaseApiController()
        {
            this.token = xcStandardLib.xcActionStd.rAction();
        }

        protected HttpResponseMessage RunMethod<T>(Func<T> func, string methodName)
        {
            HttpResponseMessage response = null;
            var request = Request;
            try
            {
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    T obj = func.Invoke();
                    response = request.CreateResponse<T>(HttpStatusCode.OK, obj);
                });
            }
            catch (Exception e)
            {
                // Any exception becomes a 500 response. Its body carries the method name and the
                // full exception text, so callers get the details instead of a bare fault.
                response = request.CreateResponse<String>(HttpStatusCode.InternalServerError,
                "Error running service method " + methodName + Environment.NewLine
                    + e.ToString());
            }
            return response;
        }
    }
}
