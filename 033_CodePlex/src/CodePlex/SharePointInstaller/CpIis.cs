using System;
using System.Collections;
using System.Security.Permissions;
using System.DirectoryServices;

namespace CodePlex.SharePointInstaller
{
    ///<summary>
    ///<para>Manages IIS virtual directories</para>
    ///</summary>
    public class VirtualDirectory
    {
        /// <summary>
        /// Set by CreateVirtual and read by SaveVirtualDirectory; SaveVirtualDirectory reads
        /// VDir.Properties before its try block, so calling it while VDir is null throws a
        /// NullReferenceException.
        /// </summary>
        public DirectoryEntry VDir;
        
        /// <summary>
        /// Each auth constant is a separate bit, so adding them gives the same value as OR-ing them
        /// into the AuthFlags metabase property.
        /// </summary>
        const int MD_AUTH_ANONYMOUS = 0x00000001; // anonymous connection number
        const int MD_AUTH_BASIC = 0x00000002;
        const int MD_AUTH_NT = 0x00000004;
        
        //MDDirBrowse
        const int MD_DIRBROW_SHOW_DATE = 0x00000002;
        const int MD_DIRBROW_SHOW_TIME = 0x00000004;
        const int MD_DIRBROW_SHOW_SIZE = 0x00000008;
        const int MD_DIRBROW_SHOW_EXTENSION = 0x00000010;
        const int MD_DIRBROW_LONG_DATE = 0x00000020;
        const int MD_DIRBROW_LOADDEFAULT = unchecked(0x40000000);
        /// <summary>
        /// Declared uint because 0x80000000 is larger than int.MaxValue.
        /// </summary>
        const uint MD_DIRBROW_ENABLED = 0x80000000;

        //MDAccessFlags
        const int MD_ACCESS_READ = 0x1;
        const int MD_ACCESS_WRITE = 0x2;
        const int MD_ACCESS_EXECUTE = 0x4;
        const int MD_ACCESS_SOURCE = 0x10;
        const int MD_ACCESS_SCRIPT = 0x200;
        const int MD_ACCESS_NO_REMOTE_WRITE = 0x400;
        const int MD_ACCESS_NO_REMOTE_READ = 0x1000;
        const int MD_ACCESS_NO_REMOTE_EXECUTE = 0x2000;
        const int MD_ACCESS_NO_REMOTE_SCRIPT = 0x4000;

        ///<summary>
        /// Gets all the websites entry
        /// for the server requested, based on IIS path.
        ///</summary>
        ///<returns>
        /// Websiteentry[], empty if no website exists.
        ///</returns>
        public WebSiteEntry[] GetWebSites()
        {
            string strPath = "IIS://" + this.DomainName + "/W3SVC";
            DirectoryEntry site = null;
            try 
            {
                site = new DirectoryEntry(strPath);
                
                ArrayList arrSites = new ArrayList();
                // Only children that have a ServerComment value are kept, so nodes without one
                // never reach the result.
                foreach(DirectoryEntry child in site.Children)
                {
                    
                    PropertyCollection properties = child.Properties;
                    WebSiteEntry webSite = new WebSiteEntry();
                    // A missing ServerComment casts to null, and the check below then drops that
                    // entry.
                    webSite.SiteName = (string)properties["ServerComment"].Value;
                    webSite.IISPath = child.Path;
                    
                    if (webSite.SiteName !=null)
                    {
                        arrSites.Add(webSite);
                    }
                }
                
                site.Close();
                // The typed ToArray returns an empty WebSiteEntry array when no child qualified.
                return (WebSiteEntry[]) arrSites.ToArray(typeof(WebSiteEntry));
            }
            catch
            {
                // Any failure, including one inside the loop, is replaced by this generic
                // exception and the original exception is not attached.
                throw new Exception("GetWebSites : Couldn't access root node");
            }
        }
        
