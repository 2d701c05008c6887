/*
 * Indexed collection of IField definitions for a content type, extended through Add.
 */
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("b0fcacf0-127f-4ee8-bb6b-00caa5ff94c2")]
  public interface IMetadataFields
  {
    [DispId(1)]
    int Count();

    [DispId(2)]
    IField Item(int index);
    
    [DispId(3)]
    void Add(IField newField);
  }
}
