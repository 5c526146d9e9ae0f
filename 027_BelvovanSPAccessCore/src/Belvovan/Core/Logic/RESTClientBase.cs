/*
 * Wraps HttpClient calls to a REST service, authenticating with the process's default Windows
 * credentials and sending an X-CPAPI header filled from xcActionStd.GetHeader. The JSON and byte
 * posts do not throw on failure. Instead they store the error in ExceptionThrown, which callers
 * such as WCFClient.UseRESTClient read after the call and which this class never clears.
 * ProcessRESTError turns a non-success response into a ControlPointException. When CallAsync is
 * set, PostMessage starts the post on a background task and returns default(T) at once, and errors
 * on that path are only traced. The static helpers fetch a search result as XML, collect the Key
 * elements of its simple data rows and filter them by value.
 */
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Belvovan.Core.Logic
{
    public class RESTClientBase
    {
        /// <summary>
        /// Base for relative request URIs. The parameterless constructor leaves it null, so callers
        /// of that constructor must pass absolute URLs.
        /// </summary>
        protected Uri BaseAddress;
        public static string APIHEADER = "X-CPAPI";
        public bool CallAsync;
        /// <summary>
        /// Last error recorded by ProcessRESTError or by a catch in PostMessage or PostByteMessage.
        /// It is set but never reset here, so a reused instance still reports an earlier error.
        /// </summary>
        public Exception ExceptionThrown;
        public IAsyncResult AsyncResult { get; set; }
        public RESTClientBase() { }
        public RESTClientBase(string BaseUri)
        {
            BaseAddress = new Uri(BaseUri);
        }

        /// <summary>
        /// Does nothing for success codes. For status 500 the message is the server's response
        /// body. Any other status gives a message such as "REST error: status code:NotFound,
        /// reason: " followed by the reason phrase.
        /// </summary>
        protected void ProcessRESTError(HttpResponseMessage mess)
        {
            if (!mess.IsSuccessStatusCode)
            {
                string error = "";
                if (mess.StatusCode == HttpStatusCode.InternalServerError)
                {
                    error = GetResponseAsString(mess);
                }
                else
                {
                    error = "REST error: status code:" + mess.StatusCode.ToString() + ", reason: " + mess.ReasonPhrase;
                }
                ExceptionThrown = new ControlPointException(error);
            }
        }

        /// <summary>
        /// In synchronous mode the parameter is posted as JSON and the body is deserialized into T.
        /// On a non-success status, or on any exception, the method returns default(T) and
        /// ExceptionThrown holds the cause.
        /// </summary>
        public async Task<T> PostMessage<T, P>(string requestUri, P parameter)
        {
            HttpResponseMessage mess = null;
            T Result = default(T);
            try
            {
                if (!CallAsync)
                {
                    using (var handler = new HttpClientHandler { UseDefaultCredentials = true })
                    using (var client = new HttpClient(handler) { BaseAddress = BaseAddress })
                    {
                        SetHeader(client);

                        // ConfigureAwait(false) keeps the continuation off the captured context,
                        // so callers that block on the returned task do not wait on their own
                        // context.
                        mess = await client.PostAsJsonAsync(requestUri, parameter).ConfigureAwait(false);
                        if (mess.IsSuccessStatusCode)
                        {
                            Result = mess.Content.ReadAsAsync<T>().Result;
                        }
                        else
                        {
                            ProcessRESTError(mess);
                        }
                    }
                }
                else
                {
                    // The lock on the current SPContext is held only while the task is started,
                    // not while the post runs.
                    if (SPContext.Current != null)
                    {
                        lock (SPContext.Current)
                        {
                            // The task is neither awaited nor stored. Result therefore stays
                            // default(T), and the post's outcome is reported only through
                            // PostAsyncMessage's trace.
                            Task postTask = Task.Factory.StartNew(() =>
                            {
                                PostAsyncMessage<P>(requestUri, parameter);
                            });
                        }
                    }
                    else
                    {
                        Task postTask = Task.Factory.StartNew(() =>
                       {
                           PostAsyncMessage<P>(requestUri, parameter);
                       });
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionThrown = ex;
            }
            return Result;
        }

        /// <summary>
        /// Being async void, this cannot be awaited and its errors never reach the caller. A failed
        /// status is converted by ProcessRESTError and rethrown only so the catch below traces it.
        /// Cancellations are traced at Warning and everything else at Error, both under
        /// WCFClient.WCFTraceSwitch.
        /// </summary>
        protected async void PostAsyncMessage<P>(string requestUri, P parameter)
        {
            try
            {
                using (var handler = new HttpClientHandler { UseDefaultCredentials = true })
                using (var client = new HttpClient(handler) { BaseAddress = BaseAddress })
                {
                    SetHeader(client);
                    HttpResponseMessage mess = await client.PostAsJsonAsync(requestUri, parameter);
                    if (!mess.IsSuccessStatusCode)
                    {
                        ProcessRESTError(mess);
                        throw ExceptionThrown;
                    }
                }
            }
            catch (TaskCanceledException tex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "A task was canceled. Request: " + requestUri + Environment.NewLine + tex.ToString(), WCFClient.WCFTraceSwitch);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error in PostMessageSync, base address: " + BaseAddress + ", api : " + requestUri +
            Environment.NewLine + ex.ToString(), WCFClient.WCFTraceSwitch);
            }
        }

        /// <summary>
        /// Sends the raw bytes as the request body with chunked transfer encoding. Every entry in
        /// headers becomes an extra header with an X- prefix, so key Name with value a.txt is sent
        /// as X-Name: a.txt. headers must not be null; a null one throws inside the try and ends up
        /// in ExceptionThrown.
        /// </summary>
        protected async Task<T> PostByteMessage<T>(string requestUri, byte[] bytes, Dictionary<string, string> headers)
        {
            HttpResponseMessage mess = null;
            T Result = default(T);
            try
            {
                using (var handler = new HttpClientHandler { UseDefaultCredentials = true })
                using (var client = new HttpClient(handler) { BaseAddress = BaseAddress })
                {
                    SetHeader(client);
                    client.DefaultRequestHeaders.TransferEncodingChunked = true;
                    Stream stream = new MemoryStream(bytes);
                    foreach (string hdr in headers.Keys)
                    {
                        client.DefaultRequestHeaders.Add("X-" + hdr, headers[hdr]);
                    }
                    var content = new StreamContent(stream);
                    mess = await client.PostAsync(requestUri, content).ConfigureAwait(false);
                    if (mess.IsSuccessStatusCode)
                    {
                        Result = mess.Content.ReadAsAsync<T>().Result;
                    }
                    else
                    {
                        ProcessRESTError(mess);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionThrown = ex;
            }
            return Result;
        }

        /// <summary>
        /// Each HttpClient here is created for a single call, so the header is added exactly once
        /// per request.
        /// </summary>
        private void SetHeader(HttpClient client)
        {
            client.DefaultRequestHeaders.Add(APIHEADER, xcStandardLib.xcActionStd.GetHeader());
        }

        /// <summary>
        /// Blocks on the asynchronous fetch and returns the body as text. On a non-success status,
        /// the ControlPointException built by ProcessRESTError surfaces wrapped in an
        /// AggregateException by the blocking .Result.
        /// </summary>
        public string GetPublicString(string requestUri)
        {
            return GetResponseAsString(GetPublicStringInternal(requestUri, false).Result);
        }
        /// <summary>
        /// Works like GetPublicString, but authenticates with a cookie container obtained from
        /// SPAccessClientC.GetHelperExplicit for the HOSTEDCONFIGURL setting and the current user
        /// name.
        /// </summary>
        public string GetPublicStringO365(string requestUri)
        {
            return GetResponseAsString(GetPublicStringInternal(requestUri, true).Result);
        }

        /// <summary>
        /// Reads the whole body as a string. It serves both successful responses and the body of a
        /// status-500 error.
        /// </summary>
        private static string GetResponseAsString(HttpResponseMessage response)
        {
            StreamReader sr = new StreamReader(response.Content.ReadAsStreamAsync().Result);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// No BaseAddress is set on this client, so requestUri must be absolute.
        /// </summary>
        private async Task<HttpResponseMessage> GetPublicStringInternal(string requestUri, bool isO365)
        {
            HttpResponseMessage res = null;
            using (var handler = new HttpClientHandler { UseDefaultCredentials = true })
            using (var client = new HttpClient(handler))
            {
                if (isO365)
                {
                    string url = galsaRio.Logic.CoreCommon.getAppSettings("HOSTEDCONFIGURL");
                    string UserName = SPAccessCore.SPAccessC.GetUserName();
                    // The password starts empty and is passed by ref, so GetHelperExplicit can
                    // fill it in.
                    string password = "";
                    var tenantAuthCookie = SPAccessCore.ClientOM.SPAccessClientC.GetHelperExplicit(UserName, ref password, url, false);
                    handler.CookieContainer = tenantAuthCookie.getCookieContainer();
                }
                res = await client.GetAsync(requestUri).ConfigureAwait(false);
                if (!res.IsSuccessStatusCode)
                {
                    ProcessRESTError(res);
                    throw ExceptionThrown;
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the elements whose text exactly equals type (case-sensitive), or null when keys
        /// is null. A non-null but empty input gives an empty list.
        /// </summary>
        public static List<XElement> GetKeysOfType(IEnumerable<XElement> keys, string type)
        {
            IEnumerable<XElement> matchingKeys = null;
            if (keys != null)
            {
                matchingKeys = from XElement ke in keys
                    where ke.Value == type
                    select ke;
            }
            if (matchingKeys == null)
            {
                return null;
            }
            return matchingKeys.ToList();
        }

        /// <summary>
        /// Uses the cookie-authenticated fetch when SPAccessC.isClientOM is set, and the default
        /// credentials otherwise. It takes the first Table in the data-services namespace, keeps
        /// the element children whose metadata type attribute is SP.SimpleDataRow, and returns
        /// every Key beneath them. An empty body returns null; otherwise the result is a lazy query
        /// that runs when enumerated.
        /// </summary>
        public static IEnumerable<XElement> GetSearchResultKeys(string sRESTUrl)
        {
            RESTClientBase rC = new RESTClientBase();
            rC.CallAsync = false;
            string res = "";
            IEnumerable<XElement> Keys = null;
            if (SPAccessCore.SPAccessC.isClientOM)
            {
                res = rC.GetPublicStringO365(sRESTUrl);
            }
            else
            {
                res = rC.GetPublicString(sRESTUrl);
            }
            if (!string.IsNullOrEmpty(res))
            {
                XElement sTable = XDocument.Parse(res).Descendants(XName.Get("Table", "http://schemas.microsoft.com/ado/2007/08/dataservices")).FirstOrDefault();
                // The type attribute is read through a string cast, so elements without it compare
                // as null and are dropped.
                IEnumerable<XElement> rows = sTable.Descendants(XName.Get("element", "http://schemas.microsoft.com/ado/2007/08/dataservices"))
                    .Where(nm => (string)nm.Attribute(XName.Get("type", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata")) == "SP.SimpleDataRow");
                Keys = rows.Descendants(XName.Get("Key", "http://schemas.microsoft.com/ado/2007/08/dataservices"));
            }
            return Keys;
        }
    }
}
