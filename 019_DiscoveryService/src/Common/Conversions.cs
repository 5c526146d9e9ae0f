using System;
using System.Linq;

using DiscoveryService.Framework;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace DiscoveryService.Common
{
    class Conversions
    {
        #region xc boolean 

        /// <summary>
        /// Convert is only valid for values:
        ///  True or 1
        ///  false or 0
        /// </summary>
        public static bool xc2Bool(object o)
        {
            bool retBool = false;
            try
            {
                if (o == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(o.ToString()))
                {
                    return false;
                }

                // Only "true", "false", "1" and "0" in any case are recognised; any other text is
                // logged and read as false.
                switch (o.ToString().ToLower())
                {
                    case "true":
                    case "1":
                        retBool = true;
                        break;

                    case "false":
                    case "0":
                        retBool = false;
                        break;

                    default:
                        Log.Instance.WriteTrace(TraceLevel.Verbose, "Convertion from string to boolean has failed", TraceSwitches.GeneralTrace);
                        break;
                }

            }
            catch (Exception ex)
            {
                Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Convertion from string to boolean failed {0}", ex.Message), TraceSwitches.GeneralTrace);
            }

            return retBool;


        }

        /// <summary>
        /// Convert boolean to an int value
        /// </summary>
        public static int xcBool2Int(bool boolValue)
        {
            if (boolValue)
                return 1;
            else
                return 0;
        }

        #endregion

        #region xc int

        /// <summary>
        /// Convert is only valid for values:
        /// int, returns 0 when the value is not a valid int.
        /// </summary>
        public static int xc2Int(object o)
        {
            // The string.Empty test compares references, so other empty strings go on to TryParse,
            // which fails and returns 0.
            if (o == null || o is DBNull || o == string.Empty)
            {
                return 0;
            }

            int intReturn = 0;
            if (int.TryParse(o.ToString(), out intReturn))
            {
                return intReturn;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Convert is only valid for values:
        /// byte (unsigned char).
        /// </summary>
        public static byte xc2byte(object os)
        {
            if (os == null || os is DBNull)
            {
                return 0;
            }

            if (IsNumeric(os))
                return Byte.Parse(os.ToString());
            else
                return 0;
        }

        /// <summary>
        /// Convert is only valid for values:
        /// char*, varchar ...
        /// </summary>
        public static string xc2string(object os)
        {
            if (os == null || os is DBNull)
            {
                return "";
            }
            else
                return os.ToString();
        }

        /// <summary>
        /// Convert is only valid for values:
        /// long
        /// </summary>
        public static long xc2long(object os)
        {
            return Belvovan.Lib.CPExtensions.xc2long(os);
        }

        public static decimal xc2decimal(object os)
        {
            if (os == null || os is DBNull)
            {
                return 0;
            }
            decimal decReturn = 0.0M;
            if (decimal.TryParse(os.ToString(), out decReturn))
            {
                return decReturn;
            }
            else
                return 0;

        }

        public static bool IsNumeric(object Expression)
        {
            double retNum;

            // Parsed with the invariant culture, so "1,5" is read using the comma as a group
            // separator, not as a decimal point.
            return Double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
        }

        #endregion

        #region xc datetime

        public static string xcDate2String(DateTime dt)
        {
            // The "u" format gives "2014-03-05 10:20:30Z"; taking 19 characters drops the trailing
            // "Z". No time zone conversion is done.
            return string.Format("{0:u}", dt).Substring(0, 19);
        }

        public static string xcDate2String(string date)
        {
            DateTime parsedDate = DateTime.Parse(date);
            return string.Format("{0:u}", parsedDate).Substring(0, 19);
        }

        /// <summary>
        /// To get correct quries for user activity for 2013/2010 and 2007 we need to up by 1 for 2007.
        /// In the UI we test if this is v12 to add 1 to the select date.
        /// </summary>
        public static DateTime GetAdjustedStartDate(int version, DateTime dtstart, bool isLoggingConnection)
        {

            // Version 14, or any logging connection, gets the date in UTC with no trimming; the
            // end date is also moved on by one day.
            if (version == 14 || isLoggingConnection)
            {
                //also logging so return date in UTC format
                return dtstart.ToUniversalTime();
            }
            if (version >= 15)
            {
                return TrimDateFor2013(dtstart);

            }
            // Versions below 14 other than logging get the date back unchanged.
            return dtstart;
        }

        public static DateTime GetAdjustedEndDate(int version, DateTime dtend, bool isLoggingConnection)
        {
            if (version == 14 || isLoggingConnection)
            {
                //also logging so return date in UTC format
                return dtend.AddDays(1).ToUniversalTime();
            }
            if (version >= 15)
            {
                return TrimDateFor2013(dtend);

            }
            return dtend;
        }


        /// <summary>
        /// Moves the date to UTC plus one day, keeps it within the last 36 months up to today, and
        /// drops the time. Example: a date five years ago becomes today minus 36 months, and a date
        /// in the future becomes today.
        /// </summary>
        private static DateTime TrimDateFor2013(DateTime dtend)
        {
            DateTime ret;
            ret = dtend.ToUniversalTime().AddDays(1);

            if (ret.AddMonths(36) < DateTime.Today.ToUniversalTime())
            {
                ret = DateTime.Today.ToUniversalTime().AddMonths(-36);
            }
            if (ret > DateTime.Today.ToUniversalTime())
            {
                ret = DateTime.Today.ToUniversalTime();
            }

            // The result has DateTimeKind Unspecified even though it was computed in UTC.
            return new DateTime(ret.Year, ret.Month, ret.Day);

        }
        #endregion
    }
}
