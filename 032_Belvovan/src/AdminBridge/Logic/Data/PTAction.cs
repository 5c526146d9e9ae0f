/*
 * PTAction describes one menu action, either built from explicit values or read from an XML
 * element, and is serialized through its DataMember fields. The comma-separated exclusion codes
 * drive every decision the class makes, and containsExclusion is the single lookup that
 * isActionMultiselect, isActionMultiFarm and ProceedWithAction all share. The XML constructor
 * defaults the action type to FARM and gives farm actions an "F-" id prefix. ProceedWithAction
 * combines the exclusion codes with the SharePoint version, the object model in use, the user's
 * role and configuration settings to decide whether to show the action.
 */
namespace Belvovan.AdminBridge.Logic.Data
{
    using System;
    using System.Web;
    
    using Belvovan.SPAccessAdmin;
    using Belvovan.SPAccessCore;
    using Belvovan.Core.Logic.CommonProcessing;

    using Microsoft.SharePoint.Client;

    using galsaRio.Logic;
    using System.Xml;
    using System.Runtime.Serialization;

    /// <summary>
    /// Only fields marked DataMember take part in data contract serialization, and all seven fields
    /// here carry it.
    /// </summary>
    [DataContract]
    public class PTAction
    {
        [DataMember]
        public string name;
        [DataMember]
        public string id;
        [DataMember]
        public string URL;
        [DataMember]
        public string toolTip;
        [DataMember]
        public string type;
        [DataMember]
        public string actiontype;
        /// <summary>
        /// This stays null when the XML element has no exclusions attribute, and containsExclusion
        /// treats null as an empty list.
        /// </summary>
        [DataMember]
        public string[] exclusions;

        public PTAction(string asName, string asID, string asURL, string asToolTip, string asType, string asActionType, string[] aexclusions)
        {
            name = asName;
            id = asID;
            URL = asURL;
            type = asType;
            actiontype = asActionType;
            exclusions = aexclusions;
            toolTip = asToolTip;
        }

