/*
 * Carries one file's bytes plus a comma-separated name:value parameter string, and posts both as a
 * multipart form to the file upload API. The parameters property is the only way into the private
 * dictionary. Every Add method rebuilds the whole string and assigns it back, so each addition
 * re-parses all existing pairs. Each SendSingleFile overload records UploadURI and OAuthtoken and
 * sets a fresh CorrelationID, which is sent as a header.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Xml.XPath;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
namespace Brabefen.CloudHelper
{
    public class SendFile
    {
        private const string WellKnownCorrelationScopeKey = "x-mcs-correlation";
        private Dictionary<string, string> _parameters = new Dictionary<string, string>();
        public byte[] UploadFile { get; set; }
        public string UploadURI { get; set; }
        /// <summary>
        /// The getter joins pairs as name:value with commas in dictionary enumeration order. For
        /// example, Workflow→Import and Id→7 give "Workflow:Import,Id:7". An empty dictionary gives
        /// an empty string.
        /// </summary>
        public string parameters
        {
            get
            {
                if (_parameters.Count == 0)
                {
                    return string.Empty;
                }

                var joined = new StringBuilder();
                foreach (var parameter in _parameters)
                {
                    joined.AppendFormat(",{0}:{1}", parameter.Key, parameter.Value);
                }
                return joined.ToString().TrimStart(new char[] { ',' });
            }

            set
            {
                // Clearing first makes an assignment replace the pairs rather than merge them. If
                // parsing fails, the pairs parsed before the bad one stay in the dictionary.
                _parameters.Clear();

                if (string.IsNullOrWhiteSpace(value))
                    return;

                try
                {
                    // Trimming the outer commas lets the Add methods prepend "," to an empty
                    // string, so ",Id:7" parses as the single pair Id:7.
                    value = value.TrimStart(new char[] { ',' });
                    value = value.TrimEnd(new char[] { ',' });
                    foreach (var pair in value.Split(new char[] { ',' }))
                    {
                        // The split is limited to two parts, so only the first colon separates
                        // name from value: "Note:a:b" gives name Note and value "a:b".
                        var nameAndValue = pair.Split(new char[] { ':' }, 2);
                        _parameters.Add(nameAndValue[0], nameAndValue[1]);
                    }
                }
                catch (ArgumentException)
                {
                    // Dictionary.Add throws ArgumentException for a repeated name; it is rethrown
                    // here with a duplicate-name message.
                    throw new ArgumentException("Parsing of the provided parameters value failed. Provided value was: {0}.  Duplicate parameter name found.", value);
                }
                catch (Exception)
                {
                    // This case is reached for a pair with no colon, where nameAndValue[1] is out
                    // of range.
                    throw new ArgumentException("Parsing of the provided parameters value failed. Provided value was: {0}.  Not in the expected format 'name:value,name2:value2,...'?", value);
                }
            }
        }
        public string OAuthtoken { get; set; }

        public Guid CorrelationID { get; set; }

        public SendFile()
        {
            CorrelationID = Guid.Empty;
        }

        public void PrepareSingleFileTransfer(byte[] file)
        {
            UploadFile = file;
        }

        public void AddParametertoSingleFile(string parameterName, string parameterValue)
        {
            // A repeated parameterName throws ArgumentException through the setter.
            parameters = parameters + "," + parameterName + ":" + parameterValue;
        }

        public void AddEventtoSingleFile(string eventName)
        {
            // Events are stored under the name Workflow, so a second call on the same instance
            // throws for a duplicate name.
            parameters = parameters + ",Workflow:" + eventName;
        }

        public void AddParametertoSingleFileEvent(string eventParameterName, string eventParameterValue)
        {
            parameters = parameters + "," + eventParameterName + ":" + eventParameterValue;
        }

        /// <summary>
        /// A call to SendSingleFile with two arguments binds to this overload, because C# prefers
        /// the candidate that needs no default-filled parameter. The HttpResponseMessage overload
        /// is reached only when a third argument is passed.
        /// </summary>
        public string SendSingleFile(string uploadEndpoint, string authToken)
        {
            UploadURI = uploadEndpoint;
            OAuthtoken = authToken;
            using (HttpClientHandler handler = new HttpClientHandler() { UseDefaultCredentials = true })
            using (var httpClient = new HttpClient(handler))
            using (var formData = new MultipartFormDataContent())
            {
                // The request path begins with '/', so it resolves against the host root and any
                // path in uploadEndpoint is ignored.
                httpClient.BaseAddress = new Uri(uploadEndpoint);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

                CorrelationID = Guid.NewGuid();
                httpClient.DefaultRequestHeaders.Add(WellKnownCorrelationScopeKey, CorrelationID.ToString());

                var fileContent = new ByteArrayContent(UploadFile);
                formData.Add(fileContent);

                List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
                parameters = parameters.Trim(new char[] { ',' });
                keyValues.Add((new KeyValuePair<string, string>("parameters", parameters)));

                HttpContent content = new FormUrlEncodedContent(keyValues);
                formData.Add(content);

                try
                {
                    httpClient.Timeout = new TimeSpan(0, 10, 0);

                    var task = httpClient.PostAsync("/api/v1.1/fileupload", formData);
                    // A non-success status does not throw, so its body is returned just as for
                    // success. Exceptions, including the ten-minute timeout, become the fixed
                    // message.
                    task.Wait();

                    return task.Result.Content.ReadAsStringAsync().Result;
                }
                catch
                {
                    return "An error occured while uploading batch files from web api";
                }
            }
        }

        public HttpResponseMessage SendSingleFile(string uploadEndpoint, string authToken, string endPointVersion = null)
        {
            UploadURI = uploadEndpoint;
            OAuthtoken = authToken;

            using (HttpClientHandler handler = new HttpClientHandler() { UseDefaultCredentials = true, AllowAutoRedirect = false })
            using (var httpClient = new HttpClient(handler))
            using (var formData = new MultipartFormDataContent())
            {
                httpClient.BaseAddress = new Uri(uploadEndpoint);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

                CorrelationID = Guid.NewGuid();
                httpClient.DefaultRequestHeaders.Add(WellKnownCorrelationScopeKey, CorrelationID.ToString());

                var fileContent = new ByteArrayContent(UploadFile);
                formData.Add(fileContent);

                List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>();
                parameters = parameters.Trim(new char[] { ',' });
                keyValues.Add((new KeyValuePair<string, string>("parameters", parameters)));

                HttpContent content = new FormUrlEncodedContent(keyValues);
                formData.Add(content);

                try
                {
                    // The timeout here is 100 minutes, against ten in the string overload, and
                    // redirects are not followed.
                    httpClient.Timeout = new TimeSpan(0, 100, 0);

                    var task = httpClient.PostAsync("/api/v1.1/FileUpload", formData);
                    task.Wait();

                    // A non-success status comes back as the server's own response; only an
                    // exception yields the 500 built below. endPointVersion is not used.
                    return task.Result;
                }
                catch
                {
                    HttpResponseMessage errorResponse = new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
                    errorResponse.Content = new StringContent("An error occured while uploading file from web api");
                    return errorResponse;
                }
            }
        }
    }
}
