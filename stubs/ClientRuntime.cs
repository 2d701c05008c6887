// Stand-in for SharePoint's client object model, for running the connector here: contexts, client
// objects and collections, values, enums and errors, over the in-memory site of SiteState.cs.
// Written from how the connector calls them; not SharePoint's own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        List<Action> pending = new List<Action>();

        public ClientRuntimeContext(string webFullUrl)
        {
            Url = webFullUrl;
        }

        public string Url { get; private set; }
        public ICredentials Credentials { get; set; }
        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        internal UserState User { get; private set; }
        internal SiteState SiteState { get { return SharePointStandIn.SiteState.Current; } }

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            // This stub ignores retrievals and queues a load of the whole object, which runs at
            // ExecuteQuery. SharePoint's client library loads only the named properties.
            pending.Add(clientObject.Load);
        }

        public IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject
        {
            var result = new List<T>();
            pending.Add(() => result.AddRange(clientObjects.ToList()));
            return result;
        }

        /// <summary>
        /// Sends the queued calls: raises ExecutingWebRequest, signs in and carries them out in order.
        /// </summary>
        public virtual void ExecuteQuery()
        {
            // The request is built only for ExecutingWebRequest handlers and is never sent. The
            // queued calls run against the in-memory SiteState, whereas SharePoint's client
            // library posts them to this endpoint.
            var request = (HttpWebRequest)WebRequest.Create(Url.TrimEnd('/') + "/_vti_bin/client.svc/ProcessQuery");
            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs(new WebRequestExecutor(request)));
            List<Action> actions = pending;
            pending = new List<Action>();
            SignIn();
            foreach (Action action in actions)
                action();
        }

        internal void SignIn()
        {
            if (SiteState.FindWeb(Url) == null)
                throw new WebException("Unable to connect to the remote server " + Url, WebExceptionStatus.ConnectFailure);
            User = SiteState.Authenticate(Credentials);
        }

        /// <summary>
        /// Queues a change; it fails at ExecuteQuery when the user's level does not allow it.
        /// </summary>
        internal void Enqueue(Level level, Action change)
        {
            pending.Add(() =>
            {
                if (User.Level < level) throw ServerErrors.AccessDenied();
                change();
            });
        }

        public void Dispose()
        {
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
        }

        public Web Web { get { return new Web(this, () => SiteState.FindWeb(Url)); } }
        public Site Site { get { return new Site(this, () => SiteState); } }
    }

    public class SharePointOnlineCredentials : ICredentials
    {
        public SharePointOnlineCredentials(string username, SecureString password)
        {
            UserName = username;
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(password);
            Password = Marshal.PtrToStringUni(text);
            Marshal.ZeroFreeGlobalAllocUnicode(text);
        }

        public string UserName { get; private set; }
        internal string Password { get; private set; }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return null;
        }
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(WebRequestExecutor executor)
        {
            WebRequestExecutor = executor;
        }

        public WebRequestExecutor WebRequestExecutor { get; private set; }
    }

    public class WebRequestExecutor
    {
        public WebRequestExecutor(HttpWebRequest request)
        {
            WebRequest = request;
        }

        public HttpWebRequest WebRequest { get; private set; }
    }

    public class ObjectPath
    {
    }

    public class View : ClientObject
    {
        internal View(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }
    }

    public class ClientObjectData
    {
        public Dictionary<string, object> MethodReturnObjects { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A proxy of a server object, found again on each use; one made by a queued call stands for
    /// nothing until ExecuteQuery has made it.
    /// </summary>
    public class ClientObject
    {
        readonly Func<object> resolve;

        internal ClientObject(ClientRuntimeContext context, Func<object> resolve)
        {
            Context = context;
            this.resolve = resolve;
        }

        public ClientRuntimeContext Context { get; private set; }

        internal SiteState Site { get { return Context.SiteState; } }

        internal object State
        {
            get
            {
                object state = resolve();
                if (state == null) throw new ServerException("The object does not exist or has not been loaded.", unchecked((int)0x80070002), "System.IO.FileNotFoundException");
                return state;
            }
        }

        internal virtual void Load()
        {
            GC.KeepAlive(State);
        }

        /// <summary>
        /// A proxy of what a queued call makes: create runs at ExecuteQuery.
        /// </summary>
        internal static Func<object> Pending(ClientRuntimeContext context, Level level, Func<object> create)
        {
            object made = null;
            context.Enqueue(level, () => made = create());
            return () => made;
        }
    }

    public class ClientObjectCollection<T> : ClientObject, IQueryable<T> where T : ClientObject
    {
        readonly Func<IEnumerable<T>> items;
        readonly IQueryable<T> query;
        List<T> loaded;

        internal ClientObjectCollection(ClientRuntimeContext context, Func<object> owner, Func<IEnumerable<T>> items) : base(context, owner)
        {
            this.items = items;
            query = Live().AsQueryable();
        }

        IEnumerable<T> Live()
        {
            foreach (T item in loaded ?? items())
                yield return item;
        }

        internal override void Load()
        {
            loaded = items().ToList();
        }

        public int Count { get { return (loaded ?? items()).Count(); } }
        public T this[int index] { get { return (loaded ?? items()).ElementAt(index); } }

        public IEnumerator<T> GetEnumerator()
        {
            return (loaded ?? items()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        Type IQueryable.ElementType { get { return typeof(T); } }
        Expression IQueryable.Expression { get { return query.Expression; } }
        IQueryProvider IQueryable.Provider { get { return query.Provider; } }
    }

    public static class ClientObjectQueryableExtension
    {
        public static IQueryable<T> Include<T>(this IQueryable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            // The query is returned unchanged, so retrievals have no effect in this stub. In
            // SharePoint's client library, Include adds them to what each loaded object brings
            // back.
            return clientObjects;
        }
    }

    public class ServerException : Exception
    {
        internal ServerException(string message, int code, string typeName) : base(message)
        {
            ServerErrorCode = code;
            ServerErrorTypeName = typeName;
        }

        public int ServerErrorCode { get; private set; }
        public string ServerErrorTypeName { get; private set; }
    }

    public class ServerUnauthorizedAccessException : ServerException
    {
        internal ServerUnauthorizedAccessException(string message) : base(message, unchecked((int)0x80070005), "System.UnauthorizedAccessException")
        {
        }
    }

    public class IdcrlException : Exception
    {
        internal IdcrlException(string message) : base(message)
        {
        }
    }

    public class FieldLookupValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; internal set; }
    }

    public class FieldUrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }

    public class FileInformation
    {
        internal FileInformation(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }

    public class BasePermissions
    {
        readonly Level level;

        internal BasePermissions(Level level)
        {
            this.level = level;
        }

        public bool Has(PermissionKind permissionKind)
        {
            switch (permissionKind)
            {
                case PermissionKind.ViewListItems: return true;
                case PermissionKind.ManageLists: return level >= Level.FullControl;
                default: return level >= Level.Contribute;
            }
        }
    }

    public enum PermissionKind { EmptyMask = 0, ViewListItems = 1, AddListItems = 2, EditListItems = 3, DeleteListItems = 4, ManageLists = 12 }
    public enum BaseType { GenericList = 0, DocumentLibrary = 1 }
    public enum CheckOutType { Online = 0, Offline = 1, None = 2 }
    public enum CheckinType { MinorCheckIn = 0, MajorCheckIn = 1, OverwriteCheckIn = 2 }
    public enum FileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
    public enum ViewScope { DefaultValue = 0, Recursive = 1, RecursiveAll = 2, FilesOnly = 3 }
    public enum FieldType { Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8, Number = 9, Currency = 10, URL = 11, Computed = 12, MultiChoice = 15, File = 18, User = 20, ContentTypeId = 25 }
    public enum DateTimeFieldFormatType { DateOnly = 0, DateTime = 1 }
    public enum UrlFieldFormatType { Hyperlink = 0, Image = 1 }
    [Flags]
    public enum AddFieldOptions { DefaultValue = 0, AddToDefaultContentType = 1, AddToNoContentType = 2, AddToAllContentTypes = 4, AddFieldInternalNameHint = 8 }
}
