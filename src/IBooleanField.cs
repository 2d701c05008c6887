using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  /// <summary>
  /// Yes/no field; it adds no members to IField.
  /// </summary>
  [ComVisible(true)]
  [Guid("56d770da-e9c0-4c3f-8706-6aa82bf1d310")]
  public interface IBooleanField : IField
  {
  }
}
