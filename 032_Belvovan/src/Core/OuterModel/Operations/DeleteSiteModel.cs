/*
 * Holds the SiteDelete data and error list for the site deletion operation. Both are created on
 * first read, so callers never see null.
 */
using System.Collections.Generic;
using Belvovan.Core.Logic.Operations.Actions;
using galsaRio.Logic;

namespace Belvovan.Core.OuterModel.Operations
{
    public class DeleteSiteModel
    {
        private SiteDelete _data;

        /// <summary>
        /// Lazily creates a SiteDelete on first read. Setting null means a new instance is created
        /// on the next read.
        /// </summary>
        public SiteDelete Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new SiteDelete();
                }
                return _data;
            }
            set { _data = value; }
        }

        private List<string> errors;

        public List<string> Errors
        {
            get
            {
                if (errors == null)
                {
                    errors = new List<string>();
                }
                return errors;
            }
        }

        public ActionDataHolder ExecuteActionSync(string taskID, string guid, string type, bool isFromScheduler)
        {
            
            ActionManager actionManager = new ActionManager();
            return actionManager.TraverseObj.ActionData;
        }
    }
   
}
