/*
 * Exposes a COM-visible connector that performs SharePoint site operations through the client
 * object model: browsing libraries, subsites and content types, uploading and downloading files,
 * check-out and check-in, metadata updates and optional source-file storage. Callers first set the
 * site URL and credentials, and optionally a proxy. Most public methods then get a shared
 * ClientContextContainer from createClientContext, which builds it lazily from those settings and
 * rebuilds it when its limits are exceeded or a setting changes. Path strings are resolved into
 * PathParts against the current web before helper classes such as WebTools, FileTools and
 * ListItemTools act on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using ListCollection = Microsoft.SharePoint.Client.ListCollection;
using File = Microsoft.SharePoint.Client.File;
using System.IO;


namespace SPConnectorLib
{
	/// <summary>
	/// ClassInterfaceType.None exposes the object to COM only through IConnector, and the fixed
	/// Guid keeps the class identifier stable across registrations.
	/// </summary>
	[ComVisible(true)]
	[Guid("21a13eeb-4349-493c-ba58-f109a9740334")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Connector : IConnector
	{
		/// <summary>
		/// Creating a TaxonomyFieldValue when a Connector is constructed makes the taxonomy client
		/// assembly load up front rather than at the first taxonomy call.
		/// </summary>
		internal TaxonomyFieldValue ForceLoadTaxonomyAssembly = new TaxonomyFieldValue();

		/// <summary>
		/// Connection settings read by createClientContext; both strings are stored after
		/// AppendHttpPrefixIfNeeded, and proxyName stays null while no proxy is set.
		/// </summary>
		string siteFullUrl;
		string proxyName;
		/// <summary>
		/// Context shared by all operations; null means the next createClientContext call builds a
		/// new one from the current settings.
		/// </summary>
		ClientContextContainer clientContextContainer = null;

        /// <summary>
        /// Both start as default credentials; setServerInfo and setProxy compare new values with
        /// these through Equals to decide whether the cached context must be dropped.
        /// </summary>
        private ServerLoginInfo loginInfo = ServerLoginInfo.CreateDefault();
		private ServerLoginInfo proxyLoginInfo = ServerLoginInfo.CreateDefault();



		/// <summary>
		/// Registering the assembly calls EnableDllSurrogate for this type with an empty string,
		/// and unregistering calls DisableDllSurrogate.
		/// </summary>
		[ComRegisterFunction]
		public static void Register(Type t) { ComRegistrator.EnableDllSurrogate(t, ""); }
		[ComUnregisterFunction]
		public static void Unregister(Type t) { ComRegistrator.DisableDllSurrogate(t); }


		public Connector() {}
		~Connector() 
		{
			disposeClientContext();
		}



		public string GetSiteFullUrl() { return siteFullUrl; }

		public string GetSiteServerRelativeUrl() {
			return createClientContext().Context().Web.ServerRelativeUrl;
		}

		/// <summary>
		/// The server part of the web's address is computed by PathParts.FromWeb from the current
		/// web.
		/// </summary>
		public string GetServerRootUrl() {
			ClientContext cc = createClientContext().Context();
			return PathParts.FromWeb(cc.Web).ServerPath;
		}

		/// <summary>
		/// The three server-info setters differ only in the ServerLoginInfo they build; all go
		/// through setServerInfo, so calling one again with the same URL and credentials keeps the
		/// existing context.
		/// </summary>
		public void SetServerInfo(string siteFullUrl, string user, string password, string domain)
		{
			setServerInfo(siteFullUrl, ServerLoginInfo.Create(user, password, domain));
		}
		public void SetServerInfoWithDefaultCredentials(string siteFullUrl)
		{
			setServerInfo(siteFullUrl, ServerLoginInfo.CreateDefault());
		}
        public void SetSpOnlineServerInfo(string siteFullUrl, string user, string password)
        {
            setServerInfo(siteFullUrl, ServerLoginInfo.CreateOnline(user, password));
        }

        /// <summary>
        /// Proxy settings follow the same rule: the cached context is dropped only when the proxy
        /// address or its credentials change, and ResetProxy does nothing when no proxy is set.
        /// </summary>
        public void SetProxyWithDefaultCredentials(string newProxyName)
		{
			setProxy(newProxyName, ServerLoginInfo.CreateDefault());
		}
		public void SetProxy(string newProxyName, string user, string password, string domain)
		{
			setProxy(newProxyName, ServerLoginInfo.Create(user, password, domain));
		}
		public void ResetProxy()
		{
			resetProxy();
		}


		/// <summary>
		/// Guid.Parse throws on a malformed id before any server lookup is made.
		/// </summary>
		public ITaxonomyTermSet GetTaxonomyTermSet(string termSetId) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			return TaxonomyTools.GetTermSetByIdRecursive(cc, Guid.Parse(termSetId));
		}
		/// <summary>
		/// Returns null rather than throwing when no list in the web has the given GUID; a
		/// malformed GUID string still throws from Guid.Parse.
		/// </summary>
		public ILookupValueCollection GetLookupValues(string lookupListGuid, string lookupFieldInternalName) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			List list = ListTools.GetListFromCollectionById(cc.Web.Lists, Guid.Parse(lookupListGuid));
			if (list == null) { return null; }
			return ListItemTools.GetLookupValues(list, lookupFieldInternalName);
		}

		public ISubsites GetSubsites() {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			// Only subwebs available to the current user are returned.
			WebCollection subwebs = cc.Web.GetSubwebsForCurrentUser(null);
			WebTools.LoadWebCollection(subwebs);
			return new Subsites(subwebs);
		}

		/// <summary>
		/// All lists of the web are loaded; DocumentLibraries then keeps only visible, top-level
		/// document libraries.
		/// </summary>
		public IDocumentLibraries GetDocumentLibraries() {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			ListTools.LoadListCollection(cc.Web.Lists);
			return new DocumentLibraries(cc.Web.Lists);
		}

		public IContentTypes GetListContentTypes(string listName) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			// Its content types are loaded before wrapping, and every ContentType wrapper then
			// runs its own query to load its fields.
			List list = WebTools.GetListByTitleOrInternalName(cc.Web, listName);
			ContentTypeTools.LoadContentTypeCollection(list.ContentTypes);

			return new ContentTypes(list.ContentTypes);
		}

		/// <summary>
		/// Content types are first enabled on the library; then, for every client-side definition,
		/// CreateOrGetContentTypesForExport yields the list content type and, when one exists, a
		/// matching content type on the parent web.
		/// </summary>
		public void UpdateListContentTypes(string libraryName, IContentTypes newContentTypes) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryName);
			ListTools.EnableContentTypesInList(lib, true);

			for (int i = 0; i < newContentTypes.Count(); i++)
			{
				IContentType ctsType = newContentTypes.Item(i);
				ContentTypeTools.ContentTypesForExport cts = ContentTypeTools.CreateOrGetContentTypesForExport(lib, ctsType.GetName());
				IMetadataFields ctsFields = ctsType.Fields();

				for (int f = 0; f < ctsFields.Count(); f++)
				{
					IField field = ctsFields.Item(f);
					// With a parent web content type the field is created or found at site level
					// and linked into both the site and the list content type; without one the
					// field is created in the list only and linked into the list content type. The
					// field's Required flag is passed on in both cases.
					if (cts.ParentWebContentType != null)
					{
						Field srcField = FieldTools.CreateOrGetFieldOnSiteForExport(lib.ParentWeb, field);
						FieldTools.AddOrUpdateFieldLinkInContentType(srcField, cts.ParentWebContentType, lib.ParentWeb.Fields, field.Required, false, true);
						FieldTools.AddOrUpdateFieldLinkInContentType(srcField, cts.ListContentType, lib.Fields, field.Required, false, false);
					}
					else
					{
						Field srcField = FieldTools.CreateOrGetFieldInListForExport(lib, field);
						FieldTools.AddOrUpdateFieldLinkInContentType(srcField, cts.ListContentType, lib.Fields, field.Required, false, false);
					}
				}
			}
		}


		/// <summary>
		/// Returns list items under the folder named by the path, filtered by object type and name
		/// prefix, optionally including subfolders.
		/// </summary>
		public IFSObjects GetFSObjects(string siteRelativePath, FSObjectType objType, string namePrefix, bool recursive) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			PathParts pp = PathParts.FromSiteRelativePath(cc.Web, siteRelativePath);
			List list = WebTools.GetListByTitleOrInternalName(cc.Web, pp.ListPath);
			// The library may be named by title or internal name, so ListPath is overwritten with
			// the path derived from the resolved list before the folder is queried.
			pp.ListPath = PathParts.FromList(list).ListPath;

			List<ListItem> items = ListItemTools.GetListItemCollectionFromListFolder(list, pp.ServerRelativePath, objType, namePrefix, recursive);
			return new FSObjects(list, items, cc.Web);
		}





		/// <summary>
		/// Runs the upload as a sequence of server steps with flags that record what was changed,
		/// so a failure can be rolled back. Any exception in the main block is caught, cleanup is
		/// attempted, and a new Exception with the original message, plus any cleanup message, is
		/// thrown. Metadata failures alone do not abort the upload; their text is returned in the
		/// result.
		/// </summary>
		public IUploadResultInfo UploadFile(string localPath, string remoteFullPath, string libraryName, UploadType uploadType, IMetadataCollection metadata) {
			string errMessage = "";
			// newVersionWasCreated is set whenever the file already existed, fileWasCheckedOut
			// only when this call did the check-out, fileWasCreated only when this call created
			// the file; the cleanup branch depends on these three.
			bool newVersionWasCreated = false;
			bool fileWasCheckedOut = false;
			bool fileWasCreated = false;

			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			PathParts pp = PathParts.FromFullPath(cc.Web, remoteFullPath);
			try
			{
				// 1. Load file in server
				List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryName);
				File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
				FileHistoryType fileHistoryType = FileTools.LoadFileIfExists(file);
				// An existing file is rejected for ShowErrorIfExists, and the three
				// version-creating upload types require versioning on the library; other upload
				// types fall through and overwrite.
				if (fileHistoryType != FileHistoryType.NotExists) {
					newVersionWasCreated = true;
					switch (uploadType) {
						case UploadType.ShowErrorIfExists:
							throw new Exception("Unable to start upload file because file with same name already exist.");
						case UploadType.CreateNewVersions:
						case UploadType.UpdateMetadataWithoutUpload:
						case UploadType.UpdateOnlyAdditionalMetadata:
							if (!lib.EnableVersioning) {
								throw new Exception("Unable to increment version due to the versioning is disabled in file library");
							}
							break;
					}
				} else {
					// A missing file is created at the target path first, so it exists as an item
					// before check-out and content upload.
					file = FileTools.CreateFile(lib, pp.FullPath);
					fileWasCreated = true;
				}

				// 2. CheckOut file if required
				if (file.CheckOutType == CheckOutType.None) {
					file.CheckOut();
					cc.ExecuteQuery();
					fileWasCheckedOut = true;
				}

				// 3. Upload file
				using (FileStream fs = new FileStream(localPath, FileMode.Open, FileAccess.Read)) {
					// Overwrite is true, so existing content at the server-relative path is
					// replaced; the using block closes the local stream even if the save throws.
					File.SaveBinaryDirect(cc, pp.ServerRelativePath, fs, true);
				}

				// 4. Update metadata
				string metdataErrMessage = "";
				ListItem listItem = ListItemTools.GetListItemFromList(lib, pp.ServerRelativePath);
				// With null metadata the item is left as is; an exception from
				// UpdateListItemMetadata becomes a message so the file is still checked in.
				if (metadata != null) {
					try {
						metdataErrMessage = ListItemTools.UpdateListItemMetadata(cc.Web, lib, listItem, metadata);
					} catch (Exception ex) {
						metdataErrMessage = "Failed to update file metadata: " + ex.Message;
					}
				}

				// 5. CheckIn file (or leave it checked out)
				if (fileWasCreated) {
					if (!lib.ForceCheckout) {
						uploadType = UploadType.OverwriteIfExists;
					} else {
						uploadType = UploadType.UseDefaultVersioningOptions;
					}
				}
				string fileComment = "";
				FileTools.CheckInFile(file, fileComment, FileTools.GetCheckInType(lib, uploadType));

				// 6. Get UploadResultInfo
				// Note that we want to get the updated item, so we have to reload the item
				ListItem updatedListItem = ListItemTools.GetListItemFromList(lib, pp.ServerRelativePath);
				// The modified time comes from the reloaded item, while the Id is taken from the
				// item read before check-in.
				return new UploadResultInfo((DateTime)updatedListItem["Modified"], fileComment, metdataErrMessage, listItem.Id);
			}
			catch (Exception ex) {
				errMessage = ex.Message;
			}

			// No early return so far, so we had an exception. Restore to consistent state if it isn't
			try {
				// An existing file this call checked out has its check-out undone; a file this
				// call created is removed. Example: a new upload failing in SaveBinaryDirect has
				// fileWasCreated true and newVersionWasCreated false, so the new item is deleted;
				// an existing file rejected by ShowErrorIfExists was never checked out, so nothing
				// is undone.
				if (newVersionWasCreated && fileWasCheckedOut) {
					UndoFileCheckOut(pp.FullPath);
				}
				else if (!newVersionWasCreated && fileWasCreated) {
					RemoveFile(pp.SiteRelativePath);
				}
			} catch (Exception ex) {
				errMessage += "\r\n\tClean up failed: " + ex.Message;
			}
			throw new Exception(errMessage);
		}


		public void RemoveFile(string siteRelativePath) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			PathParts pp = PathParts.FromSiteRelativePath(cc.Web, siteRelativePath);
			// A path with an empty list-relative part names a library rather than something inside
			// it, so it is rejected before anything is deleted.
			if (pp.ListRelativePath == "") { throw new Exception(siteRelativePath + " is not a file"); }

			File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
			FileTools.RemoveFile(cc.Web, file);
		}

		public void RemoveFolder(string siteRelativePath) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			PathParts pp = PathParts.FromSiteRelativePath(cc.Web, siteRelativePath);
			// Same check as RemoveFile: a path naming only the library is rejected.
			if (pp.ListRelativePath == "") { throw new Exception(siteRelativePath + " is not a folder"); }

			Folder folder = cc.Web.GetFolderByServerRelativeUrl(pp.ServerRelativePath);
			FileTools.RemoveFolder(cc.Web, folder);
		}



		public void DownloadFile(string remoteFullPath, string localPath, bool checkoutFile) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			PathParts pp = PathParts.FromFullPath(cc.Web, remoteFullPath);
			// Any failure while checking out is replaced by an exception carrying
			// Error.CheckoutFailed, and the download is not attempted.
			if (checkoutFile)
			{
				try
				{
					File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
					FileTools.CheckOutFile(file);
				}
				catch (Exception)
				{
					throw new Exception(Error.CheckoutFailed);
				}
			}

			// The server stream is copied straight into the local file; both streams are disposed
			// by the using blocks, also when the copy throws.
			FileInformation sourceFile = File.OpenBinaryDirect(cc, pp.ServerRelativePath);
			// FileMode.Create truncates any existing local file.
			using (sourceFile.Stream)
			using (FileStream fs = new FileStream(localPath, FileMode.Create, FileAccess.Write))
			{
				sourceFile.Stream.CopyTo(fs);
			}
		}

		public void CheckOutFile(string remoteFullPath) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			PathParts pp = PathParts.FromFullPath(cc.Web, remoteFullPath);
			// Whatever the cause, a check-out error is reported only as Error.CheckoutFailed.
			try
			{
				File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
				FileTools.CheckOutFile(file);
			}
			catch (Exception)
			{
				throw new Exception(Error.CheckoutFailed);
			}
		}

		public void CheckInFile(string remoteFullPath, string library, UploadType uploadType, string comment) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			PathParts pp = PathParts.FromFullPath(cc.Web, remoteFullPath);
			List lib = WebTools.GetListByTitleOrInternalName(cc.Web, library);
			File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
			// The check-in type is derived by GetCheckInType from the library's settings and the
			// requested upload type, so library must name the library holding the file.
			FileTools.CheckInFile(file, comment, FileTools.GetCheckInType(lib, uploadType));
		}

		public void DiscardCheckOut(string remoteFullPath) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			PathParts pp = PathParts.FromFullPath(cc.Web, remoteFullPath);

			File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
			FileTools.UndoFileCheckOut(file);
		}

		public IFSObjectStatus GetFSObjectStatus(string siteRelativePath) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			PathParts pp = PathParts.FromSiteRelativePath(cc.Web, siteRelativePath);

			// FSObjectStatus receives the context and server-relative path and does the lookup
			// itself.
			return new FSObjectStatus(cc, pp.ServerRelativePath);
		}


		/// <summary>
		/// These three library flags are read after resolving the library by title or internal name
		/// on every call.
		/// </summary>
		public bool FileVersioningEnabled(string libraryName) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryName);
			return lib.EnableVersioning;
		}
		public bool FileMinorVersioningEnabled(string libraryName) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryName);
			return lib.EnableMinorVersions;
		}

		public bool IsCheckOutRequired(string libraryName) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryName);
			return lib.ForceCheckout;
		}

		/// <summary>
		/// The file is checked out before the update; any failure in lookup, metadata update or
		/// check-in undoes the check-out and rethrows the original exception, while a failed
		/// check-out propagates as is. Success always returns true.
		/// </summary>
		public bool UpdateMetadata(string libraryName, string fullPath, IMetadataCollection metadata, UploadType checkInType) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			PathParts pp = PathParts.FromFullPath(cc.Web, fullPath);
			File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
			FileTools.CheckOutFile(file);
			try {
				List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryName);
				ListItem listItem = ListItemTools.GetListItemFromList(lib, pp.ServerRelativePath);
				ListItemTools.UpdateListItemMetadata(cc.Web, lib, listItem, metadata);
				FileTools.CheckInFile(file, "", FileTools.GetCheckInType(lib, checkInType));
			} catch (Exception) {
				FileTools.UndoFileCheckOut(file);
				throw;
			}
			return true;
		}

		public void CreateFolder(string siteRelativePath, bool createIntermediateFolders) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			// Leading and trailing slashes are trimmed before parsing, so '/Docs/a/b/' and
			// 'Docs/a/b' resolve alike.
			PathParts pp = PathParts.FromSiteRelativePath(cc.Web, siteRelativePath.Trim('/'));
			List lib = WebTools.GetListByTitleOrInternalName(cc.Web, pp.ListPath);

			// True creates every missing folder along the path; false creates only the last
			// folder.
			if (createIntermediateFolders) {
				FileTools.CreatePathIfNotExists(lib, pp.ListRelativePath);
			}
			else {
				FileTools.CreateFolderIfNotExists(lib, pp.ListRelativePath);
			}
		}

		public string TranslateLibraryName(string libraryDisplayName) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryDisplayName);
			// Maps a library title or internal name to the list path PathParts derives from the
			// resolved list.
			return PathParts.FromList(lib).ListPath;
		}



		//------------------------------------------------------------
		// Backward compatibility
		//------------------------------------------------------------


		public void CheckInFile(string fullPath, string comment, string checkInType) {
			// Here the check-in type arrives as a string and is mapped by TranslateCheckInType
			// instead of being derived from library settings.
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			PathParts pp = PathParts.FromFullPath(cc.Web, fullPath);

			File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
			FileTools.CheckInFile(file, comment, FileTools.TranslateCheckInType(checkInType));
		}

		/// <summary>
		/// Returns FileTools' result; UploadFile also calls this during rollback.
		/// </summary>
		public bool UndoFileCheckOut(string fullPath) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			PathParts pp = PathParts.FromFullPath(cc.Web, fullPath);

			File file = cc.Web.GetFileByServerRelativeUrl(pp.ServerRelativePath);
			return FileTools.UndoFileCheckOut(file);
		}



		public IMetadataCollection DownloadFileMetadata(string fullPath)
		{
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			PathParts pp = PathParts.FromFullPath(cc.Web, fullPath);
			// False asks for content type metadata only; DownloadFileMetadataExt passes true and
			// also hands back the additional metadata through its out parameter.
			return ListItemTools.DownloadListItemMetadata(cc.Web, pp.ServerRelativePath, false).ContentTypeMetadata;
		}

		public IMetadataCollection DownloadFileMetadataExt(string fullPath, out IAdditionalMetadata additionalMetadata) {
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			PathParts pp = PathParts.FromFullPath(cc.Web, fullPath);
			var metadataResult = ListItemTools.DownloadListItemMetadata(cc.Web, pp.ServerRelativePath, true);
			additionalMetadata = metadataResult.AdditionalMetadata;
			return metadataResult.ContentTypeMetadata;
		}




		//--------------------------------
		// Source Files Support (optional)
		//--------------------------------

		public bool IsSourceFilesSupportEnabledOnSite()
		{
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();

			return SourceFilesSupport.IsSourceFilesSupportEnabledOnSite(cc.Web);
		}

		public bool EnableSourceFilesSupportOnSite() {
			try {
				ClientContextContainer ccContainer = createClientContext();
				ClientContext cc = ccContainer.Context();
				SourceFilesSupport.EnableSourceFilesSupportOnSite(cc.Web);
			} catch (ServerException ex) {
				// When the low 16 bits of the server error code equal 5 the method returns false;
				// any other server error is rethrown, and non-server exceptions pass through.
				int hr = ex.ServerErrorCode & 0xFFFF;
				if (hr == 5) return false;
				throw;
			}
			return true;
		}

		public bool EnableSourceFilesSupportInLibrary(string libraryName, string[] contentTypeNames)
		{
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			try {
				List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryName);
				// Source-file support is enabled on the library first, then on the named content
				// types plus the library's default content type.
				SourceFilesSupport.EnableSourceFilesSupportInLists(cc.Web, new List[] { lib });
				List< Microsoft.SharePoint.Client.ContentType > cTypes = new List<Microsoft.SharePoint.Client.ContentType>();
				foreach (string cTypeName in contentTypeNames) {
					cTypes.Add(ContentTypeTools.GetContentTypeFromCollection(lib.ContentTypes, cTypeName));
				}
				var defaultContentType = ContentTypeTools.GetDefaultContentTypeInList(lib);
				// The default content type is appended only when it is not already among the named
				// ones, compared by Id string. Example: names ['Report'] with default 'Document'
				// give [Report, Document]; names ['Document'] give just [Document].
				if (defaultContentType != null && cTypes.FirstOrDefault((cType) => {return cType.Id.StringValue == defaultContentType.Id.StringValue; }) == null) {
					cTypes.Add(defaultContentType);
				}
				SourceFilesSupport.EnableSourceFilesSupportInContentTypes(cc.Web, cTypes);
			} catch (ServerException ex) {
				int hr = ex.ServerErrorCode & 0xFFFF;
				// Same mapping as EnableSourceFilesSupportOnSite: low 16 bits equal to 5 give
				// false.
				if (hr == 5) return false;
				throw;
			}
			return true;
		}

		public IUploadResultInfo UploadSourceFile(string localPath, string libraryName, string originalFilePath)
		{
			ClientContextContainer ccContainer = createClientContext();
			ClientContext cc = ccContainer.Context();
			List lib = WebTools.GetListByTitleOrInternalName(cc.Web, libraryName);
			bool sourceFileContentTypeOnList = SourceFilesSupport.IsSourceFilesSupportEnabledInList(cc.Web, lib);
			// If the list lacks source-file support but the site has it, the list is enabled now;
			// a server error whose low 16 bits are 5 leaves the flag false, and the file is then
			// uploaded without the source-file content type or path field.
			if (!sourceFileContentTypeOnList && SourceFilesSupport.IsSourceFilesSupportEnabledOnSite(cc.Web)) {
				try {
					SourceFilesSupport.EnableSourceFilesSupportInLists(cc.Web, new List[] { lib });
					sourceFileContentTypeOnList = true;
				}
				catch (ServerException ex) {
					int hr = ex.ServerErrorCode & 0xFFFF;
					if (hr != 5) throw;
				}
			}

			MetadataCollection sourceFileMetadata = new MetadataCollection();
			// Metadata is filled only when the list supports source files: the content type is set
			// and the original path is stored in a single-line field.
			if (sourceFileContentTypeOnList) {
				sourceFileMetadata.SetContentType(SourceFilesSupport.SourceFileContentTypeName);
				sourceFileMetadata.Add(SourceFilesSupport.SourceFilePathFieldIntenalName, originalFilePath, MetadataFieldType.SingleLine);
			}

			// Source Files are placed in a special folder - the original path is preserved in metadata and the file name is changed in case of duplicates
			string sourcePath = PathTools.MergePath(SourceFilesSupport.SourceFilesFolderName, originalFilePath);
			// Example: originalFilePath 'a/b.docx' becomes MergePath(SourceFilesFolderName,
			// 'a/b.docx'); CreateUniqueFileName may change the name if that path is taken, then
			// the parent folders are created and the list-relative path becomes a full path for
			// UploadFile.
			sourcePath = FileTools.CreateUniqueFileName(lib, sourcePath);
			FileTools.CreatePathIfNotExists(lib, PathTools.ParentPath(sourcePath));
			PathParts fileUrl = PathParts.FromListRelativePath(lib, sourcePath);
			// Since the name was made unique the file is normally new, so UploadFile picks the
			// check-in type from the library's ForceCheckout setting rather than from
			// OverwriteIfExists.
			return UploadFile(localPath, fileUrl.FullPath, libraryName, UploadType.OverwriteIfExists, sourceFileMetadata);
		}



		//------------------------------------------------------------
		// Context management
		//------------------------------------------------------------

		internal ClientContextContainer createClientContext() {
			// A container whose limits are exceeded is dropped first, so the null check below
			// rebuilds it from the current URL, credentials and proxy settings.
			if (clientContextContainer != null && clientContextContainer.AreContextLimitsExceeded())
				disposeClientContext();
			if (clientContextContainer == null)
				clientContextContainer = ClientContextContainer.CreateInstance(siteFullUrl, loginInfo, proxyName, proxyLoginInfo);

			return clientContextContainer;
		}
		void disposeClientContext() {
			// Clearing the reference is what makes the next createClientContext call build a new
			// context.
			clientContextContainer = null;
		}

		void setServerInfo(string newSiteFullUrl, ServerLoginInfo newLoginInfo) {
			// The URL is normalized before it is compared with the stored one, and the context is
			// dropped only when URL or credentials differ.
			newSiteFullUrl = PathTools.AppendHttpPrefixIfNeeded(newSiteFullUrl);
			if (siteFullUrl != newSiteFullUrl || loginInfo.Equals(newLoginInfo) == false) {
				siteFullUrl = newSiteFullUrl;
				loginInfo = newLoginInfo;
				disposeClientContext();
			}
		}

		void setProxy(string newProxyName, ServerLoginInfo newProxyLoginInfo) {
			newProxyName = PathTools.AppendHttpPrefixIfNeeded(newProxyName);
			if (proxyName != newProxyName || proxyLoginInfo.Equals(newProxyLoginInfo) == false) {
				proxyName = newProxyName;
				proxyLoginInfo = newProxyLoginInfo;
				disposeClientContext();
			}
		}

		void resetProxy() {
			// Restores the no-proxy state, null address with default credentials, and drops the
			// context only if a proxy was set.
			if (proxyName != null) {
				proxyName = null;
				proxyLoginInfo = ServerLoginInfo.CreateDefault();
				disposeClientContext();
			}
		}
	}
}
