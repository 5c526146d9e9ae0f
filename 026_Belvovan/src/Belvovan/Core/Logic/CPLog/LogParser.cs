/*
 * Generic CsvHelper parser: ParseLog opens LogFile for shared reading, passes the stream through
 * OnPreProcess, reads TClass records with Config, and sends each through OnPostProcess. LogFile
 * and Config must be set before calling ParseLog.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.IO;

namespace Belvovan.Core.Logic.CPLog
{
    public class LogParser<TClass> : BaseParseLog<TClass> where TClass : class
    {
        public String LogFile { get; set; }

        public CsvConfiguration Config { get; set; }
        
        /// <summary>
        /// Override to wrap or replace the stream; the returned stream is disposed together with
        /// the file stream.
        /// </summary>
        public virtual Stream OnPreProcess(FileStream fs)
        {
            return fs;
        }

        public virtual TClass OnPostProcess(TClass arg)
        {
            return arg;
        }

        public override List<TClass> ParseLog()
        {
            try
            {
                using (FileStream fs = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 2048))
                using (Stream sfs = OnPreProcess(fs))
                using (StreamReader sr = new StreamReader(sfs))
                using (var csv = new CsvReader(sr, Config))
                {
                    List<TClass> entries = new List<TClass>();
                    while (csv.Read())
                    {
                        // A record that fails to map or post-process is skipped, so the result may
                        // hold fewer entries than there are data rows.
                        try
                        {
                            TClass entry = csv.GetRecord<TClass>();
                            TClass parseEntry = OnPostProcess(entry);
                            entries.Add(parseEntry);
                        }
                        catch (Exception) { }
                    }
                    
                    return entries;
                }
            }
            catch (Exception ex)
            {
                // Errors opening the file or creating the reader reach the caller.
                throw;
            }
        }
    }
}
