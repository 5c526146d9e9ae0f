/*
 * Finds a site collection root URL in the target's web application that the current user can open,
 * after scoping the people editor to that web application.
 */
using System;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Telerik.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web;
using Belvovan.SPObjects;
using Belvovan.CPCommon;
using galsaRio.Logic;
using Belvovan.Core.Logic.Details;

namespace Belvovan.Core.OuterModel.UserControls
{
	public class CPPeopleEditor
	{
		/// <summary>Goes through all site collections in the web app and returns one that is accessible for the user</summary>
		public static string RefineTargetUrl(string targetURL, IxcPeopleEditor pplEditor)
		{
			SPWebApplication webApp = SPWebApplication.Lookup(new Uri(targetURL.TrimEnd(new char[] { '/', '\\' })));
			pplEditor.SetScopeId(webApp.Id);
			// Every enumerated SPSite is disposed in finally, including the matched one. If none
			// is accessible, the caller's URL is returned unchanged, trailing slashes included.
			foreach (SPSite site in webApp.Sites)
			{
				try
				{
					string user = SPAccessA.GetUserName();
					if (Details1.isSiteAccessible(site.RootWeb, user, false, HttpContext.Current, true))
					{
						targetURL = site.RootWeb.Url.TrimEnd(new char[] { '/', '\\' });
						break;
					}
				}
				finally
				{
					site.Dispose();
				}
			}
			return targetURL;
		}
	}
}
