/*
 * Thin wrappers that read the parent web ID and template ID from event properties, and pass
 * web-application lookups for the managed path and service URL to a shared common library, so
 * callers reach these values in one place.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace xcCPPolicy
{
	public class VersionCompatible
	{
		public static Guid GetParentWebId(SPWebEventProperties properties)
		{
			return properties.ParentWebId;
		}

		internal static int GetTemplateId(SPListEventProperties properties)
		{
			return properties.TemplateId;
		}

		public static string GetCPManagedPathFromWebApplication(SPWebApplication oWap)
		{
			return Belvovan.CPCommon.CPFeatureCommon.GetCPManagedPathFromWebApplication(oWap);
		}

		public static string GetCPServiceUrlFromWebApplication(SPWebApplication oWap, string serviceUrl)
		{
			return Belvovan.CPCommon.CPFeatureCommon.GetCPServiceUrlFromWebApplication(oWap, serviceUrl);
		}
	}
}
