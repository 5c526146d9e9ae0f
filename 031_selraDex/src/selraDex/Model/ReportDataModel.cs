/*
 * Client-side model that reaches a WCF service and reshapes its data for the grid and menu views.
 * Each service method gets a new client from Common.GetSLClient, hooks one of this model's public
 * events (or a static no-op handler) as the completion handler, starts the async call and then
 * calls CloseAsync, so results come back only through those events. State is shared across calls:
 * PageId is stored by GetDSNamesAsync and reused by GetDataSetAsync, sCurrentUser and
 * sCurrentCulture are sent with menu and settings calls, and SiteURL is a side effect of
 * BuildSelectionXML. GetDataConverted turns a service data set into a DataTable with a leading
 * "Selected" column, BuildSelectionXML turns the checked rows into selection XML, and BuildMenu
 * turns a nested action dictionary into menu items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Telerik.Data;
using Telerik.Windows.Controls;
using galsaRio.Logic;
using selraDex.SLClient;
using selraDex.ViewModel;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using selraDex.Resources;

namespace selraDex.Model
{
    public class ReportDataModel
    {

        #region Properties

        /// <summary>
        /// Stored by GetDSNamesAsync and sent with every GetDataSetAsync request, so it must be set
        /// before data sets are requested.
        /// </summary>
        public string PageId;
        /// <summary>
        /// Passed to Common.ProcessURL in GetActionURL; the static LogError methods take their own
        /// session id instead.
        /// </summary>
        public string SessionId;

        /// <summary>
        /// Lowercased before being sent to GetMenusAsync, so "en-US" goes out as "en-us".
        /// </summary>
        public string sCurrentCulture;
        /// <summary>
        /// Sent with the menu, save-settings, delete-settings and animation calls;
        /// GetGridSettingsAsync does not send it.
        /// </summary>
        public string sCurrentUser;

        /// <summary>
        /// Cleared at the start of each BuildSelectionXML call and then filled from the SITEURL
        /// column of the first selected row, when that column exists.
        /// </summary>
        public string SiteURL;

        /// <summary>
        /// Fixes which top-level menus BuildMenu creates and in what order; each code is used both
        /// as a resource key for the menu text and as a key into the action dictionary.
        /// </summary>
        public List<string> tops;

        #endregion

        #region EventHandler

        /// <summary>
        /// Each service method wraps the event's current handlers into a new delegate when the
        /// request starts, so subscribers must be attached before calling the method; handlers
        /// added afterwards do not receive that result.
        /// </summary>
        public event EventHandler<GetDSNamesCompletedEventArgs> GetDSNamesCompleted;
        public event EventHandler<GetDataSetCompletedEventArgs> GetDataSetCompleted;
        public event EventHandler<GetMenusCompletedEventArgs> GetMenusCompleted;
        public event EventHandler<SetChachedSelectionCompletedEventArgs> SetChachedSelectionCompleted;
        public event EventHandler<SaveGridSettingsCompletedEventArgs> SaveGridSettingCompleted;
        public event EventHandler<GetGridSettingsCompletedEventArgs> GetGridSettingsCompleted;
        public event EventHandler<DeleteGridSettingsCompletedEventArgs> DeleteGridSettingsCompleted;

        #endregion

        #region Constructor

        public ReportDataModel()
        {
            PageId = "";
            SessionId = "";


            sCurrentCulture = "";
            sCurrentUser = "";

            SiteURL = "";

            // The order of these codes is the order of the top-level menus built by BuildMenu.
            List<string> topMenuCodes = new List<string>();
            topMenuCodes.Add("FARM");
            topMenuCodes.Add("WAP");
            topMenuCodes.Add("SITE");
            topMenuCodes.Add("WEB");
            topMenuCodes.Add("LIST");
            topMenuCodes.Add("USER");

            tops = topMenuCodes;

        }

        #endregion

        #region Load Data

        /// <summary>
        /// Remembers pageid so that later GetDataSetAsync calls ask for data sets of the same page;
        /// the list of names arrives through GetDSNamesCompleted.
        /// </summary>
        public void GetDSNamesAsync(
            string pageid)
        {
            PageId = pageid;

            SLClientClient client = Common.GetSLClient();
            client.GetDSNamesCompleted += new EventHandler<GetDSNamesCompletedEventArgs>(this.GetDSNamesCompleted);

            client.GetDSNamesAsync(pageid);
            client.CloseAsync();

        }

        public void GetDataSetAsync(
            string DSName)
        {

            SLClientClient client = Common.GetSLClient();
            client.GetDataSetCompleted += new EventHandler<GetDataSetCompletedEventArgs>(this.GetDataSetCompleted);

            // Uses the PageId stored by the last GetDSNamesAsync call, not a parameter.
            client.GetDataSetAsync(PageId,
                DSName);
            client.CloseAsync();
        }

        public void GetMenus()
        {
            SLClientClient client = Common.GetSLClient();
            client.GetMenusCompleted += new EventHandler<GetMenusCompletedEventArgs>(this.GetMenusCompleted);

            client.GetMenusAsync(sCurrentUser,
                                 sCurrentCulture.ToLower());
            client.CloseAsync();
        }



        #endregion

        #region ValidateSelection

        /// <summary>
        /// Returns false and shows a message when the selection is invalid; on success it returns
        /// true at once, and if generateKey is set the selection XML is also sent to the service,
        /// whose reply comes only through SetChachedSelectionCompleted.
        /// </summary>
        public bool ValidateSelection(DataTable data, NodeType type, bool onlyOneAllowed, bool generateKey)
        {

            SLClientClient client = Common.GetSLClient();
            client.SetChachedSelectionCompleted += new EventHandler<SetChachedSelectionCompletedEventArgs>(this.SetChachedSelectionCompleted);

            string xml = BuildSelectionXML(data, type, onlyOneAllowed);

            string sErr = "";
            // BuildSelectionXML reports failures through sentinel strings: "" means no usable
            // selected row, "NOMS" means more than one row while only one is allowed, "NOINFO"
            // means a selected row lacks the required GUIDs.
            if (xml == "")
                sErr = xcUIResource.NoValidSelection;
            else if (xml == "NOMS")
                sErr = xcUIResource.SBMONO;
            else if (xml == "NOINFO")
                sErr = xcUIResource.NOINFOSELECTION;

            if (sErr != "")
            {
                Common.ShowMessage(sErr);
                return false;
            }
            else
            {
                if (generateKey)
                {
                    // The enum member name of type is sent alongside the XML.
                    client.SetChachedSelectionAsync(xml, type.ToString());
                    client.CloseAsync();
                }
            }

            // Also reached when generateKey is false, in which case nothing is sent to the
            // service.
            return true;

        }

        #endregion

        #region Grid Settings


        public void SaveGridSettings(ReportSettingsDataContract settings)
        {

            SLClientClient client = Common.GetSLClient();
            client.SaveGridSettingsCompleted += new EventHandler<SaveGridSettingsCompletedEventArgs>(this.SaveGridSettingCompleted);

            client.SaveGridSettingsAsync(settings, sCurrentUser);
            client.CloseAsync();

        }

        /// <summary>
        /// Unlike save and delete, the lookup is keyed only by report, data set and settings name,
        /// without the current user.
        /// </summary>
        public void GetGridSettingsAsync(string reportName, string dataSetName, string settingsName)
        {

            SLClientClient client = Common.GetSLClient();

            client.GetGridSettingsCompleted += new EventHandler<GetGridSettingsCompletedEventArgs>(this.GetGridSettingsCompleted);
            client.GetGridSettingsAsync(reportName, dataSetName, settingsName);
            client.CloseAsync();

        }

        public void DeleteGridSettingsAsync(string reportName, string dataSetName, string settingsName)
        {
            SLClientClient client = Common.GetSLClient();
            client.DeleteGridSettingsCompleted += new EventHandler<DeleteGridSettingsCompletedEventArgs>(this.DeleteGridSettingsCompleted);

            client.DeleteGridSettingsAsync(reportName, dataSetName, settingsName, sCurrentUser);
            client.CloseAsync();
        }

        #endregion

        #region Logs, etc...

        /// <summary>
        /// Forwards only the message and stack trace of e; inner exceptions are not sent.
        /// </summary>
        public static void LogError(Exception e, string SessionId, string user)
        {
            LogError(e.Message, e.StackTrace, SessionId, user);

        }

        /// <summary>
        /// Static so it can be called without a model instance; its completion handler is empty, so
        /// the result of the logging call itself is not looked at.
        /// </summary>
        public static void LogError(string ExceptionMessage, string StackTrace, string SessionId, string user)
        {

            SLClientClient client = Common.GetSLClient();
            client.LogErrorCompleted += new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(client_LogErrorCompleted);

            client.LogErrorAsync(SessionId, "SLClient", ExceptionMessage, StackTrace, user);
            client.CloseAsync();

        }

        public void SaveAnimationSetting(bool HideAnimation)
        {

            SLClientClient client = Common.GetSLClient();
            client.SaveSuppressAnimationSettingsCompleted += new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(client_SaveSuppressAnimationSettingsCompleted);

            client.SaveSuppressAnimationSettingsAsync(HideAnimation, sCurrentUser);
            client.CloseAsync();
        }

        static void client_SaveSuppressAnimationSettingsCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
        }

        static void client_LogErrorCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Returns true when the call had no error. A FaultException&lt;CPException&gt; is shown to
        /// the user and gives false; a FaultException&lt;ExceptionDetail&gt; is rethrown as a new
        /// Exception holding its message, type and stack trace; any other error is rethrown as is.
        /// </summary>
        public static bool HandleWCFError(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            string sErr = "";
            if (e.Error != null)
            {
                if (e.Error is FaultException<CPException>)
                {

                    FaultException<CPException> fe = e.Error as FaultException<CPException>;

                    sErr = fe.Detail.ErrorMessage + System.Environment.NewLine + fe.Detail.StackTrace;
                }
                else if (e.Error is FaultException<ExceptionDetail>)
                {

                    FaultException<ExceptionDetail> fe = e.Error as FaultException<ExceptionDetail>;

                    sErr = fe.Detail.Message + " - " + fe.Detail.Type +
                        System.Environment.NewLine + fe.Detail.StackTrace;

                    throw new Exception(sErr);

                }
                else
                {
                    throw e.Error;
                }

                // Only the FaultException<CPException> branch gets here, since the other branches
                // throw.
                if (sErr != "")
                    Common.ShowMessage(sErr);

                return false;
            }
            return true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns null when the contract or its data is null. ColumnNames, ColumnTypes and each
        /// row's string list are matched by index, so they must have the same order and at least as
        /// many entries as ColumnNames.
        /// </summary>
        public DataTable GetDataConverted(DataSetDataContract DataSet)
        {

            if (DataSet == null || DataSet.data == null)
                return null;


            DataTable data = new DataTable();

            // Added first so every row has a "Selected" flag for the grid; BuildSelectionXML casts
            // this column to bool.
            data.Columns.Add(new DataColumn() { ColumnName = "Selected", DataType = typeof(bool) });

            for (int i = 0; i < DataSet.ColumnNames.Count; i++)
            {
                // Type.GetType resolves the type name sent by the service; a name it cannot
                // resolve gives a null DataType.
                data.Columns.Add(new DataColumn()
                {
                    ColumnName = DataSet.ColumnNames[i],
                    DataType = Type.GetType(DataSet.ColumnTypes[i])

                });
            }

            foreach (ObservableCollection<string> items in DataSet.data)
            {
                DataRow row = data.NewRow();
                // Every row starts unselected.
                row["Selected"] = false;

                for (int i = 0; i < DataSet.ColumnNames.Count; i++)
                {
                    string sCol = DataSet.ColumnNames[i];
                    Type t = Type.GetType(DataSet.ColumnTypes[i]);

                    row[sCol] = null;

                    // String columns copy the text as is; all other types go through the parsing
                    // branches below.
                    if (t != typeof(System.String) && t != typeof(System.String))
                    {

                        object converted = null;

                        // For integer, decimal, boolean and byte columns a failed parse leaves the
                        // cell null, so "abc" in an Int32 column becomes null; a type matching no
                        // branch, such as Double, also ends up null.
                        if (t == typeof(Int64))
                        {
                            Int64 parsed;
                            if (Int64.TryParse(items[i], out parsed))
                                converted = parsed;
                        }
                        else if (t == typeof(Int16))
                        {
                            Int16 parsed = 0;
                            if (Int16.TryParse(items[i], out parsed))
                                converted = parsed;
                        }
                        else if (t == typeof(Int32))
                        {
                            Int32 parsed = 0;
                            if (Int32.TryParse(items[i], out parsed))
                                converted = parsed;
                        }
                        else if (t == typeof(System.Decimal))
                        {
                            // Decimal.TryParse and DateTime.TryParse read the text with the
                            // current culture, so the same string can parse differently on other
                            // cultures.
                            Decimal parsed;
                            if (Decimal.TryParse(items[i], out parsed))
                                converted = parsed;
                        }
                        else if (t == typeof(System.Boolean))
                        {
                            Boolean parsed;
                            if (Boolean.TryParse(items[i], out parsed))
                                converted = parsed;
                        }
                        else if (t == typeof(System.DateTime))
                        {
                            DateTime parsed;
                            if (DateTime.TryParse(items[i], out parsed))
                                converted = parsed;
                            else
                                converted = DateTime.MinValue;
                        }
                        else if (t == typeof(System.Guid))
                        {
                            Guid parsed = new Guid();
                            if (Guid.TryParse(items[i], out parsed))
                                converted = parsed;
                            else
                                converted = Guid.Empty;
                        }
                        else if (t == typeof(System.Byte) || t == typeof(System.Byte))
                        {
                            Byte parsed = 0;
                            if (Byte.TryParse(items[i], out parsed))
                                converted = parsed;
                        }

                        row[sCol] = converted;

                    }
                    else
                    {
                        row[sCol] = items[i];
                    }
                }
                data.Rows.Add(row);
            }
            return data;
        }

        /// <summary>
        /// True only for Int16, Int32, Int64 and Decimal; Byte and Boolean columns count as not
        /// numeric.
        /// </summary>
        public static bool IsTypeNumeric(Type type)
        {
            return type == typeof(System.Int64) ||
                type == typeof(System.Int16) ||
                type == typeof(System.Int32) ||
                type == typeof(System.Int32) ||
                type == typeof(System.Decimal);

        }

        /// <summary>
        /// Copies the action's URL and lets Common.ProcessURL change the copy with the session id;
        /// act.URL itself is left unchanged.
        /// </summary>
        public string GetActionURL(PTAction act)
        {
            string url = act.URL;
            Common.ProcessURL(ref url, SessionId);
            return url;
        }
        #endregion

        #region BuildXML

        /// <summary>
        /// Walks rows whose "Selected" cell is true, skips rows isMe matches to an earlier node,
        /// and emits one Item element per distinct node inside a selection root. It stops early
        /// with "NOMS" or "NOINFO", and returns "" when no item was produced.
        /// </summary>
        public string BuildSelectionXML(DataTable data, NodeType type, bool onlyOneAllowed)
        {
            SiteURL = "";
            List<PTSilverNode> nodes = new List<PTSilverNode>();

            List<XElement> items = new List<XElement>();
            int count = 0;
            foreach (DataRow rw in data.Rows)
            {
                if ((bool)rw["Selected"])
                {
                    count++;
                    // count rises before duplicates are removed, so two selected rows for the same
                    // node still give "NOMS" when only one is allowed.
                    if (onlyOneAllowed && count > 1)
                        return "NOMS";
                    else if (count == 1 && data.ContainsColumn("SITEURL"))
                        SiteURL = rw["SITEURL"].ToString();

                    PTSilverNode node = new PTSilverNode(rw, type);

                    bool bFound = false;

                    // Linear scan over the nodes kept so far; each new selected row is compared
                    // with all of them.
                    foreach (PTSilverNode nd in nodes)
                    {
                        bFound = (nd.isMe(node));
                        if (bFound) { break; }
                    }

                    if (!bFound)
                    {
                        nodes.Add(node);

                        // Attribute sets by type: below LIST, guid, SITEGUID, FARMGUID and type;
                        // USER writes node.guid as WEBGUID and adds name; LIST takes WEBGUID from
                        // node.WEBGUID and adds guid. A type matching none of these gives an Item
                        // without attributes.
                        XAttribute[] att = null;
                        // guid and FARMGUID are always required, and SITEGUID is also required for
                        // any type numerically above FARM; FARM itself passes with an empty
                        // SITEGUID.
                        if (Common.xc2string(node.guid) == "" ||
                            Common.xc2string(node.FARMGUID) == "" ||
                            ((int)type > (int)NodeType.FARM && Common.xc2string(node.SITEGUID) == ""))
                            return "NOINFO";
                        else if (type < NodeType.LIST)
                            att =
                                new XAttribute[]{ 
                                new XAttribute("guid", Common.xc2string(node.guid)), 
                                new XAttribute("SITEGUID", Common.xc2string(node.SITEGUID)),
                                new XAttribute("FARMGUID", Common.xc2string(node.FARMGUID)), 
                                new XAttribute("type", node.type)
                            };
                        else if (type == NodeType.USER)
                            att =
                                new XAttribute[]{ 
                                new XAttribute("WEBGUID", Common.xc2string(node.guid)),
                                 new XAttribute("SITEGUID", Common.xc2string(node.SITEGUID)),
                                new XAttribute("FARMGUID", Common.xc2string(node.FARMGUID)), 
                                new XAttribute("type", node.type),
                                 new XAttribute("name", node.name) };
                        else if (type == NodeType.LIST)
                            att =
                                new XAttribute[]{ 
                                new XAttribute("WEBGUID", Common.xc2string(node.WEBGUID)),
                                 new XAttribute("SITEGUID", Common.xc2string(node.SITEGUID)),
                                new XAttribute("FARMGUID", Common.xc2string(node.FARMGUID)),
                                new XAttribute("guid", Common.xc2string(node.guid)),
                                new XAttribute("type", node.type) };

                        XElement el = new XElement("Item", att);

                        items.Add(el);
                    }
                }
            }

            // An empty result makes ValidateSelection show NoValidSelection.
            if (items.Count == 0)
                return "";
            else
            {
                XElement xel = new XElement("selection", from el in items select el);
                return xel.ToString();
            }
        }
        #endregion

        #region Menu

        /// <summary>
        /// A code from tops with no entry in dict produces no top-level menu, because the failed
        /// lookup jumps to the next code before the item is added.
        /// </summary>
        public ObservableCollection<MenuItem> BuildMenu(Dictionary<string, Dictionary<string, Dictionary<string, PTAction>>> dict)
        {
            ObservableCollection<MenuItem> menus = new ObservableCollection<MenuItem>();

            foreach (string s in tops)
            {
                MenuItem item =
                    new MenuItem() { Text = xcUIResource.ResourceManager.GetString(s), Code = s };
                item.SubItems = new System.Collections.ObjectModel.ObservableCollection<MenuItem>();

                Dictionary<string, Dictionary<string, PTAction>> group = null;

                try
                {
                    group = dict[s];
                }
                catch
                {
                    continue;
                }

                foreach (string groupName in group.Keys)
                {
                    // A group with a blank name is treated as the main separator: under USER its
                    // actions go directly into the top-level item, and under any other code the
                    // group is skipped.
                    bool isMainSeparator = (groupName.Trim() == "");

                    if (isMainSeparator && s != "USER")
                        continue;

                    Dictionary<string, PTAction> subgroup = group[groupName];

                    MenuItem subitem = item;
                    if (!isMainSeparator)
                        subitem = new MenuItem() { Text = groupName };

                    // For the main separator subitem is the top-level item itself, so this
                    // replaces that item's list of sub-items.
                    subitem.SubItems = new ObservableCollection<MenuItem>();


                    List<string> acts = new List<string>();
                    acts.AddRange(subgroup.Keys);
                    // Actions are ordered by dictionary key, while the text shown comes from
                    // action.name, so the visible order follows the keys rather than the names.
                    acts.Sort();

                    foreach (string action in acts)
                    {
                        MenuItem submenu = new MenuItem() { Text = action };

                        submenu.action = subgroup[action];
                        submenu.Text = submenu.action.name;
                        submenu.Code = submenu.action.id;
                        // The separator test ignores case, but the icon checks below compare
                        // actiontype case-sensitively.
                        submenu.IsSeparator = submenu.action.actiontype.ToLower() == "separator";
                        // An id containing "SRCH" takes the search icon whatever its action type.
                        if (!string.IsNullOrEmpty(submenu.action.id) && submenu.action.id.IndexOf("SRCH") >= 0)
                            submenu.IconUrl = new Uri("../Images/FIND.png", UriKind.Relative);

                        else if (submenu.action.actiontype == "ACTION")
                            submenu.IconUrl = new Uri("../Images/action.png", UriKind.Relative);
                        else if (submenu.action.actiontype == "SPACTION")
                            submenu.IconUrl = new Uri("../Images/SPACTION.png", UriKind.Relative);
                        else if (submenu.action.actiontype == "VAACTION")
                            submenu.IconUrl = new Uri("../Images/analysis.png", UriKind.Relative);


                        // Actions whose exclusions contain "NOSB" are left out, and a separator
                        // right after another separator is dropped, so separator, separator,
                        // action shows as one separator and one action.
                        if ((submenu.action.exclusions == null || !submenu.action.exclusions.Contains("NOSB")) &&
                            !(subitem.SubItems.Count > 0 && submenu.IsSeparator && subitem.SubItems[subitem.SubItems.Count - 1].IsSeparator))
                            subitem.SubItems.Add(submenu);
                    }

                    // The main separator group is not added again, since its actions were placed
                    // in the top-level item directly.
                    if (!isMainSeparator)
                        item.SubItems.Add(subitem);
                }
                menus.Add(item);
            }
            return menus;
        }

        #endregion

    }
}
