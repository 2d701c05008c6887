/*
 * Enumerates which object kinds an IConnector.GetFSObjects listing should return.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  public enum FSObjectType
  {
    File,
    Folder,
    All
  }
}
