/*
 * Exposes the navigation, selection, farm and user-profile operations of the application as a WCF
 * service, and delegates each call to the Navigation, Selection, SelectionCommonA, SPAccess and
 * UserProfilesCommon classes. Almost every operation follows the same wrapper. It first runs the
 * base class's CheckUserSecurity check, then switches the thread's Windows identity, runs one
 * backend call, turns any exception into a FaultException<CPException> carrying only the message,
 * and always undoes the identity switch in a finally block. The Belvovan-facing calls impersonate
 * through DetailsA.ImpersonateBelvovan. The farm and selection calls use
 * WindowsIdentity.Impersonate(IntPtr.Zero), which reverts to the process identity. The farm
 * properties, version, profile, web application and credential operations skip impersonation and
 * call the backend directly after the security check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web.Hosting;
using galsaRio.Logic;
using Belvovan.AdminBridge.Logic.Bridge;
using Belvovan.AdminBridge.Logic.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Navigation;
using Belvovan.Core.Logic.Selection;
using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.DataContract;
using Microsoft.SharePoint.Client.Services;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;

namespace Belvovan.Services
{
    /// <summary>
    /// ASP.NET compatibility is required so that HttpContext.Current, which the base class's
    /// security checks and GetURL read, is available inside service operations;
    /// IncludeExceptionDetailInFaults lets unwrapped exceptions reach clients with their details.
    /// </summary>
    [BasicHttpBindingServiceMetadataExchangeEndpoint]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class NavigationService : WCFServiceBase, INavigationService
    {
        /// <summary>
        /// Builds the navigation tree XML for contract.Account by constructing a Navigation rooted
        /// at a mapped physical path and returning its BuildXmlTree result.
        /// </summary>
        public string BuildXmlTree(NavigationDataContract contract)
        {
            // The security check runs before impersonation, so it evaluates the caller's own
            // identity; if it throws, no impersonation context exists yet and nothing needs
            // undoing.
            CheckUserSecurity();
            // ctx may be null, which is why every finally block below tests it before calling
            // Undo.
            System.Security.Principal.WindowsImpersonationContext ctx = DetailsA.ImpersonateBelvovan();
            string ret ="";
            try
            {
                try
                {
                    try
                    {
                        // When the "PureSP" setting is true, the root is the physical folder of
                        // ~/_layouts/belvovan; otherwise it is the application root, which every
                        // other operation in this class always uses.
                        Navigation PTPage = new Navigation(HostingEnvironment.MapPath(SNames.IsTrue("PureSP") ? "~/_layouts/belvovan" : "~"), contract.Account);
                        ret= PTPage.BuildXmlTree(contract);
                    }
                    catch (Exception ex)
                    {
                        // Only ex.Message survives into the fault; the stack trace and inner
                        // exceptions are dropped, unlike WCFServiceBase.ProcessException, which
                        // gathers them.
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    // Undo runs whether the call succeeded or faulted, so the thread never keeps
                    // the impersonated identity after the operation returns.
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                // The outer catch rethrows unchanged, so callers receive the FaultException built
                // above, or the original exception if the finally block itself throws.
                throw;
            }

            return ret; 

        }


        /// <summary>
        /// Same wrapper as BuildXmlTree, but it takes a SearchDataContract and always roots
        /// Navigation at "~".
        /// </summary>
        public string BuildXmlTree2(SearchDataContract contract)
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = DetailsA.ImpersonateBelvovan();
            string ret = "";
            try
            {
                try
                {
                    try
                    {

                        // The remote user is logged in before the Navigation object is built, so
                        // the tree is produced for that user's session.
                        Navigation.LogInRemoteUser(contract);
                        Navigation PTPage = new Navigation(HostingEnvironment.MapPath("~"), contract.Account);
                        ret =PTPage.BuildXmlTree(contract);
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }
            return ret;

        }
        /// <summary>
        /// Expands one node of the tree described by the contract and returns
        /// Navigation.PopulateNode's string result under the Belvovan impersonation.
        /// </summary>
        public string PopulateNode(NavigationDataContract contract)
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = DetailsA.ImpersonateBelvovan();
            string ret ="";
            try
            {
                try
                {
                    try
                    {
                        Navigation PTNode = new Navigation(HostingEnvironment.MapPath("~"), contract.Account);
                        ret= PTNode.PopulateNode(contract);
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }

            return ret;

        }

        /// <summary>
        /// Unlike its siblings, the outer catch here is empty, so any failure (including the fault
        /// raised by the inner catch) is swallowed, and the method returns false instead of
        /// faulting.
        /// </summary>
        public bool CheckPermissionsToRun(NavigationDataContract contract)
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = DetailsA.ImpersonateBelvovan();
            bool ret = false;
            try
            {
                try
                {
                    try
                    {
                        Navigation PTNode = new Navigation(HostingEnvironment.MapPath("~"), contract.Account);
                        ret = PTNode.CheckPermissionsToRun(contract);
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
            }

            // ret stays false unless PTNode.CheckPermissionsToRun completed and returned true.
            return ret; 
        }

        /// <summary>
        /// Returns the parent chain of the selected object; here the remote user is logged in
        /// before CheckUserSecurity runs, which is the reverse of BuildXmlTree2's order.
        /// </summary>
        public PTTreeNode[] GetParentNodes(SelectionDataContract contract)
        {
            Navigation.LogInRemoteUser(contract);
            CheckUserSecurity();
            // Impersonating IntPtr.Zero reverts the thread to the process identity for the backend
            // call; Undo in the finally block restores the caller's identity.
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            PTTreeNode[] ret = null;
            try
            {
                try
                {
                    try
                    {
                        ret = SelectionCommonA.GetParentNodes(contract);
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }

            return ret; 
        }

        /// <summary>
        /// Builds a fresh Selection and returns its farm node under the process identity; no
        /// contract or remote login is involved.
        /// </summary>
        public PTTreeNode GetFarmNode()
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            PTTreeNode ret = null;
            try
            {
                try
                {
                    try
                    {
                        var selection = new Selection();
                        ret = selection.GetFarmNode();
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }

            return ret; 
        }


        /// <summary>
        /// Resolves one selectable object into a PTTreeNode; type selects whether guid refers to
        /// the object itself or to a list inside the web named by webguid.
        /// </summary>
        public PTTreeNode GetSelectionNode(SelectionDataContract contract, string type, string guid, string siteguid, string webguid)
        {
            Navigation.LogInRemoteUser(contract);
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            PTTreeNode ret = null;
            try
            {
                try
                {
                    try
                    {
                        // For type "LIST" or "LIB", the lookup key becomes webguid and guid is
                        // parsed into a Guid passed as the extra argument. For type "SITE", guid
                        // is the key and the extra argument is null. A guid that cannot be parsed
                        // throws FormatException, which is returned as a fault.
                        bool isWeb = (type == "LIST" || type == "LIB");
                        // Client-object-model installations resolve the node through
                        // SelectionCommonA, and server-side ones through SPAccess; both receive
                        // identical arguments.
                        if (SPAccessC.isClientOM)
                        {
                            ret = SelectionCommonA.GetCPNodeFromObject(type, isWeb ? webguid : guid, siteguid, isWeb ? (object)new Guid(guid) : null);
                        }
                        else
                        {
                            ret = SPAccess.GetSelectionNode(type, isWeb ? webguid : guid, siteguid, isWeb ? (object)new Guid(guid) : null);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }

            return ret; 
        }


        /// <summary>
        /// Fills the caller's contract in place and returns that same instance; it runs without
        /// impersonation and without the fault-wrapping try block, so exceptions propagate raw.
        /// </summary>
        public FarmPropertiesDataContract GetFarmProperties(FarmPropertiesDataContract contract)
        {
            CheckUserSecurity();
            // UserHasAccess is set to true unconditionally, since reaching this line means
            // CheckUserSecurity did not throw.
            contract.FarmGuid = SPAccess.getFarmGuid().ToString();
            contract.UserHasAccess = true;
            // The central administration URL is chosen by the Zone value the caller already
            // supplied in the contract.
            contract.CentralAdminUrl = SPAccessA.getCentralAdminURL(contract.Zone);

            contract.isREST = galsaRio.Logic.CoreCommon.isMVC;
            contract.MultiFarmVersion = 4;


            // Remaining contract fields are filled by ProtoActions after the fixed ones, so it can
            // see and overwrite them.
            ProtoActions.PopulateContractAux(contract);

            return contract;
        }

        /// <summary>
        /// Rebuilds the farm cache through a Navigation with an empty account, since the operation
        /// is not tied to any user.
        /// </summary>
        public void UpdateFarmCache()
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            try
            {
                try
                {
                    try
                    {

                         var pageNavigation = new Navigation(HostingEnvironment.MapPath("~"), "");
                         pageNavigation.UpdateFarmCache();
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Same wrapper as UpdateFarmCache, but it delegates to
        /// Navigation.UpdateFarmCacheConditionally, which decides whether a refresh is needed.
        /// </summary>
        public void UpdateFarmCacheConditionally()
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            try
            {
                try
                {
                    try
                    {

                        var pageNavigation = new Navigation(HostingEnvironment.MapPath("~"), "");
                        pageNavigation.UpdateFarmCacheConditionally();
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// The empty list is replaced by whatever pageNavigation.GetFarms returns; it is returned
        /// as-is only if that call is never reached.
        /// </summary>
        public List<FarmDataContract> GetFarms()
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            List<FarmDataContract> ret = new List<FarmDataContract>();
            try
            {
                try
                {
                    try
                    {
                        var pageNavigation = new Navigation(HostingEnvironment.MapPath("~"), "");
                        ret = pageNavigation.GetFarms();
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Returns Navigation.GetCentralAdminURL for an empty account under the process identity;
        /// null is returned only if the call never assigns.
        /// </summary>
        public string GetCentralAdminURL()
        {
           CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            string ret=null;
            try
            {
                try
                {
                    try
                    {
                        var pageNavigation = new Navigation(HostingEnvironment.MapPath("~"), "");
                        ret= pageNavigation.GetCentralAdminURL();
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }
                return ret;
        }

        /// <summary>
        /// Looks up a single farm by its guid string through the static Navigation.GetFarm.
        /// </summary>
        public  FarmDataContract GetFarm(string guid)
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            FarmDataContract ret = null;
            try
            {
                try
                {
                    try
                    {
                        ret = Navigation.GetFarm(guid);
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }

                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Returns the installed version as Major.Minor.Revision.Build, with no impersonation.
        /// </summary>
        public string GetLocalVersion()
        {
            CheckUserSecurity();

            try
            {
                Version v = Common.GetCPCurrentVersion(false);
                return v.Major + "." + v.Minor + "." + v.Revision.ToString() + "." +
                       (v.Build < 1000 ? "0" : "") + v.Build.ToString();
            }
            catch (Exception ex)
            {
                throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
            }

        }

        /// <summary>
        /// Fills the caller's properties dictionary from each listed web application and returns
        /// that same dictionary.
        /// </summary>
        public Dictionary<string, UserProfileProperty> GetUserProfileProperties(List<Guid> wapguids, Dictionary<string, UserProfileProperty> properties)
        {
            CheckUserSecurity();
            SPFarm farm = SPAccessC.GetFarm();

            // With no farm available, the input dictionary is returned untouched instead of
            // faulting.
            if (farm == null)
            {
                return properties;
            }
                        
            foreach (Guid guid in wapguids)
            {
                // Each guid must identify a web application in the farm; the cast throws
                // InvalidCastException for any other object type.
                SPWebApplication wap = (SPWebApplication)farm.GetObject(guid);
                UserProfilesCommon.GetUserProfileProperties(wap, properties);
            }

            return properties;
        }

        /// <summary>
        /// Passes the users list to UserProfilesCommon.GetUserProfiles once per web application,
        /// filtering by the given profile property name and value, and returns the same list
        /// instance.
        /// </summary>
        public List<string> GetUserProfiles(List<string> users, List<Guid> wapguids, string userProfilePropertyName, string userProfilePropertyValue)
        {
            CheckUserSecurity();
            SPFarm farm = SPAccessC.GetFarm();

            if (farm == null)
            {
                return users;
            }
            
            foreach (Guid guid in wapguids)
            {
                SPWebApplication wap = (SPWebApplication)farm.GetObject(guid);
                UserProfilesCommon.GetUserProfiles(users, wap, userProfilePropertyName, userProfilePropertyValue, null);
            }

            return users;
        }

        /// <summary>
        /// Adds every web application of the content service to the list that Common.GetMember
        /// returns for guid, skipping ids already present, and returns distinctWaps as passed.
        /// </summary>
        public Dictionary<Guid, List<Guid>> GetWapGuids(Dictionary<Guid, List<Guid>> distinctWaps, Guid guid)
        {
            CheckUserSecurity();

            // When GetMember yields null for guid, the loop adds nothing and distinctWaps comes
            // back as it was.
            List<Guid> wapList = Common.GetMember<Guid, List<Guid>>(distinctWaps, guid);
            foreach (SPWebApplication wap in SPWebService.ContentService.WebApplications)
            {
                if (wapList != null && (wap.Id != null && !wapList.Contains(wap.Id)))
                {
                    wapList.Add(wap.Id);
                }
            }
            return distinctWaps;
        }

        /// <summary>
        /// Passes User and Chruken straight to SPACompatible.Authenticate after the security check
        /// and returns its result without impersonation or fault wrapping.
        /// </summary>
        public bool CheckChrucken(string User, string Chruken)
        {
            CheckUserSecurity();
            return SPACompatible.Authenticate(User, Chruken);
        }


        /// <summary>
        /// Returns the parameter string stored under CacheId by Navigation.GetChildPageParameters,
        /// under the process identity.
        /// </summary>
        public string GetChildPageParameters(string CacheId)
        {
            CheckUserSecurity();
            System.Security.Principal.WindowsImpersonationContext ctx = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero);
            string ret = "";
            try
            {
                try
                {
                    try
                    {
                        ret = Navigation.GetChildPageParameters( CacheId);
                    }
                    catch (Exception ex)
                    {
                        throw new FaultException<CPException>(new CPException() { ErrorMessage = ex.Message });
                    }
                }
                finally
                {
                    if (ctx != null)
                    {
                        ctx.Undo();
                    }
                }
            }
            catch
            {
                throw;
            }
            return ret;

        }
    }
}
