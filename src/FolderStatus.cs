/*
 * Snapshot of a SharePoint folder's item count and of whether it is the root, which is judged by
 * an empty parent folder name.
 */
using Microsoft.SharePoint.Client;

namespace SPConnectorLib
{
    public class FolderStatus : IFolderStatus
    {
        private int itemCount;
        private bool isRoot;

        public int ItemCount
        {
            get
            {
                return this.itemCount;
            }
        }

        public bool IsRoot
        {
            get
            {
                return this.isRoot;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // The root is never reported empty, even when it holds zero items.
                return (this.isRoot == false && itemCount == 0);
            }
        }

        public FolderStatus(Folder spFolder)
        {
            this.itemCount = spFolder.ItemCount;
            this.isRoot = string.IsNullOrEmpty(spFolder.ParentFolder.Name);
        }
    }
}
