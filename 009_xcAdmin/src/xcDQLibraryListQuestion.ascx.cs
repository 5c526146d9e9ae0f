/*
 * Presents a question whose answer is text held in a label and filled through a separate browse
 * page. The browse button creates a one-off cache id, announces it through
 * DynamicLibraryListEvent, and registers a startup script that calls ScheduleBrowse with a URL
 * built from farm and site values. The clear button empties the answer and raises the shared
 * change event.
 */
using Belvovan.CommonCore;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace xcAdmin
{
    public partial class xcDQLibraryListQuestion : xcDQBase, IxcDQControls
    {
        #region IxcDQControls Members

        public xcDQDataTypes DataType
        {
            get
            {
                return xcDQDataTypes.String;
            }

        }

        public object AnswerValue
        {
            get
            {
                return dqAnswer.Text;
            }
            set
            {
                // Null clears the label; other values are stored as their string form.
                if (value != null)
                {
                    dqAnswer.Text = value.ToString();
                }
                else if (value == null)
                {
                    dqAnswer.Text = string.Empty;


                    return;
                }
            }
        }

        public string AnswerText
        {
            get
            {
                // Text made only of whitespace reads as an empty answer, while AnswerValue still
                // returns the raw label text.
                if (dqAnswer.Text.Trim() == string.Empty)
                    return "";
                else
                    return dqAnswer.Text;
            }

            set
            {
            }
        }

        public string QuestionText
        {
            get
            {
                return dqQuestion.Text;
            }
            set
            {
                dqQuestion.Text = value;
            }
        }

        public string Id
        {
            get
            {
                return ID;
            }
            set
            {
                ID = value;
            }
        }
        public string ListItems
        {
            set
            {
            }
        }
        public bool Required
        {
            get
            {
                if (lblRequired.Text == "*")
                    return true;
                else
                    return false;
            }
            set
            {
                if (value == true)
                    lblRequired.Text = "*";
                else
                    lblRequired.Text = "";
            }
        }
        public bool Enabled
        {
            get
            {
                // Enabled covers only the two buttons and reads true only when both are enabled;
                // the answer label itself is not touched.
                return btnClearList.Enabled && xcBrowseDes.Enabled;
            }
            set
            {
                btnClearList.Enabled = value;
                xcBrowseDes.Enabled = value;
            }
        }
        #endregion

        #region dynamic question events
        /// <summary>
        /// Carries a command name, the cache id created for the browse request and the id of the
        /// question control raising it.
        /// </summary>
        public class DynamicLibraryListEventArgs : EventArgs
        {
            public string command;
            public string cacheId;
            public string controlId;
            public DynamicLibraryListEventArgs(string command, string cacheId, string controlId)
            {
                this.command = command;
                this.cacheId = cacheId;
                this.controlId = controlId;
            }
        }


        //Declare the delegate
        public delegate void DynamicLibraryListEventHandler(object sender, DynamicLibraryListEventArgs e);
        public event DynamicLibraryListEventHandler DynamicLibraryListEvent;

        #endregion

        protected void xcBrowseDes_Click(object sender, EventArgs e)
        {
            // Removing the dashes leaves a 32-character hexadecimal id, used both in the event
            // arguments and as the CID query value, so both sides refer to the same request.
            string cid = Guid.NewGuid().ToString().Replace("-", "");
            if (DynamicLibraryListEvent != null)
                DynamicLibraryListEvent(null, new DynamicLibraryListEventArgs("CallListBrowser", cid, Id));
            string action = "schl";
            // Each @ token is replaced below; GP is left empty, and the script is registered
            // without script tags because RegisterStartupScript is told to add them.
            string sNewLocation = "ScheduleBrowse('@url?Action=@action&SSURL=@ssurl&CID=@cid&FarmID=@farmid&farmURL=@farmurl&GP=');";

            string layoutsBrowseUrl = "";

            string homefarmUrl = galsaRio.Logic.CoreCommon.GetHomeFarmUrl();
            string siteurl = galsaRio.Logic.CoreCommon.GetHomeFarmUrl();
            layoutsBrowseUrl = siteurl + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "xcBrowse.aspx";
               
            string farmurl = homefarmUrl;
            string farmid = SPAccessC.GetFarmId().ToString();
            string vpath = SPAccessA.GetCurrentSite().Url.ToLower().Trim().TrimEnd('/');
            // This overwrites the value built from the home farm URL, so the browse page is always
            // addressed under the current site, lowercased and without a trailing slash; the home
            // farm URL still goes into SSURL and farmURL.
            layoutsBrowseUrl = vpath + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + "xcBrowse.aspx";
            string strNewLocation = sNewLocation.Replace("@url", layoutsBrowseUrl).Replace("@action", action).Replace("@ssurl", siteurl).Replace("@cid", cid).Replace("@farmid", farmid).Replace("@farmurl", farmurl);
            // The key alertScript1 together with the xcButton type identifies the script, so a
            // second registration under the same key in one request is not added again.
            ScriptManager.RegisterStartupScript(xcBrowseDes, typeof(xcButton), "alertScript1", strNewLocation, true);
            updUC.Update();
        }

        protected void btnClearList_Click(object sender, EventArgs e)
        {
            // Clearing first means the change event carries an empty value and empty text.
            dqAnswer.Text = "";
         
            OnDynamicQuestionOnChange(Id, AnswerValue, AnswerText);
            updUC.Update();
        }
      
    }
}
