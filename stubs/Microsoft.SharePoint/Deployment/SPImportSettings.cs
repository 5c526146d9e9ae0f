// Stand-in for Microsoft.SharePoint.Deployment.SPImportSettings: where an SPExport package is read
// from (FileLocation, BaseFileName, FileCompression) and the site and web it is imported into.
namespace Microsoft.SharePoint.Deployment
{
    public class SPImportSettings
    {
        public string SiteUrl { get; set; }
        public string WebUrl { get; set; }
        public string FileLocation { get; set; }
        public string BaseFileName { get; set; }
        public bool FileCompression { get; set; }
        public string LogFilePath { get; set; }
        public bool CommandLineVerbose { get; set; }
        public bool RetainObjectIdentity { get; set; }
        public bool SuppressAfterEvents { get; set; }
        public SPUpdateVersions UpdateVersions { get; set; }
        public SPImportUserInfoDateTimeOption UserInfoDateTime { get; set; }
        public SPIncludeSecurity IncludeSecurity { get; set; }
    }
}
