/*
 * Builds and runs a site search against the MAIN database from a criteria string. The Encode
 * helpers turn form controls into entries that hold a name, an optional operator and a value
 * joined by sDivider. ProcessCriteria parses those entries into a dictionary keyed by criterion
 * name. getSearchSQL fills a stored template's @ADD_JOINS, @ADD_COLS and @WHERE placeholders,
 * writing one condition per criterion through Add2Where, and Search runs the result. The
 * dictionary's string arrays are changed in place while the SQL is built, so a parsed dictionary
 * reflects those edits afterwards.
 */
using xc = Belvovan.Lib;

using System;
using System.Text;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;

using Belvovan.Datalayer;
using Belvovan.Core.Logic.CommonProcessing;

namespace galsaRio.Search
{
    public class SearchCommon
    {
        /// <summary>
        /// Separates name, operator and value inside one ';'-separated criterion; a value that
        /// contains this text or ';' is split wrongly by ProcessCriteria.
        /// </summary>
        public static string sDivider = "#|#"; 
        /// <summary>
        /// Read once when the type initializes, so a later assignment to the public sDivider
        /// changes how ProcessCriteria splits but not what the Encode helpers write.
        /// </summary>
        static string divider= sDivider.ToString();
        /// <summary>
        /// Opens the MAIN admin connection, optionally caps the row count, builds the SQL with
        /// getSearchSQL, loads it into a DataTable and closes the connection.
        /// </summary>
        public static DataTable Search(string criteria, string guid, string RootType, List <Logic.PTTreeNode> selection)
        {
            xc.WebDataManager dbman = quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection("MAIN");
            
            // A positive limit asks for one row more than the limit, so with a limit of 500 a
            // result of 501 rows shows that more rows existed; SET ROWCOUNT stays in effect on
            // this connection for the query that follows.
            int iTop = Reports.ReportsCommon.ReportLimit();
            if (iTop > 0)
               dbman.ExecuteSQL("MAIN" ,"SET ROWCOUNT " + Logic.Common.xc2string(iTop+1));

            #region vars
            string sCriteria = criteria;
            string sSQL;            
            DataTable dt;
            #endregion vars                       

            Guid scopeGuid;
            // An explicit selection, or a guid that does not parse, turns the scope into
            // Guid.Empty, which getSearchSQL treats as no single scope.
            if ((selection != null && selection.Count > 0) || !Guid.TryParse(guid, out scopeGuid))
                scopeGuid = Guid.Empty;
            sSQL = getSearchSQL(sCriteria, scopeGuid.ToString(), RootType, dbman,selection);
            dt = dbman.GetDataTable("TraverseSet", "MAIN", sSQL);
            // When the selection spans several farms, each row's WAP path gets its farm name in
            // front, for example "FarmA > rest of path".
            if (galsaRio.Logic.Common.IsMultiFarmOperation(selection))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string sFarm = "";
                    // GetFarm is called once per row that has a FARMGUID; rows without one keep an
                    // unprefixed WAP.
                    if (Logic.Common.xc2string(dr["FARMGUID"]) != "")
                        sFarm = Belvovan.Core.Logic.Navigation.Navigation.GetFarm(Logic.Common.xc2string(dr["FARMGUID"])).FARMNAME + " > ";
                    if (!string.IsNullOrEmpty(dr["WAP"].ToString()))
                        dr["WAP"] = sFarm + dr["WAP"].ToString();

                }
            }
            dbman.CloseConnection("MAIN");
            return dt;            
         }

        /// <summary>
        /// Returns the full SQL text; guid arrives as a string and is compared textually with
        /// Guid.Empty.ToString() and with "a", and sAndOr is fixed to AND, so every criterion
        /// narrows the result.
        /// </summary>
        public static string getSearchSQL(string criteria, string guid, string type, xc.WebDataManager dbman, List <Logic.PTTreeNode> selection)
        {
            string sAndOr = " AND ";

            Dictionary<string, string[]> dicCriteria = ProcessCriteria(criteria);

            #region SQL

            StringBuilder sqlSearch = new StringBuilder(500);
            // The template comes first and security is added to it before any placeholder is
            // replaced, so the security text shares the same @ placeholders.
            sqlSearch.Append(dbman.getSQL("SQL_Search", "MAIN_SEARCH"));
            bool bAdmin = Belvovan.SPAccessCore.SPAccessC.IsUserFarmAdministrator();
            Logic.Traverse.AddSecurity2SQL(sqlSearch, bAdmin, dbman, Belvovan.SPAccessAdmin.SPAccessA.GetUserName().Replace("\\\\", "\\"), true);

            StringBuilder sbJoin = new StringBuilder(200);
            StringBuilder sbAddCol = new StringBuilder(100);
            #region Process Features

            // A value starting with @like or @notlike picks the operator and loses the prefix;
            // with no prefix the default is like, and single quotes are doubled before the value
            // goes into the template.
            if (dicCriteria.ContainsKey("WEBPARTS"))
            {
                string sOp = "like";
                string sWebPart = dicCriteria["WEBPARTS"][1];
                string likeOp = "@like";
                string notLikeOp = "@notlike";
                if (sWebPart.StartsWith(likeOp))
                {
                    sWebPart = sWebPart.Remove(0, likeOp.Length);
                    sOp = "like";
                }
                else if (sWebPart.StartsWith(notLikeOp))
                {
                    sWebPart = sWebPart.Remove(0, notLikeOp.Length);
                    sOp = "not like";
                }

                sbJoin.Append(dbman.getSQL("SQL_Search", Belvovan.SPAccessCore.SPAccessC.isClientOM ? "ADD_WEBPARTS_ONLINE" : "ADD_WEBPARTS"
                    ).Replace("@operation", sOp).Replace("@WEBPART", sWebPart.Replace("'", "''")));
            }

            // PERM values were already shortened by ConvertPermCode during parsing, for example
            // READER becomes R; A adds no rights condition, and any unknown code is matched
            // against USERRIGHTS.OTHER with '+' turned into spaces.
            if (dicCriteria.ContainsKey("USER"))
            {
                string sUsers = dicCriteria["USER"][1];
                string sRight = "";
                if (dicCriteria.ContainsKey("PERM"))
                {
                    string sP = dicCriteria["PERM"][1];
                    if (sP != "A")
                    {
                        if (sP == "AD")
                            sRight = sAndOr + " USERRIGHTS.SITEADMIN='+'";
                        else if (sP == "FC")
                            sRight = sAndOr + " USERRIGHTS.ADMINISTRATOR='+'";
                        else if (sP == "C")
                            sRight = sAndOr + " USERRIGHTS.CONTRIBUTOR='+'";
                        else if (sP == "R")
                            sRight = sAndOr + "USERRIGHTS.READER='+'";
                        else if (sP == "L")
                            sRight = sAndOr + "USERRIGHTS.WEBDESIGNER='+'";
                        else if (sP == "V")
                            sRight = sAndOr + "USERRIGHTS.GUEST='+'";
                        else
                            sRight = sAndOr + "USERRIGHTS.OTHER='" + sP.Replace("+", " ").Replace("'", "''") + "'";
                    }
                }

                // "@line@" in the user list becomes a backslash before GetADList builds the list
                // that replaces @USERS.
                sbJoin.Append(dbman.getSQL("SQL_Search", "ADD_USERRIGTHS").Replace("@USERS",galsaRio.Logic.Common.GetADList(sUsers.Replace("@line@", "\\"))).Replace("@RIGHTS", sRight));
            }
            else if (dicCriteria.ContainsKey("PERM"))
            {
                string sRight = "";
                string sP = dicCriteria["PERM"][1];
                if (sP != "A")
                {
                    if (sP == "AD")
                        sRight = sAndOr + " USERRIGHTS.SITEADMIN='+'";
                    else if (sP == "FC")
                        sRight = sAndOr + " USERRIGHTS.ADMINISTRATOR='+'";
                    else if (sP == "C")
                        sRight = sAndOr + " USERRIGHTS.CONTRIBUTOR='+'";
                    else if (sP == "R")
                        sRight = sAndOr + "USERRIGHTS.READER='+'";
                    else if (sP == "L")
                        sRight = sAndOr + "USERRIGHTS.WEBDESIGNER='+'";
                    else if (sP == "V")
                        sRight = sAndOr + "USERRIGHTS.GUEST='+'";
                    else
                        sRight = sAndOr + "USERRIGHTS.OTHER='" + sP.Replace("+", " ").Replace("'", "''") + "'";
                }

                sbJoin.Append(dbman.getSQL("SQL_Search", "ADD_PERM").Replace("@RIGHTS", sRight));
            }
            #endregion

            #region Process Where
            StringBuilder sbWhere = new StringBuilder(200);
            // The scope filter is added only without a selection, and it is skipped for a FARM
            // scope whose guid is empty or "a"; for example type WEB with guid G adds " and
            // xcTopHierarchy.WEBGUID = 'G' ".
            if ((selection == null || selection.Count == 0) && !(type == "FARM" && (guid == Guid.Empty.ToString() || guid == "a")))
                sbWhere.Append(" and xcTopHierarchy." + type + "GUID = '" + guid + "' ");


            if (dicCriteria.ContainsKey("GROUPNAME"))
            {
                // The group name is matched anywhere in the name through a '%name%' pattern.
                sbJoin.Append(dbman.getSQL("SQL_Search", "ADD_GROUPS").Replace("@GROUP", "'%" + dicCriteria["GROUPNAME"][1].Replace("'", "''") + "%'"));
                sbWhere.Append(" and (xcTopHierarchy.ISSECURITYUNIQUE=1 or xcTopHierarchy.isSite=1)");//If site or not have unique permissions return all sites
            }

            if (dicCriteria.ContainsKey("QUOTA") || dicCriteria.ContainsKey("PQUOTA"))
            {
                sbJoin.Append(dbman.getSQL("SQL_Search", "ADD_QUOTAS"));
                // PERC is Size divided by Quota, times 100, with a zero quota replaced by 10000000
                // to avoid dividing by zero; Size 50 and Quota 200 give 0.25, shown as 25.
                sbAddCol.Append(", xcSiteInfo.Quota , CONVERT(Decimal(5,4),(xcSiteInfo.Size /(CASE WHEN xcSiteInfo.Quota=0 THEN 10000000 ELSE xcSiteInfo.Quota END)))*100   as PERC");
            }

            // Because sAndOr is always AND here, every LEFT OUTER join added above becomes INNER,
            // so only rows that match each joined criterion remain.
            if (sAndOr == " AND ")
                sbJoin = sbJoin.Replace("LEFT OUTER", "INNER");//Not possible to replace directly since dbman.getSQL returns an string...

            // Without a quota criterion the Quota and PERC columns are still produced as zeros, so
            // the result always has the same columns.
            if (sbAddCol.Length == 0)
                sbAddCol.Append(", 0 as Quota, 0 as PERC");

            // Parallel arrays: the form name at an index maps to the column expression at the same
            // index, and both NAMES and NAME map to WEB.
            string[] arrFormValues = { "NAMES", "NAME", "URL", "PAGES", "SIZE", "TEMPLATE", "THEME", "MASTERPAGE", "QUOTA", "PQUOTA", "CREATED", "MODIFIED" };
            // The QUOTA entry holds an extra IsSite=1 condition before its column, and the date
            // entries cut the time part so comparisons work on whole days.
            string[] arrColumns = { "WEB", "WEB", "WEBURL", "Pages", "Size", "Template", "Theme", "MasterPage", "IsSite=1 and xcSiteInfo.Quota", "Quota <>0 and CONVERT(Decimal(5,4),(xcSiteInfo.Size /(CASE WHEN xcSiteInfo.Quota=0 THEN 10000000 ELSE xcSiteInfo.Quota END)))", "DATEADD(dd, 0, DATEDIFF(dd, 0, xcTopHierarchy.Created))", "DATEADD(dd, 0, DATEDIFF(dd, 0, xcTopHierarchy.LastModified))" };

            for (int iCol = 0; iCol < arrFormValues.Length; iCol++)
            {
                string sFromValue = arrFormValues[iCol];
                string sDBColumn = arrColumns[iCol];

                // Turns the PQUOTA ratio into a percentage so that a value such as 80 compares
                // with 0.8 times 100.
                if (sFromValue == "PQUOTA")
                    sDBColumn += "*100";

                if (dicCriteria.ContainsKey(sFromValue) && dicCriteria[sFromValue].Length >= 1)
                {
                    // The first three entries (NAMES, NAME, URL) send every array slot through
                    // ValidateInputAgainstSQLInjection; the rest only double the single quotes in
                    // the value.
                    if (iCol <= 2)
                    {
                        string[] values = dicCriteria[sFromValue];
                        for (int i = 0; i < values.Length; i++)
                            values[i] = galsaRio.Logic.CoreCommon.ValidateInputAgainstSQLInjection(values[i]);
                    }
                    else if (dicCriteria[sFromValue].Length > 1 && dicCriteria[sFromValue][1] != null)
                        dicCriteria[sFromValue][1] = dicCriteria[sFromValue][1].Replace("'", "''");

                    Add2Where(sAndOr, sbWhere, dicCriteria[sFromValue], sDBColumn);
                }

                // Add2Where put xcTopHierarchy. in front of the PQUOTA expression, so its leading
                // Quota is moved to xcSiteInfo; this replace runs over the whole WHERE text.
                if (sFromValue == "PQUOTA")
                    sbWhere = sbWhere.Replace("xcTopHierarchy.Quota", "xcSiteInfo.Quota");
            }

            // U gives ISSECURITYUNIQUE=1 or IsSite=1; any other value gives ISSECURITYUNIQUE=0 and
            // IsSite=0, so sites take part in the unique case.
            if (dicCriteria.ContainsKey("SECURITY"))
            {
                string[] sS = dicCriteria["SECURITY"];
                string sIsSite = "0 and xcTopHierarchy.IsSite=0";// To always return sites. Sites have unique permissions.
                if (sS[1] == "U")
                    sIsSite = "1 or xcTopHierarchy.IsSite=1";

                sbWhere.Append(sAndOr + "(xcTopHierarchy.ISSECURITYUNIQUE=" + sIsSite + ") ");
            }

            if (dicCriteria.ContainsKey("CUSTPROPS"))
            {
                // Properties are separated by '!' and each holds a name, '=' and comma-separated
                // term guids.
                string[] propertiesData = dicCriteria["CUSTPROPS"][1].Split('!'); //i.e. prop1=guid1,guid2!prop2=guid3
                int countProperties = propertiesData.Count();

                if (countProperties > 0)
                {
                    sbJoin.Append(@"INNER JOIN 
                            (SELECT WebGUID from xcSiteCustomProperty WHERE ");

                    int i = 0;
                    for (; i < countProperties; i++)
                    {
                        // Entries without exactly one '=' add no condition, though they still
                        // count toward i.
                        string[] property = propertiesData[i].Split('='); //i.e. prop1, guid1,guid2
                        if (property.Count() == 2)
                        {
                            if (i > 0)
                                sbJoin.Append(" OR ");

                            string[] termIds = property[1].Split(',');
                            List<string> termIdsNeedFilter = new List<string>();

                            foreach (string sTermId in termIds)
                            {
                                // Term ids that fail to parse or to resolve are skipped silently;
                                // each valid id brings in all its child terms through
                                // GetAllChildren.
                                try
                                {
                                    Guid gTermId = new Guid(sTermId);
                                    termIdsNeedFilter.Add(sTermId);
                                    VersionCompatible.GetAllChildren(VersionCompatible.GetTerm(gTermId), termIdsNeedFilter);
                                }
                                catch (Exception) 
                                {                                
                                }
                            }

                            if(termIdsNeedFilter.Count > 0)
                              sbJoin.Append(string.Format(" (ColumnInternalName = '{0}' AND TermID in ('{1}'))", property[0].Replace("'", "''"), string.Join("','", termIdsNeedFilter.ToArray())));
                        }
                    }

                    // After the loop i equals countProperties, so HAVING compares each web's
                    // matched row count with the number of property entries.
                    sbJoin.Append(string.Format(@"GROUP BY WebGUID
                            HAVING COUNT(*) = {0})  props ON xcTopHierarchy.WEBGUID = props.WebGUID ", i));
                }
            }

            // Joins and extra columns go in before the WHERE is finished, because
            // AddSelectionWhere still has to complete it.
            sqlSearch = sqlSearch.Replace("@ADD_JOINS", sbJoin.ToString()).Replace("@ADD_COLS", sbAddCol.ToString());

            // The @SELECTION marker goes at the end of the WHERE text before AddSelectionWhere
            // receives the builder with guid, type and selection.
            sbWhere.Append(" @SELECTION");
            Logic.Traverse.AddSelectionWhere(sbWhere, guid, type, selection);

            sqlSearch = sqlSearch.Replace("@WHERE", sbWhere.ToString());
            #endregion Process Where
            #endregion SQL

            return sqlSearch.ToString();
        }

        /// <summary>
        /// data[0] holds the operator code and data[1] the value; one condition is appended,
        /// starting with AndOr.
        /// </summary>
        public static void Add2Where(string AndOr, StringBuilder sbWhere, string[] data, string column)
        {
            string operation = "=";
            string value = "";
            string sDBTable = "xcTopHierarchy.";

            // With no operator, the comma-separated words are ORed as substring matches;
            // Substring(2) removes the first "OR", so "a,b" gives WEB like '%a%' OR WEB like
            // '%b%'.
            if (column == "WEB" && data[0] == "") //Url/Title
            {
                string[] valuesToAddOr = data[1].Split(',');
                StringBuilder subWhereOr = new StringBuilder(100);
                foreach (string sValue in valuesToAddOr)
                {
                    subWhereOr.Append("OR " + sDBTable + column + " like " + "'%" + sValue + "%'");
                }
                sbWhere.Append(AndOr + " (" + subWhereOr.ToString().Substring(2) + ")");
                return;
            }           
            
            #region Standard (usual) where operation

            // Operators that contain '=', the exact code E, and an empty code are compared
            // directly; an empty code becomes "=", and E or an empty code always quote the value.
            if (data[0].IndexOf("=") > -1 || data[0] == "E" || data[0] == "")
            {
                if (data[0] != "E")//not exactly
                    operation = data[0];
                string itm = "";
                if (operation == "" || data[0] == "E")
                {
                    itm = "'";
                    if (operation == "")
                        operation = "=";
                }
                // Any operator made of characters other than <, >, = and ! falls back to "=".
                if (!IsComparisonOperator(operation))
                    operation = "=";
                // Date columns carry their own table references, so the prefix is dropped and the
                // value is wrapped as Convert(datetime,'...').
                if (column.StartsWith("DATEADD") == true)
                {
                    value = "Convert(datetime," + "'" + galsaRio.Logic.Common.xcDate2String(data[1]) + "'" + ")";
                    sDBTable = "";
                }
                else
                {

                    operation = UseOrNotUseData(data, operation);
                    double dNumber;
                    // With an explicit operator, numbers stay unquoted and other text is quoted,
                    // so {">=","10"} on Pages gives xcTopHierarchy.Pages >= 10.
                    if (itm == "" && !double.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dNumber))
                        itm = "'";
                    value = itm + data[1] + itm;
                }
            }
            else if (data[0] == "C" || data[0] == "S")//Containing or Starting with
            {
                operation = "like";
                operation = UseOrNotUseData(data, operation);
                value = "";

                if (data[0] == "C")//Containing with
                    value = "%";

                if (column == "Template")
                    value = "'" + value + data[1] + "%'";
                else
                    value = "'" + value + data[1] + "%'";
            }
            #endregion  

            sbWhere.Append(AndOr + sDBTable + column + " " + operation + " " + value);
        }

        private static bool IsComparisonOperator(string op)
        {
            // True only for a non-empty string made of <, >, = and ! characters, such as ">=" or
            // "<>"; "like" gives false.
            return !string.IsNullOrEmpty(op) && op.All(c => c == '<' || c == '>' || c == '=' || c == '!');
        }

        private static string UseOrNotUseData(string[] data, string operation)
        {

            string likeOp = "@like";
            string notLikeOp = "@notlike";
            if (data[1].StartsWith(likeOp))
            {
                data[1] = data[1].Remove(0, likeOp.Length);
                operation = "like";
            }
            else if (data[1].StartsWith(notLikeOp))
            {
                data[1] = data[1].Remove(0, notLikeOp.Length);
                operation = "not like";
            }
            return operation;
        }

        /// <summary>
        /// Maps a full right name to its short code at the first match, for example FULLCONTROL
        /// becomes FC; unmatched values stay as they are.
        /// </summary>
        public static void ConvertPermCode(ref string[] data)
        {
            string[] sShort = { "AD", "C", "R", "L","V", "FC", "E" };
            string[] sLarge = { "ADMINISTRATOR", "CONTRIBUTOR", "READER", "WEBDESIGNER", "GUEST","FULLCONTROL", "EDITOR"};
            for (int i = 0; i < sLarge.Length; i++)
            {
                if (data[1] == sLarge[i])
                { data[1] = sShort[i];
                    return; 
                }
            }
        }

        /// <summary>
        /// Splits on ';' and skips blank entries; two parts give an empty operator, three give
        /// operator and value, and a single part is added to the NAMES list; for a repeated name
        /// only the first entry is kept.
        /// </summary>
        public static Dictionary<string, string[]> ProcessCriteria(string criteria)
        {
            string[] arrCriteria = criteria.Split(';');
            Dictionary<string, string[]> dicCriteria = new Dictionary<string, string[]>();
          
            foreach (string s in arrCriteria)
            {
                if (!String.IsNullOrEmpty(s.Trim()))
                {
                    string[] sPair = s.Split(new string[] { sDivider }, StringSplitOptions.None);
                    string Column = sPair[0].Trim();
                    string[] data = new string[2];
                    if (sPair.Length == 2)
                    {
                        data[1] = sPair[1].Trim();
                        data[0] = "";
                        if (sPair[0] == "PERM")
                            ConvertPermCode(ref data);
                    }
                    else if (sPair.Length == 3)
                    {
                        data[1] = sPair[2].Trim();
                        data[0] = sPair[1].Trim();
                    }
                    else if (sPair.Length == 1) // for Names
                    {
                        string nameCriterion = sPair[0].Trim();
                        Column = "NAMES";
                        // The NAMES array already in the dictionary is extended in place, so
                        // "foo;bar" gives NAMES = {"", "foo,bar"} with no new Add.
                        if (dicCriteria.ContainsKey("NAMES"))
                        {
                            data = dicCriteria["NAMES"];
                            data[1] += "," + nameCriterion;
                        }
                        else
                        {
                            data[1] = nameCriterion;
                            data[0] = "";
                        }
                    }

                    if (!dicCriteria.ContainsKey(Column))
                        dicCriteria.Add(Column, data);
                }
            }
            return dicCriteria;
        }

        /// <summary>
        /// Empty text gives no criterion; the name is the control ID from its fourth character,
        /// uppercased; without a dropdown the operator is C (containing), and the output ends with
        /// a space.
        /// </summary>
        public static string Encode3PieceValue(xc.xcDropDownList drpOp, xc.xcTextBox txtValue)
        {
            if (txtValue.Text == "")
                return "";

            if (drpOp == null)
                return string.Format("{0}{2}C{2}{1} ", txtValue.ID.Substring(3).ToUpper(), txtValue.Text.Trim(), divider);

            return string.Format("{0}{3}{1}{3}{2} ", txtValue.ID.Substring(3).ToUpper(), drpOp.SelectedItem.Value, txtValue.Text.Trim(), divider);
        }

        /// <summary>
        /// Without a date there is no criterion; the name is the control ID from its third
        /// character, not uppercased, and the date is written as a current-culture short date, with
        /// "=" when there is no dropdown.
        /// </summary>
        public static string Encode3PieceValue(xc.xcDropDownList drpOp, xc.xcDatePicker dtValue)
        {
            if (!dtValue.SelectedDate.HasValue)
                return "";

            if (drpOp == null)
                return string.Format("{0}{2}={2}{1} ", dtValue.ID.Substring(2), dtValue.SelectedDate.Value.ToShortDateString(), divider);

            return string.Format("{0}{3}{1}{3}{2} ", dtValue.ID.Substring(2), drpOp.SelectedItem.Value, dtValue.SelectedDate.Value.ToShortDateString(), divider);
        }

        public static string EncodeCustomProperties(List<Logic.CustomPropertiesData> properties)
        {
            // Only properties with selected values are written, as name=guid1,guid2 joined by '!',
            // the form that getSearchSQL splits apart again.
            string[] sPropsArr = properties.Where(p => p.SelectedValues != null && p.SelectedValues.Count > 0).Select(p => string.Format("{0}={1}", p.ColumnInternalName, string.Join(",", p.SelectedValues.ConvertAll<string>(g => g.ToString()).ToArray()))).ToArray(); //i.e. serviceLines=guid1,guid2
            if (sPropsArr.Count() > 0)
                return string.Format("CUSTPROPS{0}{1} ", divider, string.Join("!", sPropsArr)); //i.e. CUSTPROPS#|#serviceLines=guid1!region=guid2
            else
                return string.Empty;
        }

        public static string EncodeDDValue(xc.xcDropDownList drpSource, string searchType)
        {
            if (drpSource.SelectedIndex <= 0 || drpSource.SelectedItem.Value == "NONE")
                return "";

            return string.Format("{0}{3}{1}{2} ", drpSource.ID.Substring(3), searchType, drpSource.SelectedItem.Value, divider);

        }

        public static void SetClickOnEnter(xc.xcTextBox txt, WebControl control)
        {
            // Pressing Enter (key code 13) clicks the element whose id is the control's UniqueID
            // and returns false to stop the default submit; other keys return true.
            txt.Attributes.Add("onkeydown",
    "if(event.which || event.keyCode){" +
    "if ((event.which == 13) || (event.keyCode == 13)) " +
    "{document.getElementById('" + control.UniqueID +
    "').click();return false;" +
    "}} else " +
    "{return true}; ");

        }
    }
}
