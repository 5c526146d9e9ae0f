/*
 * Supplies made-up sensitive activity data in place of real queries, ignoring the selection and
 * document arguments. Severities come from a generator reseeded with 100 on each activity request,
 * so equal date ranges yield equal severity sequences, while every GUID and scan time is fresh on
 * each call.
 */
using System;
using System.Collections.Generic;
using Belvovan.Core.Logic.SensitiveActivity.Entities;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.SensitiveActivity {
	public class FakeSensitiveActivityOperation : ISensitiveActivityOperation {
		private Random random;
		private Random randomValue;

		public FakeSensitiveActivityOperation()
		{
			random = new Random(100);
			randomValue = new Random(100);
		}

		public List<SensitiveAuditActivity> GetSensitiveAuditActivities(DateTime startDate, DateTime endDate, List<PTTreeNode> selection, List<SensitiveDocument> sentivityDocuments)
		{
			// Reseeding here restarts the severity sequence on every call instead of continuing
			// from an earlier one.
			random = new Random(100);
			randomValue = new Random(100);
			List<SensitiveAuditActivity> sensitiveAuditActivities = new List<SensitiveAuditActivity>();
			// One activity per day with both ends included: 1 to 3 March gives three entries, and
			// a start after the end gives none.
			for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
			{
				sensitiveAuditActivities.Add(new SensitiveAuditActivity()
				{
					ActivityDate = date,
					ActivityType = "Update",
					DocName = "FakeDoc_" + date,
					ListGuid = Guid.NewGuid(),
					SeverityLevel = GetRandomSeverityLevel(),
					SiteGuid = Guid.NewGuid(),
					UserName = "FakeUser",
					WebGuid = Guid.NewGuid()
				});
			}

			return sensitiveAuditActivities;
		}

		private SeverityLevel GetRandomSeverityLevel()
		{
			// The upper bound is exclusive, so the cast only ever receives 0, 1 or 2.
			return (SeverityLevel)random.Next(0, 3);
		}

		public List<SensitiveDocument> GetSensitiveDocuments(DateTime startDate, DateTime endDate, List<PTTreeNode> selection)
		{
			List<SensitiveDocument> sensitivityDocuments = new List<SensitiveDocument>();
			
			// Document i is dated i days before now, so the fifteen scan dates run from today back
			// to fourteen days ago.
			for (int i = 0; i < 15; i++) {
				sensitivityDocuments.Add(new SensitiveDocument() {
					ListGuid = Guid.NewGuid(),
					SeverityLevel = SeverityLevel.Moderate,
					SiteGuid = Guid.NewGuid(),
					WebGuid = Guid.NewGuid(),
					Name = "FakeDoc_" + i,
					Profile = "PII",
					ScanDate = DateTime.Now.Subtract(new TimeSpan(i, 0, 0, 0)),
					URL = @"http:\\localhost:1818\fakeURL"
				});
			}

			return sensitivityDocuments;
		}

		public ScanData GetLatestScan(List<PTTreeNode> selection)
		{
			return new ScanData {
					Name = "LastFakeScan",
					PIISubmissionId = Guid.NewGuid().ToString(),
					ScanDate = DateTime.Now.Subtract(new TimeSpan(5, 0, 0, 0))
				};
		}
	}
}
