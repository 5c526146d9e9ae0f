using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.XPath;
using System.Net;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using Ionic.Zip;

namespace Brabefen.CloudHelper
{
    /// <summary>
    /// Builds a single zip from every queued SendFile plus a Manifest.txt and posts it as one
    /// multipart request; the queue is never cleared after sending.
    /// </summary>
    public class BatchUpload
    {
        private const string WellKnownCorrelationScopeKey = "x-mcs-correlation";

        public List<SendFile> UploadBatch { get; set; }
        public string UploadURI { get; set; }
        public string OAuthtoken { get; set; }

        /// <summary>
        /// Guid.Empty until a send runs; each send then stores the id it put in the correlation
        /// header, so callers can read it afterwards.
        /// </summary>
        public Guid CorrelationID { get; set; }

        public BatchUpload()
        {
            UploadBatch = new List<SendFile>();
            CorrelationID = Guid.Empty;
        }

        /// <summary>
        /// Adds file to list for batch upload
        /// </summary>
        /// <param name="File"></param>
        public void AddFiletoBatch(SendFile File)
        {
            UploadBatch.Add(File);
        }

        /// <summary>
        /// Sends batch of files to the cloud services endpoint defined as a parameter.
        /// </summary>
        /// <param name="UploadEndpoint">Endpoint of the cloud file upload service.</param>
        /// <param name="Authtoken">OAuth token retrievable from Cloud OAuth service classes (ie CloudAuthenticate)</param>
        /// <returns>Response body from the service or error information.</returns>
        public string SendFileBatch(string UploadEndpoint, string Authtoken)
        {
            Console.WriteLine("Started - Send request to file upload service.");
            UploadURI = UploadEndpoint;
            OAuthtoken = Authtoken;

            ZipFile zipfile = new ZipFile();

            using (MemoryStream OutboundMemoryStream = new MemoryStream())
            {
                StringBuilder ManifestString = new StringBuilder();

                zipfile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;

                // Each file gets a fresh GUID as its zip entry name, and that name is also
                // recorded as its BatchFileName parameter, which links the manifest line to its
                // entry. Sending the same batch again replaces the BatchFileName of the earlier
                // send, since the SendFile parameters setter rejects a repeated name.
                foreach (var singlefile in UploadBatch)
                {
                    MemoryStream InboundMemoryStream = new MemoryStream(singlefile.UploadFile);
                    var filename = Guid.NewGuid();
                    singlefile.parameters = string.Join(",", Array.FindAll(singlefile.parameters.Split(','), p => !p.StartsWith("BatchFileName:")));
                    singlefile.AddParametertoSingleFile("BatchFileName", filename.ToString());
                    // One manifest line per file, in the same order as the zip entries; a file
                    // with no parameters still gets BatchFileName, so no line is blank.
                    ManifestString.AppendLine(singlefile.parameters);
                    zipfile.AddEntry(filename.ToString(), InboundMemoryStream);
                }

                // ASCII encoding turns any non-ASCII character in a parameter into '?', so such
                // values cannot be recovered from the manifest.
                MemoryStream manifestFile = new MemoryStream(Encoding.ASCII.GetBytes(ManifestString.ToString()));
                zipfile.AddEntry("Manifest.txt", manifestFile);
                zipfile.Save(OutboundMemoryStream);

                string result = "";
                // With redirects turned off, a 3xx reply is read as the response body rather than
                // followed.
                using (HttpClientHandler handler = new HttpClientHandler() { UseDefaultCredentials = true, AllowAutoRedirect = false })
                using (var httpClient = new HttpClient(handler))
                using (var formData = new MultipartFormDataContent())
                {
                    httpClient.BaseAddress = new Uri(UploadEndpoint);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Authtoken);

                    // A new id is made for every call, so repeated sends of the same batch can be
                    // told apart.
                    CorrelationID = Guid.NewGuid();
                    httpClient.DefaultRequestHeaders.Add(WellKnownCorrelationScopeKey, CorrelationID.ToString());

                    var fileContent = new ByteArrayContent(OutboundMemoryStream.ToArray());
                    formData.Add(fileContent);

                    try
                    {
                        // Ten minutes, set before the post starts.
                        httpClient.Timeout = new TimeSpan(0, 10, 0);

                        var task = httpClient.PostAsync("/api/v1.1/batchfileupload", formData);
                        task.Wait();

                        result = task.Result.Content.ReadAsStringAsync().Result;
                        return result;
                    }
                    catch
                    {
                        return "An error occured while uploading batch files from web api";
                    }
                    finally
                    {
                        // Prints an empty line when the post failed, because result is still "" at
                        // that point.
                        Console.WriteLine(result);
                    }
                }
            }
        }

