/*
 * Reads IIS text logs as space-delimited records without a header, mapped by IISLogMap.
 * OnPreProcess drops the first four lines of the file and hands the rest to the parser as an
 * in-memory stream, and OnPostProcess returns each parsed record unchanged. LogFilterRestrictions
 * lists the filter types offered for this log kind.
 */
using System;
using Belvovan.CPCommon;
using System.IO;
using CsvHelper.Configuration;


namespace Belvovan.Core.Logic.CPLog
{
    /// <summary>
    /// Represents IIS log
    /// </summary>
    public class IISLog : LogParser<CPLogContent>
    {
        public IISLog()
        {
            // A space delimiter matches the fields of an IIS log line; the header line is not used
            // because columns are mapped by index.
            var config = new CsvConfiguration { Delimiter = ' ', HasHeaderRecord = false };

            config.ClassMapping<IISLogMap>();

            Config = config;
        }
        
        /// <summary>
        /// A new list is built on each read, so callers can change the returned list without
        /// affecting other callers.
        /// </summary>
        public static System.Collections.Generic.List<LogCommon.FilterType> LogFilterRestrictions
        {
            get
            {
                return new System.Collections.Generic.List<LogCommon.FilterType>()
                {
                    LogCommon.FilterType.Timestamp,
                    LogCommon.FilterType.SourceIpAddress,
                    LogCommon.FilterType.Method,
                    LogCommon.FilterType.UriStem,
                    LogCommon.FilterType.UriQuery,
                    LogCommon.FilterType.Port,
                    LogCommon.FilterType.Username,
                    LogCommon.FilterType.ClientIpAddress,
                    LogCommon.FilterType.UserAgent,
                    LogCommon.FilterType.Referrer,
                    LogCommon.FilterType.HttpStatus,
                    LogCommon.FilterType.ProtocolSubstatus,
                    LogCommon.FilterType.SystemErrorCodes,
                    LogCommon.FilterType.ServerSentBytes,
                    LogCommon.FilterType.ServerReceivedBytes,
                    LogCommon.FilterType.TimeTaken,
                };
            }
        }

        public override Stream OnPreProcess(FileStream arg)
        {
            try
            {
                string stringLine = string.Empty;
                System.Collections.Generic.Queue<string> queue = new System.Collections.Generic.Queue<string>();

                using (StreamReader reader = new StreamReader(arg))
                {
                    int currentlinecount = 0;
                    // ReadLine removes the line endings, and WriteLine in ProcessQueue adds them
                    // again.
                    while ((stringLine = reader.ReadLine()) != null)
                    {
                        if (currentlinecount > 3)
                            queue.Enqueue(stringLine);

                        currentlinecount++;
                    }

                    // Disposing the reader also closes the incoming FileStream, so the caller must
                    // not use it after this call.
                    return new MemoryStream(ProcessQueue(queue));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override CPLogContent OnPostProcess(CPLogContent arg)
        {
            return arg;
        }

        private byte[] ProcessQueue(System.Collections.Generic.Queue<string> queue)
        {
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (StreamWriter streamWriter = new StreamWriter(memoryStream))
                    {
                        while (queue.Count > 0)
                        {
                            string element = queue.Dequeue();

                            streamWriter.WriteLine(element);
                        }

                        streamWriter.Flush();

                        // ToArray copies the whole buffer whatever the position, so the returned
                        // bytes do not depend on this reset.
                        memoryStream.Position = 0;
                        return memoryStream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
