// Stand-in for SharePoint's server, for running the connector here: lists and libraries, their
// items and files, fields, content types and the term store. Not SharePoint's own code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SharePointStandIn
{
    internal class ListState
    {
        internal WebState Web;
        internal Guid Id;
        internal string Title, RootUrl;
        internal BaseType BaseType;
        internal bool Hidden, IsApplicationList, EnableVersioning, EnableMinorVersions, ForceCheckout, ContentTypesEnabled;
        internal List<FieldState> Fields = new List<FieldState>();
        internal List<ContentTypeState> ContentTypes = new List<ContentTypeState>();
        internal List<ItemState> Items = new List<ItemState>();
        internal List<string> UniqueContentTypeOrder;
        int nextId = 1;

        internal ListState(WebState web, XElement list)
        {
            Web = web;
            Id = Guid.Parse((string)list.Attribute("Id"));
            Title = (string)list.Attribute("Title");
            RootUrl = web.Url + "/" + (string)list.Attribute("Url");
            BaseType = (BaseType)Enum.Parse(typeof(BaseType), (string)list.Attribute("BaseType"));
            Hidden = Flag(list, "Hidden");
            IsApplicationList = Flag(list, "IsApplicationList");
            EnableVersioning = Flag(list, "EnableVersioning");
            EnableMinorVersions = Flag(list, "EnableMinorVersions");
            ForceCheckout = Flag(list, "ForceCheckout");
            ContentTypesEnabled = Flag(list, "ContentTypesEnabled");
            WebState root = web;
            while (root.Parent != null) root = root.Parent;
            foreach (FieldState field in root.Fields.Where(f => f["SourceID"] == SiteState.BuiltInSourceId))
                Fields.Add(field.CopyTo(this));
            foreach (XElement f in list.Elements("Field"))
                Fields.Add(new FieldState(new XElement(f), RootUrl).CopyTo(this));
            foreach (string id in BaseType == BaseType.DocumentLibrary ? new[] { "0x0101", "0x0120" } : new[] { "0x01", "0x0120" })
                AddCopy(root.ContentTypes.First(ct => ct.Id == id));
            foreach (XElement ct in list.Elements("ContentType"))
                ContentTypes.Add(new ContentTypeState(null, this, ct));
            UserState author = web.Site.DefaultUser;
            foreach (XElement i in list.Elements("Item"))
            {
                string path = (string)i.Attribute("Path");
                ItemState item = Add(path == null ? null : RootUrl + "/" + path, (string)i.Attribute("Type") == "Folder", author);
                foreach (XAttribute a in i.Attributes().Where(a => a.Name != "Path" && a.Name != "Type"))
                    item.Values[a.Name.LocalName] = a.Value;
                item.CheckedOutBy = null;
                item.FirstDraft = false;
            }
        }

        static bool Flag(XElement e, string name)
        {
            return (string)e.Attribute(name) == "TRUE";
        }

        internal ItemState Find(string serverRelativeUrl)
        {
            return Items.FirstOrDefault(i => SiteState.Same(i.Url, serverRelativeUrl));
        }

        /// <summary>
        /// A new file, folder or (url null) list item; the parent folder must exist.
        /// </summary>
        internal ItemState Add(string url, bool isFolder, UserState user)
        {
            if (url != null)
            {
                string parent = url.Substring(0, url.LastIndexOf('/'));
                if (!SiteState.Same(parent, RootUrl) && Find(parent)?.IsFolder != true) throw ServerErrors.NotFound(parent);
                if (Find(url) != null) throw new ServerException("A file or folder with the name " + url + " already exists.", unchecked((int)0x800700B7), "Microsoft.SharePoint.SPException");
            }
            // In this stub, Created and Modified are local times taken from DateTime.Now, while
            // SharePoint's client object model returns these item dates in UTC.
            var item = new ItemState() { List = this, Id = nextId++, IsFolder = isFolder, Created = DateTime.Now, Author = user };
            item.Url = url ?? RootUrl + "/" + item.Id + "_.000";
            item.Modified = item.Created;
            item.Editor = user;
            item.ContentTypeId = isFolder ? ContentTypes.First(ct => ct.Id.StartsWith("0x0120")).Id : DefaultContentTypeOrder.First();
            if (!isFolder && url != null)
            {
                item.Content = new byte[0];
                item.MinorVersion = EnableVersioning && EnableMinorVersions ? 1 : 0;
                item.MajorVersion = 1 - item.MinorVersion;
                item.FirstDraft = ForceCheckout;
                if (ForceCheckout) item.CheckedOutBy = user;
            }
            Items.Add(item);
            return item;
        }

        internal void Delete(ItemState item)
        {
            Items.RemoveAll(i => i == item || i.Url.StartsWith(item.Url + "/", StringComparison.OrdinalIgnoreCase));
        }

        internal IEnumerable<ItemState> ChildrenOf(string folderUrl)
        {
            return Items.Where(i => SiteState.Same(i.Url.Substring(0, i.Url.LastIndexOf('/')), folderUrl));
        }

        /// <summary>
        /// The visible content types for new items, in order, unless the root folder has its own.
        /// </summary>
        internal List<string> DefaultContentTypeOrder
        {
            get { return ContentTypes.Where(ct => !ct.Hidden && !ct.Id.StartsWith("0x0120")).Select(ct => ct.Id).ToList(); }
        }

        internal ContentTypeState AddCopy(ContentTypeState source)
        {
            if (ContentTypes.Any(ct => ct.Name == source.Name)) throw ServerErrors.Invalid("A content type with the name \"" + source.Name + "\" already exists on the list.");
            var copy = new ContentTypeState(null, this, source.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(), source);
            ContentTypes.Add(copy);
            return copy;
        }

        internal FieldState EnsureField(FieldState siteField)
        {
            return Fields.FirstOrDefault(f => f.Id == siteField.Id) ?? Fields.AddAndReturn(siteField.CopyTo(this));
        }

        internal void SetValue(ItemState item, string fieldName, object value)
        {
            if (!Fields.Any(f => f.InternalName == fieldName)) throw ServerErrors.Invalid("Column '" + fieldName + "' does not exist.");
            if (fieldName == "ContentTypeId")
            {
                item.ContentTypeId = value?.ToString();
                return;
            }
            FieldState field = Fields.First(f => f.InternalName == fieldName);
            ListState lookupList = Web.Site.AllWebs.SelectMany(w => w.Lists).FirstOrDefault(l => l.Id.ToString("B") == field["List"]);
            var lookups = value as IEnumerable<FieldLookupValue> ?? (value is FieldLookupValue ? new[] { (FieldLookupValue)value } : new FieldLookupValue[0]);
            foreach (FieldLookupValue lookup in lookups.Where(l => lookupList != null))
            {
                ItemState target = lookupList.Items.FirstOrDefault(i => i.Id == lookup.LookupId);
                if (target == null) throw ServerErrors.Invalid("Invalid lookup value: " + lookup.LookupId);
                lookup.LookupValue = target.FieldValues()[field["ShowField"] ?? "Title"]?.ToString();
            }
            var terms = value as IEnumerable<TaxonomyFieldValue> ?? (value is TaxonomyFieldValue ? new[] { (TaxonomyFieldValue)value } : new TaxonomyFieldValue[0]);
            foreach (TaxonomyFieldValue term in terms.Where(t => string.IsNullOrEmpty(t.Label)))
            {
                Guid id;
                term.Label = Guid.TryParse(term.TermGuid, out id) ? Web.Site.FindTerm(id)?.Name : null;
                if (term.Label == null) throw ServerErrors.Invalid("Unknown term: " + term.TermGuid);
            }
            item.Values[fieldName] = value;
        }
    }

    internal static class ListExtensions
    {
        internal static T AddAndReturn<T>(this List<T> list, T value)
        {
            list.Add(value);
            return value;
        }
    }

    internal class ItemState
    {
        internal ListState List;
        internal int Id;
        internal bool IsFolder, FirstDraft;
        internal string Url, ContentTypeId, CheckInComment;
        internal DateTime Created, Modified;
        internal UserState Author, Editor, CheckedOutBy;
        internal byte[] Content;
        internal int MajorVersion, MinorVersion;
        internal Dictionary<string, object> Values = new Dictionary<string, object>();

        internal string Name { get { return Url.Substring(Url.LastIndexOf('/') + 1); } }

        /// <summary>
        /// Every field of the list, with the values the server keeps for the item itself.
        /// </summary>
        internal Dictionary<string, object> FieldValues()
        {
            var values = new Dictionary<string, object>();
            foreach (FieldState field in List.Fields)
            {
                object value;
                Values.TryGetValue(field.InternalName, out value);
                values[field.InternalName] = value;
            }
            object title;
            Values.TryGetValue("Title", out title);
            values["ID"] = Id;
            values["FileRef"] = Url;
            values["FileLeafRef"] = Name;
            values["FSObjType"] = IsFolder ? "1" : "0";
            values["Created"] = Created;
            values["Modified"] = Modified;
            values["Author"] = Author.AsLookup();
            values["Editor"] = Editor.AsLookup();
            values["ContentTypeId"] = ContentTypeId;
            values["File_x0020_Size"] = Content == null ? null : (object)(long)Content.Length;
            values["_UIVersionString"] = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", MajorVersion, MinorVersion);
            values["CheckoutUser"] = CheckedOutBy?.AsLookup();
            values["CheckedOutTitle"] = CheckedOutBy?.Title;
            values["_CheckinComment"] = CheckInComment;
            values["MetaInfo"] = title == null ? "" : "vti_title:SW|" + title + "\r\n";
            return values;
        }

        internal void Touch(UserState user)
        {
            Modified = DateTime.Now;
            Editor = user;
        }

        /// <summary>
        /// Minor raises the minor number, major goes to the next whole version, overwrite keeps it;
        /// a library without versioning keeps it too. A new file's first draft is kept, or made 1.0 by a major check-in.
        /// </summary>
        internal void CheckIn(string comment, CheckinType type, UserState user)
        {
            if (CheckedOutBy == null) throw ServerErrors.Invalid("The file " + Url + " is not checked out.");
            if (CheckedOutBy != user) throw ServerErrors.AccessDenied();
            if (List.EnableVersioning && type == CheckinType.MinorCheckIn && List.EnableMinorVersions)
            {
                if (!FirstDraft) MinorVersion++;
            }
            else if (List.EnableVersioning && type != CheckinType.OverwriteCheckIn)
            {
                MajorVersion = FirstDraft ? 1 : MajorVersion + 1;
                MinorVersion = 0;
            }
            CheckInComment = comment;
            CheckedOutBy = null;
            FirstDraft = false;
            Touch(user);
        }
    }

    internal class FieldState
    {
        internal XElement Schema;
        internal string Scope;

        internal FieldState(XElement schema, string scope)
        {
            Schema = schema;
            Scope = scope;
        }

        internal string this[string attribute]
        {
            get { return (string)Schema.Attribute(attribute); }
            set { Schema.SetAttributeValue(attribute, value); }
        }

        internal Guid Id { get { return Guid.Parse(this["ID"]); } }
        internal string InternalName { get { return this["Name"]; } }
        internal string Title { get { return this["DisplayName"]; } }
        internal bool Is(string attribute) { return this[attribute] == "TRUE"; }

        internal FieldState CopyTo(ListState list)
        {
            var copy = new FieldState(new XElement(Schema), list.RootUrl);
            if (copy["List"] == "Self") copy["List"] = list.Id.ToString("B");
            return copy;
        }

        internal FieldType Kind
        {
            get
            {
                FieldType kind;
                switch (this["Type"])
                {
                    case "LookupMulti": return FieldType.Lookup;
                    case "UserMulti": return FieldType.User;
                    default: return Enum.TryParse(this["Type"], out kind) ? kind : FieldType.Invalid;
                }
            }
        }
    }

    internal class LinkState
    {
        internal ContentTypeState ContentType;
        internal Guid Id;
        internal string Name;
        internal bool Required, Hidden;

        internal LinkState CopyTo(ContentTypeState contentType)
        {
            return new LinkState() { ContentType = contentType, Id = Id, Name = Name, Required = Required, Hidden = Hidden };
        }
    }

    internal class ContentTypeState
    {
        internal WebState Web;
        internal ListState List;
        internal string Id, Name;
        internal bool Hidden;
        internal List<LinkState> Links = new List<LinkState>();
        internal HashSet<Guid> RemovedLinks = new HashSet<Guid>();

        internal ContentTypeState(WebState web, ListState list, XElement ct)
        {
            Web = web;
            List = list;
            Name = (string)ct.Attribute("Name");
            Id = (string)ct.Attribute("ID") ?? (string)ct.Attribute("Parent") + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            foreach (XElement fieldRef in ct.Elements("FieldRef"))
                AddLink(AvailableFields.First(f => f.InternalName == (string)fieldRef.Attribute("Name")));
        }

        internal ContentTypeState(WebState web, ListState list, string id, ContentTypeState parent)
        {
            Web = web;
            List = list;
            Id = id;
            Name = parent.Name;
            foreach (LinkState link in parent.Links)
                AddLink(link);
        }

        internal string Scope { get { return List != null ? List.RootUrl : Web.Url; } }

        internal IEnumerable<FieldState> AvailableFields { get { return List != null ? List.Fields : Web.AvailableFields; } }

        /// <summary>
        /// The linked fields, each required as its link says.
        /// </summary>
        internal IEnumerable<FieldState> Fields
        {
            get
            {
                foreach (LinkState link in Links)
                {
                    FieldState field = AvailableFields.FirstOrDefault(f => f.Id == link.Id);
                    if (field == null) continue;
                    var linked = new FieldState(new XElement(field.Schema), field.Scope);
                    linked["Required"] = link.Required ? "TRUE" : "FALSE";
                    yield return linked;
                }
            }
        }

        internal LinkState AddLink(FieldState field)
        {
            LinkState link = Links.FirstOrDefault(l => l.Id == field.Id);
            if (link != null) return link;
            List?.EnsureField(field);
            return Links.AddAndReturn(new LinkState() { ContentType = this, Id = field.Id, Name = field.InternalName, Required = field.Is("Required") });
        }

        LinkState AddLink(LinkState source)
        {
            FieldState field = (source.ContentType.AvailableFields.FirstOrDefault(f => f.Id == source.Id));
            if (field != null) List?.EnsureField(field);
            return Links.FirstOrDefault(l => l.Id == source.Id) ?? Links.AddAndReturn(source.CopyTo(this));
        }

        /// <summary>
        /// Carries this type's links down to every type below it, in webs and lists.
        /// </summary>
        internal void UpdateChildren(SiteState site)
        {
            foreach (ContentTypeState child in site.AllContentTypes.Where(ct => ct != this && ct.Id.StartsWith(Id, StringComparison.OrdinalIgnoreCase)))
            {
                child.Links.RemoveAll(l => RemovedLinks.Contains(l.Id));
                foreach (LinkState link in Links)
                {
                    LinkState childLink = child.AddLink(link);
                    childLink.Required = link.Required;
                    childLink.Hidden = link.Hidden;
                }
            }
        }
    }

    internal class TermSetState
    {
        internal Guid Id;
        internal string Name;
        internal List<TermState> Terms = new List<TermState>();

        internal IEnumerable<TermState> AllTerms { get { return Terms.SelectMany(t => t.SelfAndDescendants); } }
    }

    internal class TermState
    {
        internal Guid Id;
        internal string Name, Path;
        internal List<KeyValuePair<int, string>> Labels = new List<KeyValuePair<int, string>>();
        internal List<TermState> Terms = new List<TermState>();

        internal TermState(XElement term, TermState parent)
        {
            Id = Guid.Parse((string)term.Attribute("Id"));
            Name = (string)term.Attribute("Name");
            Path = parent == null ? Name : parent.Path + ";" + Name;
            Labels.AddRange(term.Elements("Label").Select(l => new KeyValuePair<int, string>((int)l.Attribute("Language"), (string)l.Attribute("Value"))));
            if (Labels.Count == 0) Labels.Add(new KeyValuePair<int, string>(1033, Name));
            Terms.AddRange(term.Elements("Term").Select(t => new TermState(t, this)));
        }

        internal IEnumerable<TermState> SelfAndDescendants { get { return new[] { this }.Concat(Terms.SelectMany(t => t.SelfAndDescendants)); } }
    }
}