        /// <summary>
        /// Sends batch of files to the cloud services endpoint defined as a parameter.
        /// </summary>
        /// <param name="UploadEndpoint">Endpoint of the cloud file upload service.</param>
        /// <param name="Authtoken">OAuth token retrievable from Cloud OAuth service classes (ie CloudAuthenticate)</param>
        /// <param name="endPointVersion">
        /// Not used; the v1.1 endpoint is always called.
        /// </param>
        /// <returns>HttpResponseMessage object from the service contains a response code or error information.</returns>
        public HttpResponseMessage SendFileBatch(string UploadEndpoint, string Authtoken, string endPointVersion = null)
        {
            Console.WriteLine("Started - Send request to file upload service.");
            UploadURI = UploadEndpoint;
            OAuthtoken = Authtoken;

            ZipFile zipfile = new ZipFile();

            using (MemoryStream OutboundMemoryStream = new MemoryStream())
            {
                StringBuilder ManifestString = new StringBuilder();

                zipfile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;

                foreach (var singlefile in UploadBatch)
                {
                    MemoryStream InboundMemoryStream = new MemoryStream(singlefile.UploadFile);
                    var filename = Guid.NewGuid();
                    singlefile.parameters = string.Join(",", Array.FindAll(singlefile.parameters.Split(','), p => !p.StartsWith("BatchFileName:")));
                    singlefile.AddParametertoSingleFile("BatchFileName", filename.ToString());
                    ManifestString.AppendLine(singlefile.parameters);
                    zipfile.AddEntry(filename.ToString(), InboundMemoryStream);
                }

                MemoryStream manifestFile = new MemoryStream(Encoding.ASCII.GetBytes(ManifestString.ToString()));
                zipfile.AddEntry("Manifest.txt", manifestFile);
                zipfile.Save(OutboundMemoryStream);

                using (HttpClientHandler handler = new HttpClientHandler() { UseDefaultCredentials = true, AllowAutoRedirect = false })
                using (var httpClient = new HttpClient(handler))
                using (var formData = new MultipartFormDataContent())
                {
                    httpClient.BaseAddress = new Uri(UploadEndpoint);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Authtoken);

                    CorrelationID = Guid.NewGuid();
                    httpClient.DefaultRequestHeaders.Add(WellKnownCorrelationScopeKey, CorrelationID.ToString());

                    var fileContent = new ByteArrayContent(OutboundMemoryStream.ToArray());
                    formData.Add(fileContent);

                    try
                    {
                        httpClient.Timeout = new TimeSpan(0, 10, 0);

                        var task = httpClient.PostAsync("/api/v1.1/batchfileupload", formData);
                        task.Wait();
                        return task.Result;
                    }
                    catch
                    {
                        // Any exception is reported as a synthetic 500 carrying fixed text; the
                        // real exception is not kept.
                        HttpResponseMessage errorResponse = new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
                        errorResponse.Content = new StringContent("An error occured while uploading batch files from web api");
                        return errorResponse;
                    }
                    finally
                    {
                        Console.WriteLine("Ended- Successfully uploaded the files.");
                    }
                }
            }
        }
    }
}
