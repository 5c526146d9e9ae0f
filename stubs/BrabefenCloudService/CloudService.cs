// Stand-in for the maker's cloud services that the cloud client libraries call: the OAuth token
// endpoint (password and refresh grants), service discovery, the API-key check, users, single file
// upload, zipped batch upload and the content analysis's file results. It listens on 127.0.0.1 with
// HttpListener, signs in the accounts it was given, checks the bearer tokens it issued, keeps the
// files it receives and reports the sensitive content it finds in them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace BrabefenCloudService
{
    public class CloudService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _prefix;
        private readonly List<CloudAccount> _accounts = new List<CloudAccount>();
        private readonly Dictionary<string, string[]> _applications = new Dictionary<string, string[]>();
        private readonly List<CloudSession> _sessions = new List<CloudSession>();
        private readonly object _lock = new object();

        public CloudService(string prefix)
        {
            _prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            _listener.Prefixes.Add(_prefix);
            TokenLifetime = TimeSpan.FromHours(1);
            Files = new List<StoredFile>();
        }

        public TimeSpan TokenLifetime { get; set; }

        public List<StoredFile> Files { get; private set; }

        public Guid AddUser(string userName, string password, params Guid[] roles)
        {
            var account = new CloudAccount { Id = Guid.NewGuid(), UserName = userName, Password = password, SecurityStamp = NewToken(), Roles = roles.ToList() };
            lock (_lock) _accounts.Add(account);
            return account.Id;
        }

        public void AddApplication(string apiKey, string name, string company)
        {
            lock (_lock) _applications[apiKey] = new[] { name, company };
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) { return; }
                    var ignored = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            object reply;
            try
            {
                reply = Dispatch(context.Request, ref status);
            }
            catch (Exception ex)
            {
                status = 400;
                reply = new { Message = ex.Message };
            }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(reply as string ?? JsonConvert.SerializeObject(reply));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The caller went away (e.g. it timed out); nothing to answer.
            }
        }

        private object Dispatch(HttpListenerRequest request, ref int status)
        {
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var path = request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            var segments = path.Split('/');

            if (path == "token" && request.HttpMethod == "POST")
                return IssueToken(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)), ref status);

            var session = FindSession(request.Headers["Authorization"]);
            if (session == null)
            {
                status = 401;
                return new { Message = "Authorization has been denied for this request." };
            }

            if (path == "api/service-discovery")
                return new
                {
                    serviceCatalog = new[]
                    {
                        new { Name = "Authentication", Url = _prefix, Version = "1.0" },
                        new { Name = "FileUpload", Url = _prefix, Version = "1.1" },
                        new { Name = "BatchFileUpload", Url = _prefix, Version = "1.1" },
                    }
                };
            if (path == "api/v1.0/apikeys" && request.HttpMethod == "POST")
            {
                string[] app;
                var key = HttpUtility.UrlDecode(Encoding.UTF8.GetString(body).TrimStart('='));
                lock (_lock)
                    if (!_applications.TryGetValue(key, out app))
                        return "null";
                return new { Name = app[0], Company = app[1], IsActive = true };
            }
            if (path == "api/v1.0/users/current")
                return ToUser(session.Account);
            if (path == "api/v1.0/users/current/context")
                return new { CurrentTenant = "default", SessionId = session.Id, UserId = session.Account.Id, UserName = session.Account.UserName, UserRoles = session.Account.Roles, CorrelationId = request.Headers["x-mcs-correlation"], Language = "en" };
            if (segments.Length == 5 && path.StartsWith("api/v1.0/users/verifystamp/"))
                return JsonConvert.SerializeObject(segments[4] == session.Account.SecurityStamp.ToLowerInvariant());
            if (segments.Length == 4 && path.StartsWith("api/v1.0/users/"))
            {
                var account = Accounts().FirstOrDefault(a => a.Id.ToString() == segments[3]);
                if (account != null)
                    return ToUser(account);
                status = 404;
                return new { Message = "No such user." };
            }
            if (segments.Length == 5 && path.StartsWith("api/v1.0/roles/") && segments[4] == "users")
                return Accounts().Where(a => a.Roles.Any(r => r.ToString() == segments[3])).Select(ToUser).ToList();
            if (path == "api/v1.1/fileupload" && request.HttpMethod == "POST")
                return UploadFile(request, body, session);
            if (path == "api/v1.1/batchfileupload" && request.HttpMethod == "POST")
                return UploadBatch(request, body, session);
            if (path == "api/v1.0/fileresults" && request.HttpMethod == "POST")
                return FileResults(JsonConvert.DeserializeObject<List<string>>(Encoding.UTF8.GetString(body)), session);

            status = 404;
            return new { Message = "No HTTP resource was found that matches the request URI." };
        }

        private object IssueToken(System.Collections.Specialized.NameValueCollection form, ref int status)
        {
            var clientId = form["client_id"];
            CloudAccount account = null;
            lock (_lock)
            {
                if (form["grant_type"] == "password")
                {
                    account = _accounts.FirstOrDefault(a => a.UserName == form["username"] && a.Password == form["password"]);
                }
                else if (form["grant_type"] == "refresh_token")
                {
                    // A refresh token is good once, and only for the client it was issued to.
                    var old = _sessions.FirstOrDefault(s => s.RefreshToken == form["refresh_token"] && s.ClientId == clientId);
                    if (old != null)
                    {
                        _sessions.Remove(old);
                        account = old.Account;
                    }
                }
                if (account == null || string.IsNullOrEmpty(clientId))
                {
                    status = 401;
                    return new { error = "invalid_grant", error_description = "The user name, password or refresh token is incorrect." };
                }
                var session = new CloudSession { Id = Guid.NewGuid(), Account = account, ClientId = clientId, AccessToken = NewToken(), RefreshToken = NewToken(), ExpiresUtc = DateTime.UtcNow.Add(TokenLifetime) };
                _sessions.Add(session);
                return new { access_token = session.AccessToken, token_type = "bearer", expires_in = (int)TokenLifetime.TotalSeconds, refresh_token = session.RefreshToken, userName = account.UserName };
            }
        }

        private CloudSession FindSession(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            var token = authorization.Substring(7).Trim();
            lock (_lock)
                return _sessions.FirstOrDefault(s => s.AccessToken == token && s.ExpiresUtc > DateTime.UtcNow);
        }

        private object UploadFile(HttpListenerRequest request, byte[] body, CloudSession session)
        {
            var sections = MultipartReader.Read(body, request.ContentType);
            var file = sections.FirstOrDefault(s => !s.ContentType.StartsWith("application/x-www-form-urlencoded"));
            if (file == null)
                throw new InvalidDataException("The upload holds no file.");
            var form = sections.Where(s => s.ContentType.StartsWith("application/x-www-form-urlencoded"))
                .Select(s => HttpUtility.ParseQueryString(Encoding.UTF8.GetString(s.Data))).FirstOrDefault();
            var stored = Store(ParseParameters(form == null ? null : form["parameters"]), file.Data, Guid.Empty, request, session);
            return new { FileId = stored.Id, Size = stored.Content.Length, Message = "File is submitted to Workflow Queue" };
        }

        private object UploadBatch(HttpListenerRequest request, byte[] body, CloudSession session)
        {
            var zipPart = MultipartReader.Read(body, request.ContentType).FirstOrDefault();
            if (zipPart == null)
                throw new InvalidDataException("The batch holds no zip file.");
            var batchId = Guid.NewGuid();
            var files = new List<StoredFile>();
            using (var zip = new ZipArchive(new MemoryStream(zipPart.Data), ZipArchiveMode.Read))
            {
                var manifestEntry = zip.GetEntry("Manifest.txt");
                if (manifestEntry == null)
                    throw new InvalidDataException("The batch has no Manifest.txt.");
                string[] lines;
                using (var reader = new StreamReader(manifestEntry.Open(), Encoding.ASCII))
                    lines = reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                var listed = new HashSet<string>();
                foreach (var line in lines)
                {
                    var parameters = ParseParameters(line);
                    string entryName;
                    if (!parameters.TryGetValue("BatchFileName", out entryName) || zip.GetEntry(entryName) == null)
                        throw new InvalidDataException("Manifest line names no file of the batch: " + line);
                    listed.Add(entryName);
                    using (var content = new MemoryStream())
                    {
                        zip.GetEntry(entryName).Open().CopyTo(content);
                        files.Add(new StoredFile { Parameters = parameters, Content = content.ToArray() });
                    }
                }
                var unlisted = zip.Entries.Select(e => e.FullName).Where(n => n != "Manifest.txt" && !listed.Contains(n)).ToList();
                if (unlisted.Count > 0)
                    throw new InvalidDataException("Files missing from Manifest.txt: " + string.Join(", ", unlisted));
            }
            var ids = files.Select(f => Store(f.Parameters, f.Content, batchId, request, session).Id).ToList();
            return new { BatchId = batchId, Files = ids, Message = "All files are submitted to Workflow Queue" };
        }

        private StoredFile Store(Dictionary<string, string> parameters, byte[] content, Guid batchId, HttpListenerRequest request, CloudSession session)
        {
            var stored = new StoredFile { Id = Guid.NewGuid(), BatchId = batchId, CorrelationId = request.Headers["x-mcs-correlation"], UserName = session.Account.UserName, Parameters = parameters, Content = content };
            lock (_lock) Files.Add(stored);
            return stored;
        }

        // The kinds of sensitive content the analysis looks for, with the weight a finding adds to a file's score.
        private static readonly Tuple<string, Regex, int>[] ContentTypes =
        {
            Tuple.Create("Social Security Number", new Regex(@"\b\d{3}-\d{2}-\d{4}\b"), 50),
            Tuple.Create("Credit Card Number", new Regex(@"\b\d{4}[ -]?\d{4}[ -]?\d{4}[ -]?\d{4}\b"), 50),
            Tuple.Create("Email Address", new Regex(@"\b[\w.+-]+@[\w-]+\.[\w.-]+\b"), 10),
        };

        /// <summary>The analysis of the caller's files with the given FileIDs (their upload parameter): each file's
        /// content types found, its score and severity (Severe from 50, Moderate from 20, Mild above 0, else None).</summary>
        private object FileResults(List<string> fileIds, CloudSession session)
        {
            List<StoredFile> files;
            lock (_lock)
                files = Files.Where(f => f.UserName == session.Account.UserName && f.Parameters.TryGetValue("FileID", out string fileId)
                    && fileIds.Contains(fileId, StringComparer.OrdinalIgnoreCase)).ToList();
            var results = files.Select(f =>
            {
                string text = Encoding.UTF8.GetString(f.Content);
                var found = ContentTypes.Where(t => t.Item2.IsMatch(text)).ToList();
                int score = found.Sum(t => t.Item3);
                string result = score >= 50 ? "Severe" : score >= 20 ? "Moderate" : score > 0 ? "Mild" : "None";
                return new
                {
                    FileID = f.Parameters["FileID"], FileName = f.Parameters.TryGetValue("FileName", out string fileName) ? fileName : "", Status = "Processed",
                    Results = new[] { new { Result = result, Score = score, ContentTypes = found.Select(t => new { Type = t.Item1 }).ToList() } }
                };
            }).ToList();
            return new
            {
                JobID = files.Select(f => f.Parameters.TryGetValue("JobID", out string jobId) ? jobId : "").FirstOrDefault() ?? "",
                FilesUploaded = files.Count, FilesProcessed = results.Count, FilesQueued = 0, FileResults = results
            };
        }

        private static Dictionary<string, string> ParseParameters(string text)
        {
            // "name:value,name2:value2"
            return (text ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { ':' }, 2))
                .ToDictionary(nv => nv[0], nv => nv.Length > 1 ? nv[1] : string.Empty);
        }

        private List<CloudAccount> Accounts()
        {
            lock (_lock) return _accounts.ToList();
        }

        private static object ToUser(CloudAccount account)
        {
            return new { id = account.Id, userName = account.UserName, email = account.UserName + "@example.invalid", active = true, tenant = "default", SecurityStamp = account.SecurityStamp };
        }

        private static string NewToken()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
