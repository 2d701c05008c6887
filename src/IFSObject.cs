/*
 * Describes one listed file or folder by URL, kind, last modification time, never-checked-in flag
 * and list item id, as GetFSObjects returns.
 */
using System;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("a02a162a-cdee-442c-bc0c-a9798055cac1")]
  public interface IFSObject
  {
    [DispId(1)]
    string Url();

    [DispId(2)]
    bool IsFolder();

    [DispId(3)]
    DateTime LastModified();

    [DispId(4)]
    bool IsNeverCheckedIn();

    [DispId(5)]
    int ItemId();
  }
}
