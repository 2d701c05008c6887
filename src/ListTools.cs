/*
 * Builds queries over a web's ListCollection that always include IncludedListFields, so any list
 * returned has those properties ready to read. The three finders share one helper that filters on
 * the server and takes the first match. EnableContentTypesInList saves its change immediately.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
  /// <summary>
  /// Loads and finds the lists of a web; every lookup runs its own ExecuteQuery.
  /// </summary>
  static class ListTools
  {
    /// <summary>
    /// The properties that DocumentLibraries, PathParts and the callers read.
    /// </summary>
    internal static Expression<Func<List, object>>[] IncludedListFields = new Expression<Func<List, object>>[] { list => list.Id, list => list.Title, list => list.RootFolder.ServerRelativeUrl, list => list.ParentWebUrl, list => list.BaseType, list => list.Hidden, list => list.IsApplicationList, list => list.EnableVersioning, list => list.EnableMinorVersions, list => list.ForceCheckout };

    internal static void LoadListCollection(ListCollection spLists)
    {
      // Include makes every list in the collection carry the same properties that the single-list
      // finders load.
      spLists.Context.Load(spLists, lists => lists.Include(IncludedListFields));
      spLists.Context.ExecuteQuery();
    }

    /// <summary>
    /// Returns null when no list matches.
    /// </summary>
    private static List getListFromCollection(ListCollection spLists, Expression<Func<List, bool>> predicate)
    {
      var spCtx = spLists.Context;
      // LoadQuery fills its result only when ExecuteQuery runs, which is why ExecuteQuery comes
      // before FirstOrDefault.
      var lists = spCtx.LoadQuery(spLists.Where(predicate).Include(IncludedListFields));
      spCtx.ExecuteQuery();
      return lists.FirstOrDefault();
    }

    internal static List GetListFromCollectionByTitle(ListCollection spLists, string title)
    {
      // When several lists share a title, the first one returned is used.
      return getListFromCollection(spLists, list => list.Title == title);
    }

    internal static List GetListFromCollectionByServerRelativePath(ListCollection spLists, string serverRelativePath)
    {
      return getListFromCollection(spLists, list => list.RootFolder.ServerRelativeUrl == serverRelativePath);
    }

    internal static List GetListFromCollectionById(ListCollection spLists, Guid id)
    {
      return getListFromCollection(spLists, list => list.Id == id);
    }

    internal static void EnableContentTypesInList(List spList, bool enable)
    {
      // Update and ExecuteQuery save the change at once, so a failure throws here.
      spList.ContentTypesEnabled = enable;
      spList.Update();
      spList.Context.ExecuteQuery();
    }
  }
}
