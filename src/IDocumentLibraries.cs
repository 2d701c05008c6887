/*
 * Indexed list of libraries returned by IConnector.GetDocumentLibraries, read-only through this
 * interface.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("c37ac9ff-0520-4b08-a923-c7000809643f")]
  public interface IDocumentLibraries
  {
    [DispId(1)]
    int Count();

    [DispId(2)]
    IDocumentLibrary Item(int index);
  }
}
