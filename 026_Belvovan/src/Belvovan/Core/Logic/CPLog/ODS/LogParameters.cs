/*
 * Identifies which log to show by a log type and a file path, serialized as a data contract with
 * both members required. Equality compares both members by value, and the == and != operators
 * route through Equals, so two separately built instances with the same file and type compare
 * equal; LogParserDataSource relies on this to decide whether a newly assigned selection clears
 * its cached rows.
 */
using System;
using System.Runtime.Serialization;
using static Belvovan.Core.Logic.CPLog.LogCommon;

namespace Belvovan.Core.Logic.CPLog.ODS
{
    [DataContract(Name = "LogParameters")]
    public class LogParameters : IEquatable<LogParameters>
    {
        [DataMember(IsRequired = true)]
        public LogFileType LogType { get; set; }

        [DataMember(IsRequired = true)]
        public string LogFile { get; set; }


        public bool Equals(LogParameters other)
        {
            if (other == null)
                return false;
            // String == compares ordinally and case-sensitively, so two paths that differ only in
            // letter case count as different parameters.
            if (this.LogFile == other.LogFile && this.LogType == other.LogType)
                return true;
            return false;
        }

        /// <summary>
        /// Any object that is not a LogParameters, including null, compares unequal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;

            LogParameters lp = obj as LogParameters;
            if (lp == null)
                return false;
            else
                return Equals(lp);
        }

        public override int GetHashCode()
        {
            int logHash = this.LogFile.GetHashCode();
            int typeHash = this.LogType.GetHashCode();
            return logHash ^ typeHash;
        }

        public static bool operator == (LogParameters x, LogParameters y)
        {
            if ((object)x == null || (object)y == null)
                return object.Equals(x, y);

            return x.Equals(y);
        }

        public static bool operator != (LogParameters x, LogParameters y)
        {
            if (x == null || y == null)
                return !object.Equals(x, y);

            return !x.Equals(y);
        }
    }
}
