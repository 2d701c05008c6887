// Stand-in for SharePoint's client object model, for running the connector here: webs, lists,
// folders, files, items and CAML queries over the in-memory site. Written from how the connector
// calls them; not SharePoint's own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    public class Site : ClientObject
    {
        internal Site(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        public uint MaxItemsPerThrottledOperation { get { return ((SiteState)State).MaxItemsPerThrottledOperation; } }
    }

    public class User : ClientObject
    {
        internal User(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        UserState U { get { return (UserState)State; } }
        public int Id { get { return U.Id; } }
        public string Title { get { return U.Title; } }
        public string Email { get { return U.Email; } }
        public string LoginName { get { return U.LoginName; } }
    }

    public class SubwebQuery
    {
    }

    public class Web : ClientObject
    {
        internal Web(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        WebState W { get { return (WebState)State; } }
        public Guid Id { get { return W.Id; } }
        public string ServerRelativeUrl { get { return W.Url; } }
        public User CurrentUser { get { return new User(Context, () => Context.User); } }

        public ListCollection Lists
        {
            get { return new ListCollection(Context, () => W, () => W.Lists.Select(l => new List(Context, () => l))); }
        }

        public FieldCollection Fields { get { return new FieldCollection(Context, () => W, () => W.Fields); } }
        public FieldCollection AvailableFields { get { return new FieldCollection(Context, () => W, () => W.AvailableFields); } }
        public ContentTypeCollection ContentTypes { get { return new ContentTypeCollection(Context, () => W, () => W.ContentTypes); } }
        public ContentTypeCollection AvailableContentTypes { get { return new ContentTypeCollection(Context, () => W, () => W.AvailableContentTypes); } }

        /// <summary>
        /// The query argument is ignored in this stub, and every visible subweb is returned,
        /// whereas SharePoint filters the subwebs by the template and configuration set on the
        /// SubwebQuery.
        /// </summary>
        public WebCollection GetSubwebsForCurrentUser(SubwebQuery query)
        {
            return new WebCollection(Context, () => W, () => W.Webs.Where(w => w.IsVisibleTo(Context.User)).Select(w => new Web(Context, () => w)));
        }

        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return new File(Context, () => Site.FindFile(Site.ServerRelative(serverRelativeUrl, W.Url)));
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            return new Folder(Context, () => Site.FindFolder(Site.ServerRelative(serverRelativeUrl, W.Url)));
        }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        internal WebCollection(ClientRuntimeContext context, Func<object> owner, Func<IEnumerable<Web>> items) : base(context, owner, items)
        {
        }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        internal ListCollection(ClientRuntimeContext context, Func<object> owner, Func<IEnumerable<List>> items) : base(context, owner, items)
        {
        }
    }

    public class List : ClientObject
    {
        internal List(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        ListState L { get { return (ListState)State; } }
        public Guid Id { get { return L.Id; } }
        public string Title { get { return L.Title; } }
        public BaseType BaseType { get { return L.BaseType; } }
        public bool Hidden { get { return L.Hidden; } }
        public bool IsApplicationList { get { return L.IsApplicationList; } }
        public bool EnableVersioning { get { return L.EnableVersioning; } }
        public bool EnableMinorVersions { get { return L.EnableMinorVersions; } }
        public bool ForceCheckout { get { return L.ForceCheckout; } }
        public string ParentWebUrl { get { return L.Web.Url; } }
        public Web ParentWeb { get { return new Web(Context, () => L.Web); } }
        public Folder RootFolder { get { return new Folder(Context, () => new FolderRef(L.Web, L, null)); } }
        public FieldCollection Fields { get { return new FieldCollection(Context, () => L, () => L.Fields); } }
        public ContentTypeCollection ContentTypes { get { return new ContentTypeCollection(Context, () => L, () => L.ContentTypes); } }

        public bool ContentTypesEnabled
        {
            get { return L.ContentTypesEnabled; }
            set { Context.Enqueue(Level.FullControl, () => L.ContentTypesEnabled = value); }
        }

        /// <summary>
        /// Empty in this stub: the ContentTypesEnabled setter already queues its change, so the
        /// change takes effect at the next ExecuteQuery whether or not Update is called. In
        /// SharePoint, list property changes are saved only after Update.
        /// </summary>
        public void Update()
        {
        }

        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(Context, () => L, query);
        }

        public ListItem AddItem(ListItemCreationInformation parameters)
        {
            return new ListItem(Context, Pending(Context, Level.Contribute, () =>
            {
                bool isFolder = parameters.UnderlyingObjectType == FileSystemObjectType.Folder;
                string folderUrl = parameters.FolderUrl == null ? L.RootUrl : Site.ServerRelative(parameters.FolderUrl, L.RootUrl);
                return L.Add(isFolder ? folderUrl + "/" + parameters.LeafName : null, isFolder, Context.User);
            }));
        }
    }

    public class ListItemCreationInformation
    {
        public FileSystemObjectType UnderlyingObjectType { get; set; }
        public string FolderUrl { get; set; }
        public string LeafName { get; set; }
    }

    public class ListItem : ClientObject
    {
        internal ListItem(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        ItemState I { get { return (ItemState)State; } }
        public int Id { get { return I.Id; } }
        public Dictionary<string, object> FieldValues { get { return I.FieldValues(); } }
        /// <summary>
        /// Built from the signed-in user's site-wide level, so every item reports the same
        /// permissions, unlike SharePoint, where item-level permissions can differ between items.
        /// </summary>
        public BasePermissions EffectiveBasePermissions { get { return new BasePermissions(Context.User.Level); } }

        public ContentType ContentType
        {
            get { return new ContentType(Context, () => I.List.ContentTypes.FirstOrDefault(ct => ct.Id == I.ContentTypeId)); }
        }

        public object this[string fieldName]
        {
            get
            {
                object value;
                FieldValues.TryGetValue(fieldName, out value);
                return value;
            }
            // In this stub the assignment itself queues the write, so the value is stored at
            // ExecuteQuery even without Update. SharePoint saves field values only when Update is
            // called on the item.
            set { Context.Enqueue(Level.Contribute, () => I.List.SetValue(I, fieldName, value)); }
        }

        public void Update()
        {
            Context.Enqueue(Level.Contribute, () => I.Touch(Context.User));
        }
    }

    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }

        public static CamlQuery CreateAllItemsQuery()
        {
            return new CamlQuery() { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query></View>" };
        }
    }

    /// <summary>
    /// The items a CAML query selects, found when the collection is loaded.
    /// </summary>
    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        internal ListItemCollection(ClientRuntimeContext context, Func<object> list, CamlQuery query)
            : this(context, list, query, new ListItemCollectionPosition[1])
        {
        }

        ListItemCollection(ClientRuntimeContext context, Func<object> list, CamlQuery query, ListItemCollectionPosition[] next)
            : base(context, list, () => Run((ListState)list(), query, next).Select(i => new ListItem(context, () => i)))
        {
            this.next = next;
        }

        readonly ListItemCollectionPosition[] next;

        public ListItemCollectionPosition ListItemCollectionPosition { get { return next[0]; } }

        static List<ItemState> Run(ListState list, CamlQuery query, ListItemCollectionPosition[] next)
        {
            XElement view = XElement.Parse(query.ViewXml);
            XElement where = view.Element("Query")?.Element("Where");
            XElement orderBy = view.Element("Query")?.Element("OrderBy")?.Element("FieldRef");
            string orderField = (string)orderBy?.Attribute("Name") ?? "ID";
            string folder = query.FolderServerRelativeUrl == null ? list.RootUrl : list.Web.Site.ServerRelative(query.FolderServerRelativeUrl, list.RootUrl);
            string scope = (string)view.Attribute("Scope") ?? "DefaultValue";
            IEnumerable<ItemState> items = scope.StartsWith("Recursive")
                ? list.Items.Where(i => i.Url.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase))
                : list.ChildrenOf(folder);
            // Throttling here depends only on whether there is a Where clause or a sort on a field
            // other than ID, and on the item count. Indexed columns make no difference, unlike
            // SharePoint, where filtering or sorting on an indexed column can stay under the view
            // threshold.
            if ((where != null || orderField != "ID") && items.Count() > list.Web.Site.MaxItemsPerThrottledOperation)
                throw new ServerException("The attempted operation is prohibited because it exceeds the list view threshold.", unchecked((int)0x80070024), "Microsoft.SharePoint.SPQueryThrottledException");
            if (scope == "Recursive" || scope == "FilesOnly") items = items.Where(i => !i.IsFolder);
            if (where != null) items = items.Where(i => Matches(where.Elements().Single(), i.FieldValues()));

            Func<ItemState, object> key = i => orderField == "ID" ? (object)i.Id : i.FieldValues()[orderField]?.ToString();
            IComparer<object> comparer = Comparer<object>.Create((a, b) => a is int ? ((int)a).CompareTo(b) : string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase));
            items = (string)orderBy?.Attribute("Ascending") == "FALSE" ? items.OrderByDescending(key, comparer) : items.OrderBy(key, comparer);

            List<ItemState> all = items.ToList();
            // Paging info in this stub is "Offset=N", a plain row offset, rather than the
            // "Paged=TRUE&p_ID=..." form SharePoint uses. A position token taken from SharePoint
            // cannot be parsed here.
            int offset = query.ListItemCollectionPosition == null ? 0 : int.Parse(query.ListItemCollectionPosition.PagingInfo.Substring("Offset=".Length));
            int rowLimit = (int?)view.Element("RowLimit") ?? int.MaxValue - offset;
            next[0] = offset + rowLimit < all.Count ? new ListItemCollectionPosition() { PagingInfo = "Offset=" + (offset + rowLimit) } : null;
            return all.Skip(offset).Take(rowLimit).ToList();
        }

        static bool Matches(XElement condition, Dictionary<string, object> values)
        {
            if (condition.Name == "And") return condition.Elements().All(c => Matches(c, values));
            object found;
            values.TryGetValue((string)condition.Element("FieldRef").Attribute("Name"), out found);
            // Values are compared as case-insensitive strings whatever the Type attribute on Value
            // says. SharePoint compares according to that type, for example numbers and dates.
            string value = found?.ToString() ?? "", wanted = condition.Element("Value").Value;
            if (condition.Name == "Eq") return string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
            if (condition.Name == "BeginsWith") return value.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
            // Only And, Eq and BeginsWith are understood by this stub. Other CAML operators such
            // as Or, Neq, Contains or Lt throw here, although SharePoint supports them.
            throw ServerErrors.Invalid("Unsupported CAML element " + condition.Name);
        }
    }

    public class Folder : ClientObject
    {
        internal Folder(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        FolderRef F { get { return (FolderRef)State; } }
        public string ServerRelativeUrl { get { return F.Url; } }
        public string Name { get { return F.List == null ? "" : F.Url.Substring(F.Url.LastIndexOf('/') + 1); } }
        public int ItemCount { get { return F.List == null ? 0 : F.List.ChildrenOf(F.Url).Count(); } }

        public Folder ParentFolder
        {
            get
            {
                return new Folder(Context, () => F.Item == null ? new FolderRef(F.Web, null, null) : Site.FindFolder(F.Url.Substring(0, F.Url.LastIndexOf('/'))));
            }
        }

        public FileCollection Files { get { return new FileCollection(Context, () => F); } }
        public FolderCollection Folders { get { return new FolderCollection(Context, () => F); } }

        public IList<ContentTypeId> ContentTypeOrder
        {
            get { return F.List.DefaultContentTypeOrder.Select(id => new ContentTypeId(id)).ToList(); }
        }

        public IList<ContentTypeId> UniqueContentTypeOrder
        {
            get { return F.List.UniqueContentTypeOrder?.Select(id => new ContentTypeId(id)).ToList(); }
            set { Context.Enqueue(Level.FullControl, () => F.List.UniqueContentTypeOrder = value?.Select(id => id.StringValue).ToList()); }
        }

        /// <summary>
        /// Empty in this stub, because the UniqueContentTypeOrder setter queues its own change. In
        /// SharePoint that change is saved only when Update is called on the folder.
        /// </summary>
        public void Update()
        {
        }

        public void DeleteObject()
        {
            Context.Enqueue(Level.Contribute, () => F.List.Delete(F.Item));
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        readonly Func<object> folder;

        internal FolderCollection(ClientRuntimeContext context, Func<object> folder)
            : base(context, folder, () => { FolderRef f = (FolderRef)folder(); return f.List.ChildrenOf(f.Url).Where(i => i.IsFolder).Select(i => new Folder(context, () => new FolderRef(f.Web, f.List, i))); })
        {
            this.folder = folder;
        }

        /// <summary>
        /// A folder that exists already is given back as it is.
        /// </summary>
        public Folder Add(string url)
        {
            return new Folder(Context, Pending(Context, Level.Contribute, () =>
            {
                FolderRef parent = (FolderRef)folder();
                string path = Site.ServerRelative(url, parent.Url);
                return new FolderRef(parent.Web, parent.List, parent.List.Find(path) ?? parent.List.Add(path, true, Context.User));
            }));
        }
    }

    public class FileCreationInformation
    {
        public byte[] Content { get; set; }
        public bool Overwrite { get; set; }
        public string Url { get; set; }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        readonly Func<object> folder;

        internal FileCollection(ClientRuntimeContext context, Func<object> folder)
            : base(context, folder, () => { FolderRef f = (FolderRef)folder(); return f.List.ChildrenOf(f.Url).Where(i => !i.IsFolder).Select(i => new File(context, () => i)); })
        {
            this.folder = folder;
        }

        /// <summary>
        /// The Overwrite flag is never read here. In SharePoint, adding a file that already exists
        /// with Overwrite false fails.
        /// </summary>
        public File Add(FileCreationInformation parameters)
        {
            return new File(Context, Pending(Context, Level.Contribute, () =>
            {
                FolderRef parent = (FolderRef)folder();
                string path = Site.ServerRelative(parameters.Url, parent.Url);
                ItemState item = parent.List.Add(path, false, Context.User);
                item.Content = parameters.Content ?? new byte[0];
                return item;
            }));
        }
    }

    public class File : ClientObject
    {
        internal File(ClientRuntimeContext context, Func<object> resolve) : base(context, resolve)
        {
        }

        ItemState I { get { return (ItemState)State; } }
        public bool Exists { get { return I != null; } }
        public string Name { get { return I.Name; } }
        public string ServerRelativeUrl { get { return I.Url; } }
        public DateTime TimeCreated { get { return I.Created; } }
        public DateTime TimeLastModified { get { return I.Modified; } }
        public int MajorVersion { get { return I.MajorVersion; } }
        public int MinorVersion { get { return I.MinorVersion; } }
        public string CheckInComment { get { return I.CheckInComment ?? ""; } }
        public CheckOutType CheckOutType { get { return I.CheckedOutBy == null ? CheckOutType.None : CheckOutType.Online; } }
        public User CheckedOutByUser { get { return new User(Context, () => I.CheckedOutBy); } }
        public ListItem ListItemAllFields { get { return new ListItem(Context, () => I); } }

        public void CheckOut()
        {
            Context.Enqueue(Level.Contribute, () =>
            {
                if (I.CheckedOutBy != null && I.CheckedOutBy != Context.User)
                    throw new ServerException("The file " + I.Url + " is checked out for editing by " + I.CheckedOutBy.Title, unchecked((int)0x80070021), "Microsoft.SharePoint.SPFileCheckOutException");
                I.CheckedOutBy = Context.User;
            });
        }

        public void CheckIn(string comment, CheckinType checkInType)
        {
            Context.Enqueue(Level.Contribute, () => I.CheckIn(comment, checkInType, Context.User));
        }

        public void UndoCheckOut()
        {
            Context.Enqueue(Level.Contribute, () =>
            {
                if (I.CheckedOutBy == null) throw ServerErrors.Invalid("The file " + I.Url + " is not checked out.");
                I.CheckedOutBy = null;
            });
        }

        public void DeleteObject()
        {
            Context.Enqueue(Level.Contribute, () =>
            {
                if (I.CheckedOutBy != null && I.CheckedOutBy != Context.User) throw ServerErrors.AccessDenied();
                I.List.Delete(I);
            });
        }

        /// <summary>
        /// Writes the content at once, creating the file where none stands.
        /// </summary>
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            context.SignIn();
            if (context.User.Level < Level.Contribute) throw ServerErrors.AccessDenied();
            string path = context.SiteState.ServerRelative(serverRelativeUrl, "/");
            ListState list = context.SiteState.FindList(path);
            if (list == null) throw ServerErrors.NotFound(path);
            ItemState item = list.Find(path);
            if (item != null && (!overwriteIfExists || item.IsFolder)) throw ServerErrors.Invalid("The file " + path + " already exists.");
            if (item != null && item.CheckedOutBy != null && item.CheckedOutBy != context.User) throw ServerErrors.AccessDenied();
            item = item ?? list.Add(path, false, context.User);
            var content = new MemoryStream();
            stream.CopyTo(content);
            item.Content = content.ToArray();
            item.Touch(context.User);
        }

        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            context.SignIn();
            ItemState item = context.SiteState.FindFile(context.SiteState.ServerRelative(serverRelativeUrl, "/"));
            // A missing file is not checked here, so a null item fails inside this call.
            // SharePoint instead answers the request with a not-found (404) error.
            return new FileInformation(new MemoryStream(item.Content, false));
        }
    }
}
