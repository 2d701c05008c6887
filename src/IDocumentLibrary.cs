/*
 * Describes a document library through its ExternalName, its StartingUrl and a Guid Id.
 */
using System;
using System.Runtime.InteropServices;

namespace SPConnectorLib
{
  [ComVisible(true)]
  [Guid("b6848a99-a851-4d21-b0b6-b98b368965ce")]
  public interface IDocumentLibrary
  {
    [DispId(1)]
    string ExternalName();

    [DispId(2)]
    string StartingUrl();

    [DispId(3)]
    Guid Id();
  }
}
