/*
 * Declares a COM-visible dual interface for a list of taxonomy values. Count, indexed access, add,
 * remove and clear have fixed DispIds for late-bound clients, and the list can also be enumerated.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [Guid("b7fb3943-15db-4cde-b29a-330d119ea609")]
  public interface ITaxonomyValueCollection: IEnumerable
  {
    [DispId(1)]
    int Count { get; }

    [DispId(2)]
    ITaxonomyValue Item(int index);

    [DispId(3)]
    void Add(ITaxonomyValue value);

    [DispId(4)]
    void RemoveAt(int index);

    [DispId(5)]
    void Clear();

    new IEnumerator GetEnumerator();
  }
}
