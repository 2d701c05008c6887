/*
 * Reports whether a path exists and whether it is a file or folder, with kind-specific detail in
 * FileStatus or FolderStatus.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("8aee422e-591d-475e-a4d7-48603308b56b")]
  public interface IFSObjectStatus
  {
    [DispId(1)]
    bool Exists { get; }

    [DispId(2)]
    bool IsFile { get; }

    [DispId(3)]
    bool IsFolder { get; }

    [DispId(4)]
    IFileStatus FileStatus { get; }

    [DispId(5)]
    IFolderStatus FolderStatus { get; }
  }
}
