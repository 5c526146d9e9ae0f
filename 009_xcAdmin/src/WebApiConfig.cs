using System.Web;
using System.Web.Http;

namespace xcAdmin
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Routes select the action by name in the URL; the optional id default has no matching
            // segment in this template.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}", 
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
