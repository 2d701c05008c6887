using System.Runtime.InteropServices;

namespace SPConnectorLib
{
    //! Interface that represents an MS Office variant
    /*! It's necessary to use variants (instead of classical types) because they can have also NULL value. */
    [Guid("00101539-c716-46ea-9e98-e8189e007d25")]
    [ComVisible(true)]
    public interface IVariant
    {
        //! Method to get Variant Type.
        /*! \return VariantType */
        [DispId(1)]
        VariantType GetVariantType();

        //! Method to check if a variant is set (say to a value other than null).
        /*! \return bool. True if variant is assigned a value other than null. */
        [DispId(2)]
        bool IsNull();

        //! Method to reset a variant to null.
        /*! \return void */
        [DispId(3)]
        void SetNull();

        //! Method to get a string representation of a variant.
        /*! \return string */
        [DispId(4)]
        string UnicodeStr();

        //! Method to get boolean value of a variant.
        /*! \return bool */
        [DispId(10)]
        bool GetBool();

        //! Method to get integer value of a variant.
        /*! \return integer */
        [DispId(11)]
        int GetInt();

        //! Method to get long value of a variant.
        /*! \return long */
        [DispId(12)]
        long GetLong();

        //! Method to get double value of a variant.
        /*! \return double */
        [DispId(13)]
        double GetDouble();

        //! Method to get string value of a variant.
        /*! \return string */
        [DispId(14)]
        string GetString();

        //! Method to get DateTime value of a variant.
        /*! \return DateTime */
        [DispId(15)]
        System.DateTime GetDateTime();

        //! Method to set a variant bool value.
        /*!
          \param value an boolean value to assign to a variant.
          \return void
        */
        [DispId(30)]
        void SetBool(bool value);

        //! Method to set a variant int value.
        /*!
          \param value an integer value to assign to a variant.
          \return void
        */
        [DispId(31)]
        void SetInt(int value);

        //! Method to set a variant long value.
        /*!
          \param value a long value to assign to a variant.
          \return void
        */
        [DispId(32)]
        void SetLong(long value);

        //! Method to set a variant double value.
        /*!
          \param value aa double value to assign to a variant.
          \return void
        */
        [DispId(33)]
        void SetDouble(double value);

        //! Method to set a variant string value.
        /*!
          \param value a string value to assign to a variant.
          \return void
        */
        [DispId(34)]
        void SetString(string value);

        //! Method to set a variant DateTime value.
        /*!
          \param value The DateTime value to assign to a variant.
          \return void
        */
        [DispId(35)]
        void SetDateTime(System.DateTime value);
        }
}
