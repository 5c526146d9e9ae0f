/*
 * Maps product names to fixed integer codes, and gives each one a display label in a Description
 * attribute that reflection can read.
 */
namespace cpLicensing.UtilityClasses
{
    public enum ProductCode : int
    {
        [System.ComponentModel.Description("Content Matrix")]
        CM = 32,
        [System.ComponentModel.Description("SharePoint Edition")]
        MMS = 33,
        [System.ComponentModel.Description("File Share Edition")]
        MMSFiles = 34,
        [System.ComponentModel.Description("Public Folder Edition")]
        MMSPublicFolder = 35,
        [System.ComponentModel.Description("Website Edition")]
        MMSWebsite = 36,
        [System.ComponentModel.Description("eRoom Edition")]
        MMSeRoom = 37,
        [System.ComponentModel.Description("Oracle and Stellent Edition")]
        MMSOCS = 38,
        /// <summary>
        /// Declared ahead of MMSDocumentum although its value is higher. Enum.GetValues sorts
        /// members by value, so Documentum comes first in that listing.
        /// </summary>
        [System.ComponentModel.Description("Blogs and Wikis Edition")]
        MMSBlogsWikis = 40,
        [System.ComponentModel.Description("Documentum Edition")]
        MMSDocumentum = 39,
        [System.ComponentModel.Description("Google Edition")]
        MMSGoogleApps = 41,
        [System.ComponentModel.Description("CM Web Components")]
        CMWebComponents = 42,
        [System.ComponentModel.Description("ControlPoint")]
        CP = 723,
        /// <summary>
        /// Default stands apart at 9999. Every value here is explicit, so reordering the members
        /// never changes a stored or cast code.
        /// </summary>
        [System.ComponentModel.Description("Default")] 
        Default= 9999
    }
}
