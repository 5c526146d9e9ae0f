/*
 * Parses a tab-separated log that has no header row into CPLogContent entries through LogParser,
 * with XcAdminLogMap describing the columns. OnPreProcess reads the raw file, drops blank lines
 * and dash-only lines, and rewrites the rest so that a message spanning several lines becomes one
 * quoted CSV field. OnPostProcess strips the field labels still left in the category, level and
 * message of each parsed entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Belvovan.Core.Logic.CPLog.LogCommon;
using CsvHelper.Configuration;
using System.IO;
using System.Text.RegularExpressions;

namespace Belvovan.Core.Logic.CPLog
{
    public class XcAdminLog:LogParser<CPLogContent>
    {
        /// <summary>
        /// A new list is built on each read, so a caller that changes it does not affect other
        /// callers.
        /// </summary>
        public static List<FilterType> LogFilterRestrictions
        {
            get
            {
                return new List<FilterType>()
                {
                    { FilterType.Level }, 
                    { FilterType.Category },
                    { FilterType.Message },
                    { FilterType.Timestamp }
                };
            }
        }

        /// <summary>
        /// Matches separator lines made only of dashes; it is tested against the trimmed line.
        /// </summary>
        Regex rgx = new Regex("^[-]+$");
        public XcAdminLog()
            : base()
        {
            var config = new CsvConfiguration();
            config.Delimiter = '\t';
            config.HasHeaderRecord = false;
            config.ClassMapping<XcAdminLogMap>();
            Config = config;
        }

        /// <summary>
        /// Pre-Process the log file. Empty lines and separator lines made only of dashes are discarded,
        /// and the message of each remaining line is quoted.
        /// </summary>
        /// <param name="arg">A log stream. Usually a FileStream</param>
        /// <returns>A memory stream containing the remaining log lines.</returns>
        public override Stream OnPreProcess(FileStream arg)
        {
            try
            {
                string currentline = string.Empty;
                Queue<string> queue = new Queue<string>();
                // Disposing the reader also closes the FileStream passed in.
                using (StreamReader reader = new StreamReader(arg))
                {
                    while ((currentline = reader.ReadLine()) != null)
                    {
                        if (CanWriteLogLine(currentline))
                        {
                            queue.Enqueue(currentline);
                        }
                    }

                    // All kept lines are buffered first, because how a line is quoted depends on
                    // whether the next line starts a new message.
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
            // Replace removes a label wherever it appears, not only at the start. Example: a
            // category "Switch: Timer" becomes "Timer", and a level "Severity: High," loses its
            // prefix and then its trailing comma, giving "High".
            if (arg.Category.StartsWith("Switch:"))
                arg.Category = arg.Category.Replace("Switch:", string.Empty).Trim();
            if (arg.Level.StartsWith("Severity:"))
                arg.Level = arg.Level.Replace("Severity:", string.Empty).Trim();
            if (arg.Level.EndsWith(","))
                arg.Level = arg.Level.TrimEnd(',');
            if (arg.Message.StartsWith("Message:"))
                arg.Message = arg.Message.Replace("Message:", string.Empty).Trim();

            return arg;
        }

        private byte[] ProcessQueue(Queue<string> queue)
        {
            try
            {
                using(MemoryStream stream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        while (queue.Count > 0)
                        {
                            string current = queue.Dequeue();
                            // Peeking at the next line tells AddQuoteToLine whether the current
                            // message ends on this line.
                            string next = queue.Count > 0 ? queue.Peek() : null;

                            AddQuoteToLine(ref current, next);
                            writer.WriteLine(current);
                        }

                        // The flush is needed before ToArray, or text still held in the writer's
                        // buffer would be missing from the returned bytes.
                        writer.Flush();

                        stream.Position = 0;
                        return stream.ToArray();
                    }
                }       
            }
            catch (Exception)
            {
                
                throw;
            }
        }

        /// <summary>
        /// A line containing a tab followed by "Message:" opens a quote just before that label and
        /// doubles any quotes after it. A line without that label continues the previous message
        /// and has all of its quotes doubled. The closing quote is added when there is no next line
        /// or the next line starts a new message. Example: "A\tMessage: x" followed by "more" and
        /// then another message line becomes A\t"Message: x and more", so the CSV reader sees one
        /// field spanning both lines.
        /// </summary>
        private void AddQuoteToLine(ref string current, string next)
        {
            string firstPattern = "\tMessage:";
            string firstNew = "\t\"Message:";

            int index = current.IndexOf(firstPattern);
            if (index >= 0)
            {
                current = current.Substring(0, index) + firstNew
                    + current.Substring(index + firstPattern.Length).Replace("\"", "\"\"");
            }
            else
            {
                current = current.Replace("\"", "\"\"");
            }


            if (next == null || next.Contains(firstPattern))
            {
                current = current + "\"";
            }
        }

        /// <summary>
        /// With no test given, a line is kept only when it has non-whitespace text that is not made
        /// entirely of dashes; a supplied test replaces that rule entirely.
        /// </summary>
        private bool CanWriteLogLine(string line, Func<string, bool> test = null)
        {
            if (test == null)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    string trim = line.Trim();
                    if (!string.IsNullOrEmpty(trim))
                    {
                        if (!rgx.IsMatch(trim))
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return test(line);
            }
        }

    }
}
