/*
 * Declares the COM contract for working with one SharePoint site. Three setup methods take a site
 * URL with explicit, default or online credentials. Most other members take no site URL, so they
 * act on the site set there. Those members list subsites, libraries, content types and files, move
 * files in both directions, and manage checkout, metadata and versioning. Paths are passed either
 * site-relative or as full paths, as each parameter name says.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("b195503e-3b9b-4dfd-a181-f33710aa0190")]
  public interface IConnector
  {
    /// <summary>
    /// DispIds are the dispatch numbers late-bound clients call by, so existing numbers must not be
    /// reassigned; 15, 21 and 37 are not used in this interface.
    /// </summary>
    [DispId(1)]
    void SetServerInfo(string siteFullUrl, string user, string password, string domain);

    [DispId(2)]
    void SetServerInfoWithDefaultCredentials(string siteFullUrl);

    [DispId(3)]
    void SetSpOnlineServerInfo(string siteFullUrl, string user, string password);

    [DispId(4)]
    string GetSiteFullUrl();

    [DispId(5)]
    ISubsites GetSubsites();

    [DispId(6)]
    IDocumentLibraries GetDocumentLibraries();

    [DispId(7)]
    IContentTypes GetListContentTypes(string listName);

    [DispId(8)]
    IFSObjects GetFSObjects(string siteRelativePath, FSObjectType objType, string namePrefix, bool recursive);

    /// <summary>
    /// The result carries modification time, check-in comment, metadata error text and list item
    /// id, as UploadResultInfo stores them.
    /// </summary>
    [DispId(9)]
    IUploadResultInfo UploadFile(string localPath, string remoteFullPath, string libraryName, UploadType uploadType, IMetadataCollection metadata);

    [DispId(10)]
    void CreateFolder(string siteRelativePath, bool createIntermediateFolders);

    /// <summary>
    /// UploadType is reused here to choose how the file is checked in after the metadata change.
    /// </summary>
    [DispId(11)]
    bool UpdateMetadata(string libraryName, string fullPath, IMetadataCollection metadata, UploadType checkInType);

    [DispId(12)]
    string TranslateLibraryName(string libraryName);

    [DispId(13)]
    void RemoveFile(string siteRelativePath);

    [DispId(14)]
    void DownloadFile(string remoteFullPath, string localPath, bool checkoutFile);

    [DispId(16)]
    bool FileVersioningEnabled(string libraryName);

    [DispId(17)]
    bool FileMinorVersioningEnabled(string libraryName);

    [DispId(18)]
    bool UndoFileCheckOut(string remotePath);

    [DispId(19)]
    IMetadataCollection DownloadFileMetadata(string remotePath);

    [DispId(20)]
    void UpdateListContentTypes(string libraryName, IContentTypes contentTypes);

    [DispId(22)]
    void RemoveFolder(string siteRelativePath);

    [DispId(23)]
    bool IsSourceFilesSupportEnabledOnSite();

    [DispId(24)]
    bool EnableSourceFilesSupportOnSite();

    [DispId(25)]
    bool EnableSourceFilesSupportInLibrary(string libraryName, string[] contentTypeNames);

    [DispId(26)]
    IUploadResultInfo UploadSourceFile(string localPath, string libraryName, string originalFilePath);

    [DispId(27)]
    IFSObjectStatus GetFSObjectStatus(string siteRelativePath);

    /// <summary>
    /// Same parameters as DownloadFileMetadata, but also hands back IAdditionalMetadata through an
    /// out parameter, which COM sees as a by-reference argument.
    /// </summary>
    [DispId(28)]
    IMetadataCollection DownloadFileMetadataExt(string remotePath, out IAdditionalMetadata additionalMetadata);

    [DispId(29)]
    void SetProxyWithDefaultCredentials(string newProxyName);

    [DispId(30)]
    void SetProxy(string newProxyName, string user, string password, string domain);

    [DispId(31)]
    string GetSiteServerRelativeUrl();
    
    [DispId(32)]
    string GetServerRootUrl();

    [DispId(33)]
    void ResetProxy();

    [DispId(34)]
    ITaxonomyTermSet GetTaxonomyTermSet(string termSetId);

    /// <summary>
    /// Takes the same two values that ILookupField exposes as LookupListGuid and
    /// LookupFieldInternalName.
    /// </summary>
    [DispId(35)]
    ILookupValueCollection GetLookupValues(string lookupListGuid, string lookupFieldInternalName);
    
    [DispId(36)]
    bool IsCheckOutRequired(string libraryName);

    [DispId(38)]
    void CheckOutFile(string remoteFullPath);

    [DispId(39)]
    void CheckInFile(string remoteFullPath, string library, UploadType uploadType, string comment);

    [DispId(40)]
    void DiscardCheckOut(string remoteFullPath);
  }
}
