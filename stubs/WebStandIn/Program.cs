// Stand-in for the web services the game talks to (JSON store, file host, sign-in, user reports, remote config): one loopback HTTP server answering only from what it stored or issued.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    /// <summary>
    /// One loopback HttpListener takes requests in a loop and hands each to its own task; routing
    /// runs under one lock and picks a service by X-Original-Host, where a missing header matches
    /// every service, and by path, and all stored data lives as files in one folder.
    /// </summary>
    public static class Program
    {
        // dotnet run --project stubs/WebStandIn -- <port> <folder>
        public static void Main(string[] args)
        {
            var server = Server.Start(args.Length > 0 ? int.Parse(args[0]) : 5071, args.Length > 1 ? args[1] : "web-standin");
            Console.WriteLine("WebStandIn on " + server.Url + ", folder " + server.Folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // Services are told apart by header X-Original-Host (when sent) and by path. Kept in the folder:
    // jsonBlob/<id>.json, gofile/<folderId>/ (.folder.json + uploaded files), reports/<project>/<id>.json,
    // remote-config[/<environmentId>].json and identity.json (the attributes of the signed-in user).
    public sealed class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();
        readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        readonly HashSet<string> _tokens = new HashSet<string>();
        readonly string _storeName = "store" + RandomNumberGenerator.GetInt32(10, 100);
        readonly string _userId = NewId();

        public int Port { get; }
        public string Folder { get; }
        public string Url => "http://127.0.0.1:" + Port;

        // port 0 picks a free port.
        public static Server Start(int port, string folder) => new Server(port, folder);

        Server(int port, string folder)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            _listener.Prefixes.Add(Url + "/");
            _listener.Prefixes.Add("http://localhost:" + port + "/");
            _listener.Start();
            _ = Loop();
        }

        public void Dispose() => _listener.Close();

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            int status;
            JToken answer;
            try
            {
                using var buffer = new MemoryStream();
                request.InputStream.CopyTo(buffer);
                var host = (request.Headers["X-Original-Host"] ?? "").Split(':')[0].ToLowerInvariant();
                lock (_lock) (status, answer) = Route(request, host, buffer.ToArray(), response);
            }
            catch (JsonReaderException e) { (status, answer) = (400, Error(e.Message)); }
            catch (Exception e) { (status, answer) = (500, Error(e.Message)); }
            Console.WriteLine($"WebStandIn {request.HttpMethod} {request.Headers["X-Original-Host"]}{request.Url.PathAndQuery} -> {status}");
            response.StatusCode = status;
            if (answer != null)
            {
                var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        (int, JToken) Route(HttpListenerRequest request, string host, byte[] body, HttpListenerResponse response)
        {
            bool At(string name) => host == "" || host == name;
            var path = request.Url.AbsolutePath;
            var query = request.QueryString;
            var call = request.HttpMethod + " " + path;
            if (path.StartsWith("/api/jsonBlob") && At("jsonblob.com")) return JsonBlob(request.HttpMethod, path, body, response);
            if (call == "POST /uploadFile" && At(_storeName + ".gofile.io")) return Upload(request.ContentType, body);
            if (At("api.gofile.io"))
                switch (call)
                {
                    case "GET /getServer": return Ok(new JObject { ["server"] = _storeName });
                    case "GET /getContent": return Content(query["contentId"], query["token"]);
                    case "PUT /createFolder": case "POST /createFolder": return CreateFolder(JObject.Parse(Text(body)));
                    case "PUT /setFolderOption": case "POST /setFolderOption": return SetFolderOption(JObject.Parse(Text(body)));
                }
            if (At("www.patreon.com"))
                switch (call)
                {
                    case "GET /oauth2/authorize": return Authorize(query, response);
                    case "POST /api/oauth2/token": return IssueToken(query, HttpUtility.ParseQueryString(Text(body)));
                    case "GET /api/oauth2/v2/identity": return Identity(request.Headers["Authorization"], query["fields[user]"]);
                }
            var report = Regex.Match(call, "^POST /api/userreporting/projects/([A-Za-z0-9_-]+)/(ping|reports)$");
            if (report.Success && At("userreporting.cloud.unity3d.com"))
                return report.Groups[2].Value == "ping" ? (200, null) : KeepReport(report.Groups[1].Value, body);
            if (call == "POST /settings" && At("config.unity3d.com")) return RemoteConfig(JObject.Parse(Text(body)));
            return (404, Error("no such route: " + call));
        }

        // JSON store: GET/PUT /api/jsonBlob/{id}, POST /api/jsonBlob creates one.
        (int, JToken) JsonBlob(string method, string path, byte[] body, HttpListenerResponse response)
        {
            var id = path.Length > 14 ? path.Substring(14) : null;
            if (method == "POST" && id == null)
            {
                id = NewId();
                response.AddHeader("Location", "/api/jsonBlob/" + id);
            }
            if (!Safe(id)) return (404, null);
            var file = Path.Combine(Folder, "jsonBlob", id + ".json");
            if (method == "GET") return File.Exists(file) ? (200, JToken.Parse(File.ReadAllText(file))) : (404, null);
            if (method != "PUT" && method != "POST") return (405, null);
            var json = JToken.Parse(Text(body));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json.ToString());
            return (method == "POST" ? 201 : 200, json);
        }

        // File host: a folder is a directory gofile/<id>/ (made by hand for a root); its record is .folder.json.
        JObject LoadFolder(string id)
        {
            var dir = Path.Combine(Folder, "gofile", id ?? "");
            if (!Safe(id) || !Directory.Exists(dir)) return null;
            var file = Path.Combine(dir, ".folder.json");
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file))
                : new JObject { ["id"] = id, ["type"] = "folder", ["name"] = id, ["childs"] = new JArray(), ["contents"] = new JObject() };
        }

        void SaveFolder(JObject folder) => File.WriteAllText(Path.Combine(Folder, "gofile", (string)folder["id"], ".folder.json"), folder.ToString());

        (int, JToken) Content(string id, string token)
        {
            // Any non-empty token passes here, unlike the real file host, which checks it against
            // an account.
            if (string.IsNullOrEmpty(token)) return (401, Status("error-auth"));
            var folder = LoadFolder(id);
            return folder == null ? (404, Status("error-notFound")) : Ok(folder);
        }

        (int, JToken) CreateFolder(JObject form)
        {
            if (string.IsNullOrEmpty((string)form["token"])) return (401, Status("error-auth"));
            var parent = LoadFolder((string)form["parentFolderId"]);
            if (parent == null) return (404, Status("error-notFound"));
            var name = (string)form["folderName"];
            if (string.IsNullOrEmpty(name)) return (400, Status("error-folderName"));
            var id = NewId();
            var folder = new JObject
            {
                ["id"] = id, ["type"] = "folder", ["name"] = name, ["parentFolder"] = parent["id"],
                ["createTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["childs"] = new JArray(), ["code"] = id.Substring(0, 6),
            };
            Directory.CreateDirectory(Path.Combine(Folder, "gofile", id));
            ((JArray)parent["childs"]).Add(id);
            parent["contents"][id] = folder.DeepClone();
            folder["contents"] = new JObject();
            SaveFolder(folder);
            SaveFolder(parent);
            return Ok(folder);
        }

        (int, JToken) SetFolderOption(JObject form)
        {
            if (string.IsNullOrEmpty((string)form["token"])) return (401, Status("error-auth"));
            var folder = LoadFolder((string)form["folderId"]);
            if (folder == null) return (404, Status("error-notFound"));
            var option = (string)form["option"];
            if (!new[] { "public", "password", "description", "expire", "tags" }.Contains(option)) return (400, Status("error-option"));
            folder[option] = form["value"];
            SaveFolder(folder);
            return Ok(new JObject());
        }

        (int, JToken) Upload(string contentType, byte[] body)
        {
            var parts = Multipart(contentType, body);
            string Field(string name) => parts.TryGetValue(name, out var p) ? Text(p.data) : null;
            if (string.IsNullOrEmpty(Field("token"))) return (401, Status("error-auth"));
            var folder = LoadFolder(Field("folderId"));
            if (folder == null) return (404, Status("error-notFound"));
            var file = parts.Values.FirstOrDefault(p => p.fileName != null);
            var fileName = Path.GetFileName(file.fileName ?? "");
            if (fileName == "" || fileName == ".folder.json") return (400, Status("error-noFile"));
            File.WriteAllBytes(Path.Combine(Folder, "gofile", (string)folder["id"], fileName), file.data);
            var id = NewId();
            var md5 = Convert.ToHexString(MD5.HashData(file.data)).ToLowerInvariant();
            ((JArray)folder["childs"]).Add(id);
            folder["contents"][id] = new JObject
            {
                ["id"] = id, ["type"] = "file", ["name"] = fileName, ["parentFolder"] = folder["id"], ["size"] = file.data.Length, ["md5"] = md5,
                ["createTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            SaveFolder(folder);
            var code = (string)folder["code"] ?? (string)folder["id"];
            return Ok(new JObject
            {
                ["downloadPage"] = "https://gofile.io/d/" + code, ["code"] = code, ["parentFolder"] = folder["id"],
                ["fileId"] = id, ["fileName"] = fileName, ["md5"] = md5,
            });
        }

        static Dictionary<string, (string fileName, byte[] data)> Multipart(string contentType, byte[] body)
        {
            var parts = new Dictionary<string, (string, byte[])>();
            var boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            if (boundary == "") return parts;
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var span = new ReadOnlySpan<byte>(body);
            int at = span.IndexOf(delimiter);
            while (at >= 0)
            {
                int start = at + delimiter.Length + 2;
                int rest = start < body.Length ? span.Slice(start).IndexOf(delimiter) : -1;
                int headerEnd = rest < 0 ? -1 : span.Slice(start, rest).IndexOf("\r\n\r\n"u8);
                if (headerEnd < 0) break;
                var headers = Encoding.UTF8.GetString(body, start, headerEnd);
                var name = Regex.Match(headers, "[; ]name=\"?([^\";\r\n]*)").Groups[1].Value;
                var file = Regex.Match(headers, "filename=\"?([^\";\r\n]*)");
                parts[name] = (file.Success ? file.Groups[1].Value : null, body[(start + headerEnd + 4)..(start + rest - 2)]);
                at = start + rest;
            }
            return parts;
        }

        // Sign-in: authorize issues a one-time code and redirects; the token endpoint trades it for a token; identity answers for issued tokens.
        (int, JToken) Authorize(NameValueCollection query, HttpListenerResponse response)
        {
            var redirect = query["redirect_uri"];
            // The code is issued at once with no sign-in or consent page, unlike a real OAuth
            // authorize endpoint.
            if (query["response_type"] != "code" || string.IsNullOrEmpty(query["client_id"]) || !Uri.TryCreate(redirect, UriKind.Absolute, out _))
                return (400, Error("invalid_request"));
            var code = NewId();
            _codes[code] = query["client_id"] + " " + redirect;
            var state = query["state"] == null ? "" : "&state=" + Uri.EscapeDataString(query["state"]);
            response.RedirectLocation = redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + code + state;
            return (302, null);
        }

        (int, JToken) IssueToken(NameValueCollection query, NameValueCollection form)
        {
            string Value(string name) => query[name] ?? form[name];
            var code = Value("code") ?? "";
            if (Value("grant_type") != "authorization_code" || !_codes.TryGetValue(code, out var grant) ||
                grant != Value("client_id") + " " + Value("redirect_uri"))
                return (400, Error("invalid_grant"));
            _codes.Remove(code);
            var token = NewId();
            _tokens.Add(token);
            // expires_in is reported, but tokens here never expire and the refresh token is not
            // kept, so it cannot be traded back.
            return (200, new JObject
            {
                ["access_token"] = token, ["refresh_token"] = NewId(), ["expires_in"] = 2678400, ["scope"] = "identity",
                ["token_type"] = "Bearer", ["version"] = "0.0.1",
            });
        }

        (int, JToken) Identity(string authorization, string fields)
        {
            var token = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";
            if (!_tokens.Contains(token)) return (401, new JObject { ["errors"] = new JArray(new JObject { ["status"] = "401", ["title"] = "Unauthorized" }) });
            var file = Path.Combine(Folder, "identity.json");
            var kept = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            var wanted = fields?.Split(',');
            var attributes = new JObject(kept.Properties().Where(p => p.Name != "id" && (wanted == null || wanted.Contains(p.Name))));
            return (200, new JObject { ["data"] = new JObject { ["id"] = kept["id"] ?? _userId, ["type"] = "user", ["attributes"] = attributes } });
        }

        // User reports are kept as files; remote config is served from the folder.
        (int, JToken) KeepReport(string project, byte[] body)
        {
            var report = JObject.Parse(Text(body));
            report["Identifier"] = NewId();
            var dir = Path.Combine(Folder, "reports", project);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, report["Identifier"] + ".json"), report.ToString());
            return (200, report);
        }

        (int, JToken) RemoteConfig(JObject request)
        {
            var environment = (string)request["environmentId"];
            var file = Path.Combine(Folder, "remote-config", environment + ".json");
            // User and app attributes are ignored and the kept JSON is returned as is, unlike
            // Unity Remote Config, which evaluates its rules against them.
            if (!Safe(environment) || !File.Exists(file)) file = Path.Combine(Folder, "remote-config.json");
            return File.Exists(file) ? (200, JToken.Parse(File.ReadAllText(file))) : (404, Error("no remote config kept"));
        }

        static (int, JToken) Ok(JToken data) => (200, new JObject { ["status"] = "ok", ["data"] = data });
        static JObject Status(string status) => new JObject { ["status"] = status, ["data"] = new JObject() };
        static JObject Error(string message) => new JObject { ["error"] = message };
        static string Text(byte[] bytes) => Encoding.UTF8.GetString(bytes);
        static string NewId() => Guid.NewGuid().ToString("N");
        static bool Safe(string id) => !string.IsNullOrEmpty(id) && id[0] != '.' && id.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.');
    }
}
