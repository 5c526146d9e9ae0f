/*
 * Pairs an IIS site's display name with its metabase name, as filled by getSites.
 */
using System;

namespace Belvovan.Core.Logic.CPLog
{
	public class IISSite
	{
		public String SiteName { get; set; }
		public String SiteValue { get; set; }
	}
}
