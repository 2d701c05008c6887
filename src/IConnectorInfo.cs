/*
 * Reports which ConnectorType an implementation is and whether it can be used.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("c7a8804d-bb30-4725-9e39-1e71368c987b")]
  public interface IConnectorInfo
  {
    [DispId(1)]
    ConnectorType Type();

    [DispId(2)]
    bool IsAvailable();
  }
}
