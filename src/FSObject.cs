/*
 * Captures one SharePoint list item as a file-system entry. It records the site-relative path, the
 * item id and whether the item is a folder, and for files it also records the modified time and
 * whether the file was never checked in. The constructor reads all of this up front from the list
 * item through extension methods. It throws for any object type other than file or folder, and the
 * accessors then only return the stored values.
 */
using Microsoft.SharePoint.Client;
using System;

namespace SPConnectorLib
{
    class FSObject : IFSObject
    {
        private string url;
        private bool isFolder;
        private DateTime lastModified;
        private bool isNeverCheckedIn;
        private int itemId = -1;
        public FSObject(List spList, ListItem item, string itemSiteRelativePath, int currentUserId)
        {
            this.url = itemSiteRelativePath;
            this.itemId = item.GetIDExt();
            ListItemExtensionMethods.FSObjTypeExt fsType = item.GetFSObjTypeExt();
            if(fsType == ListItemExtensionMethods.FSObjTypeExt.Folder)
            {
                // Folders keep the default lastModified, DateTime.MinValue, and false for
                // never-checked-in.
                this.isFolder = true;
                return;
            }
            if(fsType == ListItemExtensionMethods.FSObjTypeExt.File)
            {
                this.isFolder = false;
                this.lastModified = item.GetModifiedDateTimeExt();
                this.isNeverCheckedIn = isListItemNeverCheckedIn(spList, item, currentUserId);
                return;
            }
            // Any other object type is rejected, and the path is put in the message.
            throw new Exception(string.Format("Unknown FSObjType: {0}", itemSiteRelativePath));
        }

        // Return value: Site Relative path without the site URL
        public string Url()
        {
            return this.url;
        }

        public bool IsFolder()
        {
            return this.isFolder;
        }

        public DateTime LastModified()
        {
            return this.lastModified;
        }

        public bool IsNeverCheckedIn()
        {
            return this.isNeverCheckedIn;
        }

        public int ItemId()
        {
            return this.itemId;
        }

        /// <summary>
        /// A file counts as never checked in only when it is checked out, by the current user, and
        /// it is at its first draft version: 0.1 when minor versions are on, 1.0 otherwise.
        /// </summary>
        private bool isListItemNeverCheckedIn(List spList, ListItem item, int currentUserId)
        {
            // An empty checked-out title is treated as not checked out.
            if(string.IsNullOrEmpty(item.GetCheckedOutTitleExt()))
            {
                return false;
            }
            if(item.GetCheckoutUserIdExt() != currentUserId)
            {
                return false;
            }
            string version = item.GetUIVersionStringExt();
            if (spList.EnableMinorVersions)
            {
                return (version == "0.1");
            }
            else
            {
                return (version == "1.0");
            }
        }
    }
}
