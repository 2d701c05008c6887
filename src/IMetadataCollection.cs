/*
 * Holds a content type name plus an indexed list of named, typed field values, which IConnector
 * uploads, updates and downloads along with files.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("b0f3092f-6f92-497b-bd2f-6d00d316ebf4")]
  public interface IMetadataCollection
  {
    [DispId(1)]
    void SetContentType(string contentTypeName);

    [DispId(2)]
    string GetContentType();

    [DispId(3)]
    int Count();

    [DispId(4)]
    IMetadataCollectionItem Item(int index);

    [DispId(5)]
    void Add(string fieldName, string fieldValue, MetadataFieldType fieldType);

    /// <summary>
    /// Overloads share one name, so each needs its own DispId; this one uses 8, after EmptyField's
    /// 7.
    /// </summary>
    [DispId(8)]
    void Add(IMetadataCollectionItem item);

    [DispId(6)]
    void EmptyFields();

    [DispId(7)]
    void EmptyField(string fieldName);
  }
}
