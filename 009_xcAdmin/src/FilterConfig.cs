using System;
using System.Web.Mvc;

namespace xcAdmin
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class FilterConfig : Attribute
    {
        /// <summary>
        /// Adds HandleErrorAttribute to every MVC action, so unhandled controller exceptions render
        /// the error view when custom errors are enabled.
        /// </summary>
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
