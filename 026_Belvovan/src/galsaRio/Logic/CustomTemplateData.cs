/*
 * A plain property bag for a custom SharePoint template: a name, site and web identifiers held as
 * strings, the solution as both a byte array and an SPFile, a site experience string and a flag
 * for including content. Each property reads and writes its backing field directly, with no
 * validation, so a caller gets back the same array reference it stored. Unset references stay null
 * and the flag stays false.
 */
using Microsoft.SharePoint;
using quaveRex.Logic.CommonProcessing;
using Microsoft.SharePoint.Administration;
using System.Web;
using System.Data.SqlClient;
using System.IO.Compression;
using Belvovan.Lib;

namespace galsaRio.Logic
{
    public class CustomTemplateData
    {
        private string _Name;
        private string _siteguid;
        private string _webguid;
        /// <summary>
        /// SolutionInBytes and SolutionFile are separate fields, and setting one does not change
        /// the other.
        /// </summary>
        private byte[] _solutionbyte;
        private bool _includeContent;
        private string _siteExp;


        Microsoft.SharePoint.SPFile _solutionFile = null;

        public CustomTemplateData()
        {
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public byte[] SolutionInBytes
        {
            get { return _solutionbyte; }
            set { _solutionbyte = value; }
        }

        public string SiteGuid
        {
            get { return _siteguid; }
            set { _siteguid = value; }
        }

        public string WebGuid
        {
            get { return _webguid; }
            set { _webguid = value; }
        }

        public string SiteExperience
        {
            get { return _siteExp; }
            set { _siteExp = value; }
        }

        public bool IncludeContent
        {
            get { return _includeContent; }
            set { _includeContent = value; }
        }

        public SPFile SolutionFile
        {
            get { return _solutionFile; }
            set { _solutionFile = value; }
        }
    }
}
