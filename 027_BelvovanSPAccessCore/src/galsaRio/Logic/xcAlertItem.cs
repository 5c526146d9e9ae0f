/*
 * An alert event read from a DataRow, where the caller names the action, user and URL columns, and
 * formatted as one text or HTML entry. Items compare by EventTime, so sorting a list of them puts
 * it in chronological order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace galsaRio.Logic
{
    [Serializable]
    public class xcAlertItem : IComparer<xcAlertItem>, IComparable<xcAlertItem>
    {
        public string SITE;
        public string SITEURL;
        public string WEB;
        public string WEBURL;
        public string DETAILS;
        public DateTime EventTime;
        public string Action;
        public string ActionVerbose;
        public string User;
        public string URL;
        public Guid FARMGUID = Guid.Empty;
        public Guid WAPGUID = Guid.Empty;
        public Guid SITEGUID = Guid.Empty;
        public Guid WEBGUID = Guid.Empty;
        public xcAlertType type;

        /// <summary>
        /// The FARMGUID, WAPGUID, SITEGUID and EventTime columns must hold valid values or the
        /// constructor throws. An empty WEBGUID leaves Guid.Empty. The action column gives the
        /// display text, and the same name with Raw appended gives the raw value; for example,
        /// ActionName Event reads both Event and EventRaw.
        /// </summary>
        public xcAlertItem(DataRow dr, string ActionName, string UserName, string URLName, xcAlertType tp)
        {
            FARMGUID = new Guid(dr["FARMGUID"].ToString());
            WAPGUID = new Guid(dr["WAPGUID"].ToString());
            SITEGUID = new Guid(dr["SITEGUID"].ToString());
            if (dr["WEBGUID"].ToString() != "")
            {
                WEBGUID = new Guid(dr["WEBGUID"].ToString());
            }
            SITE = dr["SITE"].ToString();
            SITEURL = dr["SITEURL"].ToString();
            WEB = dr["WEB"].ToString();
            WEBURL = dr["WEBURL"].ToString();
            EventTime = (DateTime)dr["EventTime"];
            Action = dr[ActionName + "Raw"].ToString();
            ActionVerbose = dr[ActionName].ToString();
            User = dr[UserName].ToString();
            URL = dr[URLName].ToString();
            DETAILS = dr["Description"].ToString();
            type = tp;
            // The raw action is parsed as an SPAuditEventType and its name mapped to a specific
            // alert type. If parsing or lookup fails, the type stays Auditable.
            if (tp == xcAlertType.Auditable)
            {
                try
                {
                    SPAuditEventType ev = (SPAuditEventType)Enum.Parse(typeof(SPAuditEventType), Action);
                    type = CoreCommon.AlertTypesToAuditEventTypesMap[ev.ToString()];
                }
                catch { }
            }
        }

        /// <summary>
        /// The name falls back from WEB to SITE. The link uses URL unless it is empty or None, then
        /// WEBURL, then SITEURL. DETAILS, when present, goes on an indented extra line. HTML output
        /// uses br tags and nbsp for indentation.
        /// </summary>
        public string Format(bool HTML)
        {
            StringBuilder sb = new StringBuilder(200);
            string NL = HTML ? "<br/>" : "\n";
            sb.Append(NL + EventTime.ToShortDateString() + " " + EventTime.ToLongTimeString() + " : Action - ***" + ActionVerbose + "*** on " + (WEB == "" ? SITE : WEB) + " - " + ((URL == "" || URL == "None") ? (WEBURL == "") ? SITEURL : WEBURL : URL) + " by " + User + ((DETAILS != "") ? NL + (HTML ? "&nbsp;&nbsp;&nbsp;&nbsp;" : "           ") + DETAILS : "") + NL);
            return sb.ToString();
        }

        #region Interface Implementation
        public int Compare(xcAlertItem x, xcAlertItem y)
        {
            return Comparer<DateTime>.Default.Compare(x.EventTime, y.EventTime);
        }

        public int CompareTo(xcAlertItem other)
        {
            return Comparer<DateTime>.Default.Compare(EventTime, other.EventTime);
        }
        #endregion Interface Implementation
    }
}
