/*
 * Declares a COM-visible dual interface for a list of taxonomy terms. Fixed DispIds let late-bound
 * clients call count, indexed access, add, remove and clear, alongside enumeration.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  [Guid("8215e0dd-cceb-4d06-9d64-4902ae57ea5f")]
  public interface ITaxonomyTermCollection: IEnumerable
  {
    [DispId(1)]
    int Count { get; }

    [DispId(2)]
    ITaxonomyTerm Item(int index);

    [DispId(3)]
    void Add(ITaxonomyTerm value);

    [DispId(4)]
    void RemoveAt(int index);

    [DispId(5)]
    void Clear();

    new IEnumerator GetEnumerator();
  }
}
