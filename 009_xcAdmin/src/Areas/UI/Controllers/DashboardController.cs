/*
 * Serves the UI area's dashboard page, passing the route id to a Links model that the view
 * renders.
 */
using System;
using System.Web;
using System.Web.Mvc;
using xcAdmin.Areas.UI.Models;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using System.Web.UI.WebControls;

namespace xcAdmin.Areas.UI.Controllers
{
    public class DashboardController : Controller
    {

        public ActionResult Index(string id)
        {
            var Links = new Links(id);
            // The flag is true when isPureSP holds and SPVersion.Version is below SPV15, or when
            // the browser reports IE with a major version of 8 or lower.
            ViewData["IE8Enforced"] = ((galsaRio.Logic.CoreCommon.isPureSP && SPVersion.Version < SPVersion.SPV15) || (Request.Browser.Browser == "IE" && !(Request.Browser.MajorVersion > 8)));

            return View(Links);
        }

        protected override void OnException(ExceptionContext filterContext)
        {
            base.OnException(filterContext);
        }
    }
}
