/*
 * Helpers around the SharePoint client object model that load a web, load subsite URLs, and find a
 * list first by title and then by URL.
 */
using System;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
  static class WebTools
  {
    internal static void LoadWeb(Web spWeb)
    {
      spWeb.Context.Load(spWeb);
      // Load only queues the request; ExecuteQuery sends it to the server and fills spWeb before
      // returning.
      spWeb.Context.ExecuteQuery();
    }

    internal static void LoadWebCollection(WebCollection spWebs)
    {
      // Only ServerRelativeUrl is requested for each web, so other properties of these webs are
      // not loaded.
      spWebs.Context.Load(spWebs, webs => webs.Include(web => web.ServerRelativeUrl));
      spWebs.Context.ExecuteQuery();
    }

    /// <summary>
    /// Any failure in either lookup is swallowed and the next one is tried; if neither finds the
    /// list, a plain Exception naming the list and the context URL is thrown.
    /// </summary>
    internal static List GetListByTitleOrInternalName(Web spWeb, string listName)
    {
      try
      {
        List nameList = ListTools.GetListFromCollectionByTitle(spWeb.Lists, listName);
        if (nameList != null)
          return nameList;
      }
      catch (Exception)
      {
      }

      try
      {
        // This reads spWeb.ServerRelativeUrl; if that property was never loaded, the access
        // throws, and the catch below turns it into the unknown-library error.
        string internalUrl = PathTools.MergePath(spWeb.ServerRelativeUrl, listName);
        List urlList = ListTools.GetListFromCollectionByServerRelativePath(spWeb.Lists, internalUrl);
        if (urlList != null)
          return urlList;
      }
      catch (Exception)
      {
      }

      throw new Exception(string.Format("Unknown library: {0} on {1}", listName, spWeb.Context.Url));
    }
  }
}
