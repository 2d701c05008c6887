/*
 * Enumerates the two connector kinds a COM client can ask about through IConnectorInfo.Type.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  public enum ConnectorType
  {
    WebServices,
    ClientObjectModel
  }
}
