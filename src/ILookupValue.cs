/*
 * One lookup entry: an integer id paired with a string value.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("3ac5ee68-f84d-4f32-bbcb-b8fae7e3c2e0")]
  public interface ILookupValue
  {
    [DispId(1)]
    int Id { get; set; }

    [DispId(2)]
    string Value { get; set; }
  }
}
