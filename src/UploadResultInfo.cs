/*
 * Immutable holder for the outcome of an upload, returned as IUploadResultInfo. It stores
 * modification time, check-in comment, metadata error text and list item id. The constructor sets
 * all four values once, and the getters read them back.
 */
using System;

namespace SPConnectorLib
{
  internal class UploadResultInfo : IUploadResultInfo
  {
    private DateTime modifiedTime;
    private string checkInComment;
    private string metadataError;
    /// <summary>
    /// The -1 initializer never survives, because the only constructor always assigns the passed
    /// id.
    /// </summary>
    private int listItemId = -1;

    public UploadResultInfo(DateTime _modifiedTime, string _checkInComment, string _metadataError, int _listItemId)
    {
      modifiedTime = _modifiedTime;
      checkInComment = _checkInComment;
      metadataError = _metadataError;
      listItemId = _listItemId;
    }

    public DateTime ModifiedTime()
    {
      return modifiedTime;
    }

    public string MetadataError()
    {
      return metadataError;
    }

    public string CheckInComment()
    {
      return checkInComment;
    }

    public int ItemId()
    {
      return listItemId;
    }
  }
}
