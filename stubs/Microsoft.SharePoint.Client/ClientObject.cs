// Stands in for Microsoft.SharePoint.Client.ClientObject: a client-side proxy of a farm object.
// The proxy finds its farm object when the batch runs; Load copies the farm object's scalar properties into it
// (a property the farm does not model reads as its type's default once loaded), property sets are kept until
// Update, which writes them back to the farm object. Reading a property before a load, or of an object that
// does not exist on the farm, throws PropertyOrFieldNotInitializedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.SharePoint.Client
{
    public class ClientObject
    {
        private ClientRuntimeContext context;
        private Func<object> resolver;
        private object serverObject;
        private bool resolved;
        private int resolvedInBatch;
        private bool loaded;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> changed = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ClientObject> children = new Dictionary<string, ClientObject>();

        protected ClientObject()
        {
        }

        public ClientObject(ClientRuntimeContext context) : this()
        {
            this.context = context;
        }

        public ClientRuntimeContext Context { get { return context; } }
        public object Tag { get; set; }

        public bool? ServerObjectIsNull
        {
            get { return loaded ? (bool?)(serverObject == null) : null; }
        }

        public bool IsPropertyAvailable(string propertyName)
        {
            return loaded && (values.ContainsKey(propertyName) || changed.ContainsKey(propertyName)) || IsObjectPropertyInstantiated(propertyName);
        }

        public bool IsObjectPropertyInstantiated(string propertyName)
        {
            ClientObject child;
            return children.TryGetValue(propertyName, out child) && child.loaded;
        }

        internal static T Create<T>(ClientRuntimeContext context, Func<object> resolver) where T : ClientObject
        {
            T obj = (T)Activator.CreateInstance(typeof(T), true);
            obj.context = context;
            obj.resolver = resolver;
            return obj;
        }

        internal static T Wrap<T>(ClientRuntimeContext context, object server) where T : ClientObject
        {
            T obj = Create<T>(context, () => server);
            obj.Refresh();
            return obj;
        }

        internal T CastTo<T>() where T : ClientObject
        {
            T cast = this as T;
            if (cast != null)
                return cast;
            cast = Create<T>(context, () => Server);
            if (loaded)
                cast.Refresh();
            return cast;
        }

        /// <summary>The farm object behind this proxy, found again on first use inside each batch (what a path
        /// leads to can change between batches, as a list's role assignments do when it breaks inheritance).</summary>
        internal object Server
        {
            get
            {
                int batch = context == null ? 0 : context.Batch;
                if (!resolved || resolver != null && resolvedInBatch != batch)
                {
                    serverObject = resolver == null ? null : resolver();
                    resolved = true;
                    resolvedInBatch = batch;
                }
                return serverObject;
            }
        }

        /// <summary>Has the proxy find its farm object with the resolver when the batch runs.</summary>
        internal void Defer(Func<object> resolve)
        {
            resolver = resolve;
            resolved = false;
        }

        /// <summary>Points the proxy at the farm object it stands for once that object exists (after an Add).</summary>
        internal void Bind(object server)
        {
            serverObject = server;
            resolved = true;
            resolver = null;
        }

        internal bool Loaded { get { return loaded; } }

        /// <summary>The collection proxy this proxy was reached through, if any.</summary>
        internal ClientObject Parent { get; set; }

        /// <summary>Whether the proxy stands for a farm object, rather than being built on the client alone.</summary>
        internal bool Bound { get { return resolver != null || resolved; } }

        /// <summary>Finds the farm object afresh and copies its scalar properties.</summary>
        internal virtual void Refresh()
        {
            if (resolver != null)
                resolved = false;
            object server = Server;
            values.Clear();
            if (server != null)
            {
                foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.GetIndexParameters().Length > 0 || typeof(ClientObject).IsAssignableFrom(property.PropertyType)
                        || property.DeclaringType == typeof(ClientObject))
                        continue;
                    object value;
                    if (ServerValues.TryRead(server, ServerName(property), out value))
                        values[property.Name] = value;
                }
            }
            OnRefresh(server);
            loaded = true;
        }

        /// <summary>Sets a loaded property that the farm object has no property for.</summary>
        internal void SetLoaded(string name, object value)
        {
            values[name] = value;
        }

        /// <summary>Fills what the plain property copy cannot: collections fill their items here.</summary>
        internal virtual void OnRefresh(object server)
        {
        }

        internal static void LoadRetrieved(object retrieved, ClientObject parent)
        {
            ClientObject child = retrieved as ClientObject;
            if (child != null && child != parent)
                child.Refresh();
        }

        private static string ServerName(PropertyInfo property)
        {
            ServerNameAttribute name = (ServerNameAttribute)Attribute.GetCustomAttribute(property, typeof(ServerNameAttribute));
            return name == null ? property.Name : name.Name;
        }

        protected T Get<T>([CallerMemberName] string name = null)
        {
            object value;
            if (!changed.TryGetValue(name, out value) && !values.TryGetValue(name, out value))
            {
                if (!loaded || serverObject == null)
                    throw new PropertyOrFieldNotInitializedException(name);
                return default(T);
            }
            return (T)ServerValues.Convert(value, typeof(T));
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            changed[name] = value;
        }

        /// <summary>The proxy of a farm object reached through a property of this one.</summary>
        protected T Child<T>(string serverName, [CallerMemberName] string name = null) where T : ClientObject
        {
            return Child<T>(() => ServerValues.Read(Server, serverName), name);
        }

        protected T Child<T>(Func<object> resolve, [CallerMemberName] string name = null) where T : ClientObject
        {
            ClientObject child;
            if (!children.TryGetValue(name, out child))
            {
                child = Create<T>(context, resolve);
                children[name] = child;
            }
            return (T)child;
        }

        /// <summary>Queues work on the farm object for the next ExecuteQuery.</summary>
        protected void Queue(Action action)
        {
            context.Queue(action);
        }

        /// <summary>Queues writing the changed properties back to the farm object and saving it.</summary>
        protected void QueueUpdate()
        {
            Dictionary<string, object> pendingChanges = new Dictionary<string, object>(changed, StringComparer.OrdinalIgnoreCase);
            Queue(delegate
            {
                object server = Server;
                foreach (KeyValuePair<string, object> change in pendingChanges)
                {
                    PropertyInfo property = GetType().GetProperty(change.Key);
                    ServerValues.Write(server, property == null ? change.Key : ServerName(property), change.Value);
                    values[change.Key] = change.Value;
                    changed.Remove(change.Key);
                }
                ServerValues.Save(server);
            });
        }
    }
}
