// Stand-in for SharePoint's server, for running the connector here: the one in-memory site
// collection of this process, read from the XML file that SHAREPOINT_STANDIN_SITE names, which the
// client object model stand-in reads and changes. Not SharePoint's own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;

namespace SharePointStandIn
{
    internal enum Level { Read, Contribute, FullControl }

    internal class UserState
    {
        internal int Id;
        internal string LoginName, Title, Email, Password;
        internal Level Level;

        internal FieldLookupValue AsLookup()
        {
            return new FieldLookupValue() { LookupId = Id, LookupValue = Title };
        }
    }

    internal class SiteState
    {
        internal const string BuiltInSourceId = "http://schemas.microsoft.com/sharepoint/v3";
        static SiteState current;
        static readonly object sync = new object();

        internal string ServerUrl;
        internal uint MaxItemsPerThrottledOperation;
        internal List<UserState> Users = new List<UserState>();
        internal UserState DefaultUser;
        internal WebState RootWeb;
        internal List<TermSetState> TermSets = new List<TermSetState>();

        internal static SiteState Current
        {
            get
            {
                lock (sync)
                {
                    if (current == null)
                    {
                        string path = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_SITE");
                        if (string.IsNullOrEmpty(path))
                            throw new InvalidOperationException("SHAREPOINT_STANDIN_SITE does not name the stand-in's site file");
                        current = new SiteState(XElement.Load(path));
                    }
                    return current;
                }
            }
        }

        SiteState(XElement site)
        {
            var url = new Uri((string)site.Attribute("Url"));
            ServerUrl = url.GetLeftPart(UriPartial.Authority);
            MaxItemsPerThrottledOperation = (uint)site.Attribute("MaxItemsPerThrottledOperation");
            foreach (XElement u in site.Elements("User"))
            {
                var user = new UserState()
                {
                    Id = (int)u.Attribute("Id"),
                    LoginName = (string)u.Attribute("Login"),
                    Title = (string)u.Attribute("Title"),
                    Email = (string)u.Attribute("Email"),
                    Password = (string)u.Attribute("Password"),
                    Level = (Level)Enum.Parse(typeof(Level), (string)u.Attribute("Level"))
                };
                Users.Add(user);
                if ((string)u.Attribute("Default") == "TRUE") DefaultUser = user;
            }
            foreach (XElement s in site.Elements("TermSet"))
            {
                var set = new TermSetState() { Id = Guid.Parse((string)s.Attribute("Id")), Name = (string)s.Attribute("Name") };
                set.Terms.AddRange(s.Elements("Term").Select(t => new TermState(t, null)));
                TermSets.Add(set);
            }
            RootWeb = new WebState(this, null, site.Element("Web"), url.AbsolutePath.TrimEnd('/'));
        }

        internal IEnumerable<WebState> AllWebs { get { return RootWeb.SelfAndDescendants; } }

        internal IEnumerable<ContentTypeState> AllContentTypes
        {
            get { return AllWebs.SelectMany(w => w.ContentTypes.Concat(w.Lists.SelectMany(l => l.ContentTypes))); }
        }

        internal WebState FindWeb(string fullUrl)
        {
            string url = (fullUrl ?? "").TrimEnd('/');
            return AllWebs.FirstOrDefault(w => string.Equals(ServerUrl + w.Url, url, StringComparison.OrdinalIgnoreCase));
        }

