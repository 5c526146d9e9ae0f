using System.Web.Mvc;
using System.Web.Routing;

namespace xcAdmin
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // These ignores keep Web Forms pages, handlers and asmx services out of MVC routing so
            // their own handlers serve them.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.IgnoreRoute("{resource}.aspx/{*pathInfo}");
            routes.IgnoreRoute("xcMain.aspx/{*pathInfo}");
            routes.IgnoreRoute("{resource}.asmx/{*pathInfo}");
            routes.IgnoreRoute("governance/scripts/{*pathInfo}");
            routes.IgnoreRoute("governance/{resource}.asmx/{*pathInfo}");
            routes.IgnoreRoute("EndUserProvisioningServices/{resource}.asmx/{*pathInfo}");            
            // The empty pattern ignores the site root, so the bare URL is not sent to an MVC
            // controller.
            routes.IgnoreRoute("");
        }
    }
}
