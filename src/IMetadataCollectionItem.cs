/*
 * One metadata entry: field name, value as a string, and MetadataFieldType.
 */
using System;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("86299283-d911-4866-91dd-0d5600c86f9c")]
  public interface IMetadataCollectionItem
  {
    [DispId(1)]
    string Name();

    [DispId(2)]
    string Value();

    [DispId(3)]
    MetadataFieldType Type();
  }
}