        ///<summary>
        /// Creates the virtual directory, or uses the existing one, and saves its settings.
        ///</summary>
        ///<returns>
        ///virtual directory creation status
        ///</returns>
        public bool CreateVirtual(bool isClaimsEnabled)
        {
            DirectoryEntry site = new DirectoryEntry(this.IISPath);
            if (site ==null)
            {
                throw new Exception("CreateVirtual : Couldn't access root node");
            }
            try 
            {
                // The new entry uses the IISWebVirtualDir schema class, and the site is committed
                // before the new directory. If the name already exists, the error lands in the
                // catch below.
                VDir= site.Children.Add(this.Virtual,"IISWebVirtualDir");
                site.CommitChanges();
                VDir.CommitChanges();

                // SaveVirtualDirectory either returns true or throws, so this method never returns
                // false.
                return SaveVirtualDirectory(isClaimsEnabled);
            }
            catch 
            {
                //Does this VDir allright exists?
                try
                {
                    // Binds to an existing directory at IISPath/Virtual. If that directory does
                    // not exist, the commits or the save throw and control reaches the inner
                    // catch.
                    VDir= new DirectoryEntry(this.IISPath + "/" + Virtual);
                    site.CommitChanges();
                    VDir.CommitChanges();
                    
                    return SaveVirtualDirectory(isClaimsEnabled);
                }
                catch 
                {
                    throw new Exception("CreateVirtual : Could not create virtual.");
                }
            }
        }

        public void AnonymizeEndUserProvisioning()
        {
            try
            {
                // The subdirectory path is IISPath + "/" + Virtual +
                // "/EndUserProvisioningServices".
                DirectoryEntry eupVdirEntry = new DirectoryEntry(this.IISPath + "/" + Virtual + "/EndUserProvisioningServices");
                if (eupVdirEntry != null)
                {
                    // OR keeps the existing bits and adds anonymous, so 4 (NT) becomes 5.
                    // Convert.ToInt32 turns a null value into 0, which then becomes 1.
                    eupVdirEntry.Properties["AuthFlags"].Value = Convert.ToInt32(eupVdirEntry.Properties["AuthFlags"].Value) | MD_AUTH_ANONYMOUS;
                    eupVdirEntry.CommitChanges();
                }
            }
            catch (Exception)
            {

            }
        }

        public bool SaveVirtualDirectory(bool isClaimsEnabled)
        {
            PropertyCollection directoryPropertyCollection =VDir.Properties;
            
            try
            {
                directoryPropertyCollection["Path"].Value= this.Path;
                // The AppCreate ADSI method makes the directory an IIS application before its
                // application properties are set.
                VDir.Invoke("AppCreate",new object[] {true});
                
                // Only an exact empty string falls back to Virtual; a null FriendlyName is written
                // as null.
                if (this.FriendlyName == "")
                {
                    VDir.Properties["AppFriendlyName"].Value=this.Virtual;
                }
                else 
                {
                    VDir.Properties["AppFriendlyName"].Value=this.FriendlyName;
                }

                VDir.Properties["DefaultDoc"].Value=DefaultDocuments;
                // With claims enabled this gives 4 + 1 = 5 (NT plus anonymous); otherwise it gives
                // 4 (NT only).
                directoryPropertyCollection["AuthFlags"].Value = isClaimsEnabled ? MD_AUTH_NT + MD_AUTH_ANONYMOUS: MD_AUTH_NT;
                // The sum is 0x40000000 + 0x20 + 0x10 + 0x08 + 0x02 = 0x4000003A.
                // MD_DIRBROW_ENABLED is not part of it.
                directoryPropertyCollection["DirBrowseFlags"].Value = MD_DIRBROW_LOADDEFAULT + MD_DIRBROW_LONG_DATE + MD_DIRBROW_SHOW_EXTENSION + MD_DIRBROW_SHOW_SIZE + MD_DIRBROW_SHOW_DATE;
                // 0x1 + 0x200 = 0x201 grants read and script; write and execute are not set.
                directoryPropertyCollection["AccessFlags"].Value = MD_ACCESS_READ + MD_ACCESS_SCRIPT;
                
                VDir.CommitChanges();
                return true;
            }
            catch(Exception ex) 
            {
                // Every failure is reported with this message, whatever its cause, and the full
                // text of the inner exception is appended.
                throw new Exception("Invalid Path provided "+ ex.ToString());
            }
        }

        ///<exlude />
        public WebServerType ServerType = WebServerType.IIS6;

        ///<exlude />
        public string Virtual=string.Empty;

        ///<exlude />
        public string FriendlyName=string.Empty;
        
        ///<exlude />
        public string Path=string.Empty;
        
        ///<exlude />
        public string IISPath=string.Empty;
        
        ///<exlude />
        public string ApplicationPool=string.Empty; 
        
        ///<exlude />
        public string DefaultDocuments="default.htm,default.aspx,default.asp";
        
        ///<exlude />
        public string DomainName="localhost";
    }

    ///<summary>
    /// Contains Website entries
    ///</summary>
    public class WebSiteEntry
    {
        ///<exlude />
        public string SiteName=""; //Could be no website at all
        ///<exlude />
        public string Comment=""; //Comment associated with a website
        ///<exlude />
        public string IISPath="";
    }
}
