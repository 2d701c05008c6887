/*
 * Looks up a server-relative path on a SharePoint site and records whether it is a file, a folder
 * or missing. The constructor first tries to load the path as a file. A server error whose low 16
 * bits are 2 means nothing is there, and any other server error makes it retry the path as a
 * folder. At most one of the file and folder status objects is set, and Exists, IsFile and
 * IsFolder are derived from which one is non-null.
 */
using Microsoft.SharePoint.Client;
using System.Linq.Expressions;

namespace SPConnectorLib
{
    public class FSObjectStatus : IFSObjectStatus
    {
        private FileStatus fileStatus = null;
        private FolderStatus folderStatus = null;

        public bool Exists
        {
            get
            {
                return (fileStatus != null || folderStatus != null);
            }
        }

        public bool IsFile
        {
            get
            {
                return (fileStatus != null);
            }
        }
        public bool IsFolder
        {
            get
            {
                return (folderStatus != null);
            }
        }

        public IFileStatus FileStatus
        {
            get
            {
                return fileStatus;
            }
        }

        public IFolderStatus FolderStatus
        {
            get
            {
                return folderStatus;
            }
        }

        public FSObjectStatus(ClientContext clientContext, string serverRelativePath)
        {
            try
            {
                this.loadFile(clientContext, serverRelativePath);
            }
            catch (ServerException ex)
            { 
                // Only the low 16 bits of the server error code are compared; for example,
                // 0x80070002 masks to 2.
                int errorCode = ex.ServerErrorCode & 0xFFFF;
                switch (errorCode)
                {
                    case 2: // FileNotFoundException
                        return; // Exists == false
                    default:
                        {
                            // Every other error falls through to a folder lookup, and if that also
                            // fails, its exception leaves the constructor.
                            this.loadFolder(clientContext, serverRelativePath);
                            return;
                        }
                }
            }
        }

        private void loadFile(ClientContext clientContext, string serverRelativePath)
        {
            var file = clientContext.Web.GetFileByServerRelativeUrl(serverRelativePath);
            var context = file.Context;
            // Every property that FileStatus reads is requested in this one batch, including the
            // file size list field and the item's permissions.
            context.Load(
                file,
                @file => @file.Exists,
                @file => @file.ListItemAllFields["File_x0020_Size"],
                @file => @file.TimeLastModified,
                @file => @file.TimeCreated,
                @file => @file.CheckOutType,
                @file => @file.MinorVersion,
                @file => @file.MajorVersion,
                @file => @file.CheckInComment,
                @file => @file.ListItemAllFields.EffectiveBasePermissions
                );
            file.Context.ExecuteQuery();
            // The checked-out user costs a second round trip, so it is fetched only when the file
            // is checked out, the only case in which FileStatus reads it.
            if (file.CheckOutType != CheckOutType.None)
            {
                file.Context.Load(file.CheckedOutByUser);
                file.Context.ExecuteQuery();
            }
            fileStatus = new FileStatus(file, clientContext);
        }
        private void loadFolder(ClientContext clientContext, string serverRelativePath)
        {
            var folder = clientContext.Web.GetFolderByServerRelativeUrl(serverRelativePath);
            // ParentFolder.Name is loaded because FolderStatus treats an empty parent name as the
            // root.
            folder.Context.Load(folder,
                folder => folder.ItemCount,
                folder => folder.ParentFolder.Name
                );
            folder.Context.ExecuteQuery();
            this.folderStatus = new FolderStatus(folder);
        }
    }
}
