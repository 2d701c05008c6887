using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Client;
using System.Net.Mime;
using Microsoft.SharePoint.Client.Taxonomy;
namespace SPConnectorLib
{
	//! Interface for Upload result information.
	/*! Represents result information of the file being uploaded. */
	[Guid ("f7c138a6-b70d-4c19-a53d-a6acbf7e289a")]
	[ComVisible(true)]
	public interface IUploadResultInfo
	{
		//! Method to get modified time of the file.
		/*!
		 \return DateTime
		*/
		[DispId(1)]
		System.DateTime ModifiedTime();
		
		//! Method to get metadata error (if any).
		/*!
		 \return string
		*/
		[DispId(2)]
		string MetadataError();
		
		//! Method to get item Id.
		/*!
		 \return int
		*/
		[DispId(3)]
		int ItemId();
	}
}
