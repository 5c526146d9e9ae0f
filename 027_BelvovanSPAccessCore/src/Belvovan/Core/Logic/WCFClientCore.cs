/*
 * Runs a caller-supplied action against a service proxy of type T, either through a WCF channel or
 * a REST client, and records the outcome in public exception fields and serviceCallSuccessful. The
 * constructors first match the target URL to a farm, which sets isClaims, SPVersion and
 * enforceREST; UseServiceClient then picks the transport from enforceREST. Asynchronous WCF calls
 * leave the channel and factory open in the ASP.NET runtime cache under CacheId, where the
 * completion callback or cache removal closes them. For HTTPS, a host can be added to a
 * process-wide set whose certificates are accepted despite SSL policy errors. The second namespace
 * wraps SharePoint web templates and their collection as IxcCPWebTemplate objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.DataContract;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Administration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Diagnostics;
using galsaRio.Logic;
using System.Security;
using System.Net;
using System.Net.Http;
using xcStandardLib;

namespace Belvovan.Core.Logic
{
    /// <summary>
    /// Each Use* method resets the outcome fields before it runs, so they describe only the most
    /// recent call on this instance.
    /// </summary>
    public class WCFClient
    {
        /// <summary>
        /// Cache key for an async call's channel, with "Factory" appended for its factory, and the
        /// AsyncState handed to the callback; when it is empty, nothing is cached.
        /// </summary>
        public string CacheId = "";
        public FaultException<CPException> faultServiceException;
        public FaultException<Exception> generalServiceException;
        public Exception clientException;
        public bool CallAsync = false;
        public AsyncCallback WCFCallReturn;
        public Uri ServiceUri { get; set; }
        public TimeSpan OperationTimeout { get; set; }
        public IAsyncResult AsyncResult { get; set; }
        public bool DoNotUseCallback { get; set; }
        public bool serviceCallSuccessful = true;
        /// <summary>
        /// Stays null when no farm matched the URL; null, true and false each lead to different
        /// binding choices in UseServiceClientWCF and CreateChannelAction.
        /// </summary>
        public bool? isClaims;
        /// <summary>
        /// The first constructor clears this so failures show only through the fields; the
        /// standalone constructor leaves it true, so caught exceptions are rethrown after being
        /// recorded.
        /// </summary>
        public bool throwExceptions = true;
        public int SPVersion;
        public bool enforceREST = false;
        /// <summary>
        /// UseRESTClient calls this without a null check, so it has to be assigned before any call
        /// on a farm with enforceREST set.
        /// </summary>
        public static Belvovan.SPAccessCore.IRESTClientFactory RESTFactory;
        /// <summary>
        /// Shared by all instances and by the static validation callback; access is locked on the
        /// set itself, and host names are compared case-insensitively.
        /// </summary>
        private static readonly HashSet<string> mIgnoreCertificateHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Accepts a certificate when there are no SSL errors; otherwise accepts only if the sender
        /// is an HttpWebRequest whose host is in the set, for example a name-mismatch error on a
        /// listed host returns true.
        /// </summary>
        private static readonly System.Net.Security.RemoteCertificateValidationCallback mIgnoreCertificates =
            new System.Net.Security.RemoteCertificateValidationCallback((se, cert, chain, sslerror) =>
            {
                if (sslerror == System.Net.Security.SslPolicyErrors.None) { return true; }
                HttpWebRequest request = se as HttpWebRequest;
                lock (mIgnoreCertificateHosts)
                {
                    return request != null && mIgnoreCertificateHosts.Contains(request.RequestUri.Host);
                }
            });

        /// <summary>
        /// The callback is removed before it is added again, so repeated calls register it once;
        /// ignore=false removes it process-wide but leaves every host already added in the set.
        /// </summary>
        private static void SetIgnoreCertificates(bool ignore, string host)
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback -= mIgnoreCertificates;
            if (ignore)
            {
                lock (mIgnoreCertificateHosts) { mIgnoreCertificateHosts.Add(host); }
                System.Net.ServicePointManager.ServerCertificateValidationCallback += mIgnoreCertificates;
            }
        }

        // When constructing along with MOSS object, serviceCallSuccessful will be set if exception occured
        public WCFClient(string Url, xcFarm farm = null)
        {
            ServiceUri = new Uri(Url);
            // Default operation timeout is one hour.
            OperationTimeout = new TimeSpan(1, 0, 0);
            throwExceptions = false;
            ConfigureForFarm(Url, farm);
        }

        // When constructing standalone, throw is required and async is also optional
        public WCFClient(string Url, bool async, string id, TimeSpan timeout, xcFarm farm = null)
        {
            ServiceUri = new Uri(Url);
            CallAsync = async;
            CacheId = id; // to provide handler to the delegate callback
            OperationTimeout = timeout;
            ConfigureForFarm(Url, farm);
        }

        private void ConfigureForFarm(string farmurl, xcFarm farm)
        {
            string FarmGuid = "";
            if (farm != null)
            {
                FarmGuid = farm.FARMGUID.ToString();
                this.isClaims = farm.IsClaims;
            }
            else
            {
                if (!string.IsNullOrEmpty(farmurl))
                {
                    farmurl = farmurl.ToLower().Trim();
                    foreach (xcFarm f in Belvovan.SPAccessCore.SPAccessC.GetXcFarmList().Values)
                    {
                        if (farmurl.StartsWith(f.URL.ToLower().Trim()))
                        {
                            FarmGuid = f.FARMGUID.ToString();
                            isClaims = f.IsClaims;
                            break;
                        }
                    }
                }
            }
            // No match leaves the defaults: isClaims null, SPVersion 0 and enforceREST false, so
            // WCF is used.
            if (FarmGuid == "") { return; }
            // Cached farm properties decide the version and REST mode; without them, only the
            // local farm falls back to CoreCommon.isMVC for REST.
            FarmPropertiesDataContract fpdc = SPAccessC.GetFarmPropertiesFromCache(FarmGuid);
            if (fpdc != null)
            {
                SPVersion = fpdc.Version;
                enforceREST = fpdc.isREST;
            }
            else if(FarmGuid==SPAccessCore.SPAccessC.GetFarmId().ToString())
            {
                enforceREST = CoreCommon.isMVC;
            }
        }

        #region WCF Support functions

        /// <summary>
        /// Call a common delegate to connect to Alert Service
        /// </summary>
        /// <param name="action"></param>
        public void UseServiceClient<T>(Action<T> action) where T : class
        {
            if (enforceREST)
            {
                UseRESTClient<T>(action);
            }
            else
            {
                UseServiceClientWCF<T>(action);
            }
        }

        /// <summary>
        /// Resets the outcome fields, picks a binding and factory, applies the timeout, runs the
        /// action synchronously or via delegate BeginInvoke, then closes or caches the channel and
        /// records success in the finally block.
        /// </summary>
        public void UseServiceClientWCF<T>(Action<T> action)
        {
            faultServiceException = null;
            generalServiceException = null;
            clientException = null;
            serviceCallSuccessful = true;
            ChannelFactory<T> factory = null;

            EndpointAddress endpoint = new EndpointAddress(ServiceUri);
            if (ServiceUri.Scheme == Uri.UriSchemeHttps)
            {
                SetIgnoreCertificates(SNames.IsTrue("IGNORESSLCERTIFICATE"), ServiceUri.Host);
            }
            // Create a channel.
            T channel = default(T);
            // Taken when PureSP is on and the farm is claims or unknown, or the URI belongs to the
            // home farm; the binding is chosen from named configuration by scheme, and the factory
            // allows Impersonation.
            if (SNames.IsTrue("PureSP") && (this.isClaims != false || SPAccessC.IsHomeFarmByUri(ServiceUri)))
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                if (ServiceUri.Scheme == Uri.UriSchemeHttps)
                {
                    binding = new BasicHttpBinding("customBasicHttpBindingSSL");
                }
                else
                {
                    binding = new BasicHttpBinding("customBasicHttpBinding");
                }
                factory = new ChannelFactory<T>(binding, endpoint);
                factory.Credentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;
                // Explicitly negotiate for Impersonation level
                channel = factory.CreateChannel();
            }
            else
            {
                // WAP claims with a farm that isn't known to be non-claims; FileXferService
                // endpoints get their own configured binding, all others the general one.
                if (CoreCommon.IsBelvovanWAPClaimsEnabled() && this.isClaims != false)
                {
                    if (!endpoint.Uri.AbsolutePath.Contains("FileXferService"))
                    {
                        factory = new ChannelFactory<T>("CustomBinding_GeneralService", endpoint);
                    }
                    else
                    {
                        factory = new ChannelFactory<T>("CustomBinding_FileXFerService", endpoint);
                    }
                }
                else if (this.isClaims != true)
                {
                    // Configuration endpoint name comes from the contract name, so T =
                    // IAlertService would need "BasicHttpBinding_IAlertService".
                    factory = new ChannelFactory<T>("BasicHttpBinding_" + typeof(T).Name, endpoint);
                }
                if (factory != null)
                {
                    channel = CreateChannelAction<T>(factory, endpoint);
                }
                else
                {
                    // Reached only for a claims farm (isClaims true) when WAP claims is disabled;
                    // no trace of an exception is written and the exception fields stay null.
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Call to " + ServiceUri + "cannot be made from this farm", WCFTraceSwitch);
                    serviceCallSuccessful = false;
                    return;
                }
            }
            // The cast gives access to OperationTimeout, which the channel uses for every
            // operation it sends.
            IClientChannel iChannel = channel as IClientChannel;
            // Set the timeout here
            iChannel.OperationTimeout = OperationTimeout;

            try
            {
                if (!CallAsync)
                {
                    action(channel);
                }
                else
                {
                    // Unless callbacks are suppressed, the default callback closes the cached
                    // channel and factory by the CacheId passed as AsyncState.
                    if (WCFCallReturn == null && DoNotUseCallback == false)
                    {
                        WCFCallReturn = new AsyncCallback(WCFClient.CloseChannels);
                    }
                    // Exceptions thrown inside an async action don't reach the catches below; only
                    // failures while starting it do.
                    if (SPContext.Current != null)
                    {
                        lock (SPContext.Current)
                        {
                            AsyncResult = action.BeginInvoke(channel, WCFCallReturn, CacheId);
                        }
                    }
                    else
                    {
                        AsyncResult = action.BeginInvoke(channel, WCFCallReturn, CacheId);
                    }
                }
            }
            catch (FaultException<CPException> fx)
            {
                // Each catch records its exception in its own field and aborts channel and
                // factory, rethrowing only when throwExceptions is set.
                faultServiceException = fx;
                iChannel.Abort();
                if (factory != null)
                {
                    factory.Abort();
                }
                if (throwExceptions)
                {
                    throw;
                }
            }
            catch (FaultException<System.Exception> fxe)
            {
                generalServiceException = fxe;
                iChannel.Abort();
                if (factory != null)
                {
                    factory.Abort();
                }
                if (throwExceptions)
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                clientException = ex;
                iChannel.Abort();
                if (factory != null)
                {
                    factory.Abort();
                }
                if (throwExceptions)
                {
                    throw;
                }
            }
            finally
            {
                // Synchronous calls close channel and factory here; async calls cache them under
                // CacheId, and with an empty CacheId they are neither closed nor cached.
                if (iChannel.State != CommunicationState.Faulted)
                {
                    if (!CallAsync)
                    {
                        iChannel.Close();
                        factory.Close();
                    }
                    else
                    {
                        if (CacheId != "")
                        {
                            CacheWCFObject(channel, CacheId);
                            CacheWCFObject(factory, CacheId + "Factory");
                        }
                    }
                }
                // Success is derived solely from whether any of the three exception fields was set
                // during this call.
                if (faultServiceException != null || generalServiceException != null || clientException != null)
                {
                    serviceCallSuccessful = false;
                }
                else
                {
                    serviceCallSuccessful = true;
                }
                WriteTrace();
            }
        }

        /// <summary>
        /// The REST client can report failure through ExceptionThrown instead of throwing; both
        /// routes end in clientException, which is traced before it is rethrown.
        /// </summary>
        public void UseRESTClient<T>(Action<T> action) where T : class
        {
            serviceCallSuccessful = true;
            generalServiceException = null;
            clientException = null;

            var client = RESTFactory.CreateInstance<T>(ServiceUri.ToString());
            RESTClientBase restClient = client as RESTClientBase;
            if (ServiceUri.Scheme == Uri.UriSchemeHttps)
            {
                SetIgnoreCertificates(SNames.IsTrue("IGNORESSLCERTIFICATE"), ServiceUri.Host);
            }
            if (restClient != null)
            {
                // Passes the async flag on, because this method itself always invokes the action
                // synchronously.
                restClient.CallAsync = CallAsync;
            }
            try
            {
                action(client);
                if (restClient != null && restClient.ExceptionThrown != null)
                {
                    clientException = restClient.ExceptionThrown;
                    serviceCallSuccessful = false;
                }
            }
            catch (Exception e)
            {
                clientException = e;
                serviceCallSuccessful = false;
            }
            finally
            {
                WriteTrace();
            }
            if (clientException != null)
            {
                if (throwExceptions)
                {
                    throw clientException;
                }
            }
        }
        #endregion WCF Support functions

        /// <summary>
        /// Builds a claims channel when the farm is known to be claims, or when it is unknown and
        /// WAP claims is enabled; otherwise points the factory at the endpoint and creates a plain
        /// channel.
        /// </summary>
        public T CreateChannelAction<T>(ChannelFactory<T> factory, EndpointAddress endPoint)
        {
            if ((isClaims == null && CoreCommon.IsBelvovanWAPClaimsEnabled()) ||
                (isClaims == true))
            {
                return CoreSPCompatible.GetChannel4Claims<T>(factory, endPoint);
            }
            factory.Endpoint.Address = endPoint;
            return factory.CreateChannel();
        }

        #region Exception Trace Functions
        /// <summary>
        /// Logs only the first non-null exception, in the order fault, general, client: a fault
        /// logs its detail message at Error (811) and its stack at Info, the others log ToString at
        /// Error (812).
        /// </summary>
        private void WriteTrace()
        {
            if (serviceCallSuccessful) { return; }
            Exception clientSideException = null;
            // Check faults and exceptions and write traces
            if (faultServiceException != null) // serviceCallSuccessful is set
            {
                if (faultServiceException.Detail != null && faultServiceException.Detail.ErrorMessage != null)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, faultServiceException.Detail.ErrorMessage, WCFTraceSwitch,811);
                }
                if (faultServiceException.Detail != null && faultServiceException.Detail.StackTrace != null)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Info, faultServiceException.Detail.StackTrace, WCFTraceSwitch);
                }
            }
            else if (generalServiceException != null) // serviceCallSuccessful is set
            {
                clientSideException = generalServiceException;
            }
            else if (clientException != null) // serviceCallSuccessful is set
            {
                clientSideException = clientException;
            }

            if (clientSideException != null) // serviceCallSuccessful is set
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, clientSideException.ToString(), WCFTraceSwitch,812);
            }
        }
        #endregion Exception Trace Functions

        #region Channel Caching
        /// <summary>
        /// Configured by the name "WCFTrace", which controls how much of the tracing above is
        /// written.
        /// </summary>
        public static TraceSwitch WCFTraceSwitch = new TraceSwitch("WCFTrace", "Switch for WCF tracing");
        /// <summary>
        /// AsyncState carries the CacheId that UseServiceClientWCF passed to BeginInvoke.
        /// </summary>
        public static void CloseChannels(IAsyncResult ar)
        {
            CloseChannels((string)ar.AsyncState);
        }
        /// <summary>
        /// Items are NotRemovable with a sliding expiration of 4320 minutes (4320 / 60 / 24 = 3
        /// days) of no access; on removal, WCFCacheRemoved gets the object.
        /// </summary>
        public static void CacheWCFObject(object oPassed, string sKey)
        {
            System.Web.Caching.CacheDependency noDependency = null;
            // Mono's cache throws when Insert replaces a NotRemovable item, so the old one is removed first.
            System.Web.HttpRuntime.Cache.Remove(sKey);
            System.Web.HttpRuntime.Cache.Insert(sKey, oPassed, noDependency,
                System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(4320), System.Web.Caching.CacheItemPriority.NotRemovable,
                WCFCacheRemoved);
        }

        public static void WCFCacheRemoved(string key, object obj, System.Web.Caching.CacheItemRemovedReason reason)
        {
            // Only communication objects that are still Opened are closed; any other state or type
            // is ignored.
            ICommunicationObject openObject = obj as ICommunicationObject;
            if (openObject != null)
            {
                try
                {
                    if (openObject.State == CommunicationState.Opened)
                    {
                        openObject.Close();
                    }
                }
                catch
                {
                    // Dont do anything if the extraneous object is 
                    // opened and is causing an exception to be thrown
                }
            }
        }

        /// <summary>
        /// Closes the channel first, then the factory stored under the same key plus "Factory".
        /// </summary>
        public static void CloseChannels(string CacheId)
        {
            CloseClient(CacheId);
            CloseClient(CacheId + "Factory");
        }
        public static void CloseClient(string CacheId)
        {
            // Anything that isn't an ICommunicationObject, or isn't in the Opened state, is left
            // as it is.
            ICommunicationObject ch = Belvovan.CommonCore.xcCache.getStoredCacheObject(CacheId, true) as ICommunicationObject;
            if (ch != null)
            {
                if (ch.State == CommunicationState.Opened)
                {
                    ch.Close();
                }
            }
        }
        #endregion
    }
}

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Copies the template's properties at construction, so the getters return those copied values,
    /// while GetspWebTemplate returns the wrapped SPWebTemplate itself.
    /// </summary>
    public class CPWebTemplate : Belvovan.SPObjects.IxcCPWebTemplate
    {
        private Microsoft.SharePoint.SPWebTemplate webTemplate;
        private int id;
        private bool ishidden;
        private bool isrootwebonly;
        private bool issubwebonly;
        private bool iscustomtemplate;
        private UInt32 lcid;
        private string name;
        private string title;
        private int compatibilitylevel;
        private string displaycategory;
        //Implementation class
        public CPWebTemplate(Microsoft.SharePoint.SPWebTemplate spWebTemplate)
        {
            webTemplate = spWebTemplate;
            id = spWebTemplate.ID;
            lcid=spWebTemplate.Lcid;
            title=spWebTemplate.Title;
            name=spWebTemplate.Name;
            ishidden=spWebTemplate.IsHidden;
            isrootwebonly=spWebTemplate.IsRootWebOnly;
            issubwebonly=spWebTemplate.IsSubWebOnly;
            iscustomtemplate=spWebTemplate.IsCustomTemplate;
            displaycategory = spWebTemplate.DisplayCategory;
            compatibilitylevel=14;
            // The value read from the template overwrites the 14 assigned just above.
            compatibilitylevel=spWebTemplate.CompatibilityLevel;
        }
        private CPWebTemplate()
        {
        }
        //Implementation class
        public Microsoft.SharePoint.SPWebTemplate GetspWebTemplate()
        {
            return webTemplate;
        }
        public int Id { get { return id; } }
        public UInt32 Lcid { get { return lcid; } }
        public string Title { get { return title; } }
        public string Name { get { return name; } }
        public bool IsHidden { get{ return ishidden; }}
        public  bool IsRootWebOnly { get { return isrootwebonly; } }
        public  bool IsSubWebOnly { get { return issubwebonly; } }
        public  bool IsCustomTemplate { get { return iscustomtemplate; } }
        public string DisplayCategory { get { return displaycategory; } }
        public int CompatibilityLevel { get { return compatibilitylevel; } }
            
    }
    /// <summary>
    /// Every indexer read and every enumeration step creates a new CPWebTemplate, so two reads of
    /// the same index give two distinct objects; lookup errors come from the SharePoint collection.
    /// </summary>
    public class CPWebTemplateCollection : Belvovan.SPObjects.IxcCPWebTemplateCollection, IEnumerable<Belvovan.SPObjects.IxcCPWebTemplate>, System.Collections.IEnumerable
    {
        private Microsoft.SharePoint.SPWebTemplateCollection spWebTemplateCollection;
        public CPWebTemplateCollection(Microsoft.SharePoint.SPWebTemplateCollection spWebTemplateCollection)
        {
            this.spWebTemplateCollection=spWebTemplateCollection;
        }
        public Belvovan.SPObjects.IxcCPWebTemplate this[int iIndex]
        {
            get
            {
                return new Belvovan.SPAccessCore.CPWebTemplate(spWebTemplateCollection[iIndex]);
            }
        }
        public Belvovan.SPObjects.IxcCPWebTemplate this[string strTitle]
        {
            get
            {
                return new Belvovan.SPAccessCore.CPWebTemplate(spWebTemplateCollection[strTitle]);
            }
        }
        public IEnumerator<Belvovan.SPObjects.IxcCPWebTemplate> GetEnumerator()
        {
            // Wrapping is lazy: each template is wrapped only when the enumerator reaches it.
            foreach (Microsoft.SharePoint.SPWebTemplate webtemplate in spWebTemplateCollection)
            {
                yield return new Belvovan.SPAccessCore.CPWebTemplate(webtemplate);
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator delegates to the generic one, so both yield the same
            // wrappers.
            return ((IEnumerable<Belvovan.SPObjects.IxcCPWebTemplate>)this).GetEnumerator();
        }

    }
    
}
