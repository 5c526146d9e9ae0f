/*
 * Offers the log-viewing screen its choices and loads the selected log file into the model. Log
 * types come from the LogFileType enum, IIS sites and their log files come from LogCommon, and
 * per-type file lists are cached in the application cache for one minute. SetDataToModel looks a
 * file up by type and name through GetLogFiles. SerializeData and DeserializeData turn that model
 * into XML and back, and deserializing also pushes the model to the view.
 */
using Belvovan.Core.Logic.CPLog;
using Belvovan.CPCommon;
using CPLicensingCommon;
using cpPresenter.IView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using galsaRio.Logic;
using System.Linq.Expressions;
using Belvovan.Core.Logic;

namespace cpPresenter.Presenter
{
    public class ViewCPLog_Controller : xcBaseController
    {
        IViewCPLog_View view;
        ILogFile model;
        /// <summary>
        /// Joined with the parsed enum name to form one cache key per log type, e.g.
        /// LogFileType.IIS gives "cpLogFiles_IIS".
        /// </summary>
        string LOGFILESKEYPREFIX = "cpLogFiles_";

        // Set the Task Name
        public string TaskName { get { if (this.Properties["TaskName"] == null) this.Properties["TaskName"] = "xcViewCPLog"; return (string)this.Properties["TaskName"]; } }

        public ViewCPLog_Controller(IViewCPLog_View iview, xcAdminActionsCtrlr MasterCtrlr)
            : base(iview, MasterCtrlr)
        {
            view = iview;
        }

        public void Initialize(bool isPostback)
        {
            if (!isPostback)
                view.InitView();
        }

        public void DeserializeData(string xml)
        {
            // Replaces the model wholesale and immediately redraws the view from it.
            model = CoreCommon.DeserializeXMLToObject<LogFile>(xml);
            view.SetView(model);
        }
        public string SerializeData()
        {
            return CoreCommon.SerializeObjectToXML(model, typeof(LogFile));
        }

        public void SetDataToModel(string type, string file)
        {
            model = GetLogFile(type, file);
        }

        public List<string> GetLogTypes()
        {
            // InvalidLog is dropped from the list so it is never offered as a selectable type.
            string logType = LogCommon.LogFileType.InvalidLog.ToString();
            var result = Enum.GetNames(typeof(LogCommon.LogFileType)).ToList();
            result.Remove(logType);
            return result.ToList();
        }

        public List<IISSite> GetIISSites()
        {
            return LogCommon.GetIISSites();
        }

        public List<ILogFile> getSiteLogFiles(string sitename)
        {
            List<ILogFile> fList = new List<ILogFile>();
            // Created and LastModified are stamped with the current time, not taken from the
            // files, and every entry is typed IIS.
            var result = LogCommon.getSiteLogFiles(sitename).Select(item => new LogFile() { LogName = item.LogName, LogFullName = item.LogValue, LogType = LogCommon.LogFileType.IIS, Created = DateTime.Now, LastModified = DateTime.Now }).ToList();

            if (result != null && result.Count() > 0)
            {
                fList = result.Cast<ILogFile>().ToList();
            }
            // Returns an empty list, never null, when the site has no log files.
            return fList;
        }

        public List<ILogFile> GetLogFiles(string type)
        {
            // Stays null when the type name does not parse or no files are found, so callers get
            // null in those cases.
            List<ILogFile> fList = null;
            LogCommon.LogFileType lftype;

            if (EnumExtensions.TryParseEnum(type, out lftype, false))
            {
                string key = string.Format("{0}{1}", this.LOGFILESKEYPREFIX, lftype);
                // The ASP.NET application cache is shared by all requests, so one fetch serves
                // every user for up to a minute.
                fList = HttpContext.Current.Cache.Get(key) as List<ILogFile>;
                if (fList == null)
                {
                    // Empty or null results are not cached, so they are fetched again on every
                    // call.
                    fList = LogCommon.GetLogFiles(Guid.Empty, lftype);
                    if (fList != null && fList.Count > 0)
                    {
                        fList = fList.OrderByDescending(o => o.LastModified).ToList<ILogFile>();
                        // After sorting newest first, the newest entry is renamed; this renamed
                        // object is the one cached and returned to later callers too.
                        fList[0].LogName = "Current Log";
                        // Absolute one-minute expiry with no sliding, so the list refreshes at
                        // most a minute after it was built.
                        HttpContext.Current.Cache.Insert(key, fList, null, DateTime.Now.AddMinutes(1), System.Web.Caching.Cache.NoSlidingExpiration);
                    }
                }
            }
            return fList;
        }

        public ILogFile GetLogFile(string type, string name)
        {
            // Matches either the display name or the full path, ignoring case; passing "Current
            // Log" therefore selects the newest file.
            return GetLogFiles(type).FirstOrDefault<ILogFile>(f => f.LogName.Equals(name, StringComparison.CurrentCultureIgnoreCase) || f.LogFullName.Equals(name, StringComparison.CurrentCultureIgnoreCase));
        }

    }
}
