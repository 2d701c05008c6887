/*
 * Holds a snapshot of a SharePoint file's state: its times, size, version numbers, checkout state
 * and whether the current user may edit list items. The constructor copies these values from a
 * File whose properties the caller has already loaded. When the file is checked out, the caller
 * must also have loaded CheckedOutByUser. The fields start at neutral defaults, and the checkout
 * user fields stay null and false when the file is not checked out.
 */
using Microsoft.SharePoint.Client;
using System;

namespace SPConnectorLib
{
    public class FileStatus : IFileStatus
    {
        private FileHistoryType historyType = FileHistoryType.UserCreated;
        private DateTime modificationTime = DateTime.MinValue;
        private DateTime creationTime = DateTime.MinValue;
        private long length = 0;
        private int minorVersion = 0;
        private int majorVersion = 0;
        private bool isCheckedOut = false;
        private bool canEdit = false;
        private string checkedOutUser = null;
        private bool checkedOutByCurrentUser = false;

        public FileHistoryType HistoryType
        {
            get
            {
                return historyType;
            }
        }

        public DateTime ModificationTime
        {
            get
            {
                return modificationTime;
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return creationTime;
            }
        }

        public long Length
        {
            get
            {
                return length;
            }
        }

        public int MinorVersion
        {
            get
            {
                return minorVersion;
            }
        }

        public int MajorVersion
        {
            get
            {
                return majorVersion;
            }
        }

        public bool IsCheckedOut
        {
            get
            {
                return isCheckedOut;
            }
        }

        public bool CanEdit
        {
            get
            {
                return canEdit;
            }
        }

        public string CheckedOutUser
        {
            get
            {
                return checkedOutUser;
            }
        }

        public bool IsCheckedOutByCurrentUser
        {
            get
            {
                return checkedOutByCurrentUser;
            }
        }

        public FileStatus(File spFile, ClientContext clientContext)
        {
            this.historyType = FileHistoryType.UserCreated;

            this.modificationTime = spFile.TimeLastModified;
            this.creationTime = spFile.TimeCreated;
            this.length = spFile.GetFileSizeExt();
            this.minorVersion = spFile.MinorVersion;
            this.majorVersion = spFile.MajorVersion;
            // Any checkout type other than None counts as checked out.
            this.isCheckedOut = (spFile.CheckOutType != CheckOutType.None);
            // canEdit reflects the EditListItems permission on the file's list item, not on the
            // file object itself.
            this.canEdit = spFile.ListItemAllFields.EffectiveBasePermissions.Has(PermissionKind.EditListItems);

            if(this.isCheckedOut)
            {
                this.checkedOutUser = this.getUserTitle(spFile.CheckedOutByUser);
                // User ids are compared, not names, to decide whether the current user holds the
                // checkout.
                this.checkedOutByCurrentUser = (spFile.CheckedOutByUser.Id == clientContext.Web.CurrentUser.Id);
            }
        }
        /// <summary>
        /// Picks the first non-empty value among title, e-mail and login name; for example, a user
        /// with no title but an e-mail gets the e-mail. If all three are empty, the login name is
        /// returned as is.
        /// </summary>
        private string getUserTitle(User user)
        {
            string title = user.Title;
            if(string.IsNullOrEmpty(title))
            {
                title = user.Email;
            }
            if(string.IsNullOrEmpty(title))
            {
                title = user.LoginName;
            }
            return title;
        }
    }
}