        /// <summary>
        /// The action, name, URL and type attributes are required, because reading Value on a
        /// missing attribute throws NullReferenceException; exclusions and toolTip are optional.
        /// </summary>
        public PTAction(XmlNode action, string sType) 
        {
            // A missing type counts as FARM, so action="Backup" with no type gives the id
            // "F-Backup", while any other type keeps the id "Backup".
            if (string.IsNullOrEmpty(sType)) sType = "FARM";
                string actionid = action.Attributes["action"].Value;
            if (sType == "FARM")
                actionid = "F-" + actionid;
            string[] excl = null;
            // Split does not trim, so "NOMS, NOMF" stores " NOMF" with a leading space, and that
            // code will not match the exact comparison in containsExclusion.
            if (action.Attributes["exclusions"] != null)
                excl = action.Attributes["exclusions"].Value.Split(new char[]{','});

            this.name = action.Attributes["name"].Value;
            this.id = actionid;
            this.URL = action.Attributes["URL"].Value;
            this.type = sType;
            this.actiontype = action.Attributes["type"].Value;
            this.exclusions = excl;
            // A missing toolTip becomes an empty string rather than null.
            this.toolTip = action.Attributes["toolTip"] != null ?
                action.Attributes["toolTip"].Value : "";
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "noms" does not match "NOMS"; a null list
        /// returns false.
        /// </summary>
        public bool containsExclusion(string exclusion) {
            if (exclusions == null)
                return false;
            foreach (string excl in exclusions)
            {
                if (excl == exclusion)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only ACTION and VAACTION can be multiselect, and the NOMS code opts them out; ACTION
        /// with ["NOMS"] gives false, and ACTION with ["NOMF"] gives true.
        /// </summary>
        public bool isActionMultiselect()
        {
            return ((actiontype == "ACTION" || actiontype == "VAACTION") && !containsExclusion("NOMS"));
        }

        /// <summary>
        /// SPACTION is multi-farm whatever its exclusions are; ACTION and VAACTION are multi-farm
        /// unless NOMF is listed, and any other type is not.
        /// </summary>
        public bool isActionMultiFarm()
        {
            if (actiontype == "SPACTION")
                return true;
            return ((actiontype == "ACTION" || actiontype == "VAACTION") && !containsExclusion("NOMF"));
        }

        /// <summary>
        /// Verifies if the action to be appended. Based on the exclusions specified by the user
        /// </summary>
        /// <param name="nd"></param>
        /// <param name="CPZone"></param>
        /// <returns></returns>
        public bool ProceedWithAction(PTTreeNode nd, CPUserValues oUser, CPURLZone CPZone)
        {
            // The default is true, so an action with no exclusions is always appended. Every
            // branch below only sets false, so the result is false as soon as the condition of any
            // listed code holds. For example, ["NOSP7","NOBA"] on a version below SPV14 returns
            // false through NOSP7 even for a non-business-administrator. NOCA is skipped when nd
            // is null.
            bool bReturnStatus = true;
            //If the Action has exclusions
            if (exclusions != null && exclusions.Length > 0)
            {
                // Doesnt append if the action belongs to site which is central administration 
                if (nd != null && containsExclusion("NOCA") && SPAccessA.isURLCentralAdmin(nd, CPZone))
                    bReturnStatus = false;
                //Exclusion Check: Action involves Foundation Only
                else if (containsExclusion("NOWSS") && VersionCompatible.VersionNumber < SPVersion.SPV14
                    && SPAccessC.IsFoundationOnly())
                    bReturnStatus = false;                
                // If the user is Business Administrator
                else if (containsExclusion("NOBA") && oUser.isUserBusinessAdministrator)
                    bReturnStatus = false;
                // Exclude Foundation Only
                else if (containsExclusion("NOFOUND") && VersionCompatible.VersionNumber >= SPVersion.SPV14
                    && SPAccessC.IsFoundationOnly())
                    bReturnStatus = false;
                //Exclude SP7
                else if (containsExclusion("NOSP7") && VersionCompatible.VersionNumber < SPVersion.SPV14)
                    bReturnStatus = false;
                //Exclude SP15
                else if (containsExclusion("NOSP15") && VersionCompatible.VersionNumber == SPVersion.SPV15)
                    bReturnStatus = false;
                //Exclude SP16
                else if (containsExclusion("NOSP16") && VersionCompatible.VersionNumber == 16)
                    bReturnStatus = false;
                //include SP7 onlu
                else if (containsExclusion("SP7ONLY") && VersionCompatible.VersionNumber >= SPVersion.SPV14)
                    bReturnStatus = false;
                //ONLYSP15
                else if (containsExclusion("ONLYSP15") && (VersionCompatible.VersionNumber != SPVersion.SPV15 || SPAccessC.isClientOM))
                    bReturnStatus = false;
                // If the content is read only
                else if (containsExclusion("NOCDQ") && SNames.IsThisSetting("RestrictContent", "true"))
                    bReturnStatus = false;
                // If the action involves only client OM
                else if (containsExclusion("NOCLIENT") && SPAccessC.isClientOM)
                    bReturnStatus = false;
                // If the action involves only host OM
                else if (containsExclusion("HOSTONLY") && !SPAccessC.isClientOM)
                    bReturnStatus = false;
                // If the action connects to Project Server Conection
                else if (containsExclusion("PRJONLY") && string.IsNullOrEmpty(
                        CoreCommon.getAppSettings(@"PWA_ReportingConnectionString")))
                    bReturnStatus = false;

                //Exclude the Actions on Activity Reports
                else if (containsExclusion("ACTIVITY") && SNames.IsTrue("RestrictActivity"))
                    bReturnStatus = false;

                //Exclude the Actions for Pure SP
                else if (containsExclusion("NONA") && CoreCommon.isPureSP)
                    bReturnStatus = false;
            }
            // The result is true only when no listed exclusion code had its condition met.
            return bReturnStatus;
        }
    }

}
