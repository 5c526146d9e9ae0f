/*
 * Defines result and summary types for file-scanning jobs, compliance counts and dashboard flags,
 * then a static class of extension methods in another namespace. FileSummaryInfo nests
 * FileScanResult entries, and each of those nests SubFileScanResults, giving two levels of
 * per-file detail. The extensions convert loosely typed values that may be null or DBNull into
 * strings and numbers. They also format dates, strip characters or tags from text, and convert
 * between XElement, XmlDocument, XmlNode and XML strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Web.Configuration;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.Runtime.Serialization;

namespace galsaRio.Logic
{
    /// <summary>
    /// With DataContract on the class, DataContractSerializer writes only members marked
    /// DataMember, and every property here is marked.
    /// </summary>
    [DataContract]
    public class JobResultInfo
    {
        [DataMember]
        public string JobID { get; set; }
        [DataMember]
        public int FilesUploaded { get; set; }
        [DataMember]
        public int FilesProcessed { get; set; }
        [DataMember]
        public int FilesQueued { get; set; }
        [DataMember]
        public int ExecutionTime { get; set; }
        [DataMember]
        public List<string> FileResults { get; set; }
    }

    /// <summary>
    /// Has the same counters as JobResultInfo, plus an error message, a JSON string, and typed
    /// per-file results instead of plain strings.
    /// </summary>
    [DataContract]
    public class SCMJobResultInfo
    {
        [DataMember]
        public string JobID { get; set; }
        [DataMember]
        public int FilesUploaded { get; set; }
        [DataMember]
        public int FilesProcessed { get; set; }
        [DataMember]
        public int FilesQueued { get; set; }
        [DataMember]
        public int ExecutionTime { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }
        [DataMember]
        public string JsonResults { get; set; }
        [DataMember]
        public List<JobFileResultInfo> FileResults { get; set; }
    }

    public class JobFileResultInfo
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public string SeverityLevel { get; set; }
        public int WeightNumber { get; set; }
        public List<int> SearchTerms { get; set; }
    }

    public class FileSummaryInfo
    {
        public string JobID { get; set; }
        public int FilesUploaded { get; set; }
        public int FilesProcessed { get; set; }
        public int FilesInProcess { get; set; }
        public int FilesQueued { get; set; }
        public int SubFilesProcessed { get; set; }
        public int ExecutionTime { get; set; }
        public string JsonResult { get; set; }
        public string ErrorMessage { get; set; }
        public List<FileScanResult> FilesResults { get; set; }
    }

    public class FileScanResult
    {
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public string SeverityLevel { get; set; }
        public int WeightNumber { get; set; }
        public List<int> SearchTerms { get; set; }
        public List<SubFileScanResults> SubFiles { get; set; }
    }

    public class SubFileScanResults
    {
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public string SeverityLevel { get; set; }
        public int WeightNumber { get; set; }
        public List<int> SearchTerms { get; set; }
    }

    /// <summary>
    /// Each flag is false until set.
    /// </summary>
    public class GDPRDashBoardData
    {
        public string SiteGuid { get; set; }
        public bool hasCAScanDone { get; set; }
        public bool hasCAPolicies { get; set; }
        public bool hasCASchedJobs { get; set; }
        public bool hasFullSPAudit { get; set; }
    }

    /// <summary>
    /// A plain holder whose fields are set by a constructor and can be changed later through the
    /// properties.
    /// </summary>
    public class ComplianceResult
    {
        private string _severityLevel;
        private int _quantity;
        private bool _isExploded;
        private string _color;

        public ComplianceResult(string severityLevel, int quantity, bool isExploded, string color)
        {
            this._severityLevel = severityLevel;
            this._quantity = quantity;
            this._isExploded = isExploded;
            this._color = color;
        }
        /// <summary>
        /// Behaves like the four-argument constructor with Color fixed to "Black".
        /// </summary>
        public ComplianceResult(string severityLevel, int quantity, bool isExploded)
        {
            this._severityLevel = severityLevel;
            this._quantity = quantity;
            this._isExploded = isExploded;
            this._color = "Black";
        }
        public string SeverityLevel
        {
            get { return this._severityLevel; }
            set { this._severityLevel = value; }
        }
        public int Quantity
        {
            get { return this._quantity; }
            set { this._quantity = value; }
        }
        public bool IsExploded
        {
            get { return this._isExploded; }
            set { this._isExploded = value; }
        }
        public string Color
        {
            get { return this._color; }
            set { this._color = value; }
        }
    }
}

namespace Belvovan.Lib
{
    //Extension methods must be defined in a static class
    public static class CPExtensions
    {
        // This is the extension method.
        // The first parameter takes the "this" modifier
        // and specifies the type for which the method is defined.
        public static string EncodeJavaScriptString(this string value)
        {
            // The backslash is escaped before the single quote; in the other order, the backslash
            // added for a quote would itself be doubled. For example, it's becomes it\'s and a\b
            // becomes a\\b. A null value throws NullReferenceException.
            string[] jses = new string[]{
				"\\",
				"'"
			};
            foreach (string c in jses)
            {
                value = value.Replace(c, "\\" + c);
            }
            return value;
        }

        /// <summary>
        /// Removes every occurrence of each listed character, so "a:b?.docx" becomes "ab.docx". A
        /// null name is returned as null.
        /// </summary>
        public static string RemoveIllegalCharFromDocumentLibraryFileName(this string fileName)
        {
            //CANNOT use system.IO.path as we need to create macthing url 
            // The illegal characters can not be part of the URL (After ? or #)
            string[] bad = new string[]{
				"~", "\"","#", "%", "&", "*", ":", "<",
				">", "?", "/", "\\", "{", "|"  , "}"
			};
            foreach (string chr in bad)
            {
                if (fileName != null)
                    fileName = fileName.Replace(chr, "");
            }
            return fileName;
        }
        /// <summary>
        /// Null and DBNull both map to the empty string; anything else uses its own ToString.
        /// </summary>
        public static string xc2string(this object os)
        {
            if (os == null || os is System.DBNull)
                return "";
            else
                return os.ToString();
        }

        /// <summary>
        /// The value must pass IsNumeric, then parse as decimal with the same invariant style and
        /// fit in Int64; otherwise the result is 0. The cast truncates toward zero, so "12.9" gives
        /// 12 and "-3.7" gives -3. "1e20" parses but exceeds Int64.MaxValue, so it gives 0.
        /// </summary>
        public static Int64 xc2long(this object os)
        {
            if (os == null || os is System.DBNull)
                return 0;
            else if (os.IsNumeric())
            {
                decimal parsedValue;
                if (decimal.TryParse(os.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out parsedValue)
                    && parsedValue >= Int64.MinValue && parsedValue <= Int64.MaxValue)
                    return (Int64)parsedValue;
                return 0;
            }
            else return 0;
        }

		/// <summary>
		/// Unlike xc2long, this parses with the current culture and the default number style.
		/// Separators therefore follow the thread culture, exponent notation such as "1e5" fails,
		/// and any unparsable text returns 0.
		/// </summary>
		public static decimal xc2decimal(this object os)
		{
			if (os == null || os is System.DBNull)
				return (decimal)0.0;
			else
			{
				decimal parsedValue = (decimal)0.0;
				if (decimal.TryParse(os.ToString(), out parsedValue))
				{
					return parsedValue;
				}
				else
				{
					return (decimal)0.0;
				}
			}
		}

        /// <summary>
        /// Convert.ToString turns null into an empty string, which does not parse, so null gives
        /// false.
        /// </summary>
        public static bool IsNumeric(this object Expression)
        {
            double retNum;
            return double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
        }

        public static int xcBool2Int(this bool boolValue)
        {
            if (boolValue == true)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The "u" pattern produces yyyy-MM-dd HH:mm:ssZ without converting the time zone. Taking
        /// the first 19 characters drops the trailing Z.
        /// </summary>
        public static string xcDate2String(this DateTime dt)
        {
            return string.Format("{0:u}", dt).Substring(0, 19);
        }

        public static string xcDate2String(this string date)
        {
            // DateTime.Parse uses the current culture and throws on null or unparsable text. The
            // result is then formatted like the DateTime overload.
            return string.Format("{0:u}", DateTime.Parse(date)).Substring(0, 19);
        }

        public static string RemoveHTMLTags(this string s)
        {
            string strClean = string.Empty;
            if (!string.IsNullOrEmpty(s))
            {
                // The lazy pattern removes each span from a < to the next >, newlines included, so
                // "<b>Hi</b> there" becomes "Hi there". A < with no later > is left in place. Null
                // or empty input gives an empty string.
                strClean = Regex.Replace(s, @"<(.|\n)*?>", string.Empty);
            }
            return strClean;
        }


        public static XmlDocument ToXmlDocument(this XElement element)
        {
            var xmlDoc = new XmlDocument();
            // A null element gives an empty document with no root element.
            if (element == null) return xmlDoc;

            using (XmlReader xmlReader = element.CreateReader())
            {
                xmlDoc.Load(xmlReader);
            }

            return xmlDoc;
        }

        public static XElement ToXmlElement(this XmlNode node)
        {
            XDocument xdoc = new XDocument();
            // An empty XDocument has no root, so a null node yields null.
            if (node == null) return xdoc.Root;

            // The using block closes the writer before Root is read, so the written content is in
            // xdoc when Root is taken.
            using (XmlWriter xmlWriter = xdoc.CreateWriter())
                node.WriteTo(xmlWriter);
            return xdoc.Root;
        }

        public static XmlNode ToXmlNode(this string xmlString)
        {
            if (xmlString == null) return null; // Check for null

            using (XmlTextReader xReader = new XmlTextReader(new StringReader(xmlString)))
            {
                // With no resolver, external DTDs or entities referenced by the text are not
                // fetched.
                xReader.XmlResolver = null;
                // ReadNode reads a single node from the start of the text, so for "<a/><b/>" only
                // the a element is returned.
                return (new XmlDocument()).ReadNode(xReader);
            }
        }
    }
}
