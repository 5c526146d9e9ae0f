/*
 * Collects navigation data for the browser script into a flat string dictionary whose keys join a
 * level prefix and a field suffix, for example FARMGUID, WAPNAME or SITETOOLTIP. populateAuxRes
 * always records the farm first. It then checks the type of the passed object and fills in that
 * level and each level above it, calling SetAux once per level.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;

using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Class helps to prepare navigation info for browser-based script
    /// </summary>
    public class NavAccess
    {
        public static Dictionary<string, string> populateAuxRes(object passedObject)
        {
            Dictionary<string, string> hshRes = new Dictionary<string, string>();

            IxcCPFarm farm = SPAccessC.GetCPFarm();
            SetAux("FARM", farm, hshRes, farm.Id);
            // The branches below test these casts in order, and only the first non-null one is
            // used. An object of none of these types yields only the farm entries.
            SPWebApplication wa = passedObject as SPWebApplication;
            SPSite siteNative = passedObject as SPSite;
            IxcCPSite siteCP = passedObject as IxcCPSite;
            SPWeb webNative = passedObject as SPWeb;
            IxcCPWeb webCP = passedObject as IxcCPWeb;
            IxcCPWap wapCP = passedObject as IxcCPWap;
            if (wa != null)
            {
                // Only the web application branch adds AltURLColl, which holds the id of its
                // alternate URL collection.
                hshRes.Add("AltURLColl", wa.AlternateUrls.Id.ToString());
                SetAux("WAP", SPAccessC.GetCPWap(wa), hshRes, wa.Id);
            }
            else if (siteNative != null)
            {
                SetAux("WAP", siteNative.WebApplication, hshRes, siteNative.WebApplication.Id);
                SetAux("SITE", siteNative, hshRes, siteNative.ID );
            }
            else if (siteCP != null)
            {
                IxcCPWap cpWap = SPAccessC.GetCPWap(siteCP);
                SetAux("WAP", cpWap, hshRes, cpWap.Id);
                SetAux("SITE", siteCP, hshRes, siteCP.ID);
            }
            else if (webNative != null)
            {
                // A native web walks up through its site collection to the web application,
                // producing WAP, SITE and WEB entries in turn.
                SetAux("WAP", webNative.Site.WebApplication, hshRes, webNative.Site.WebApplication.Id);
                SetAux("SITE", webNative.Site, hshRes, webNative.Site.ID);
                SetAux("WEB", webNative, hshRes, webNative.ID);
            }
            else if (webCP != null)
            {
                // A wrapped web reaches its site collection through ParentSite, and the web
                // application is resolved from that site.
                IxcCPSite siteP = webCP.ParentSite;
                IxcCPWap cpWap = SPAccessC.GetCPWap(siteP);
                SetAux("WAP", cpWap, hshRes, cpWap.Id);
                SetAux("SITE", siteP, hshRes, siteP.ID);
                SetAux("WEB", webCP, hshRes, webCP.ID);
            }
            else if (wapCP != null)
            {
                SetAux("WAP", wapCP, hshRes, wapCP.Id);
            }

            return hshRes;
        }

        public static void SetAux(string type, object pop, Dictionary<string, string> hshRsc, Guid id)
        {
            if (pop != null)
            {
                // Keys are set through the indexer, so a second call for the same type overwrites
                // the earlier values instead of throwing.
                hshRsc[type + "GUID"] = id.ToString();
                string name;
                string location;
                galsaRio.Logic.CPLock lockForSite;//not in use
                SPSite thisSite =  pop as SPSite;
                CPSite thisSiteColl = pop as CPSite;
                SPSite siteToUse = null;
               // Native and wrapped site collections both resolve to an SPSite, so their names
               // come from GetSiteCollectionNameAndLock; every other object goes through
               // GetDisplayName.
               if (thisSite != null) { siteToUse = thisSite; }
               else if(thisSiteColl != null){siteToUse=thisSiteColl.GetSPSite();}

                if (siteToUse != null) 
                { 
                    name = SPAccessC.GetSiteCollectionNameAndLock(siteToUse, out lockForSite, out location, false); 
                }
                else { name = SPAccessC.GetDisplayName(pop, false, false); }

                // Escapes @ and commas so the browser script can split on them, e.g. "A,B@C"
                // becomes "A&comma;B&atsign;C".
                name = name.Replace("@", "&atsign;");
                hshRsc[type + "NAME"] = name.Replace(",", "&comma;");

                // The tooltip gets the same @ and comma escaping as the name.
                string toolTip = SPAccessC.GetToolTip(pop);
                toolTip = toolTip.Replace("@", "&atsign;");
                hshRsc[type + "TOOLTIP"] = toolTip.Replace(",", "&comma;");
            }
        }
    }
}
