/*
 * Read-only status of one file: history type, size, creation and modification times, and major and
 * minor version numbers. It also covers checkout state, the user holding the checkout and whether
 * the file can be edited.
 */
using System;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("7851aef4-4408-456f-8a5b-ceca3f1ea559")]
  public interface IFileStatus
  {

    [DispId(1)]
    FileHistoryType HistoryType { get; }

    [DispId(2)]
    long Length { get; }

    [DispId(3)]
    DateTime ModificationTime { get; }

    [DispId(4)]
    int MinorVersion { get; }

    [DispId(5)]
    int MajorVersion { get; }

    [DispId(6)]
    bool IsCheckedOut { get; }

    [DispId(7)]
    DateTime CreationTime { get; }

    [DispId(8)]
    bool CanEdit { get; }

    [DispId(9)]
    string CheckedOutUser { get; }

    [DispId(10)]
    bool IsCheckedOutByCurrentUser { get; }
  }
}
