/*
 * Builds the list of file-system entries for a set of SharePoint list items, skipping the
 * source-files folder, and exposes them by count and index.
 */
using Microsoft.SharePoint.Client;
using System.Collections.Generic;

namespace SPConnectorLib
{
    class FSObjects : IFSObjects
    {
        private List<IFSObject> objects = new List<IFSObject>();

        public FSObjects(List spList, IEnumerable<ListItem> spListItems, Web spWeb)
        {
            foreach (var item in spListItems)
            {
                var itemUrlParts = PathParts.FromListItem(spWeb, item);
                if (itemUrlParts.ListRelativePath == SourceFilesSupport.SourceFilesFolderName)
                {
                    continue;
                }
                // The current user's id is passed so that each FSObject can tell whether that user
                // holds its checkout.
                this.objects.Add(new FSObject(spList, item, itemUrlParts.SiteRelativePath, spWeb.CurrentUser.Id));
            }
        }

        public int Count()
        {
            return this.objects.Count;
        }

        public IFSObject Item(int index)
        {
            return this.objects[index];
        }
    }
}
