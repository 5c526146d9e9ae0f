namespace Brabefen.Cloud.Core.Web.Utilities
{
    using System;
    using System.Xml;
	using Newtonsoft.Json;

	/// <summary>
	///     Converts Timespans to a readable format using JSON.
	/// </summary>
	/// <seealso cref="Newtonsoft.Json.JsonConverter" />
	public class TimeSpanConverter : JsonConverter
	{
		/// <summary>
		///     Determines whether the type is a time span.
		/// </summary>
		/// <param name="objectType">Type of the object.</param>
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
		}

		/// <summary>
		///     Writes the time span in XML format.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="value">The value.</param>
		/// <param name="serializer">The serializer.</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// XmlConvert writes an ISO 8601 duration, e.g. 1 hour 30 minutes becomes "PT1H30M".
			var timeSpan = XmlConvert.ToString((TimeSpan)value);
			writer.WriteValue(timeSpan);
		}

		/// <summary>
		///     Reads the XML timespan and converts to XML time span.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="objectType">Type of the object.</param>
		/// <param name="existingValue">The existing value.</param>
		/// <param name="serializer">The serializer.</param>
		public override object ReadJson(
			JsonReader reader,
			Type objectType,
			object existingValue,
			JsonSerializer serializer)
		{
			if(!CanConvert(objectType))
			{
				// The exception is returned as the deserialized value, not thrown, so the caller
				// receives an ArgumentException object.
				return new ArgumentException($"Did not receive expected type: {typeof(TimeSpan)} or {typeof(TimeSpan?)}",
									   "objectType");
			}

			var timeSpan = serializer.Deserialize<string>(reader);
			// A JSON null maps to null only for TimeSpan?; for plain TimeSpan it reaches
			// XmlConvert.ToTimeSpan, which rejects null.
			if(timeSpan == null && objectType == typeof(TimeSpan?))
			{
				return null;
			}

			// Parses an ISO duration such as "P1DT2H", giving 1 day 2 hours; malformed text throws
			// FormatException.
			return XmlConvert.ToTimeSpan(timeSpan);
		}
	}
}
