using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client;
namespace SPConnectorLib
{
    //! Interface for Subsite.
    /*! Represents Subsite object. */
    [Guid("581f0637-ef98-428c-9042-7422205d078f")]
    [ComVisible(true)]
    public interface ISubsite
    {
        //! Get Server relative URL
        /*!
         \return string
        */
        [DispId(1)]
        string ServerRelativeUrl();
    }

    //! Interface for Subsites collection.
    /*! Represents Subsites collection object. */
    [Guid("43dda87f-e927-4ab8-93db-abe2635d7367")]
    [ComVisible(true)]
    public interface ISubsites
    {
        //! Method to get count of Subsites.
        /*!
         \return int
        */
        [DispId(1)]
        int Count();

        //! Method to get given Subsite object.
        /*!
         \param index Index of a Subsite whose information is sought
         \return ISubsite
        */
        [DispId(2)]
        ISubsite Item(int index);
    }
}
