using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;

using Navigation = Belvovan.Core.Logic.Navigation.Navigation;

namespace Belvovan.SPAccessAdmin
{
    public partial class SPAccessClient
    {
        /// <summary>
        /// Client object model form of Navigation.GetCustomizedTreeSP: the menu file of the
        /// "ControlPoint Menus" list of the configuration site. Without customizing, the file of
        /// that name (its id, target and description go to nav). Customizing, the files whose
        /// target is sModel: the culture's own (NAME.xml.ru-ru.xml) first, then the language's
        /// (NAME.ru.xml), else the plain ones; several are merged into one tree.
        /// </summary>
        public static XmlDocument GetCustomizedTreeSP(string fileName, bool blnCustomize, Navigation nav, string cnamelong, string cnameshort, string sModel)
        {
            XmlDocument doc = null;
            IxcCPWeb web = SPAccessClientC.GetConfigSite();
            ClientContext context = ((CPWebClient)web).GetContext();
            List menuList = GetMenuList(web, null);
            ListItemCollection items = menuList.GetItems(CamlQuery.CreateAllItemsQuery());
            context.Load(items);
            context.ExecuteQuery();

            List<ListItem> results = new List<ListItem>();
            List<ListItem> resultsSpec = new List<ListItem>();
            List<ListItem> resultsLangSpec = new List<ListItem>();
            foreach (ListItem item in items)
            {
                object leaf = item["FileLeafRef"];
                if (leaf == null)
                    continue;
                string nameLower = leaf.ToString().ToLower();
                if (!blnCustomize)
                {
                    if (nameLower == sModel)
                    {
                        results.Add(item);
                        nav.iMenuItemId = item.Id;
                        nav.sPrototype = item["Target"].ToString();
                        nav.sMenuDescription = item["Description"].ToString();
                    }
                }
                else if (GetOrigin(item) == sModel)
                {
                    if (nameLower.EndsWith(cnamelong + ".xml"))
                        resultsSpec.Add(item);
                    else if (nameLower.EndsWith(cnameshort + ".xml"))
                        resultsLangSpec.Add(item);
                    else
                    {
                        // A name with a middle part (NAME.custom.xml) is another variation.
                        int iLastDot = nameLower.LastIndexOf('.');
                        int iFirstDot = nameLower.IndexOf('.');
                        if (iFirstDot < 0 || iFirstDot == iLastDot)
                            results.Add(item);
                    }
                }
            }

            if (blnCustomize)
            {
                if (resultsSpec.Count > 0)
                    results = resultsSpec;
                else if (resultsLangSpec.Count > 0)
                    results = resultsLangSpec;
            }

            if (results.Count == 0)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "GetCustomizedTreeSP - File " + fileName + " does not exist", Navigation.NavigationTimingSwitch);
                return null;
            }

            for (int i = 0; i < results.Count; i++)
            {
                XmlDocument ndoc = new XmlDocument();
                LoadFile(results, context, i, ndoc, results[i]["FileRef"].ToString(), Navigation.NavigationTimingSwitch);
                doc = (doc == null) ? ndoc : nav.MergeTrees(doc, ndoc);
            }
            return doc;
        }
    }
}
