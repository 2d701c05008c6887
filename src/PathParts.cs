using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;

namespace SPConnectorLib
{
  /// <summary>
  /// Класс для работы с адресами папок и файлов, основанных на SPObject. Полный путь может отличаться вложенностью сайтов.
  /// </summary>
  public class PathParts
  {
    /// <summary>
    /// Адрес сервера без пути сайта
    /// </summary>
    public string ServerPath = "";
    /// <summary>
    /// Путь среди вложенных сайтов: n/d/site
    /// </summary>
    public string SubSitePath = "";
    /// <summary>
    /// Путь в рабочей области: Folder 1/docs
    /// </summary>
    public string ListRelativePath
    {
      get { return PathTools.MergePath(this.FolderPath, this.LeafName); }
    }
    /// <summary>
    /// Рабочая область на сайте: Shared Documents
    /// </summary>
    public string ListPath = "";
    /// <summary>
    /// Путь в рабочей области: Folder 1
    /// </summary>
    public string FolderPath = "";
    /// <summary>
    /// Имя объекта: docs
    /// </summary>
    public string LeafName = "";
    /// <summary>
    /// Путь на сайте (независимо от уровня вложенности: Shared Documents (рабочая область)/Folder 1/docs
    /// </summary>
    public string SiteRelativePath
    {
      get { return PathTools.MergePath(this.ListPath, this.ListRelativePath); }
    }
    /// <summary>
    /// Путь на сервере: /n/d/site/Shared Documents (рабочая область)/Folder 1/docs
    /// </summary>
    public string ServerRelativePath
    {
      // Example: SubSitePath "n/d/site", ListPath "Shared Documents", FolderPath "Folder 1",
      // LeafName "docs" give "/n/d/site/Shared Documents/Folder 1/docs".
      get { return "/" + PathTools.MergePath(this.SubSitePath, this.SiteRelativePath); }
    }
    /// <summary>
    /// Полный путь: адрес сервера и путь на сервере
    /// </summary>
    public string FullPath
    {
      get { return PathTools.MergePath(this.ServerPath, this.ServerRelativePath); }
    }

    /// <summary>
    /// Полный путь: адрес сервера и путь на сервере
    /// </summary>
    public static PathParts FromFullPath(Web spWeb, string objFullPath)
    {
      // The full path must start with the web's context URL for the relative part to come out
      // right.
      objFullPath = PathTools.AppendHttpPrefixIfNeeded(objFullPath);
      string relative = PathTools.RelativePath(objFullPath, spWeb.Context.Url);
      return FromSiteRelativePath(spWeb, relative);
    }

    /// <summary>
    /// Относительный путь на сервере: /n/d/site/Shared Documents (рабочая область)/Folder 1/docs
    /// </summary>
    public static PathParts FromServerRelativePath(Web spWeb, string objServerRelativePath)
    {
      // Only one level of "//" collapses per pass; "///" becomes "//".
      objServerRelativePath = objServerRelativePath.Replace("//", "/");
      if (!objServerRelativePath.StartsWith("/")) objServerRelativePath = "/" + objServerRelativePath;
      string relative = PathTools.RelativePath(objServerRelativePath, spWeb.ServerRelativeUrl);
      return FromSiteRelativePath(spWeb, relative);
    }

    /// <summary>
    /// Относительный путь на сайте: Shared Documents (рабочая область)/Folder 1/docs
    /// </summary>
    public static PathParts FromSiteRelativePath(Web spWeb, string objSiteRelativePath)
    {
      objSiteRelativePath =  objSiteRelativePath.Replace("//", "/").TrimStart('/');
      PathParts parts = new PathParts(spWeb.Context.Url, spWeb.ServerRelativeUrl);
      // The first segment is the list. With no '/', the whole path is the list and the folder and
      // leaf stay empty.
      int pos = objSiteRelativePath.IndexOf("/");
      if (pos < 0)
      {
        parts.ListPath = objSiteRelativePath;
      }
      else
      {
        string rest = objSiteRelativePath.Substring(pos + 1).TrimStart('/');
        parts.ListPath = objSiteRelativePath.Substring(0, pos);
        parts.FolderPath = PathTools.ParentPath(rest);
        parts.LeafName = PathTools.LeafPart(rest);
      }
      return parts;
    }

    /// <summary>
    /// Относительный путь в рабочей области: Folder 1/docs
    /// </summary>
    public static PathParts FromListRelativePath(List spList, string objListRelativePath)
    {
      objListRelativePath = objListRelativePath.Replace("//", "/").TrimStart('/');
      PathParts parts = new PathParts(spList.Context.Url, spList.ParentWebUrl);
      // The list path is derived from the root folder relative to the web, so
      // RootFolder.ServerRelativeUrl and ParentWebUrl must already be loaded.
      parts.ListPath = PathTools.RelativePath(spList.RootFolder.ServerRelativeUrl, spList.ParentWebUrl);
      parts.FolderPath = PathTools.ParentPath(objListRelativePath);
      parts.LeafName = PathTools.LeafPart(objListRelativePath);
      return parts;
    }

    /// <summary>
    /// Относительный путь в рабочей области: Folder 1/docs
    /// </summary>
    public static PathParts FromListRelativePath(Web spWeb, string listName, string objListRelativePath)
    {
      objListRelativePath = objListRelativePath.Replace("//", "/").TrimStart('/');
      PathParts parts = new PathParts(spWeb.Context.Url, spWeb.ServerRelativeUrl);
      parts.ListPath = listName.Trim('/');
      parts.FolderPath = PathTools.ParentPath(objListRelativePath);
      parts.LeafName = PathTools.LeafPart(objListRelativePath);
      return parts;
    }

    /// <summary>
    /// Относительный путь web-объекта SPWeb
    /// </summary>
    public static PathParts FromWeb(Web spWeb)
    {
      return FromSiteRelativePath(spWeb, "");
    }

    /// <summary>
    /// Относительный путь web-объекта SPList
    /// </summary>
    public static PathParts FromList(List spList)
    {
      return FromListRelativePath(spList, "");
    }

    /// <summary>
    /// Относительный путь web-объекта SPFile
    /// </summary>
    public static PathParts FromFile(Web spWeb, File spFile)
    {
      return FromServerRelativePath(spWeb, spFile.ServerRelativeUrl);
    }

    /// <summary>
    /// Относительный путь web-объекта SPFolder
    /// </summary>
    public static PathParts FromFolder(Web spWeb, Folder spFolder)
    {
      return FromServerRelativePath(spWeb, spFolder.ServerRelativeUrl);
    }

    /// <summary>
    /// Относительный путь web-объекта SPListItem
    /// </summary>
    public static PathParts FromListItem(Web spWeb, ListItem spListItem)
    {
      // Throws when FileRef is not loaded or is null.
      return FromServerRelativePath(spWeb, spListItem["FileRef"].ToString());
    }

    private PathParts(string siteFullPath, string siteServerRelativePath)
    {
      siteFullPath = siteFullPath.TrimEnd('/');
      siteServerRelativePath = siteServerRelativePath.Trim('/');
      // The site URL must end with its server-relative path. For a root site the trimmed relative
      // path is empty, which always matches.
      if (!siteFullPath.EndsWith(siteServerRelativePath)) throw new Exception("Invalid full path: " + siteFullPath);

      this.ServerPath = siteFullPath.Substring(0, siteFullPath.Length - siteServerRelativePath.Length).TrimEnd('/');
      this.SubSitePath = siteServerRelativePath;
    }
  }
}
