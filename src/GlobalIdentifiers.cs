/*
 * Collects the COM identity strings for the library: the type-library ID, class IDs, interface IDs
 * and an assembly description. The interface IDs repeat, as literals, the values in the Guid
 * attributes on the interface declarations, for example IAdditionalMetadata and IConnector. A
 * value changed here must therefore be changed in the matching attribute too. Registered COM
 * clients find types by these identifiers, so changing any value breaks clients built against the
 * old one.
 */
namespace SPConnectorLib
{
  static class GlobalIdentifiers
  {
    /// <summary>
    /// Text used as the assembly's description.
    /// </summary>
    internal const string AssemblyDescription = "TORLATIX FineReader 16 SharePoint Integration Component";

    //
    // Hand-made GUIDs
    //
    internal const string LIBID_SPConnectorLib = "381aec03-7984-42ba-af52-db07f7967860";

    //
    // ClassID source files order is as ICS order
    //
    internal const string CLSID_Connector = "21a13eeb-4349-493c-ba58-f109a9740334";
    /// <summary>
    /// Class IDs name the concrete COM classes, as distinct from the interface IDs below, and each
    /// must differ from every other identifier in this class.
    /// </summary>
    internal const string CLSID_ConnectorInfo = "80660dc3-bf88-4915-95fa-a332db92a453";
    internal const string CLSID_MetadataCollection = "1b683729-78ee-444b-b869-7f88e55fca03";
    internal const string CLSID_ObjectFactory = "db1d794b-f2ee-4b41-985a-a1a3f2a8009f";

    //
    // Interface IDs source files order is as ICS order
    //
    internal const string IID_IConnector = "b195503e-3b9b-4dfd-a181-f33710aa0190";
    internal const string IID_IConnectorInfo = "c7a8804d-bb30-4725-9e39-1e71368c987b";
    /// <summary>
    /// Identifies IVariant, the interface Variant implements to carry typed metadata values across
    /// COM.
    /// </summary>
    internal const string IID_IVariant = "00101539-c716-46ea-9e98-e8189e007d25";
    internal const string IID_IContentType = "d4de5248-3eec-4173-8b65-e7d73324243f";
    internal const string IID_IContentTypes = "c08edfd8-3694-4d44-b569-062222131167";
    internal const string IID_IDocumentLibrary = "b6848a99-a851-4d21-b0b6-b98b368965ce";
    internal const string IID_IDocumentLibraries = "c37ac9ff-0520-4b08-a923-c7000809643f";
    internal const string IID_IFSObjectStatus = "8aee422e-591d-475e-a4d7-48603308b56b";
    internal const string IID_IFileStatus = "7851aef4-4408-456f-8a5b-ceca3f1ea559";
    internal const string IID_IFolderStatus = "1169db3e-081b-479b-8340-70610e46c8e6";
    internal const string IID_IFSObject = "a02a162a-cdee-442c-bc0c-a9798055cac1";
    internal const string IID_IFSObjects = "b2c9417b-b276-495c-8ba2-d37d10af4dad";
    internal const string IID_IMetadataCollectionItem = "86299283-d911-4866-91dd-0d5600c86f9c";
    internal const string IID_IMetadataCollection = "b0f3092f-6f92-497b-bd2f-6d00d316ebf4";
    internal const string IID_IAdditionalMetadata = "db0a0174-ec5c-4cf9-b7d4-3c92860137cd";
    /// <summary>
    /// Base field interface; the typed field IDs that follow belong to interfaces derived from
    /// IField, such as IChoiceField and INumberField.
    /// </summary>
    internal const string IID_IField = "fe3872e2-25dd-4291-b1ae-b36aa571eace";
    internal const string IID_IBooleanField = "56d770da-e9c0-4c3f-8706-6aa82bf1d310";
    internal const string IID_IUrlField = "68754701-f6e7-4d98-a7c0-d89b1f7e7a2b";
    internal const string IID_ISingleLineField = "3697f3e8-99fa-41c5-bcbd-804d4be293d5";
    internal const string IID_ICurrencyField = "7b1de609-db17-462c-92f4-1aa39c8c4dc3";
    internal const string IID_IDateTimeField = "5f6d3a2b-10e2-4096-92a5-b7c802dbd394";
    internal const string IID_INumberField = "12b95549-e1ea-4bb8-891b-cfe8752d86e5";
    internal const string IID_IMultiLineField = "82c5ffaa-bb3c-4874-8eda-76af3cc87a60";
    internal const string IID_IMultiChoiceField = "f24682fc-9098-4807-9fd1-a1537ba33689";
    internal const string IID_IChoiceField = "ff67747e-640c-4552-ad6a-9d0ba6183c37";
    internal const string IID_ILookupField = "3806317f-5f46-40f7-b267-7bee74554873";
    /// <summary>
    /// Identifies the field collection that IContentType.Fields returns.
    /// </summary>
    internal const string IID_IMetadataFields = "b0fcacf0-127f-4ee8-bb6b-00caa5ff94c2";
    internal const string IID_IObjectFactory = "3f8c2ee5-2089-466e-abc9-3563df80a44b";
    internal const string IID_ISubsite = "581f0637-ef98-428c-9042-7422205d078f";
    internal const string IID_ISubsites = "43dda87f-e927-4ab8-93db-abe2635d7367";
    /// <summary>
    /// Identifies the interface UploadResultInfo implements, returned by IConnector.UploadFile and
    /// UploadSourceFile.
    /// </summary>
    internal const string IID_IUploadResultInfo = "f7c138a6-b70d-4c19-a53d-a6acbf7e289a";
    internal const string IID_ILookupValue = "3ac5ee68-f84d-4f32-bbcb-b8fae7e3c2e0";
    internal const string IID_ILookupValueCollection = "148b7323-5c68-4217-9bc6-286130d48a3d";
    internal const string IID_ILookupMetadataCollectionItem = "0a9f0dc6-ab0e-4977-bdf2-76c34cfc05fa";

    /// <summary>
    /// Identifiers for the taxonomy value, field and term interfaces; the term-set one is the
    /// result type of IConnector.GetTaxonomyTermSet.
    /// </summary>
    internal const string IID_ITaxonomyValue  = "8c586726-144d-4fd0-a67b-fac7ba069edb";
    internal const string IID_ITaxonomyValueCollection = "b7fb3943-15db-4cde-b29a-330d119ea609";
    internal const string IID_ITaxonomyMetadataCollectionItem = "06e3597d-a906-4d2f-a761-834388d2a242";
    internal const string IID_ITaxonomyField = "9b86ac31-8720-4f53-93e6-42dcb5b996f7";
    internal const string IID_ITaxonomyTerm = "42605577-67f9-4bba-ac52-51c8e7e7daf3";
    internal const string IID_ITaxonomyTermSet = "7c9f3333-dee0-4981-a123-2f580a48d290";
    internal const string IID_ITaxonomyTermCollection = "8215e0dd-cceb-4d06-9d64-4902ae57ea5f";
  }
}
