/*
 * Holds fixed operation name strings and extension helpers that read values out of LINQ to XML
 * elements. Most helpers look up a child or attribute by name, which may carry a namespace prefix
 * passed as a string, and return its text or a converted value. When the node is missing they fall
 * back to a default or null. Several helpers catch any exception and return the default, while the
 * XElement GetBool overload and ExtractKeyName let parse and index errors reach the caller.
 * Helpers whose receiver is typed object cast it to XElement before their try block, so a receiver
 * of another type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Belvovan.Core.Logic.Scheduling;

namespace Belvovan.CommonCore
{
    /// <summary>
    /// Several values differ from their constant names, e.g. DUPLICATEUSERS is "COPYUSER" and
    /// PERMBACKUP is "BACKUPPERMISSIONS". Anything matching on text must use the value, and editing
    /// a value changes the text that every user of the constant sees.
    /// </summary>
    public static class OpNamesC
    {
        public const string ACTIVITYBYPOST = "ACTIVITYBYPOST";
        public const string ACTIVITYBYPROFILE = "ACTIVITYBYPROFILE";
        public const string ACTIVITYBYDOC = "ACTIVITYBYDOC";
        public const string ACTIVITYBYUSER = "ACTIVITYBYUSER";
        public const string ACTIVITYBYUSER_MOSTLEASTUSAGE = "ACTIVITYBYUSER_MOSTLEASTUSAGE";
        public const string ADDUSERS = "ADDUSER";
        public const string ADDUSERS2GROUP = "ADDUSERS2GROUP";
        public const string ADDUSERS2GROUPCLEAN = "ADDUSERS2GROUPCLEAN";
        public const string ASSOCIATEWORKFLOWS = "ASSOCIATEWORKFLOWS";
        public const string REMOVEWORKFLOW = "REMOVEWORKFLOW"; 
        public const string AUTOADDUSERSTOCP = "AUTOADDUSERSTOCP";
        public const string DELETELISTS = "DELETELISTS";
        public const string CPALERTSMGREX = "CPALERTSMGREX";
        public const string AUDITLOG = "AUDITLOG";
        public const string BROKENLINKS = "BROKENLINKS";
        public const string CDBSTORAGE = "CDBSTORAGE";
        public const string CHANGELOG = "CHANGELOG";
        public const string CHANGESPALERT = "CHANGESPALERT";
        public const string CHECKEDOUTDOC = "CHECKEDOUTDOC";
        public const string CONTENTTYPES = "CONTENTTYPES";
        public const string COPYLIST = "COPYLIST";
        public const string COPYLISTITEM = "COPYLISTITEM";
        public const string COPYSITE = "COPYSITE";
        public const string CREATEMETADATACOLUMN = "CREATEMETADATACOLUMN";
        public const string DELETEAUDITLOGS = "DELETEAUDITLOGS";
        public const string DELETESITE = "DELETESITE";
        public const string DELETEUSERS = "DELETEUSER";
        public const string DELETEGROUPS = "DELETEGROUPS";
        public const string SETGROUPPERMISSION = "SETGROUPPERMISSION";
        public const string DELGROUPPERMISSION = "DELGROUPPERMISSION";
        public const string DELETESPALERTS = "DELETESPALERTS";
        public const string DELETEWAPUSERS = "DELETEWAPUSERS";
        public const string DISCOVERY = "DISCOVERY";
        public const string DUPLICATESITEPERMISSIONS = "DUPLICATESITEPERMISSIONS";
        public const string DUPLICATEUSERS = "COPYUSER";
        public const string DUPLICATEPERMLEVELS = "DUPLICATEPERMLEVELS";
        public const string FARMHIERARCHY = "FARMHIERARCHY";
        public const string FARMSOLUTIONS = "FARMSOLUTIONS";
        public const string FARMUSERCOUNT = "FARMUSERCOUNT";
        public const string FILETYPSTORAGE = "FILETYPESTORAGE";
        public const string GETCONTENTTYPES = "GETCONTENTTYPES";
        public const string GETCONTROLPOINTPOLICIES = "GETCONTROLPOINTPOLICIES";
        public const string GETMETADATA = "GETMETADATA";
        public const string GETSPALERTS = "GETSPALERTS";
        public const string GETTOPSITES = "GETTOPSITES";
        public const string GETFILES = "GETFILES";
        public const string GETTASKTYPES = "GETTASKTYPES";
        public const string GETTASKUSERS = "GETTASKUSERS";
        public const string INACTIVEUSERS = "INACTIVEUSER";
        public const string LISTPROPERTIESREPORT = "LISTPROPERTIESREPORT";
        public const string LISTSTORAGE = "LISTSTORAGE";
        public const string MOVELIST = "MOVELIST";
        public const string MOVELISTITEM = "MOVELISTITEM";
        public const string MOVESITE = "MOVESITE";
        public const string MOVESITETONEWCONTENTDB = "MOVETOANOTHERCONTENTDB";
        public const string PERMBACKUP = "BACKUPPERMISSIONS";
        public const string PERMITTEDUSERS = "PERMITTEDUSERS";
        public const string RECBIN = "RECBIN";
        public const string SERVERS = "SERVERS";
        public const string SITEACTIVITY = "SITEACTIVITY";
        public const string SITEACTIVITYDTL = "SITEACTIVITYDTL";
        public const string SETSPALERTS = "SETSPALERTS";
        public const string SETAUDIT = "SETAUDIT";
        public const string SETCOLUMNMETADATA = "SETCOLUMNMETADATA";
        public const string SETLISTPROPERTIES = "SETLISTPROPERTIES";
        public const string DUPLICATELISTPROPERTIES = "DUPLICATELISTPROPERTIES";
        public const string SETSITECOLLPROP = "SETCOLLECTION";
        public const string SETSITEPROP = "SETSITE";
        public const string DUPLICATESITEPROP = "DUPLICATESITE";
        public const string SANDBOXEDSOLUTIONS = "SANDBOXEDSOLUTIONS";
        /// <summary>
        /// Unlike the others, these two values are mixed case, so a case-sensitive comparison
        /// against an upper-case operation name will not match them.
        /// </summary>
        public const string SETSITEFEATURES = "SiteFeatures";
        public const string SETWEBFEATURES = "WebFeatures";
        public const string SITESTORAGE = "SITESTORAGE";
        public const string SITESTORAGEDTL = "SITESTORAGEDTL";
        public const string SITECOLLECTIONAUDIT = "SITECOLLECTIONAUDIT";
        public const string SITECOLLECTIONSUMMARY = "SITECOLLECTIONSUMMARY";
        public const string SITESUMMARY = "SITESUMMARY";
        public const string SITESTORAGETREND = "SITESTORAGETREND";
        public const string SOCIALFEATURESBYUSER = "SOCIALFEATURESBYUSER";
        public const string SUBMITPII = "SUBMITPII";
        public const string SUMMARYWAP = "SUMMARYWAP";
        public const string SYNCHRONIZEGROUPS = "SYNCHRONIZEGROUPS";
        public const string RESTOREPERMISSIONS = "RESTOREPERMISSIONS";
        public const string UPDATESPALERTS = "UPDATESPALERTS";
        public const string SHAREDWITHDOCUMENTS = "SHAREDWITHDOCUMENTS";
        public const string SHAREDWITHMEDOCUMENTS = "SHAREDWITHMEDOCUMENTS";
        public const string USERRIGHTS = "USERRIGHTS";
        public const string WAPPOLICIES = "WAPPOLICIES";
        public const string WEBPARTSUSED = "WEBPARTSUSED";
        public const string WEBPARTS = "WEBPARTS";
        public const string WORKFLOWS = "WORKFLOWS";

        public const string PERMISSIONSINHERITANCE = "PERMISSIONSINHERITANCE";
        public const string MIGRATEUSER = "MIGRATEUSER";
        public const string COMPREHENSIVEDOCUMENT = "COMPREHENSIVEDOCUMENT";
        public const string COMPREHENSIVEWORKFLOWANDTASKS = "COMPREHENSIVEWORKFLOW";
        public const string COMPREHENSIVEUSERGROUPS = "COMPREHENSIVEUSERGROUPS";
        public const string POLICYEVENTRECEIVER = "POLICYEVENTRECEIVER";
        public const string WORKFLOWANALYSIS = "WORKFLOWANALYSIS";
        public const string EXPLODEREPORTS = "EXPLODEREPORTS";
        public const string CONFIGUREWEBAPPLICATION = " CONFIGUREWEBAPPLICATION";
        public const string GRANTACCESSRIGHTS = " GRANTACCESSRIGHTS";

        /// <summary>
        /// Declared static readonly rather than const, so other assemblies read it at run time. A
        /// const is copied into each referencing assembly when that assembly is compiled.
        /// </summary>
        public static readonly string SCMRESULT = "GETSCANRESULTSREPORT";

    }

    public static class reportExtensions
    {


        /// <summary>
        /// Looks up the child named xname + element, so a namespace in expanded "{namespace}" form
        /// can be prefixed to the local name. Only the exact text "false" gives false; any other
        /// present value, including "False" or "0", gives true. A missing child, or any exception
        /// during the lookup, returns dflt.
        /// </summary>
        public static bool GetBool(this object el, string xname, string element, bool dflt)
        {
            bool booRet = true;
            XElement xmlElement = (XElement)el;

            try
            {
                XElement bVal = xmlElement.Element(xname + element);
                if (bVal != null)
                {
                    if (bVal.Value == "false")
                    {
                        booRet = false;
                    }
                    else
                    {
                        booRet = true;
                    }
                }
                else
                {
                    booRet = dflt;
                }
            }
            catch (Exception)
            {
                booRet = dflt;
            }

            return booRet;
        }
        
        /// <summary>
        /// Compares the upper-cased text with "TRUE", so "true" and "True" give true and anything
        /// else, such as "1" or " true", gives false. sValue must not be null because ToUpper is
        /// called on it directly.
        /// </summary>
        public static bool GetBool(this string sValue)
        {
            bool booRet = true;
            
            if (sValue.ToUpper() == "TRUE")
            {
                booRet = true;
            }
            else
            {
                booRet = false;
            }

            return booRet;
        }

        /// <summary>
        /// Reads the unprefixed DataType child. If the child is missing, Element returns null and
        /// the Value access throws, and the catch turns that into "string". A present but empty
        /// DataType returns an empty string, not "string".
        /// </summary>
        public static string GetDataType(this object el)
        {
            string stringRet = "string";
            XElement xmlElement = (XElement)el;

            try
            {
                stringRet = xmlElement.Element("DataType").Value;
            }
            catch (Exception)
            {
                stringRet = "string";
            }

            return stringRet;
        }

        #region Methods for reports development
        /// <summary>
        /// Returns the default only when no child of that name exists; a present but empty child
        /// returns an empty string.
        /// </summary>
        public static string CheckAndReturnString(this XElement rootElement, string elementName, string sDefaultString)
        {
            XElement currentElement = rootElement.Element(elementName);
            if (currentElement == null) return sDefaultString;
            return currentElement.Value;
        }

        /// <summary>
        /// Turns a comma-separated attribute into integers. It returns null when the name is empty,
        /// the element has no attributes, the attribute is absent or its value is empty, so callers
        /// must handle null as well as an empty list.
        /// </summary>
        public static List<int> Attribute2ListOfInts(this XElement rootElement, string attributeName)
        {
            //If called with empty attribute name
            if (string.IsNullOrEmpty(attributeName))
            {
                return null;
            }

            //Check if has this attribute
            if (!rootElement.HasAttributes)
            {
                return null;
            }

            if (rootElement.Attribute(attributeName) == null)
            {
                return null;
            }

            string strValues = rootElement.Attribute(attributeName).Value;
            if (string.IsNullOrEmpty(strValues)) return null;

            string[] valuesPart;

            //Processing of one integer
            int singleValue;
            // A comma-free value that parses comes back as a one-item list. A comma-free value
            // that fails, such as "abc", falls through to the split and yields an empty list, not
            // null.
            if (!strValues.Contains(",") && int.TryParse(strValues, out singleValue))
            {
                return new List<int>() { singleValue };
            }


            //Processing of many integers
            valuesPart = strValues.Split(',');
            if (valuesPart == null || valuesPart.Count() <= 0)
            {
                return null;
            }

            List<int> result = new List<int>();
            // Parts that fail int.TryParse are dropped and the rest keep their order, so "3,x,5"
            // gives [3,5]. The default integer style allows surrounding whitespace, so "1, 2"
            // gives [1,2], and the empty part in "1,,2" is skipped.
            foreach (var strValuePart in valuesPart)
            {
                int curVal;
                if (int.TryParse(strValuePart, out curVal))
                {
                    result.Add(curVal);
                }
            }

            return result;
        }

        //Converts XML Attribute value of Vertical alignment to a enum value type Belvovan.Core.Logic.Scheduling.VerticalAlignment
        public static VerticalAlignment AttributeToVAlignment(this XElement rootElement, string attributeName)
        {
            //If called with empty attribute name
            if (string.IsNullOrEmpty(attributeName))
            {
                return VerticalAlignment.NotSet;
            }

            //Check if has this attribute
            if (!rootElement.HasAttributes)
            {
                return VerticalAlignment.NotSet;
            }

            if (rootElement.Attribute(attributeName) == null)
            {
                return VerticalAlignment.NotSet;
            }

            string strValue = rootElement.Attribute(attributeName).Value;

            if (string.IsNullOrEmpty(strValue))
            {
                return VerticalAlignment.NotSet;
            }

            //Conversion from string to enum
            try
            {
                // ignoreCase makes the attribute text match an enum member name regardless of
                // case. Text that names no member throws ArgumentException, which the catch maps
                // to NotSet.
                return (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), strValue, true);
            }
            catch
            {
                return VerticalAlignment.NotSet;
            }
        }

        /// <summary>
        /// Unlike the object-receiver GetBool, this overload uses no prefix and has no catch. A
        /// missing child returns defaultValue, but text that bool.Parse rejects, such as "yes" or
        /// an empty string, throws FormatException; "true" and "false" are accepted in any case.
        /// </summary>
        public static bool GetBool(this XElement rootElement, string elementName, bool defaultValue)
        {
            XElement currentElement = rootElement.Element(elementName);
            if (currentElement == null) return defaultValue;
            return bool.Parse(currentElement.Value);
        }

        // This one passes the xname 
        public static string CheckAndReturnString(this XElement rootElement, string xname, string elementName, string sDefaultString)
        {
            // xname is concatenated in front of elementName, so for a qualified child it must hold
            // the namespace in expanded form.
            XElement currentElement = rootElement.Element(xname + elementName);
            if (currentElement == null) return sDefaultString;
            return currentElement.Value;
        }

        public static string CheckAndReturnDefault(this object el, string xname, string sDefaultString)
        {
            string stringRet = sDefaultString;
            XElement xmlElement = (XElement)el;

            try
            {
                // Walks two levels, Values and then Value, both prefixed by xname, and returns the
                // first Value under the first Values. If either level is missing, the null
                // dereference is caught and sDefaultString is returned.
                stringRet = xmlElement.Element(xname + "Values").Element(xname + "Value").Value;
            }
            catch (Exception)
            {
                stringRet = sDefaultString;
            }

            return stringRet;
        }

        public static string CheckAndReturnAttributeString(this XElement rootElement, string xname, string elementName, string sDefaultString)
        {
            // The explicit string cast of an XAttribute gives null for a missing attribute instead
            // of throwing, which lets the null check choose the default. An attribute with empty
            // text returns an empty string.
            string attributeValue = (string)rootElement.Attribute(xname + elementName);
            if (attributeValue == null) return sDefaultString;
            return attributeValue;
        }

        public static string CheckAndReturnAttributeDefault(this object el, string xname, string sDefaultString)
        {
            string stringRet = sDefaultString;
            XElement xmlElement = (XElement)el;

            try
            {
                // Reads the attribute xname + "Value" on the element itself, not on a child. If
                // that attribute is missing, the Value access throws and the catch returns
                // sDefaultString.
                stringRet = xmlElement.Attribute(xname + "Value").Value;
            }
            catch (Exception)
            {
                stringRet = sDefaultString;
            }

            return stringRet;
        }

        /// <summary>
        /// Returns the text between the first start and the first end after it, e.g. s "[Key:abc]",
        /// start "Key:", end "]": startIndex 1, rest "abc]", endIndex 3, result "abc". If end does
        /// not follow start, Substring(0, -1) throws ArgumentOutOfRangeException. It is not an
        /// extension method, so it is called through the class.
        /// </summary>
        public static string ExtractKeyName(string s, string start, string end)
        {
            int startIndex = s.IndexOf(start);
            String restOfString = s.Substring(startIndex + start.Length);
            int endIndex = restOfString.IndexOf(end);
            return restOfString.Substring(0, endIndex);
        }
        #endregion Methods for reports development


    }
    
}
