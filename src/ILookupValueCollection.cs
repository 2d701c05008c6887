/*
 * Mutable, indexed and enumerable list of lookup values, declared as a dual COM interface.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [Guid("148b7323-5c68-4217-9bc6-286130d48a3d")]
  public interface ILookupValueCollection: IEnumerable
  {
    [DispId(1)]
    int Count { get; }

    [DispId(2)]
    ILookupValue Item(int index);

    [DispId(3)]
    void Add(ILookupValue value);

    [DispId(4)]
    void RemoveAt(int index);

    [DispId(5)]
    void Clear();

    /// <summary>
    /// Redeclared with new so the enumerator belongs to this dual interface itself rather than only
    /// to the inherited IEnumerable.
    /// </summary>
    new IEnumerator GetEnumerator();
  }
}