        internal TermState FindTerm(Guid id)
        {
            return TermSets.SelectMany(s => s.AllTerms).FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// The user whom the credentials name; a wrong name or password fails as the server does.
        /// </summary>
        internal UserState Authenticate(ICredentials credentials)
        {
            var online = credentials as SharePointOnlineCredentials;
            if (online != null)
            {
                UserState user = Users.FirstOrDefault(u => (Same(u.Email, online.UserName) || Same(u.LoginName, online.UserName)) && u.Password == online.Password);
                if (user == null) throw new IdcrlException("The sign-in name or password does not match one in the Microsoft account system.");
                return user;
            }
            if (ReferenceEquals(credentials, CredentialCache.DefaultCredentials)) return DefaultUser;
            var network = credentials as NetworkCredential;
            if (network != null)
            {
                string login = string.IsNullOrEmpty(network.Domain) ? network.UserName : network.Domain + "\\" + network.UserName;
                UserState user = Users.FirstOrDefault(u => Same(u.LoginName, login) && u.Password == network.Password);
                if (user != null) return user;
            }
            // In this stub, a wrong name or password for a NetworkCredential, or credentials of
            // any other kind, end in a ServerUnauthorizedAccessException; against SharePoint,
            // credentials the server rejects fail with a WebException carrying status 401.
            throw new ServerUnauthorizedAccessException("Access denied. You do not have permission to perform this action or access this resource.");
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The server-relative form of a full, server-relative or relative URL, without a trailing '/'.
        /// </summary>
        internal string ServerRelative(string url, string baseUrl)
        {
            if (url.Contains("://")) url = new Uri(url).AbsolutePath;
            else if (!url.StartsWith("/")) url = baseUrl.TrimEnd('/') + "/" + url;
            url = Uri.UnescapeDataString(url);
            while (url.Contains("//")) url = url.Replace("//", "/");
            return url.Length > 1 ? url.TrimEnd('/') : url;
        }

        internal ListState FindList(string serverRelativeUrl)
        {
            return AllWebs.SelectMany(w => w.Lists).FirstOrDefault(l => Same(l.RootUrl, serverRelativeUrl) || serverRelativeUrl.StartsWith(l.RootUrl + "/", StringComparison.OrdinalIgnoreCase));
        }

        internal ItemState FindFile(string serverRelativeUrl)
        {
            ListState list = FindList(serverRelativeUrl);
            if (list == null) throw ServerErrors.NotFound(serverRelativeUrl);
            ItemState item = list.Find(serverRelativeUrl);
            if (item == null && !Same(list.RootUrl, serverRelativeUrl)) throw ServerErrors.NotFound(serverRelativeUrl);
            if (item == null || item.IsFolder) throw new ServerException("A folder stands at " + serverRelativeUrl, unchecked((int)0x80070003), "System.IO.DirectoryNotFoundException");
            return item;
        }

        internal FolderRef FindFolder(string serverRelativeUrl)
        {
            ListState list = FindList(serverRelativeUrl);
            WebState web = AllWebs.FirstOrDefault(w => Same(w.Url, serverRelativeUrl));
            if (list == null && web != null) return new FolderRef(web, null, null);
            if (list == null) throw ServerErrors.NotFound(serverRelativeUrl);
            if (Same(list.RootUrl, serverRelativeUrl)) return new FolderRef(list.Web, list, null);
            ItemState item = list.Find(serverRelativeUrl);
            if (item == null || !item.IsFolder) throw ServerErrors.NotFound(serverRelativeUrl);
            return new FolderRef(list.Web, list, item);
        }
    }

    internal static class ServerErrors
    {
        internal static ServerException NotFound(string what)
        {
            return new ServerException("File Not Found: " + what, unchecked((int)0x80070002), "System.IO.FileNotFoundException");
        }

        internal static ServerException AccessDenied()
        {
            return new ServerException("Access denied. You do not have permission to perform this action or access this resource.", unchecked((int)0x80070005), "System.UnauthorizedAccessException");
        }

        internal static ServerException Invalid(string message)
        {
            return new ServerException(message, unchecked((int)0x80070057), "System.ArgumentException");
        }
    }

    internal class WebState
    {
        internal SiteState Site;
        internal WebState Parent;
        internal Guid Id;
        internal string Url;
        internal string[] VisibleTo;
        internal List<WebState> Webs = new List<WebState>();
        internal List<ListState> Lists = new List<ListState>();
        internal List<FieldState> Fields = new List<FieldState>();
        internal List<ContentTypeState> ContentTypes = new List<ContentTypeState>();

        internal WebState(SiteState site, WebState parent, XElement web, string url)
        {
            Site = site;
            Parent = parent;
            Url = url;
            Id = Guid.Parse((string)web.Attribute("Id"));
            VisibleTo = ((string)web.Attribute("Users"))?.Split(';');
            Fields.AddRange(web.Elements("Field").Select(f => new FieldState(new XElement(f), Url)));
            foreach (XElement ct in web.Elements("ContentType"))
                ContentTypes.Add(new ContentTypeState(this, null, ct));
            foreach (XElement w in web.Elements("Web"))
                Webs.Add(new WebState(site, this, w, Url + "/" + (string)w.Attribute("Url")));
            foreach (XElement l in web.Elements("List"))
                Lists.Add(new ListState(this, l));
        }

        internal IEnumerable<WebState> SelfAndDescendants
        {
            get { return new[] { this }.Concat(Webs.SelectMany(w => w.SelfAndDescendants)); }
        }

        internal IEnumerable<FieldState> AvailableFields
        {
            get { return Parent == null ? Fields : Fields.Concat(Parent.AvailableFields); }
        }

        internal IEnumerable<ContentTypeState> AvailableContentTypes
        {
            get { return Parent == null ? ContentTypes : ContentTypes.Concat(Parent.AvailableContentTypes); }
        }

        internal bool IsVisibleTo(UserState user)
        {
            return VisibleTo == null || VisibleTo.Any(login => SiteState.Same(login, user.LoginName));
        }
    }

    /// <summary>
    /// A folder: a web's own folder, a list's root folder (Item null) or a folder item.
    /// </summary>
    internal class FolderRef
    {
        internal WebState Web;
        internal ListState List;
        internal ItemState Item;

        internal FolderRef(WebState web, ListState list, ItemState item)
        {
            Web = web;
            List = list;
            Item = item;
        }

        internal string Url { get { return Item != null ? Item.Url : List != null ? List.RootUrl : Web.Url; } }
    }
}
