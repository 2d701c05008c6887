/*
 * Describes a content type by id and name, with its metadata fields as IMetadataFields.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("d4de5248-3eec-4173-8b65-e7d73324243f")]
  public interface IContentType
  {
    [DispId(1)]
    string Id();

    [DispId(2)]
    string GetName();

    [DispId(3)]
    IMetadataFields Fields();
  }
}
