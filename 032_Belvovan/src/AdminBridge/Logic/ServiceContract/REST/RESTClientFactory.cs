/*
 * Maps a requested service interface to its REST client, built against a base address cut from the
 * given service URL. GetBaseURL keeps everything up to and including the slash before services/
 * or, failing that, before actionsservice.svc, matching case-insensitively. A URL with neither
 * throws ControlPointException.
 */
using System;

using Belvovan.Core.Logic;

using Microsoft.SharePoint.Client;

using xcAdmin.Services;

namespace Belvovan.AdminBridge.Logic.ServiceContract.REST
{
     public class RESTClientFactory : Belvovan.SPAccessCore.IRESTClientFactory
     {
        public T CreateInstance<T>(string URL) where T : class
        {
            string BaseURI = GetBaseURL(URL);

            // Interface types other than the four handled here yield null rather than an
            // exception.
            if (typeof(T) == typeof(Belvovan.Services.INavigationService))
            {
                return new NavigationClientREST(BaseURI) as T;
            }
            else if (typeof(T) == typeof(IScheduling))
            {
                return new SchedulingClientREST(BaseURI) as T;
            }
            else if (typeof(T) == typeof(IFileXferService))
            {
                return new FileXferClientREST(BaseURI) as T;
            }
            else if (typeof(T) == typeof(Belvovan.Services.IClaimsUtilityService))
            {
                return new ClaimsUtilityClientREST(BaseURI) as T;
            }
            else
            {
                return default(T);
            }            
        }

        private string GetBaseURL(string URL)
        {
            string lowerCaseURl = URL.ToLower();
            // /services/ is searched first, so it wins when both markers appear; the cut is taken
            // from the original string, so its casing is kept.
            int index = lowerCaseURl.IndexOf("/services/");
            if (index == -1)
            {
                index = lowerCaseURl.IndexOf("/actionsservice.svc");
            }
            if (index >= 0)
            {
                return URL.Substring(0, index + 1);
            }
            throw new Belvovan.CommonCore.ControlPointException("The URL " + URL + " for the service call is not well formed");
        }
    }
}
