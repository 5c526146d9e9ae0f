/*
 * Builds one RadRibbonBar XML definition per item type from the navigation tree's actions, caches
 * the set per user, and loads the definition for the type chosen in the drop-down into the page
 * ribbon. PopulateRibbonFiles writes the cache entry that btnLoad_Click reads, so it must run
 * first; Page_Load and btnLoad1_Click both call them in that order. For each tab,
 * CreateGroupWithContent splits the actions into visible buttons and an overflow menu, and
 * CreateGroup, CreateButton and CreateMenuItem append elements to the shared XmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using xcAdmin.Logic;
using Telerik.Web.UI;
using Belvovan.CommonCore;
using Belvovan.AdminBridge.Logic.Data;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using Belvovan.Lib;

namespace xcAdmin
{
    public class Ribbon : xcPage
    {
        protected System.Web.UI.ScriptManager ScriptManager;
        protected UpdatePanel updRibbon;
        protected HtmlForm form1;
        protected RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected RadAjaxPanel RadAjaxPanel1;
        protected RadRibbonBar TopRibbon;
        protected RadAjaxPanel RadAjaxPanel2;
        /// <summary>
        /// Its selected value must match an outer key of the type-action map, because btnLoad_Click
        /// uses that value to pick a cached ribbon.
        /// </summary>
        protected xcDropDownList drpTypes;
        protected xcLabel XcLabel1;
        /// <summary>
        /// Holds how many ribbon slots each group gets; PopulateRibbonFiles parses it.
        /// </summary>
        protected xcTextBox txtEntries;
        protected xcLabel XcLabel2;
        protected xcTextBox txtSkin;
        protected xcButton btnLoad;
        protected xcButton btnLoad1;

        /// <summary>
        /// Rebuilds the whole cached ribbon set on every request, postbacks included, and then
        /// loads the ribbon for the selected type.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            PopulateRibbonFiles(); // so we always can switch to the local ribbon file
            btnLoad_Click(null, null);

            // Handlers attached in code are not kept across postbacks, so they are attached again
            // on every load.
            TopRibbon.ButtonClick += new RibbonBarButtonClickEventHandler(TopRibbon_ButtonClick);
            TopRibbon.MenuItemClick += new RibbonBarMenuItemClickEventHandler(TopRibbon_MenuItemClick);
        }

        void TopRibbon_MenuItemClick(object sender, RibbonBarMenuItemClickEventArgs e)
        {

        }

        void TopRibbon_ButtonClick(object sender, RibbonBarButtonClickEventArgs e)
        {

        }



        protected void btnLoad_Click(object sender, EventArgs e)
        {
            string user = SPAccessC.GetUserName();
            // The user name is part of the key, so each user has a separate cached set; the lookup
            // yields null when nothing has been stored yet.
            Dictionary<string, string> ht = (Dictionary<string, string>)xcCache.getStoredCacheObject("typeRibbonFiles" + user, false);
                        
            
            // If no type is selected or the cache lacks it, nothing is loaded and the ribbon keeps
            // its current content.
            if ((drpTypes.SelectedItem != null) && (ht != null) && (ht.ContainsKey(drpTypes.SelectedItem.Value)))
            {
                string theContent = ht[drpTypes.SelectedItem.Value];
                TopRibbon.LoadXml(theContent);
                RadAjaxPanel1.RaisePostBackEvent(null);
            }
        }

        protected void btnLoad1_Click(object sender, EventArgs e)
        {
            PopulateRibbonFiles(); // so we always can switch to the local ribbon file
            btnLoad_Click(null, null);
        }

        public void PopulateRibbonFiles()
        {
            string sRibbonEntries = txtEntries.Text;
            int iRibbonEntries = 5;
            // TryParse sets the value to 0 on failure, so the default of 5 is restored for empty
            // or non-numeric text; a negative number passes through to CreateGroupWithContent.
            if (!int.TryParse(sRibbonEntries, out iRibbonEntries)) iRibbonEntries = 5;

            TreeNavigation icn = new TreeNavigation(this);  
            icn.PopulateTypes();

            // The outer key is the type and becomes the cache key; the sorted inner key is the tab
            // name, so tabs are added in key order; the innermost dictionary holds that tab's
            // actions.
            Dictionary<string, SortedDictionary<String, Dictionary<string, PTAction>>> ta = icn.getTypeActions();
            Dictionary<string, string> ht = new Dictionary<string, string>();
            if (ta != null)
            {
                foreach (string key in ta.Keys)
                {
                    XmlDocument doc = new XmlDocument();
                    XmlElement rootel = doc.CreateElement("RibbonBar");
                    rootel.SetAttribute("Width", "100%");
                    rootel.SetAttribute("style", "max-width: 1200px");
                    rootel.SetAttribute("Skin", txtSkin.Text);
                    doc.AppendChild(rootel);
                    SortedDictionary<string, Dictionary<string, PTAction>> act = ta[key];
                    if (act != null)
                    {
                        foreach (string inner in act.Keys)
                        {
                            Dictionary<string, PTAction> lact = act[inner];
                            if (lact != null)
                            {
                                string tabName = inner;
                                // A blank or whitespace-only tab name is treated the same as a tab
                                // named "Home".
                                if (inner.Trim() == "") tabName = "Home";
                                XmlElement tabel = doc.CreateElement("Tab");
                                tabel.SetAttribute("Text", tabName);
                                rootel.AppendChild(tabel);
                                // The Home tab puts every non-SEPARATOR action into a single group
                                // as buttons, with no overflow menu, whatever the entry count.
                                if (tabName == "Home")
                                {
                                    XmlElement group = CreateGroup(doc, tabName, tabel);
                                    foreach (PTAction act1 in lact.Values)
                                    {
                                        if (act1.actiontype != "SEPARATOR")
                                            CreateButton(icn, doc, group, act1, false);
                                    }
                                }
                                else
                                {
                                    List<PTAction> actionslist = new List<PTAction>();
                                    List<PTAction> splist = new List<PTAction>();
                                    List<PTAction> vaactionslist = new List<PTAction>();
                                    // On other tabs, any action whose actiontype is not ACTION,
                                    // SPACTION or VAACTION is dropped.
                                    foreach (PTAction act1 in lact.Values)
                                    {
                                        if (act1.actiontype == "ACTION")
                                            actionslist.Add(act1);
                                        else if (act1.actiontype == "SPACTION")
                                            splist.Add(act1);
                                        else if (act1.actiontype == "VAACTION")
                                            vaactionslist.Add(act1);
                                    }

                                    bool hasItems = false;
                                    // The results are ORed, so the tab stays if at least one of
                                    // the three lists had actions; otherwise the tab is removed
                                    // below.
                                    hasItems = CreateGroupWithContent(iRibbonEntries, icn, doc, tabel, actionslist, "Actions", "Run an action", "Images/TelerikToolBarAction.png");
                                    hasItems |= CreateGroupWithContent(iRibbonEntries, icn, doc, tabel, splist, "SharePoint", "Go to SharePoint", "Images/TelerikToolBarSP.png");
                                    hasItems |= CreateGroupWithContent(iRibbonEntries, icn, doc, tabel, vaactionslist, "Analysis", "Analyze", "Images/TelerikToolBarAnalysis.png");

                                    if (!hasItems)
                                        rootel.RemoveChild(tabel);
                                }
                            }
                        }
                    }
                    // TopRibbon.LoadXml later reads this serialized string.
                    string content = doc.InnerXml;
                    ht.Add(key, content);
                }
                string user = SPAccessC.GetUserName();
                // The cache is written only when the type-action map was not null.
                xcCache.StoreCacheObject(ht, "typeRibbonFiles" + user, -1);
            }
        }

        private static bool CreateGroupWithContent(int iRibbonEntries, TreeNavigation tv, XmlDocument doc, XmlElement tabel, List<PTAction> actionslist, 
                                                   string GroupName, string MenuText, string ImageUrl)
        {
            if (actionslist.Count > 0)
            {
                XmlElement menuel = null;
                XmlElement groupel = CreateGroup(doc, GroupName, tabel);

                // Because this check comes after CreateGroup, a negative count leaves an empty
                // group in the tab and returns false.
                if (iRibbonEntries < 0 || iRibbonEntries == int.MinValue)
                    return false;

                // One slot is kept for the menu. With 5 entries and 8 actions, indices 0 to 3
                // become buttons and 4 to 7 become items under one "More..." menu.
                int presentedEntries = iRibbonEntries - 1;
                for (int i = 0; i < actionslist.Count; i++)
                {
                    if (i < presentedEntries)
                    {
                        // A SEPARATOR entry adds no button but still uses up one of the visible
                        // slots.
                        if (actionslist[i].type != "SEPARATOR")
                            CreateButton(tv, doc, groupel, actionslist[i], false);
                    }
                    else
                    {
                        if (menuel == null)
                        {
                            menuel = doc.CreateElement("Menu");
                            // With 0 entries, presentedEntries is -1, so every action goes into
                            // one large menu labelled with MenuText and ImageUrl instead of
                            // "More...".
                            menuel.SetAttribute("Size", iRibbonEntries == 0 ? "Large": "Medium");
                            menuel.SetAttribute("Text", iRibbonEntries == 0 ? MenuText: "More...");
                            menuel.SetAttribute("ImageUrl", iRibbonEntries == 0 ? ImageUrl : tv.getImagebyType(actionslist[0].actiontype));
                            groupel.AppendChild(menuel);
                        }

                        // No separator filter is applied here, so every overflow action becomes a
                        // menu item.
                        CreateMenuItem(tv, doc, menuel, actionslist[i]);
                    }
                }
            }

            return actionslist.Count > 0;
        }

        private static XmlElement CreateButton(TreeNavigation tv, XmlDocument doc, XmlElement group, PTAction act, bool isLarge)
        {
            XmlElement el = doc.CreateElement("Button");
            el.SetAttribute("Size", isLarge ? "Large" : "Medium");
            el.SetAttribute("Text", act.name);
            String imageUrl = "";
            // Actions whose id contains "SRCH" get the FIND.gif image. The folder depends on the
            // PureSP setting; all other actions use the image for their action type.
            if (!string.IsNullOrEmpty(act.id) && act.id.IndexOf("SRCH") >= 0)
            {
                String pureandclassicImagePath = SNames.IsTrue("PureSP") ? CoreCommon.FSLayoutsBelvovan() + "images/" : "images/";
                imageUrl = String.Format("{0}{1}", pureandclassicImagePath, "FIND.gif");
            }
            else
            {
                imageUrl = tv.getImagebyType(act.actiontype);
            }
            el.SetAttribute("ImageUrl", imageUrl);
            // The action id is stored in ImageAltText and is the only attribute here that ties the
            // element to its PTAction.
            el.SetAttribute("ImageAltText", act.id);
            group.AppendChild(el);
            return el;
        }

        private static XmlElement CreateMenuItem(TreeNavigation tv, XmlDocument doc, XmlElement group, PTAction act)
        {
            XmlElement el = doc.CreateElement("MenuItem");
            el.SetAttribute("Text", act.name);
            // Menu items always take the image for their action type, with no special case for
            // search actions.
            String imageUrl = tv.getImagebyType(act.actiontype);
            el.SetAttribute("ImageUrl", imageUrl);
            el.SetAttribute("ImageAltText", act.id);
            group.AppendChild(el);
            return el;
        }

        private static XmlElement CreateGroup(XmlDocument doc, string text, XmlElement tabel)
        {
            XmlElement el = doc.CreateElement("Group");
            el.SetAttribute("Text", text);
            tabel.AppendChild(el);
            return el;
        }
    }
}
