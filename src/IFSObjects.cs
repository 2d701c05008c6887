/*
 * Indexed list of IFSObject entries returned by IConnector.GetFSObjects.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("b2c9417b-b276-495c-8ba2-d37d10af4dad")]
  public interface IFSObjects
  {
    [DispId(1)]
    int Count();

    [DispId(2)]
    IFSObject Item(int index);
  }
}
