/*
 * Describes one document flagged as sensitive: its site, web and list identifiers, location,
 * profile, scan date, severity level and document id.
 */
using System;

namespace Belvovan.Core.Logic.SensitiveActivity.Entities
{
	public class SensitiveDocument
	{
		public Guid SiteGuid { get; set; }
		public Guid WebGuid { get; set; }
		public Guid ListGuid { get; set; }
		public string ListURL { get; set; }
		public string Name { get; set; }
		public string URL { get; set; }
		public string Profile { get; set; }
		public DateTime ScanDate { get; set; }
		
		public SeverityLevel SeverityLevel { get; set; }
		public int DocId { get; set; }
	}
}
