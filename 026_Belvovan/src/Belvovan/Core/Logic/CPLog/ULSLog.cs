/*
 * Sets up LogParser for ULS logs: tab-separated text with a header row, mapped to CPLogContent
 * through ULSLogMap. Its null LogFilterRestrictions makes GetLogFilters offer every filter.
 */
using System.Collections.Generic;

using CsvHelper;
using CsvHelper.Configuration;

namespace Belvovan.Core.Logic.CPLog
{
    public class ULSLog : LogParser<CPLogContent>
    {
        public ULSLog()
        {
            var csvConfig = new CsvConfiguration();
            csvConfig.Delimiter = '\t';
            csvConfig.HasHeaderRecord = true;
            csvConfig.ClassMapping<ULSLogMap>();
            Config = csvConfig;
        }

        public static List<LogCommon.FilterType> LogFilterRestrictions
        {
            get
            {
                return null;
            }
        }

    }
}
