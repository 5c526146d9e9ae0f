/*
 * Holds details of one scan: its name, date, submission identifier, type and status.
 */
using System;

namespace Belvovan.Core.Logic.SensitiveActivity.Entities
{
	public class ScanData
	{
		public string Name { get; set; }
		public DateTime ScanDate { get; set; }
		public string PIISubmissionId { get; set; }
		public string SubmissionType { get; set; }
		public string SubmissionStatus { get; set; }
	}
}
