/*
 * Wraps SharePoint client-object-model work on files and folders in a library list. Each helper
 * queues loads or changes on the object's ClientContext and calls ExecuteQuery itself, so every
 * call makes at least one server round trip and returns with its objects populated. The existence
 * checks turn a server error whose low 16 bits are 2 into a "not found" result rather than an
 * exception, and the create-if-missing helpers are built on them. Folder paths are created one
 * segment at a time. Unique names are made by appending " (n)" until no same-named item remains.
 * Check-in helpers map strings and UploadType options onto CheckinType values.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPConnectorLib
{
    internal static class FileTools
    {
        #region File handling

        /// <summary>
        /// Load a file
        /// </summary>
        /// <param name="spFile">File to work with</param>
        internal static void LoadFile(File spFile)
        {
            // Only these properties are requested. The size is read through the list item field
            // File_x0020_Size, so callers needing other File properties must load them separately.
            spFile.Context.Load(
                spFile,
                file => file.Exists,
                file => file.ListItemAllFields["File_x0020_Size"],
                file => file.TimeLastModified,
                file => file.CheckOutType,
                file => file.MinorVersion,
                file => file.MajorVersion,
                file => file.CheckInComment
                );
            // A missing file surfaces here as a ServerException, which LoadFileIfExists catches
            // and inspects.
            spFile.Context.ExecuteQuery();
        }
        /// <summary>
        /// Load a file collection
        /// </summary>
        /// <param name="spFiles">File collection to work with</param>
        internal static void LoadFileCollection(FileCollection spFiles)
        {
            // The collection is loaded with its default properties and the query runs at once.
            spFiles.Context.Load(spFiles);
            spFiles.Context.ExecuteQuery();
        }

        /// <summary>
        /// Load a folder
        /// </summary>
        /// <param name="spFolder">Folder to work with</param>
        internal static void LoadFolder(Folder spFolder)
        {
            spFolder.Context.Load(spFolder);
            spFolder.Context.ExecuteQuery();
        }
        /// <summary>
        /// Load a folder collection
        /// </summary>
        /// <param name="spFolders">Folder collection to work with</param>
        internal static void LoadFolderCollection(FolderCollection spFolders)
        {
            spFolders.Context.Load(spFolders);
            spFolders.Context.ExecuteQuery();
        }

        /// <summary>
        /// Load file if it exists, else exception
        /// </summary>
        /// <param name="spFile">File to work with</param>
        /// <returns>FileHistoryType.UserCreated or FileHistoryType.NotExists</returns>
        internal static FileHistoryType LoadFileIfExists(File spFile)
        {
            try
            {
                LoadFile(spFile);
            }
            catch (ServerException ex)
            {
                // Only the low 16 bits of the server error code are compared, so any code whose
                // low half is 2 counts as "not exists", whatever its high bits are.
                int errorCode = ex.ServerErrorCode & 0xFFFF;
                if (errorCode == 2)
                {
                    return FileHistoryType.NotExists;
                }
                else if (errorCode == 3)
                {
                    // Code 3 is replaced by a plain Exception, so callers no longer see the
                    // ServerException type or its error code.
                    throw new Exception("there is a folder with the same name as the file being requested");
                }
                else
                {
                    // Any other server error is rethrown unchanged. Exceptions that are not a
                    // ServerException are never caught here.
                    throw;
                }
            }
            // Reaching this line means LoadFile succeeded, so the file's loaded properties can be
            // read.
            return FileHistoryType.UserCreated;
        }

        /// <summary>
        /// Load folder if it exists
        /// </summary>
        /// <param name="spFolder">Folder to work with</param>
        /// <returns>true if folder exists, else false</returns>
        internal static bool LoadFolderIfExists(Folder spFolder)
        {
            try
            {
                LoadFolder(spFolder);
            }
            catch (ServerException ex)
            {
                // This is the same low-16-bit test as for files. Folders have no code-3 branch, so
                // every code other than 2 is rethrown.
                int errorCode = ex.ServerErrorCode & 0xFFFF;
                if (errorCode == 2)
                {
                    return false;
                }
                else
                {
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Check-out the file,
        /// </summary>
        /// <param name="spFile">File to work with</param>
        internal static void CheckOutFile(File spFile)
        {
            // The check-out state is loaded before the request and reloaded after it, so the
            // caller ends with the current CheckOutType, plus CheckedOutByUser when the file is
            // checked out.
            updateCheckOutData(spFile);
            spFile.CheckOut();
            spFile.Context.ExecuteQuery();
            updateCheckOutData(spFile);
        }

        /// <summary>
        /// Remove file
        /// </summary>
        /// <param name="spWeb">Web to work with</param>
        /// <param name="spFile">File to remove</param>
        internal static void RemoveFile(Web spWeb, File spFile)
        {
            spFile.DeleteObject();
            spFile.Context.ExecuteQuery();
            // This runs only after ExecuteQuery succeeds, so a failed delete leaves the
            // GetFileByServerRelativeUrl cache entries in place.
            ClientObjectTools.ClearMethodCache(spWeb, "GetFileByServerRelativeUrl");
        }

        /// <summary>
        /// Remove folder
        /// </summary>
        /// <param name="spWeb">Web to work with</param>
        /// <param name="spFolder">Folder to remove</param>
        internal static void RemoveFolder(Web spWeb, Folder spFolder)
        {
            spFolder.DeleteObject();
            spFolder.Context.ExecuteQuery();
            // As with files, the GetFolderByServerRelativeUrl cache is cleared only once the
            // delete has gone through on the server.
            ClientObjectTools.ClearMethodCache(spWeb, "GetFolderByServerRelativeUrl");
        }

        /// <summary>
        /// The comment and check-in type go to the server exactly as given. The type can come from
        /// TranslateCheckInType or GetCheckInType.
        /// </summary>
        internal static void CheckInFile(File spFile, string checkInComment, CheckinType spCheckInType)
        {
            spFile.CheckIn(checkInComment, spCheckInType);
            spFile.Context.ExecuteQuery();
        }

        /// <summary>
        /// Returns true only when the file exists, is checked out, and the undo ran. Every
        /// exception, including one thrown while loading, ends in false.
        /// </summary>
        internal static bool UndoFileCheckOut(File spFile)
        {
            try
            {
                // LoadFile has just loaded CheckOutType, so this test reads a populated value.
                if (LoadFileIfExists(spFile) == FileHistoryType.UserCreated && spFile.CheckOutType != Microsoft.SharePoint.Client.CheckOutType.None)
                {
                    spFile.UndoCheckOut();
                    spFile.Context.ExecuteQuery();
                    return true;
                }
            }
            catch { }
            return false;
        }
        #endregion // File handling

        #region Special
        /// <summary>
        /// Maps "0", "1" and "2" to minor, major and overwrite check-in. Any other string,
        /// including null, reaches the default branch and throws.
        /// </summary>
        internal static Microsoft.SharePoint.Client.CheckinType TranslateCheckInType(string checkInType)
        {
            switch (checkInType)
            {
                case "0":
                    return Microsoft.SharePoint.Client.CheckinType.MinorCheckIn;
                case "1":
                    return Microsoft.SharePoint.Client.CheckinType.MajorCheckIn;
                case "2":
                    return Microsoft.SharePoint.Client.CheckinType.OverwriteCheckIn;

                default:
                    throw new Exception("Unknow check in type: " + checkInType);
            }
        }
        
        /// <summary>
        /// DoNothing and OverwriteIfExists both map to OverwriteCheckIn. The explicit increment
        /// options map directly. Default-versioning and ChangeFile follow the list's versioning
        /// settings.
        /// </summary>
        internal static Microsoft.SharePoint.Client.CheckinType GetCheckInType(List spList, UploadType uploadType)
        {
            switch (uploadType)
            {
                case UploadType.DoNothing:
                case UploadType.OverwriteIfExists:
                    return Microsoft.SharePoint.Client.CheckinType.OverwriteCheckIn;
                case UploadType.IncrementMajorVersion:
                    return Microsoft.SharePoint.Client.CheckinType.MajorCheckIn;
                case UploadType.IncrementMinorVersion:
                    return Microsoft.SharePoint.Client.CheckinType.MinorCheckIn;
                case UploadType.UseDefaultVersioningOptions:
                case UploadType.ChangeFile:
                    // EnableVersioning and EnableMinorVersions are not loaded here, so the caller
                    // must already have loaded them on spList.
                    if (spList.EnableVersioning)
                    {
                        // Example: versioning with minor versions gives MinorCheckIn, versioning
                        // without them gives MajorCheckIn, and no versioning gives
                        // OverwriteCheckIn.
                        if (spList.EnableMinorVersions)
                        {
                            return Microsoft.SharePoint.Client.CheckinType.MinorCheckIn;
                        }
                        else
                        {
                            return Microsoft.SharePoint.Client.CheckinType.MajorCheckIn;
                        }
                    }
                    else
                    {
                        return Microsoft.SharePoint.Client.CheckinType.OverwriteCheckIn;
                    }
                default:
                    // Any UploadType value not listed above falls back to an overwrite check-in.
                    return Microsoft.SharePoint.Client.CheckinType.OverwriteCheckIn;
            }
        }

        /// <summary>
        /// Create a file with a specified path
        /// </summary>
        /// <param name="spList">A list to work with</param>
        /// <param name="fullPath">A folder path joined with a file name</param>
        /// <returns>The created file</returns>
        internal static File CreateFile(List spList, string fullPath)
        {
            FileCreationInformation newFile = new FileCreationInformation();
            // The new file is empty. Because Overwrite is false, adding at an existing URL makes
            // the server fail instead of replacing the file.
            newFile.Content = new byte[0];
            newFile.Overwrite = false;
            newFile.Url = fullPath;
            // Add is only queued here. The ExecuteQuery inside LoadFile sends the creation and the
            // property load in one round trip.
            File f = spList.RootFolder.Files.Add(newFile);
            LoadFile(f);
            return f;
        }

        internal static Folder CreateFolder(List spList, string listRelativePath)
        {
            Folder f = null;
            var pathParts = PathParts.FromListRelativePath(spList, listRelativePath);
            // A folder at the list's top level is added straight to the root folder's collection.
            // A deeper folder is created as a folder list item under its parent folder URL.
            if (pathParts.FolderPath == "")
            {
                f = spList.RootFolder.Folders.Add(pathParts.LeafName);
            }
            else
            {
                var itemCreateInfo = new ListItemCreationInformation();
                itemCreateInfo.UnderlyingObjectType = FileSystemObjectType.Folder;
                itemCreateInfo.FolderUrl = PathTools.MergePath(spList.RootFolder.ServerRelativeUrl, pathParts.FolderPath);
                itemCreateInfo.LeafName = pathParts.LeafName;
                ListItem newItem = spList.AddItem(itemCreateInfo);
                // Update is queued as well. The item is created on the server by the ExecuteQuery
                // in LoadFolder, which also fetches the folder.
                newItem.Update();
                // The new folder is looked up by the server-relative path computed by PathParts.
                f = spList.ParentWeb.GetFolderByServerRelativeUrl(pathParts.ServerRelativePath);
            }
            LoadFolder(f);
            return f;
        }

        internal static Folder CreateFolderIfNotExists(List spList, string listRelativePath)
        {
            // The path is resolved against the list's root folder and probed with one query. A
            // folder is created only on error code 2; other server errors propagate.
            var serverRelativePath = PathTools.MergePath(spList.RootFolder.ServerRelativeUrl, listRelativePath);
            var folder = spList.ParentWeb.GetFolderByServerRelativeUrl(serverRelativePath);
            if (!LoadFolderIfExists(folder))
            {
                folder = CreateFolder(spList, listRelativePath);
            }
            return folder;
        }

        internal static Folder CreatePathIfNotExists(List spList, string listRelativePath)
        {
            Folder folder = null;
            // Example: "A/B/C" checks or creates "A", then "A/B", then "A/B/C", and returns the
            // last folder. Each segment costs at least one round trip.
            var currPath = listRelativePath.Split('/');
            for (int i = 0; i < currPath.Length; i++)
            {
                folder = CreateFolderIfNotExists(spList, string.Join("/", currPath, 0, i + 1));
            }
            return folder;
        }

        internal static string CreateUniqueFileName(List spList, string objListRelativePath)
        {
            var serverRelativePath = PathTools.MergePath(spList.RootFolder.ServerRelativeUrl, objListRelativePath);
            var parentPath = PathTools.ParentPath(serverRelativePath);
            var leafName = PathTools.LeafPart(serverRelativePath);
            // The name splits at its last dot: "report.v2.docx" gives "report.v2" and ".docx". A
            // name without a dot gets an empty extension.
            var leafPos = leafName.LastIndexOf('.');
            var plainFileName = leafPos < 0 ? leafName : leafName.Substring(0, leafPos);
            var extension = leafPos < 0 ? "" : leafName.Substring(leafPos);
            var itemsSameName = ListItemTools.GetListItemCollectionFromListFolder(spList, parentPath, FSObjectType.All, plainFileName, false);
            // When no item in the parent folder matches the plain name, the requested path is
            // returned unchanged.
            if (itemsSameName.Count == 0)
            {
                return objListRelativePath;
            }
            var sameNameFileNames = itemsSameName.Select(it => PathTools.LeafPart(it.GetFileRefExt())).ToArray();
            // BinarySearch below uses the same default string comparer, so the lookup agrees with
            // this sort order.
            Array.Sort(sameNameFileNames);
            var uniqueFileName = leafName;
            var serial = 1;
            // Example: with "a.txt" and "a (1).txt" present, the loop tries "a (1).txt", then "a
            // (2).txt", and returns the latter. Numbering always starts at 1.
            while (Array.BinarySearch(sameNameFileNames, uniqueFileName) >= 0)
            {
                uniqueFileName = plainFileName + " (" + serial++ + ")" + extension;
            }

            // Only the leaf name changes; the caller's list-relative parent path is kept as given.
            return PathTools.MergePath(PathTools.ParentPath(objListRelativePath), uniqueFileName);
        }

        internal static bool IsFolderEmpty(Folder spFolder)
        {
            // Only ItemCount is requested, in its own round trip.
            spFolder.Context.Load(spFolder, folder => folder.ItemCount);
            spFolder.Context.ExecuteQuery();
            return spFolder.ItemCount == 0;
        }

        private static void updateCheckOutData(File spFile)
        {
            // CheckedOutByUser is requested in a second query only when CheckOutType reports a
            // check-out.
            spFile.Context.Load(spFile, file => file.CheckOutType);
            spFile.Context.ExecuteQuery();
            if (spFile.CheckOutType != Microsoft.SharePoint.Client.CheckOutType.None)
            {
                spFile.Context.Load(spFile, file => file.CheckedOutByUser);
                spFile.Context.ExecuteQuery();
            }
        }
        #endregion Special
    }
}
