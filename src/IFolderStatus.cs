/*
 * Read-only folder status: whether it is the root, whether it is empty, and its item count.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("1169db3e-081b-479b-8340-70610e46c8e6")]
  public interface IFolderStatus
  {
    [DispId(1)]
    bool IsRoot { get; }

    [DispId(2)]
    bool IsEmpty { get; }

    [DispId(3)]
    int ItemCount { get; }
  }
}
