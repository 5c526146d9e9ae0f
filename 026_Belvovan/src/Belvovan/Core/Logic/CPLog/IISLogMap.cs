/*
 * Defines CsvHelper column maps that fill the shared ICPLogContent record from three log layouts,
 * plus type converters used for dates, IP addresses and integers. Every map names each property,
 * either binding it to a column index or ignoring it, so one record type can hold the fields of
 * any layout. The converters trim the raw text before parsing. DateConverter returns null on bad
 * input, while the IP and integer converters let parse exceptions propagate.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Globalization;
using CsvHelper.Configuration;


namespace Belvovan.Core.Logic.CPLog
{
    /// <summary>
    /// Columns 0 to 8 in order hold the timestamp, process, thread, product, category, event ID,
    /// level, message and correlation; all web request fields are ignored.
    /// </summary>
    public sealed class ULSLogMap : CsvClassMap<ICPLogContent>
    {
        public ULSLogMap()
        {
            Map(m => m.Timestamp).Index(0).TypeConverter<DateConverter>();
            Map(m => m.Process).Index(1);
            Map(m => m.Thread).Index(2);
            Map(m => m.Product).Index(3);
            Map(m => m.Category).Index(4);
            Map(m => m.EventID).Index(5);
            Map(m => m.Level).Index(6);
            Map(m => m.Message).Index(7);
            Map(m => m.Correlation).Index(8);
            Map(m => m.SourceIpAddress).Ignore();
            Map(m => m.Method).Ignore();
            Map(m => m.UriStem).Ignore();
            Map(m => m.UriQuery).Ignore();
            Map(m => m.Port).Ignore();
            Map(m => m.Username).Ignore();
            Map(m => m.ClientIpAddress).Ignore();
            Map(m => m.UserAgent).Ignore();
            Map(m => m.Referrer).Ignore();
            Map(m => m.HttpStatus).Ignore();
            Map(m => m.ProtocolSubstatus).Ignore();
            Map(m => m.SystemErrorCodes).Ignore();
            Map(m => m.ServerSentBytes).Ignore();
            Map(m => m.ServerReceivedBytes).Ignore();
            Map(m => m.TimeTaken).Ignore();
        }
    }

    /// <summary>
    /// Only four columns are read, and level comes before category: 0 timestamp, 1 level, 2
    /// category, 3 message.
    /// </summary>
    public sealed class XcAdminLogMap : CsvClassMap<ICPLogContent>
    {
        public XcAdminLogMap()
        {
            Map(m => m.Timestamp).Index(0).TypeConverter<DateConverter>();
            Map(m => m.Process).Ignore();
            Map(m => m.Thread).Ignore();
            Map(m => m.Product).Ignore();
            Map(m => m.Category).Index(2);
            Map(m => m.EventID).Ignore();
            Map(m => m.Level).Index(1);
            Map(m => m.Message).Index(3);
            Map(m => m.Correlation).Ignore();
            Map(m => m.SourceIpAddress).Ignore();
            Map(m => m.Method).Ignore();
            Map(m => m.UriStem).Ignore();
            Map(m => m.UriQuery).Ignore();
            Map(m => m.Port).Ignore();
            Map(m => m.Username).Ignore();
            Map(m => m.ClientIpAddress).Ignore();
            Map(m => m.UserAgent).Ignore();
            Map(m => m.Referrer).Ignore();
            Map(m => m.HttpStatus).Ignore();
            Map(m => m.ProtocolSubstatus).Ignore();
            Map(m => m.SystemErrorCodes).Ignore();
            Map(m => m.ServerSentBytes).Ignore();
            Map(m => m.ServerReceivedBytes).Ignore();
            Map(m => m.TimeTaken).Ignore();
        }
    }

    /// <summary>
    /// This is a sealed class that represents one of the content formats supported: IIS
    /// </summary>
    public sealed class IISLogMap : CsvClassMap<ICPLogContent>
    {
        public IISLogMap()
        {
            // Column 1 is not mapped, so with the space delimiter the field at that index is
            // skipped and the timestamp comes only from column 0.
            Map(m => m.Timestamp).Index(0).TypeConverter<DateConverter>();
            Map(m => m.SourceIpAddress).Index(2).TypeConverter<IPAddressConverter>();
            Map(m => m.Method).Index(3);
            Map(m => m.UriStem).Index(4);
            Map(m => m.UriQuery).Index(5);
            // Int32Converter here resolves to the class in this namespace, not the
            // System.ComponentModel one, because the nearer namespace wins name lookup.
            Map(m => m.Port).Index(6).TypeConverter<Int32Converter>();
            Map(m => m.Username).Index(7);
            Map(m => m.ClientIpAddress).Index(8).TypeConverter<IPAddressConverter>();
            Map(m => m.UserAgent).Index(9);
            Map(m => m.Referrer).Ignore();
            Map(m => m.HttpStatus).Index(10);
            Map(m => m.ProtocolSubstatus).Index(11);
            Map(m => m.SystemErrorCodes).Index(12);
            Map(m => m.ServerSentBytes).Ignore();
            Map(m => m.ServerReceivedBytes).Ignore();
            // Columns 10 to 13 hold status, substatus, system error code and time taken; referrer
            // and byte counts are ignored.
            Map(m => m.TimeTaken).Index(13).TypeConverter<Int32Converter>();
            Map(m => m.Process).Ignore();
            Map(m => m.Thread).Ignore();
            Map(m => m.Product).Ignore();
            Map(m => m.Category).Ignore();
            Map(m => m.EventID).Ignore();
            Map(m => m.Level).Ignore();
            Map(m => m.Message).Ignore();
            Map(m => m.Correlation).Ignore();
        }
    }

    public class DateConverter : TypeConverter
    {
        /// <summary>
        /// Characters trimmed from both ends of a date field; only the ends are trimmed, not
        /// characters in the middle.
        /// </summary>
        private char[] BadChars = new[] { '@', '~', '^', '*', '!', '&', '\'', '"', '?' };

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(DateTime);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string result = CleanValue(value);
            // Reassigning culture has no effect on the parse; TryParse without a provider uses the
            // current culture.
            culture = CultureInfo.CurrentCulture;
            DateTime dateTimeValue;
            if (DateTime.TryParse(result, out dateTimeValue))
                return dateTimeValue;

            // Unparseable text gives null instead of an exception, so a bad date does not stop the
            // row from being read.
            return null;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            culture = CultureInfo.CurrentCulture;
            // Formats with the current culture's default pattern, so the text depends on the
            // machine settings.
            return ((DateTime)value).ToString();
        }

        private string CleanValue(object value)
        {
            string cleanValue = value.ToString();
            if (string.IsNullOrEmpty(cleanValue))
                return string.Empty;
            // Quote and symbol characters are trimmed first, then whitespace; "~abc " becomes
            // "abc", but " ~abc" keeps the "~" because the leading space stops the first trim.
            cleanValue = cleanValue.Trim(BadChars);
            return cleanValue.Trim();
        }
    }

    public class IPAddressConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(IPAddress);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // An empty or malformed field makes IPAddress.Parse throw a FormatException, so the
            // record is not read.
            return IPAddress.Parse(CleanValue(value));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            return IPAddress.Parse(value.ToString());
        }

        private string CleanValue(object value)
        {
            string cleanValue = value.ToString();
            if (string.IsNullOrEmpty(cleanValue))
                return string.Empty;
            return cleanValue.Trim();
        }
    }
    /// <summary>
    /// Parses integer columns strictly; unlike DateConverter it has no fallback value.
    /// </summary>
    public class Int32Converter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(int);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // An empty or non-numeric field throws a FormatException, and a value beyond the Int32
            // range throws an OverflowException.
            return int.Parse(CleanValue(value));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            return int.Parse(value.ToString());
        }

        private string CleanValue(object value)
        {
            string cleanValue = value.ToString();
            if (string.IsNullOrEmpty(cleanValue))
                return string.Empty;
            return cleanValue.Trim();
        }
    }
}
