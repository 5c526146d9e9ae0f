/*
 * Counts of accessed documents by severity for one access date, plus the total documents accessed.
 */
using System;

namespace Belvovan.Core.Logic.SensitiveActivity.Entities
{
	public class SensitiveActivityBySeverity
	{
		public int Severe { get; set; }
		public int Mild { get; set; }
		public int Moderate { get; set; }
		public DateTime DateAcceced { get; set; }
		public int TotalDocsAcceced { get; set; }
	}
}
