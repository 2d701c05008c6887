/*
 * Indexed, growable content type collection, returned by GetListContentTypes and accepted by
 * UpdateListContentTypes.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("c08edfd8-3694-4d44-b569-062222131167")]
  public interface IContentTypes
  {
    [DispId(1)]
    int Count();

    [DispId(2)]
    IContentType Item(int index);

    [DispId(3)]
    void Add(IContentType newContentType);
  }
}
