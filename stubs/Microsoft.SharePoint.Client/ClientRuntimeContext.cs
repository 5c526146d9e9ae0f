// Stands in for Microsoft.SharePoint.Client.ClientRuntimeContext: the request batch of the client object model.
// Load, LoadQuery and the calls made on client objects are queued; ExecuteQuery runs them against the farm in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<Action> pending = new List<Action>();
        private readonly string url;

        public ClientRuntimeContext(string webFullUrl)
        {
            if (webFullUrl == null)
                throw new ArgumentNullException("webFullUrl");
            url = webFullUrl;
        }

        public string Url { get { return url; } }
        public ICredentials Credentials { get; set; }
        public ClientAuthenticationMode AuthenticationMode { get; set; }
        public FormsAuthenticationLoginInfo FormsAuthenticationLoginInfo { get; set; }
        public int RequestTimeout { get; set; }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        /// <summary>Counts the batches run, so that proxies find their farm objects afresh in each.</summary>
        internal int Batch { get; private set; }

        internal void Queue(Action action)
        {
            pending.Add(action);
        }

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null)
                throw new ArgumentNullException("clientObject");
            Queue(delegate
            {
                // Retrievals name children to load and, through Include, what to load of each member:
                // run once before the object loads (Include takes note), then once after it, loading
                // the child objects they reach.
                List<Func<T, object>> compiled = retrievals.Select(r => r.Compile()).ToList();
                foreach (Func<T, object> retrieval in compiled)
                    Retrieve(retrieval, clientObject);
                clientObject.Refresh();
                foreach (Func<T, object> retrieval in compiled)
                    ClientObject.LoadRetrieved(Retrieve(retrieval, clientObject), clientObject);
            });
        }

        private static object Retrieve<T>(Func<T, object> retrieval, T clientObject)
        {
            try
            {
                return retrieval(clientObject);
            }
            catch (PropertyOrFieldNotInitializedException)
            {
                return null;
            }
            catch (CollectionNotInitializedException)
            {
                return null;
            }
        }

        public IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject
        {
            return LoadQuery((IEnumerable<T>)clientObjects);
        }

        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects) where T : ClientObject
        {
            List<T> result = new List<T>();
            ClientObject source = ClientObjectQuery.SourceOf(clientObjects);
            Queue(delegate
            {
                if (source != null)
                    source.Refresh();
                result.AddRange(clientObjects);
            });
            return result;
        }

        public T CastTo<T>(ClientObject obj) where T : ClientObject
        {
            return obj.CastTo<T>();
        }

        public virtual void ExecuteQuery()
        {
            EventHandler<WebRequestEventArgs> handler = ExecutingWebRequest;
            if (handler != null)
                handler(this, new WebRequestEventArgs(new WebRequestExecutor(url)));
            List<Action> batch = new List<Action>(pending);
            pending.Clear();
            Batch++;
            foreach (Action action in batch)
                action();
        }

        public void Dispose()
        {
            pending.Clear();
        }
    }
}
