/*
 * Exposes extra file metadata as string keys mapped to IVariant values, returned by
 * DownloadFileMetadataExt.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("db0a0174-ec5c-4cf9-b7d4-3c92860137cd")]
  public interface IAdditionalMetadata
  {
    [DispId(1)]
    string[] GetKeys();

    [DispId(2)]
    IVariant GetValue(string key);
  }
}
