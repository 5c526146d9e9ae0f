/*
 * Models scheduled-task triggers that serialize to XML and describe themselves as readable text.
 * The abstract base holds the shared start, expiry, enabled and repetition settings. Its protected
 * helpers build the repetition and expiry phrases that each concrete trigger appends to its own
 * ToString output. XmlInclude lets XmlSerializer write and read both derived trigger kinds through
 * a base-typed reference.
 */
using System;
using System.Xml.Serialization;


namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{

	[Serializable]
	[XmlInclude(typeof(CPOneTimeTrigger))]
	[XmlInclude(typeof(CPDailyTrigger))]
	public abstract class CPScheduleTriggerInfo
	{
		public abstract CPTriggerType Type {get;}

		public abstract override string ToString();

		#region Class Members
		
		public DateTime StartTime {get; set;}
		public bool DoesExpire {get; set;}
		public DateTime EndTime {get; set;}
		public bool Enabled {get; set;}
		public CPRepetition Repetition {get; set;}
		
		#endregion

		#region Protected Methods

		protected string GetExpiresInfo()
		{
			// When DoesExpire is false, EndTime is ignored and nothing is appended; otherwise
			// EndTime is shown with a 12-hour clock and an AM/PM designator.
			return (DoesExpire) ? ". Expires at " + EndTime.ToString("yyyy-MM-dd h:mm:ss tt") + "." : "";
		}

		protected string GetRepetitionInfo()
		{
			// Both the interval and the duration must be known; if either is UNKNOW, the whole
			// repetition phrase is left out.
			if (Repetition.Interval != CPTimeRepetition.UNKNOW && 
				Repetition.Duration != CPTimeRepetition.UNKNOW)
			{
				string interval = ConvertToEquivalentTime(Repetition.Interval);
				string duration = ConvertToEquivalentTime(Repetition.Duration);
				// An indefinite duration is shown on its own, while a finite one gets the "for a
				// duration of" prefix.
				if (Repetition.Duration != CPTimeRepetition.indefinitely)
					duration = "for a duration of " + duration;

				return string.Format(". After triggered, repeat every {0} {1}", interval, duration);
			}
			else
				return "";
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Maps each repetition code to its resource string; any other code yields an empty string.
		/// </summary>
		private string ConvertToEquivalentTime(CPTimeRepetition timeCode)
		{
			string time = string.Empty;

			switch (timeCode)
			{

				case CPTimeRepetition.PT5M:
					time = Belvovan.CommonCore.xcAdminResources.PT5M;
					break;

				case CPTimeRepetition.PT10M:
					time = Belvovan.CommonCore.xcAdminResources.PT10M;
					break;

				case CPTimeRepetition.PT15M:
					time = Belvovan.CommonCore.xcAdminResources.PT15M;
					break;

				case CPTimeRepetition.PT30M:
					time = Belvovan.CommonCore.xcAdminResources.PT30M;
					break;

				case CPTimeRepetition.PT1H:
					time = Belvovan.CommonCore.xcAdminResources.PT1H;
					break;

				case CPTimeRepetition.PT12H:
					time = Belvovan.CommonCore.xcAdminResources.PT12H;
					break;

				case CPTimeRepetition.P1D:
					time = Belvovan.CommonCore.xcAdminResources.P1D;
					break;

				case CPTimeRepetition.indefinitely:
					time = Belvovan.CommonCore.xcAdminResources.indefinitely;
					break;

				default:
					return time;
			}

			return time;
		}

		#endregion

		public CPScheduleTriggerInfo()
		{
			// Gives new triggers a non-null Repetition, which GetRepetitionInfo reads directly.
			Repetition = new CPRepetition();
		}
	}

	[Serializable]
	public sealed class CPOneTimeTrigger : CPScheduleTriggerInfo
	{
		public override CPTriggerType Type {
			get {
				return CPTriggerType.Once;
			}
		}
		public override string ToString()
		{
			// Time comes first, then the date, then the repetition and expiry suffixes, each of
			// which starts with ". " when present.
			return "Run At " + this.StartTime.ToString("h:mm tt") + " on " +
			  this.StartTime.ToString("yyyy-MM-dd") + this.GetRepetitionInfo() + this.GetExpiresInfo();
		}
	}

	public sealed class CPDailyTrigger : CPScheduleTriggerInfo
	{
		
		#region Class Members

		short daysInterval = 0;

		public short DaysInterval
		{
			get
			{
				return daysInterval;
			}
			set
			{
				daysInterval = value;
			}
		}

		#endregion

		public override CPTriggerType Type {
			get {
				return CPTriggerType.Daily;
			}
		}

		public override string ToString() {
			// Unlike the one-time trigger, only the time of day is printed, with no date.
			return "Run At " + StartTime.ToString("h:mm tt") + " every day" + this.GetRepetitionInfo() + this.GetExpiresInfo();
		}
	}
}
