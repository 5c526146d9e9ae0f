/*
 * Drives ReportDataModel directly with inputs built in memory. A data set contract of string cells
 * is converted into a typed table, and rows are marked selected to build the selection XML sent
 * with a menu action. A nested dictionary of server menus is turned into MenuItem trees, whose
 * order, grouping and filtering are checked.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using galsaRio.Logic;
using selraDex.Model;
using selraDex.SLClient;
using Xunit;
using DataTable = Telerik.Data.DataTable;

namespace Belvovan.Tests
{
    /// <summary>
    /// 031_selraDex: the selection sent with a menu action, built from a loaded data set, and the
    /// action menu built from the server's menus. (Calls to SLClient.svc need the browser page.)
    /// </summary>
    public class SelraDexTests
    {
        static ObservableCollection<string> List(params string[] items)
        {
            return new ObservableCollection<string>(items);
        }

        /// <summary>
        /// Each row gives five cells in column order. The last column is declared Int32, so
        /// GetDataConverted parses it: the first test gets 12 back as an int and "x" back as null.
        /// </summary>
        static DataTable Load(ReportDataModel model, params ObservableCollection<string>[] rows)
        {
            var ds = new DataSetDataContract
            {
                ColumnNames = List("FARMGUID", "SITEGUID", "WEBGUID", "LISTGUID", "Items"),
                ColumnTypes = List("System.String", "System.String", "System.String", "System.String", "System.Int32"),
                data = new ObservableCollection<ObservableCollection<string>>(rows)
            };
            return model.GetDataConverted(ds);
        }

        [Fact]
        public void SelectedRowsOfALoadedDataSetBecomeTheSelectionXml()
        {
            var model = new ReportDataModel();
            // Three rows on the same farm, site and web: two on list l1, one of them with an
            // unparseable count, and one on l2.
            DataTable data = Load(model, List("f", "s", "w", "l1", "12"), List("f", "s", "w", "l1", "x"), List("f", "s", "w", "l2", "3"));
            Assert.Equal(12, data.Rows[0]["Items"]);
            Assert.Null(data.Rows[1]["Items"]);
            // With no row selected yet, no selection XML is produced.
            Assert.Equal("", model.BuildSelectionXML(data, NodeType.LIST, false));

            data.Rows.ForEach(r => r["Selected"] = true);
            // Selecting all three rows is expected to give only two Item elements, so the two l1
            // rows end up as one item.
            string xml = model.BuildSelectionXML(data, NodeType.LIST, false);
            // Splitting on "<Item " yields one more piece than there are elements, so subtracting
            // 1 counts them: two items give three pieces.
            Assert.Equal(2, xml.Split(new[] { "<Item " }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("<Item WEBGUID=\"w\" SITEGUID=\"s\" FARMGUID=\"f\" guid=\"l2\" type=\"LIST\" />", xml);
            // The same selection with the last flag set is expected to give NOMS instead of XML.
            Assert.Equal("NOMS", model.BuildSelectionXML(data, NodeType.LIST, true));

            DataTable noSite = Load(model, List("f", "", "w", "l1", "1"));
            noSite.Rows[0]["Selected"] = true;
            // A selected row whose SITEGUID is empty is expected to give NOINFO.
            Assert.Equal("NOINFO", model.BuildSelectionXML(noSite, NodeType.LIST, false));
        }

        [Fact]
        public void MenuKeepsTheTopOrderAndDropsExcludedActionsAndDoubleSeparators()
        {
            // One dictionary of five actions is shared by all three menus. It holds two separators
            // whose types differ only in case and one action carrying the NOSB exclusion, and its
            // keys are in a different order from the expected display order.
            var actions = new Dictionary<string, PTAction>
            {
                { "b", new PTAction { name = "Search", id = "F-SRCH", actiontype = "ACTION" } },
                { "a", new PTAction { name = "Report", id = "F-1", actiontype = "SPACTION" } },
                { "c", new PTAction { name = "-", id = "F-2", actiontype = "Separator" } },
                { "d", new PTAction { name = "-", id = "F-3", actiontype = "separator" } },
                { "e", new PTAction { name = "Hidden", id = "F-4", actiontype = "ACTION", exclusions = List("NOSB") } }
            };
            // Outer keys name the top menus and inner keys name groups. USER and WAP both use a
            // single-space group key.
            var menus = new Dictionary<string, Dictionary<string, Dictionary<string, PTAction>>>
            {
                { "USER", new Dictionary<string, Dictionary<string, PTAction>> { { " ", actions } } },
                { "WAP", new Dictionary<string, Dictionary<string, PTAction>> { { " ", actions } } },
                { "FARM", new Dictionary<string, Dictionary<string, PTAction>> { { "Reports", actions } } }
            };

            var built = new ReportDataModel().BuildMenu(menus);

            // The top menus come out as FARM, WAP, USER whatever the dictionary order, and FARM's
            // text is "Farm".
            Assert.Equal(new[] { "FARM", "WAP", "USER" }, built.Select(m => m.Code));
            Assert.Equal("Farm", built[0].Text);
            MenuItem group = Assert.Single(built[0].SubItems);
            // In the Reports group the expected order is F-1, F-SRCH, F-2. F-3, the separator
            // straight after F-2, is dropped, and F-4, excluded by NOSB, is missing.
            Assert.Equal(new[] { "F-1", "F-SRCH", "F-2" }, group.SubItems.Select(m => m.Code));
            Assert.Equal("../Images/FIND.png", group.SubItems[1].IconUrl.OriginalString);
            // WAP gets no subitems while USER gets three from the same actions, so the same
            // actions are handled differently per top menu.
            Assert.Empty(built[1].SubItems);
            Assert.Equal(3, built[2].SubItems.Count);
        }
    }
}
