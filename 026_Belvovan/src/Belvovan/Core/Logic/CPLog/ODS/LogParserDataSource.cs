/*
 * Serves pages of a parsed log to a paging grid: the file is parsed once, and the parsed rows,
 * their count and the chosen type and file are kept in the ASP.NET application cache.
 * LogTypeAndFile must be set first, because Select reads it to choose a parser, and assigning a
 * different value drops the earlier rows and count. SelectCount answers from the cached count, or
 * runs a full Select to fill it when that count is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Caching;
using System.Web;
using static Belvovan.Core.Logic.CPLog.LogCommon;
using Belvovan.SPAccessAdmin;

namespace Belvovan.Core.Logic.CPLog.ODS
{
    /// <summary>
    /// Paging source for a data-bound log grid. The parsed log, its row count and the current
    /// parameters are all held in the application-wide ASP.NET cache under keys scoped to the
    /// current user, so each user keeps their own selection.
    /// </summary>
    public class LogParserDataSource
    {
        Cache cache;
        /// <summary>
        /// Stays empty when there is no request or no identity, so all such callers read and write
        /// one shared set of cache entries.
        /// </summary>
        string userKey = string.Empty;
        const string ODSLOGPARAMS = "OdsLogParameters";
        const string ODSLOGCOUNT = "OdsLogCount";
        const string ODSLOGCONTENT = "OdsLogContent";

        public LogParserDataSource()
        {
            if (HttpContext.Current != null)
            {
                cache = HttpContext.Current.Cache;
                if (HttpContext.Current.User != null && HttpContext.Current.User.Identity != null)
                {
                    userKey = HttpContext.Current.User.Identity.Name;
                }
            }
        }

        /// <summary>
        /// For example, a user name u1 turns ODSLOGCOUNT into "OdsLogCount|u1".
        /// </summary>
        private string Key(string name)
        {
            return name + "|" + userKey;
        }

        public LogParameters LogTypeAndFile
        {
            get
            {
                return cache.Get(Key(ODSLOGPARAMS)) as LogParameters;
            }
            set
            {
                // The != uses LogParameters' value equality, so assigning the same type and file
                // again keeps the parsed rows. A different value first removes all three entries,
                // the old parameters included, and then stores the new one.
                if (cache.Get(Key(ODSLOGPARAMS)) as LogParameters != value)
                {
                    ResetCache();
                    cache.Insert(Key(ODSLOGPARAMS), value);
                }
            }
        }

        public int SelectCount()
        {
            object count = cache.Get(Key(ODSLOGCOUNT));
            if(count == null)
            {
                // A missing count means nothing has been parsed since the last reset; selecting
                // the whole range parses, caches and counts the log in one step.
                return Select(0, int.MaxValue).Count;
            }

            return (int)count;
        }

        public List<ICPLogContent> Select(int startRowIndex, int maximumRows)
        {
            List<ICPLogContent> col = null;
            xcSecurity.RunWithElevatedPrivileges(new Action(
                () => 
                {
                    // Rows are looked up, and on a miss built, under elevated privileges; every
                    // later page for this user reuses the cached list.
                    col = cache.Get(Key(ODSLOGCONTENT)) as List<ICPLogContent>;
                    if (col == null)
                    {
                        try
                        {
                            LogParser<CPLogContent> p = null;

                            switch (LogTypeAndFile.LogType)
                            {
                                case LogFileType.ULS:
                                    p = new ULSLog();
                                    break;
                                case LogFileType.XcAdmin:
                                    p = new XcAdminLog();
                                    break;
                                case LogFileType.IIS:
                                    p = new IISLog();
                                    break;
                            }
                            p.LogFile = LogTypeAndFile.LogFile;
                            // Each parsed entry is converted to the interface type so the list can
                            // be cached and paged as List<ICPLogContent>.
                            List<ICPLogContent> list = p.ParseLog().ConvertAll<ICPLogContent>((CPLogContent i) => { return i; });
                            col = list;
                            cache.Insert(Key(ODSLOGCONTENT), list);
                        }
                        catch (Exception)
                        {
                            // Any failure while creating the parser or parsing caches an empty
                            // list. The grid then shows no rows, and the file is not parsed again
                            // until the parameters change.
                            col = new List<ICPLogContent>();
                            cache.Insert(Key(ODSLOGCONTENT), col);
                        }
                    }
                })
                );

            // The count is refreshed on every call, so a later SelectCount can answer from the
            // cache.
            cache.Insert(Key(ODSLOGCOUNT), col.Count);

            // Example: startRowIndex 20 with maximumRows 10 returns rows 20 to 29, or fewer near
            // the end of the log.
            return col.Skip(startRowIndex).Take(maximumRows).ToList();
        }

        private void ResetCache()
        {
            if (cache == null)
            {
                return;
            }
            string[] itemsToClear = new string[] {
                ODSLOGCOUNT,
                ODSLOGCONTENT,
                ODSLOGPARAMS
            };

            foreach (var v in itemsToClear)
            {
                cache.Remove(Key(v));
            }
        }
    }
}
