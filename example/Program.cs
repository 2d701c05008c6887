/*
 * Runs one demonstration session against the fixed Site. It signs in, prints the document
 * libraries, creates Records/Example, uploads the first argument there with a content type and two
 * fields, lists that folder, reads the upload's metadata back and downloads the file to the second
 * argument. The steps run in order on one Connector, with SetServerInfo called before the rest.
 * Any exception ends the run with its message and exit code 1.
 */
using System;
using System.IO;
using SPConnectorLib;

namespace SPConnectorExample
{
    /// <summary>
    /// Does a COM client's part with the library's classes: signs in, lists the libraries, creates a
    /// folder, uploads a file with metadata, lists the folder, reads the metadata back and downloads
    /// the file. Usage: SPConnectorExample.exe LOCAL_FILE DOWNLOAD_PATH
    /// </summary>
    static class Program
    {
        const string Site = "http://localhost/sites/demo";

        static int Main(string[] args)
        {
            // Exit code 2 marks a wrong argument count. This keeps it apart from 1 for a failure
            // during the session and 0 for success.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: SPConnectorExample.exe LOCAL_FILE DOWNLOAD_PATH");
                return 2;
            }
            IObjectFactory factory = new ObjectFactory();
            IMetadataCollection metadata = new MetadataCollection();
            IConnector connector = new Connector();
            try
            {
                connector.SetServerInfo(Site, "alice", "alice-pw", "DEMO");
                Console.WriteLine("Signed in to " + connector.GetSiteFullUrl());

                IDocumentLibraries libraries = connector.GetDocumentLibraries();
                for (int i = 0; i < libraries.Count(); i++)
                    Console.WriteLine("Library: " + libraries.Item(i).ExternalName() + " (" + libraries.Item(i).StartingUrl() + ")");

                connector.CreateFolder("Records/Example", false);
                Console.WriteLine("Folder: Records/Example");

                // remotePath is a full URL built from Site, the folder and the local file's name.
                // For example, a local C:\in\a.pdf gives Site + "/Records/Example/a.pdf". The same
                // URL is used later to read the metadata and to download.
                string remotePath = Site + "/Records/Example/" + Path.GetFileName(args[0]);
                metadata.SetContentType("Record");
                // The two Add calls show both ways of adding a field: with an item made by the
                // factory, or by name, value and type.
                metadata.Add(factory.CreateMetadataCollectionItem("Title", "Example upload", MetadataFieldType.SingleLine));
                metadata.Add("Status", "Final", MetadataFieldType.Choice);
                IUploadResultInfo result = connector.UploadFile(args[0], remotePath, "Records", UploadType.OverwriteIfExists, metadata);
                Console.WriteLine("Uploaded item " + result.ItemId() + " at " + result.ModifiedTime().ToString("s") + ", metadata errors: " + (result.MetadataError() == "" ? "none" : result.MetadataError()));

                IFSObjects objects = connector.GetFSObjects("Records/Example", FSObjectType.All, "", false);
                for (int i = 0; i < objects.Count(); i++)
                    Console.WriteLine("In folder: " + objects.Item(i).Url());

                IMetadataCollection read = connector.DownloadFileMetadata(remotePath);
                Console.WriteLine("Content type: " + read.GetContentType());
                for (int i = 0; i < read.Count(); i++)
                    Console.WriteLine("Metadata: " + read.Item(i).Name() + " = " + read.Item(i).Value());

                connector.DownloadFile(remotePath, args[1], false);
                // FileInfo reads the downloaded file's size from disk. If nothing was written at
                // args[1], Length throws here and the failure is reported like any other error.
                Console.WriteLine("Downloaded to " + args[1] + " (" + new FileInfo(args[1]).Length + " bytes)");
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception from the session, including those from the library, is reported as
                // one line on standard error.
                Console.Error.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }
    }
}
