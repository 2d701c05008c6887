/*
 * A metadata item whose value is a lookup value collection, continuing the base DispIds at 4.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("0a9f0dc6-ab0e-4977-bdf2-76c34cfc05fa")]
  public interface ILookupMetadataCollectionItem : IMetadataCollectionItem
  {
    [DispId(4)]
    ILookupValueCollection LookupValues { get; }
  }
}
