/*
 * Describes one recorded action on a document: where it lives by site, web and list identifiers
 * and list URL, who acted, when, and its severity.
 */
using System;

namespace Belvovan.Core.Logic.SensitiveActivity.Entities
{
	public class SensitiveAuditActivity 
	{
		public Guid SiteGuid { get; set; }
		public Guid WebGuid { get; set; }
		public Guid ListGuid { get; set; }
		public string ListURL { get; set; }
		public string DocName { get; set; }
		public string ActivityType { get; set; }
		public string UserName { get; set; }
		public SeverityLevel SeverityLevel { get; set; }
		public DateTime ActivityDate { get; set; }
		public int DocId { get; set; }
	}
}
