/*
 * Registers the UI area's routes. A Web API route is addressed by controller and action, and an
 * MVC route has defaults that send a bare /UI to the dashboard's Index.
 */
using System.Web.Http;
using System.Web.Mvc;

namespace xcAdmin.Areas.UI
{
    public class UIAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "UI";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            // This route is mapped before the MVC one. Otherwise UI/api/... paths would match
            // UI/{controller}/{action}/{id}, with api taken as the controller name.
            context.Routes.MapHttpRoute("UI_WebApiRoute", "UI/api/{controller}/{action}",
             defaults: new
             {
                 Tile = System.Web.Http.RouteParameter.Optional
             });
            context.MapRoute(
                "UI_default",
                "UI/{controller}/{action}/{id}",
                new { controller = "Dashboard", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
