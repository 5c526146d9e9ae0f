/*
 * Builds a name/value DataTable describing a SharePoint object's public properties by reflection
 * and returns it as a DataView for display, optionally reshaped by an XSLT stylesheet. GetTypeData
 * is the main path. It turns a short class name such as "SPWeb" into a full type name inside the
 * Microsoft.SharePoint assembly already loaded in the AppDomain, then reads each suitable property
 * of the passed object. Some values get localized unit suffixes, and each row goes through
 * AddDataRow into the table made by CreateTypeInfoDataTable. Property names are localized through
 * GetResourceStr, which relies on a lazily created ResourceManager and a culture captured when an
 * instance is constructed. The remaining static helpers return a GUID, URL, type name or display
 * name for farm, web application, site and web objects.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Globalization;

#region SharePoint API SPObject Specific
using Microsoft.SharePoint;
using Belvovan.SPAccessCore;
#endregion

#region Reports related UI 
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
#endregion

#region Common core, SPCommon and SPObject types
using Belvovan.CommonCore;
using Belvovan.SPObjects;
using Belvovan.SPAccessAdmin;
#endregion

namespace galsaRio.Logic
{
    public class ObjProperties
    {
        #region Public Properties
        // This is a constant describing the name of the Table we're building...
        private const string PROPERTY_TABLE_NAME = "PropertyTable";

        // This should be "Microsoft.SharePoint"...
        internal string AssemblyName = "Microsoft.SharePoint";

        // This is an indicator whether we need to transform the resulting "Property"
        // DataSet into its Xml view, apply a predefined XSLT Transformation and 
        // convert it back into a DataSet...
        internal bool UseXSLTTransformation = false;

        // This indicates whether the returning PropertyTable should be sorted
        // by the PropertyName column or not...
        internal bool SortByPropertyName = true;

        #endregion
        /// <summary>
        /// resourceCulture is static, so each new instance replaces the culture used by every later
        /// GetResourceStr call. Before any instance exists it is null, which
        /// ResourceManager.GetString treats as the current UI culture.
        /// </summary>
        public ObjProperties(){
            resourceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }
        // This function was added mainly for the debugging purpose in order to 
        // be able to generate plain Xml files with differently shaped internal XML data...
        internal void TransformDataSetToXML(DataSet ds, string TransformXslFileName,
            string OutFileName)
        {
            XmlTextWriter writer = null;
            XmlDataDocument xmlDoc = null;
            XslCompiledTransform xslTransform = null;
			
            try {
                // XmlDataDocument exposes the DataSet's tables as XML, so the stylesheet sees the
                // DataSet name as root and each table row as an element.
                xmlDoc = new XmlDataDocument(ds);
                xslTransform = new XslCompiledTransform();
				
                // A missing stylesheet raises an ApplicationException before the output file is
                // touched.
                if (File.Exists(TransformXslFileName)) {
                    xslTransform.Load(TransformXslFileName);
                }
                else {
                    throw new System.ApplicationException("Cannot find the file " + 
                        TransformXslFileName);
                }

                // An existing output file is removed first so the writer starts a fresh file.
                if (File.Exists(OutFileName)) {
                    File.Delete(OutFileName);
                }
                

                // The writer is closed in the finally block even if the transform throws, which
                // leaves a partial file behind.
                writer = new XmlTextWriter(OutFileName, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 3;
                writer.WriteStartDocument();
                xslTransform.Transform(xmlDoc, null, writer);
            }finally {
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// Round-trips through a file on disk: transform to OutXmlFileName, read it back into a new
        /// DataSet, then optionally delete it. If the file is absent after the transform, an
        /// ApplicationException is raised.
        /// </summary>
        internal DataSet GetTransformedDataSet(DataSet ds, string TransformXslFileName,
            string OutXmlFileName, bool RemoveOutFile)
        {
            DataSet transformed = new DataSet();

            TransformDataSetToXML(ds, TransformXslFileName, OutXmlFileName);

            if (File.Exists(OutXmlFileName)) {
                transformed.ReadXml(OutXmlFileName);
                if (RemoveOutFile == true) {
                    File.Delete(OutXmlFileName);
                }
            }
            else {
                throw new System.ApplicationException("Cannot locate the output XML file "
                    + OutXmlFileName);
            }
            return transformed;
        }
		
        internal DataSet GetTransformedDataSet(DataSet ds, string TransformXslFileName)
        {
            // Same transform as the file-based overload, but the output stays in a MemoryStream
            // and is read straight back into a new DataSet.
            DataSet transformed = new DataSet();
            XmlDataDocument xmlDoc = null;
            XslCompiledTransform xslTransform = null;
            XmlTextWriter writer = null;
            MemoryStream xstream = null;
			
            try {
                xmlDoc = new XmlDataDocument(ds);
                xstream = new MemoryStream();
                xslTransform = new XslCompiledTransform();
			
                if (File.Exists(TransformXslFileName)) {
                    xslTransform.Load(TransformXslFileName);
                }
                else {
                    throw new System.ApplicationException("Cannot find the file " + 
                        TransformXslFileName);
                }
                writer = new XmlTextWriter(xstream, Encoding.UTF8);
                writer.Formatting = Formatting.None;
                writer.WriteStartDocument();
                writer.Flush();
                xslTransform.Transform(xmlDoc, null, writer);
                // The writer has left the stream at its end, so the position is reset to 0 for
                // ReadXml to read what was written.
                xstream.Position = 0;
                transformed.ReadXml(xstream);
            } finally {
                if (xstream != null) xstream.Close();
            }
            return transformed;
        }

        /// <summary>
        /// Loads the stylesheet from its text rather than a file. GetTypeData uses it with the text
        /// from GetXSLTDefinition.
        /// </summary>
        internal DataSet GetTransStrDataSet(System.Data.DataSet ds, 
                                            string XslString)
        {
            DataSet transformed = new DataSet();
            XmlDataDocument xmlDoc = null;
            XmlTextWriter writer = null;
            MemoryStream xstream = null;
            XmlReader xReader = null;
			
            try {
                // A null DataSet or an empty stylesheet string raises an ApplicationException
                // before any stream is created.
                if (ds == null)
                    throw new System.ApplicationException("Invalid DataSet parameter value!");

                if (string.IsNullOrEmpty(XslString))
                    throw new System.ApplicationException("Invalid string parameter value!");
				
                xmlDoc = new XmlDataDocument(ds);
                xstream = new MemoryStream();
                XmlTextReader xslTextReader = new XmlTextReader(new StringReader(XslString));
                // DTD processing is prohibited, so a stylesheet string containing a DTD fails to
                // load.
                xslTextReader.DtdProcessing = DtdProcessing.Prohibit;
                xReader = xslTextReader;
                XslCompiledTransform xslTransform = 
                    new XslCompiledTransform();
                xslTransform.Load(xReader);
                writer = new XmlTextWriter(xstream, Encoding.UTF8);
                writer.Formatting = Formatting.None;
                writer.WriteStartDocument();
                writer.Flush();
                xslTransform.Transform(xmlDoc, null, writer);
                xstream.Position = 0;
                transformed.ReadXml(xstream);
            } finally {
                // The stylesheet reader and the output stream are closed whether or not the
                // transform succeeds.
                if (xReader != null) xReader.Close();
                if (xstream != null) xstream.Close();
            }
            return transformed;
        }

        /// <summary>
        /// Only the web application type yields a stylesheet path. Every other type name, including
        /// unknown and empty ones, returns an empty string.
        /// </summary>
        private string GetXSLTFileName(string typename)
        {
            string FileName = string.Empty;
            string strType = GetStrValue(typename);

            if (strType != string.Empty) {
                switch (strType) {
                    case TYPE_NAME_FARM:
                        {
                            break;
                        }
                    case TYPE_NAME_WEB_SERVICE:
                        {
                            break;
                        }
                    case TYPE_NAME_WEB_APP:
                        {
                            FileName = @"C:\XMLOutput\SPWebApplication.xsl";
                            break;
                        }
                    case TYPE_NAME_SITE:
                        {
                            break;
                        }
                    case TYPE_NAME_GROUP:
                        {
                            break;
                        }
                    case TYPE_NAME_LIST:
                        {
                            break;
                        }
                    case TYPE_NAME_USER:
                        {
                            break;
                        }
                    case TYPE_NAME_WEB:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            return FileName;
        }

        /// <summary>
        /// Only the web application type has a stylesheet. It copies each PropertyTable row under
        /// DocumentElement, gives five known properties friendlier names, passes AlertsLimited and
        /// AlertsMaximum through unchanged, and drops every other row. All other types get an empty
        /// string, which makes GetTypeData skip the transform.
        /// </summary>
        private string GetXSLTDefinition(string typename)
        {
            string XSLDef = string.Empty;
            string strType = GetStrValue(typename);

            if (strType != string.Empty) {
                switch (strType) {
                    case TYPE_NAME_FARM:
                        {
                            break;
                        }
                    case TYPE_NAME_WEB_SERVICE:
                        {
                            break;
                        }
                    case TYPE_NAME_WEB_APP:
                        {
                            XSLDef = "<?xml version=\"1.0\" ?> " +
                                "<xsl:stylesheet xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" version=\"1.0\"> " +
                                "<xsl:output omit-xml-declaration=\"no\" method=\"xml\" version=\"1.0\" indent=\"yes\"/> " +
                                "<xsl:template match=\"/\"> " +
                                "<DocumentElement> " +
                                "<xsl:for-each select=\"DocumentElement/PropertyTable\"> " +
                                "<xsl:choose> " + " <xsl:when test=\"PropertyName='SelfServiceSiteCreationEnabled'\"> " +
                                "<PropertyTable> " + "\t<PropertyName>Self Service Site Creation Enabled</PropertyName> " +
                                "\t<PropertyValue><xsl:value-of select=\"PropertyValue\" /></PropertyValue> " + 
                                "</PropertyTable> " + "</xsl:when> " + " " +
                                "<xsl:when test=\"PropertyName='IsPaired'\"> " +
                                "<PropertyTable> " + "    <PropertyName>Is Paired</PropertyName> " +
                                "    <PropertyValue><xsl:value-of select=\"PropertyValue\" /></PropertyValue> " + "</PropertyTable> " +
                                "</xsl:when> " + " " +
                                "<xsl:when test=\"PropertyName='CanMigrate'\"> " +
                                "<PropertyTable> " + "    <PropertyName>Can it Migrate somewhere?</PropertyName> " +
                                "\t<PropertyValue><xsl:value-of select=\"PropertyValue\" /></PropertyValue> " + "</PropertyTable> " +
                                "</xsl:when> " + " " +
                                "<xsl:when test=\"PropertyName='ChangeLogExpirationEnabled'\"> " +
                                "<PropertyTable> " + "    <PropertyName>Is Change Log Expiration Enabled?</PropertyName> " +
                                "    <PropertyValue><xsl:value-of select=\"PropertyValue\" /></PropertyValue> " + "</PropertyTable> " +
                                "</xsl:when> " + " " +
                                "<xsl:when test=\"PropertyName='AlertsEnabled'\"> " +
                                "<PropertyTable> " +
                                "    <PropertyName>A funny property named &quot;AlertsEnabled&quot;</PropertyName> " +
                                "    <PropertyValue><xsl:value-of select=\"PropertyValue\" /></PropertyValue> " +
                                "</PropertyTable> " + "</xsl:when> " + " " +
                                "<!-- The following two properties are left " + "\"as is\" -->" + " " +
                                "<xsl:when test=\"PropertyName='AlertsLimited'\"> " + "  <PropertyTable> " +
                                "    <PropertyName><xsl:value-of select=\"PropertyName\" /></PropertyName> " +
                                "    <PropertyValue><xsl:value-of select=\"PropertyValue\" /></PropertyValue> " +
                                "  </PropertyTable> " + "</xsl:when> " + " " +
                                "<xsl:when test=\"PropertyName='AlertsMaximum'\"> " + "  <PropertyTable> " +
                                "    <PropertyName><xsl:value-of select=\"PropertyName\" /></PropertyName> " +
                                "    <PropertyValue><xsl:value-of select=\"PropertyValue\" /></PropertyValue> " +
                                "  </PropertyTable> " + "</xsl:when> " +
                                "    <xsl:otherwise> " +
                                "<!-- The values not listed above will be dropped altogether... --> " +
                                "</xsl:otherwise> " + "   " + "</xsl:choose> " + "</xsl:for-each> " +
                                " " + "</DocumentElement> " + "</xsl:template> " + "</xsl:stylesheet> ";
                            break;
                        }
                    case TYPE_NAME_SITE:
                        {
                            break;
                        }
                    case TYPE_NAME_GROUP:
                        {
                            break;
                        }
                    case TYPE_NAME_LIST:
                        {
                            break;
                        }
                    case TYPE_NAME_USER:
                        {
                            break;
                        }
                    case TYPE_NAME_WEB:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            return XSLDef;
        }
        /// <summary>
        /// Turns a numeric time zone id string into the description of the matching entry in
        /// SPRegionalSettings.GlobalTimeZones. Non-numeric input, an unmatched id or an exception
        /// returns the input unchanged.
        /// </summary>
        private static string GetTimeZoneName(string sTimeZoneId)
        {
            string sRetVal = sTimeZoneId;

            try {
                int nTimeZoneId;

                if (int.TryParse(sTimeZoneId, out nTimeZoneId)) {
                    foreach (SPTimeZone oTimeZone in SPRegionalSettings.GlobalTimeZones) {
                        if (oTimeZone.ID == nTimeZoneId) {
                            sRetVal = oTimeZone.Description;
                            break;
                        }
                    }
                }
            } catch {
            }
            return sRetVal;
        }
        /// <summary>
        /// Null or empty input becomes an empty string and anything else is trimmed, so a
        /// whitespace-only type name is treated by callers as no type at all.
        /// </summary>
        public static string GetStrValue(string source)
        {
            if (!string.IsNullOrEmpty(source)) {
                return source.Trim();
            }
            return string.Empty;
        }
        /// <summary>
        /// A GUID is returned only when the runtime type's full name ends with the trimmed sptype.
        /// For example, an SPSite with "SPSite" gives its ID, while a mismatch or an unlisted type
        /// name gives an empty string.
        /// </summary>
        public static string GetStringGUID(object SPObj, string sptype)
        {
            string sGUID = string.Empty;
            Type classType = null;

            if (SPObj != null) {
                classType = SPObj.GetType();

                string strType = GetStrValue(sptype);
                if (strType != string.Empty && classType.FullName.EndsWith(strType)) {
                    switch (strType) {
                        case TYPE_NAME_FARM:
                            {
                                sGUID = (SPObj as Microsoft.SharePoint.Administration.SPFarm).Id.ToString();
                                break;
                            }
                        case TYPE_NAME_WEB_APP:
                            {
                                sGUID = (SPObj as Microsoft.SharePoint.Administration.SPWebApplication).Id.ToString();
                                break;
                            }
                        case TYPE_NAME_SITE:
                            {
                                sGUID = (SPObj as Microsoft.SharePoint.SPSite).ID.ToString();
                                break;
                            }
                        case TYPE_NAME_WEB:
                            {
                                sGUID = (SPObj as Microsoft.SharePoint.SPWeb).ID.ToString();
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
            return sGUID;
        }

        /// <summary>
        /// Converts the CP zone value through SPAccessC.GetSPUrlZone and delegates to the
        /// SharePoint-zone overload.
        /// </summary>
        public static string GetStringURL(object SPObj, string sptype, CPURLZone zone)
        {
            return GetStringURL(SPObj, sptype, SPAccessC.GetSPUrlZone(zone));
        }
        public static string GetStringURL(object SPObj, string sptype, Microsoft.SharePoint.Administration.SPUrlZone zone)
        {
            string sURL = string.Empty;
            Type classType = null;

            if (SPObj != null) {
                classType = SPObj.GetType();

                string strType = GetStrValue(sptype);
                if (strType != string.Empty) {
                    // Unlike GetStringGUID, a match on the direct base type's name is also
                    // accepted, so an object of a class derived one level from the named type
                    // still gets a URL.
                    if (classType.FullName.EndsWith(strType) == true ||
                        classType.BaseType.FullName.EndsWith(strType) == true) {
                        switch (strType) {
                            case TYPE_NAME_FARM:
                                {
                                    // For the farm the URL comes from the central administration
                                    // address for the requested zone.
                                    sURL = SPAccess.getCentralAdminURL(zone);

                                    break;
                                }
                            case TYPE_NAME_WEB_APP:
                                {
                                    Microsoft.SharePoint.Administration.SPWebApplication WebApplication = SPObj as Microsoft.SharePoint.Administration.SPWebApplication;
                                    if (WebApplication != null)
                                    {

                                        // For a web application the URL is resolved by SPAccessC
                                        // from the application alone.
                                        sURL = SPAccessC.GetAlternateUrlForWorkingZone(WebApplication);
                                    }
                                    break;
                                }
                            case TYPE_NAME_SITE:
                                {
                                    Microsoft.SharePoint.SPSite Site = SPObj as Microsoft.SharePoint.SPSite;
                                    
                                    if (Site != null) {
                                        sURL = Site.Url;
                                    }
                                    break;
                                }
                            case TYPE_NAME_WEB:
                                {
                                    Microsoft.SharePoint.SPWeb Web = SPObj as Microsoft.SharePoint.SPWeb;

                                    if (Web != null) {
                                        sURL = Web.Url;
                                    }
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                }
            }
            return sURL;
        }

        public static string GetObjTypeName(object SPObj)
        {
            string sTypeName = string.Empty;
            if (SPObj != null) {
                sTypeName = SPObj.GetType().Name;
            }
            return sTypeName;
        }
        public static string GetObjName(object SPObj)
        {
            string sObjName = string.Empty;
            if (SPObj != null) {
                // A null object gives an empty string, and otherwise the display name comes from
                // SPAccessA with both flags false.
                sObjName = SPAccessA.GetDisplayName(SPObj, false, false);
            }
            return sObjName;
        }

        #region Private Members
        /// <summary>
        /// Short SharePoint class names. Inputs are matched against these after trimming, runtime
        /// type names are matched by suffix, and GetTypeData prefixes them with a namespace
        /// constant to form full type names.
        /// </summary>
        private const string TYPE_NAME_FARM = "SPFarm";
        private const string TYPE_NAME_WEB_SERVICE = "SPWebService";
        private const string TYPE_NAME_WEB_APP = "SPWebApplication";
        private const string TYPE_NAME_SITE = "SPSite";
        private const string TYPE_NAME_WEB = "SPWeb";
        private const string TYPE_NAME_GROUP = "SPGroup";
        private const string TYPE_NAME_LIST = "SPList";
        private const string TYPE_NAME_USER = "SPUser";

        /// <summary>
        /// The trailing dot lets a class name be appended directly, as in "Microsoft.SharePoint." +
        /// "SPWeb".
        /// </summary>
        private const string NAMESPACE_SP = "Microsoft.SharePoint.";
        private const string NAMESPACE_SP_ADMIN = "Microsoft.SharePoint.Administration.";
       
        public const string PROPERTY_TABLE_COLUMN_NAME_PROP_NAME = "PropertyName";
        /// <summary>
        /// AddDataRow cuts names to this length, and the PropertyName column's MaxLength uses the
        /// same value.
        /// </summary>
        private const int PROPERTY_TABLE_COLUMN_NAME_PROP_NAME_MAXLEN = 256;

        private const string PROPERTY_TABLE_COLUMN_NAME_PROP_DISPLAY_NAME = "DisplayName";
        private const int PROPERTY_TABLE_COLUMN_NAME_PROP_DISPLAY_NAME_MAXLEN = 256;

        private const string PROPERTY_TABLE_COLUMN_NAME_IS_VISIBLE = "IsVisible";

        public const string PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE = "PropertyValue";
        /// <summary>
        /// AddDataRow cuts values to this length, and the PropertyValue column's MaxLength uses the
        /// same value.
        /// </summary>
        private const int PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE_MAXLEN = 4000;

        /// <summary>
        /// Created on the first read of ResourceManager and reused afterwards. It loads the
        /// "Resources.Properties" resources from the App_GlobalResources assembly.
        /// </summary>
        private static ResourceManager resourceMan;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new ResourceManager("Resources.Properties", Assembly.Load("App_GlobalResources"));
                }
                return resourceMan;
            }
        }
        private static CultureInfo resourceCulture;

        /// <summary>
        /// Falls back to the key itself when no resource is found, and to the "NA" resource only if
        /// the key is also empty. For example, "AlertsEnabled" without a resource entry stays
        /// "AlertsEnabled".
        /// </summary>
        public static string GetResourceStr(string source)
        {
            string sRetVal = ResourceManager.GetString(source, resourceCulture);
            if (string.IsNullOrEmpty(sRetVal)) sRetVal = source;

            if (string.IsNullOrEmpty(sRetVal)) sRetVal = ResourceManager.GetString("NA", resourceCulture);

            return sRetVal;
        }

        /// <summary>
        /// Maps the codes FARM, WAP, SITE, WEB, GROUP and LIST to class names after trimming, with
        /// a case-sensitive comparison. For example, " WAP " gives "SPWebApplication", an empty
        /// input gives null, and any other code throws.
        /// </summary>
        public string GetSPObjectTypeStr(string xcType)
        {
            string SPTypeString = null;

            string strType = GetStrValue(xcType);
            if (strType != string.Empty) {
                if (strType == "FARM") {
                    SPTypeString = TYPE_NAME_FARM;
                }
                else if (strType == "WAP") {
                    SPTypeString = TYPE_NAME_WEB_APP;
                }
                else if (strType == "SITE") {
                    SPTypeString = TYPE_NAME_SITE;
                }
                else if (strType == "WEB") {
                    SPTypeString = TYPE_NAME_WEB;
                }
                else if (strType == "GROUP") {
                    SPTypeString = TYPE_NAME_GROUP;
                }
                else if (strType == "LIST") {
                    SPTypeString = TYPE_NAME_LIST;
                }
                else {
                    throw new Exception("Unexpected type: " + strType);
                }
            }
            return SPTypeString;
        }

        /// <summary>
        /// Returns null when the type name is empty, the type is not found in the assembly, obj is
        /// null, or no rows were produced. typename must be a class name such as "SPWeb", not a
        /// code such as "WEB".
        /// </summary>
        public DataView GetTypeData(string typename, object obj)
        {
            Assembly assembly = null;
            DataView dv = null;
            DataTable dt = null;
            PropertyInfo[] pi = null;
            Type classType = null;
            string strType;
            bool useStartWith = false;
            string TypeFileName = string.Empty;
            string TypeName = string.Empty;
            string Namespace = string.Empty;
            object oProp = null;
            bool canReadValue;

            bool blAppTzFmt = false;
            bool blAppMbFmt = false;
            bool blAppBytesFmt = false;
            bool blAppDaysFmt = false;
            bool blAppPercentFmt = false;
            bool blAppDaysSFmt = false;
            bool blIsWebTemplateIDProperty = false;
            bool blIsWebTemplateProperty = false;

            string sMB = string.Empty;
            string sBytes = string.Empty;
            string sDays = string.Empty;
            string sWebTemplate = string.Empty;

            try {
                // If the labels cannot be read they stay empty, and a suffixed value like "100 "
                // is then trimmed back to "100" by AddDataRow.
                sMB = xcAdminResources.Label_MB;
                sBytes = xcAdminResources.Label_Bytes;
                sDays = xcAdminResources.Label_Days;
            }
            catch
            {
            }

            dt = CreateTypeInfoDataTable(PROPERTY_TABLE_NAME);

            strType = GetStrValue(typename);
            if (strType != string.Empty) {
                // Farm, web service and web application live in the administration namespace, and
                // every other name, including unknown ones, is looked up in Microsoft.SharePoint.
                // Only SPSite sets useStartWith, which later admits SPUser and SPContentDatabase
                // properties.
                switch (strType) {
                    case TYPE_NAME_FARM:
                        {
                            Namespace = NAMESPACE_SP_ADMIN;
                            break;
                        }
                    case TYPE_NAME_WEB_SERVICE:
                        {
                            Namespace = NAMESPACE_SP_ADMIN;
                            break;
                        }
                    case TYPE_NAME_WEB_APP:
                        {
                            Namespace = NAMESPACE_SP_ADMIN;
                            break;
                        }
                    case TYPE_NAME_SITE:
                        {
                            Namespace = NAMESPACE_SP;
                            useStartWith = true;
                            break;
                        }
                    case TYPE_NAME_GROUP:
                        {
                            Namespace = NAMESPACE_SP;
                            break;
                        }
                    case TYPE_NAME_LIST:
                        {
                            Namespace = NAMESPACE_SP;
                            break;
                        }
                    case TYPE_NAME_USER:
                        {
                            Namespace = NAMESPACE_SP;
                            break;
                        }
                    case TYPE_NAME_WEB:
                        {
                            Namespace = NAMESPACE_SP;
                            break;
                        }
                    default:
                        {
                            Namespace = NAMESPACE_SP;
                            break;
                        }
                }

                // For example, "SPWebApplication" becomes
                // "Microsoft.SharePoint.Administration.SPWebApplication".
                TypeFileName = Namespace + strType;

                // Searches only assemblies already loaded and does not load one. Matching the
                // prefix with a trailing comma excludes assemblies such as
                // Microsoft.SharePoint.Publishing whose names merely start the same way.
                assembly = (from a in AppDomain.CurrentDomain.GetAssemblies()
                            where a.ToString().StartsWith(AssemblyName + ",")
                            select a).FirstOrDefault();

                if (assembly == null) {
                    throw new System.ApplicationException("Could not locate the " +
                        AssemblyName + " assembly!");
                }
                // Properties come from the named type, not from obj's runtime type. If obj is not
                // of that type, each GetValue throws and that property is skipped by the catch
                // below.
                classType = assembly.GetType(TypeFileName);

                if (classType != null) {
                    pi = classType.GetProperties();
                    string WebGuid = "";
                    // xcSPWeb is null unless obj is an SPWeb. It feeds the web template lookup and
                    // the custom properties row.
                    SPWeb xcSPWeb = obj as SPWeb;
                    if (obj != null) {
                        foreach (PropertyInfo propinfo in pi) {
                            // Identify the property we are analyzing at the moment...
                            TypeName = propinfo.Name;

                            // The format flags are recomputed for every property, but only for web
                            // applications and webs. For other types they stay false, so no
                            // suffixes are applied.
                            if (strType == TYPE_NAME_WEB_APP)
                            {
                                // Format this property to the Application's Time Zone...
                                blAppTzFmt = (0 == String.Compare(TypeName, "DefaultTimeZone"));

                                blAppBytesFmt = (0 == String.Compare(TypeName, "DiskSizeRequired"));

                                blAppMbFmt = (0 == String.Compare(TypeName, "MaximumFileSize"));

                                blAppDaysFmt = (0 == String.Compare(TypeName, "RecycleBinRetentionPeriod"));

                                blAppPercentFmt = (0 == String.Compare(TypeName, "SecondStageRecycleBinQuota"));

                                blAppDaysSFmt = (0 == String.Compare(TypeName, "UnusedSiteNotificationsBeforeDeletion"));

                            } else if (strType == TYPE_NAME_WEB)
                            {
                                blIsWebTemplateIDProperty = (0 == String.Compare(TypeName, "WebTemplateId"));
                                blIsWebTemplateProperty = (0 == String.Compare(TypeName, "WebTemplate"));
                            }

                            // The template text is fetched when the WebTemplate property itself is
                            // reached. A failure leaves sWebTemplate as it was, initially empty.
                            if (blIsWebTemplateProperty) {
                                try { 
                                    sWebTemplate = Common.getWebTemplate(xcSPWeb);
                                    sWebTemplate = string.IsNullOrEmpty(sWebTemplate) ? string.Empty : sWebTemplate.Trim();
                                }
                                catch
                                {
                                }

                            }

                            // Get a translated into the required language property name...
                            TypeName = GetResourceStr(TypeName);

                            Type propType = propinfo.PropertyType;
                            // The first filter rules out abstract, COM, interface and generic
                            // property types before the finer check.
                            canReadValue = !propType.IsAbstract && !propType.IsCOMObject &&
                                !propType.IsInterface && !propType.IsGenericType;

                            if (true == canReadValue) {
                                // Only strings, primitives and Guid pass, plus SPUser and
                                // SPContentDatabase when the type is SPSite. Enums and DateTime
                                // are neither primitive nor Guid, so such properties produce no
                                // row.
                                canReadValue = (propType.IsClass && typeof(string).Equals(propType)) ||
                                    (propType.IsClass && !typeof(string).Equals(propType) && useStartWith &&
                                        (typeof(SPUser).Equals(propType) ||
                                         typeof(Microsoft.SharePoint.Administration.SPContentDatabase).Equals(propType))) ||
                                    (propType.IsValueType && propType.IsPrimitive) ||
                                    (propType.IsValueType && !propType.IsPrimitive && typeof(Guid).Equals(propType));
                            }
                        
                            if (true == canReadValue) {
                                try {
                                    // A getter that throws, including indexers called without
                                    // arguments, causes the row to be left out rather than
                                    // aborting the whole table.
                                    oProp = propinfo.GetValue(obj, null);
                                }
                                catch {
                                    // Will not add the row to the table that we are returning...
                                    canReadValue = false;
                                }
                                if (true == canReadValue) {

                                    string sPropValue = null;
                                    // A null property value still produces a row, with
                                    // PropertyValue left as DBNull by AddDataRow.
                                    if (oProp != null) {
                                        sPropValue = oProp.ToString();
                                        // Suffixes depend on the property. For example,
                                        // MaximumFileSize 250 becomes "250 " plus the Label_MB
                                        // text, and SecondStageRecycleBinQuota 50 becomes "50 %".
                                        if (blAppTzFmt) {
                                            sPropValue = GetTimeZoneName(sPropValue);
                                        }
                                        if (blAppBytesFmt) {
                                            sPropValue = sPropValue + " " + sBytes;
                                        }
                                        if (blAppMbFmt) {
                                            sPropValue = sPropValue + " " + sMB;
                                        }
                                        if (blAppDaysFmt || blAppDaysSFmt) {
                                            sPropValue = sPropValue + " " + sDays;
                                        }
                                        if (blAppPercentFmt) {
                                            sPropValue += " %";
                                        }
                                        // For WebTemplate the raw value is replaced by the text
                                        // fetched above, but only when that text is non-empty.
                                        if (blIsWebTemplateProperty && sWebTemplate != String.Empty)
                                            sPropValue = sWebTemplate;
                                        // "SPContentDatabase Name=SharePoint_Content Parent=SPDatabaseServiceInstance"
                                        if (!string.IsNullOrEmpty(sPropValue) &&
                                            sPropValue.StartsWith("SPContentDatabase Name=") &&
                                            sPropValue.IndexOf(" Parent=SPDatabaseServiceInstance") > 0) {

                                            // The prefix is 23 characters long. For a name of 18
                                            // characters the suffix starts at index 41, so
                                            // Substring(23, 18) keeps just the database name.
                                            int iSPPref = "SPContentDatabase Name=".Length;
                                            int iSPPostf = sPropValue.IndexOf(" Parent=SPDatabaseServiceInstance");
                                            sPropValue = sPropValue.Substring(iSPPref, (iSPPostf - iSPPref));
                                        }
                                    }

                                    // WebTemplateId never gets a row. PropertyName is the primary
                                    // key, so two properties whose names localize to the same text
                                    // make Rows.Add throw and abort the call.
                                    if (false == blIsWebTemplateIDProperty) AddDataRow(TypeName, sPropValue, ref dt);

                                    // The comparison uses the localized, lowercased name. For
                                    // SPWeb it captures the ID value that the full-control lookup
                                    // below needs, and leaves WebGuid empty if the name was
                                    // translated to something else.
                                    if (TypeName.ToLower() == "id" && strType == TYPE_NAME_WEB) WebGuid = sPropValue;

                                }
                            }
                        }
                        // Webs get two extra rows after the reflected properties: the users with
                        // full control and the custom properties text.
                        if (strType == TYPE_NAME_WEB)
                        {
                            TypeName = Belvovan.CommonCore.xcAdminResources.FullControlUsers;
                            AddDataRow(TypeName, GetFullControlUsersForSite(WebGuid), ref dt);

                            TypeName = Common.GetCustomPropertiesRow(xcSPWeb);
                            AddDataRow(Belvovan.CommonCore.xcAdminResources.CustomProperties, TypeName, ref dt);
                        }

                        // TypeFileName is reused to hold the stylesheet text, not a file name.
                        TypeFileName = string.Empty;
                        if (dt != null && dt.Rows.Count > 0 &&
                            UseXSLTTransformation == true) {
                            TypeFileName = GetXSLTDefinition(typename);
                            TypeFileName = GetStrValue(TypeFileName);
                            if (TypeFileName != string.Empty) {
                                // The DataSet name and the PROPERTY_TABLE_NAME table become the
                                // DocumentElement root and PropertyTable elements that the
                                // stylesheet's match and for-each paths expect.
                                DataSet originalDs = new DataSet("DocumentElement");
                                DataSet transformedDs = null;
                            
                                originalDs.Tables.Add(dt);
                                transformedDs = GetTransStrDataSet(originalDs, 
                                                                    TypeFileName);

                                // The reshaped table replaces dt only if the transform produced at
                                // least one table. Otherwise the untransformed rows are kept.
                                if (transformedDs != null && transformedDs.Tables.Count > 0)
                                {
                                    dt = transformedDs.Tables[0];
                                }
                            }
                        }
                        // Sorting uses the PropertyName column ascending. That column name also
                        // survives the transform because the stylesheet emits the same element
                        // names.
                        if (dt != null && dt.Rows.Count > 0) {
                            dv = dt.DefaultView;
                            if (SortByPropertyName == true) {
                                dv.Sort = PROPERTY_TABLE_COLUMN_NAME_PROP_NAME + " ASC";
                            }
                        }
                    }
                }
            }
            return dv;
        }

        /// <summary>
        /// PropertyName is required, limited to 256 characters and the primary key, so names must
        /// be unique within the table. PropertyValue allows nulls and 4000 characters.
        /// </summary>
        private DataTable CreateTypeInfoDataTable(string DataTableName)
        {
            DataTable dt = new DataTable(DataTableName);

            // Set PropertyName column definition...
            dt.Columns.Add(PROPERTY_TABLE_COLUMN_NAME_PROP_NAME, Type.GetType("System.String"));
            dt.Columns[PROPERTY_TABLE_COLUMN_NAME_PROP_NAME].AllowDBNull = false;
            dt.Columns[PROPERTY_TABLE_COLUMN_NAME_PROP_NAME].MaxLength = 
                PROPERTY_TABLE_COLUMN_NAME_PROP_NAME_MAXLEN;
            
            // Set PropertyValue column definition...
            dt.Columns.Add(PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE, Type.GetType("System.String"));
            dt.Columns[PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE].AllowDBNull = true;
            dt.Columns[PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE].MaxLength =
                PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE_MAXLEN;

            DataColumn[] dtKeyColumns = new DataColumn[1];
            dtKeyColumns[0] = dt.Columns[PROPERTY_TABLE_COLUMN_NAME_PROP_NAME];
            dt.PrimaryKey = dtKeyColumns;
            return dt;
        }
        /// <summary>
        /// Throws on a null table or empty name. The name is trimmed and cut to 256 characters, and
        /// a non-empty value is trimmed and cut to 4000, so a 5000-character value keeps its first
        /// 4000. A null or empty value leaves DBNull, while a whitespace-only value is stored as an
        /// empty string.
        /// </summary>
        private void AddDataRow(string PropName, string PropValue, ref DataTable dt)
        {
            DataRow Drow = null;
            if (dt != null && dt.Rows != null) {
                Drow = dt.NewRow();
                string strTempVal = string.Empty;
                if (string.IsNullOrEmpty(PropName)) {
                    throw new System.ApplicationException("Property Name is required.");
                }

                strTempVal = GetStrValue(PropName);
                if (strTempVal.Length >= PROPERTY_TABLE_COLUMN_NAME_PROP_NAME_MAXLEN) {
                    strTempVal = strTempVal.Substring(0,
                        PROPERTY_TABLE_COLUMN_NAME_PROP_NAME_MAXLEN);
                }
                Drow[PROPERTY_TABLE_COLUMN_NAME_PROP_NAME] = strTempVal;

                if (!string.IsNullOrEmpty(PropValue)) {
                    strTempVal = GetStrValue(PropValue);
                    if (strTempVal.Length >= PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE_MAXLEN) {
                        strTempVal = strTempVal.Substring(0,
                            PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE_MAXLEN);
                    }
                    Drow[PROPERTY_TABLE_COLUMN_NAME_PROP_VALUE] = strTempVal;
                }
                dt.Rows.Add(Drow);
            }
            else {
                throw new System.ApplicationException("Invalid DataTable parameter");
            }
        }

        private string GetObjectType(string xcType)
        {
            // Uses the same code-to-class mapping and the same empty and unknown handling as
            // GetSPObjectTypeStr.
            string SPTypeString = null;

            string strType = GetStrValue(xcType);
            if (strType != string.Empty) {
                if (strType == "FARM") {
                    SPTypeString = TYPE_NAME_FARM;
                }
                else if (strType == "WAP") {
                    SPTypeString = TYPE_NAME_WEB_APP;
                }
                else if (strType == "SITE") {
                    SPTypeString = TYPE_NAME_SITE;
                }
                else if (strType == "WEB") {
                    SPTypeString = TYPE_NAME_WEB;
                }
                else if (strType == "GROUP") {
                    SPTypeString = TYPE_NAME_GROUP;
                }
                else if (strType == "LIST") {
                    SPTypeString = TYPE_NAME_LIST;
                }
                else {
                    throw new System.Exception("Unexpected type: " + strType);
                }
            }
            return SPTypeString;
        }


        public static string GetFullControlUsersForSite(string sWebGuid)
        {
            // Delegates to PermissionsCommon with the web's ID string. GetTypeData passes an empty
            // string when no ID row was captured.
            return PermissionsCommon.GetFullControlUsersForSite(sWebGuid);
        }
        #endregion
        #region Debug Members
        /// <summary>
        /// Switch for the SPObject Common Core component.
        /// </summary>
        public static TraceSwitch SPObjectPropertiesSwitch = new TraceSwitch("SPObjectProperties", "Show Properies switch");
        #endregion
    }
}
