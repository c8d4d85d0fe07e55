// Stand-in for the app's web backend and its licence server (not the real servers): a loopback
// HTTP server. The web backend keeps accounts and cookie sessions in memory and stores uploads
// under the data folder; the licence server refuses every request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace Server
{
    /// <summary>What the server last received, as parsed for the handlers.</summary>
    public sealed class ReceivedRequest
    {
        public string Method;
        public string Path;
        public string RawQuery;
        public string ContentType;
        public string Cookie;
        public byte[] Body;
        /// <summary>Query fields, then form or JSON body fields (a "token" holding a JSON object is opened).</summary>
        public Dictionary<string, string> Fields;
        /// <summary>Multipart files: field name, file name, bytes.</summary>
        public List<(string Field, string FileName, byte[] Bytes)> Files;
    }

    /// <summary>
    /// Endpoints (any path not listed answers 404):
    ///   POST /register {username,password,email}   POST /login {username,password} (Set-Cookie: sid=…)
    ///   GET /logout (Cookie)   POST /upload multipart (Cookie) → DATA/uploads/USER/NAME
    ///   any /Hello   POST /upload_answer?pid&amp;tid&amp;stu_name&amp;stu_id multipart → DATA/answers/PID/TID/STU_ID_STU_NAME/NAME
    ///   GET /get_file?type&amp;id → bytes of DATA/files/TYPE/ID, 404 when absent
    ///   any /licence/state → {"ascoolascucumber":"T"}   any /licence/verify → code 1 (IncorrectLicenseKey), verification "F"
    /// Replies are {"result":"success",…} or {"result":"fail","reason":…}.
    /// </summary>
    public sealed class BackendServer : IDisposable
    {
        HttpListener listener;
        string dataDir;
        readonly Dictionary<string, (string Password, string Email)> accounts = new Dictionary<string, (string, string)>();
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();

        public string Url { get; private set; }
        public string DataDir => dataDir;
        public ReceivedRequest LastRequest { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (port 0 picks a free one).</summary>
        public void Start(int port, string dataDir)
        {
            this.dataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(this.dataDir);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public void Dispose()
        {
            listener?.Close();
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var res = ctx.Response;
            try
            {
                var req = Read(ctx.Request);
                LastRequest = req;
                int status = 200;
                byte[] bytes = null;
                string json;
                lock (accounts)
                {
                    json = Route(req, res, ref status, ref bytes);
                }
                res.StatusCode = status;
                res.ContentType = bytes != null ? "application/octet-stream" : "application/json; charset=utf-8";
                bytes ??= Encoding.UTF8.GetBytes(json);
                res.ContentLength64 = bytes.Length;
                if (req.Method != "HEAD")
                {
                    res.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception e)
            {
                res.StatusCode = 500;
                Console.Error.WriteLine(e);
            }
            finally
            {
                try { res.Close(); } catch (Exception) { }
            }
        }

        string Route(ReceivedRequest req, HttpListenerResponse res, ref int status, ref byte[] bytes)
        {
            var f = req.Fields;
            string user = null;
            string sid = SessionId(req.Cookie);
            if (sid != null)
            {
                sessions.TryGetValue(sid, out user);
            }
            switch (req.Path)
            {
                case "/register":
                    if (!Has(f, "username") || !Has(f, "password") || !Has(f, "email"))
                        return Fail("missing field");
                    if (accounts.ContainsKey(f["username"]))
                        return Fail("username taken");
                    accounts[f["username"]] = (Hash(f["username"], f["password"]), f["email"]);
                    return Reply(("result", "success"));
                case "/login":
                    if (!Has(f, "username") || !Has(f, "password") || !accounts.TryGetValue(f["username"], out var acc)
                        || acc.Password != Hash(f["username"], f["password"]))
                        return Fail("wrong username or password");
                    string newSid = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                    sessions[newSid] = f["username"];
                    res.AppendHeader("Set-Cookie", "sid=" + newSid + "; Path=/; HttpOnly");
                    // No mail is ever sent, so no address is confirmed.
                    return Reply(("result", "success"), ("email_confirmed", false));
                case "/logout":
                    if (user == null)
                        return Fail("not logged in");
                    sessions.Remove(sid);
                    return Reply(("result", "success"));
                case "/upload":
                    if (user == null)
                        return Fail("not logged in");
                    if (req.Files.Count == 0)
                        return Fail("no files");
                    return Reply(("result", "success"), ("files", Store(req.Files, "uploads", user)));
                case "/Hello":
                    return Reply(("result", "success"), ("message", "Hello, " + (user ?? "guest")));
                case "/upload_answer":
                    if (!Has(f, "pid") || !Has(f, "tid") || !Has(f, "stu_name") || !Has(f, "stu_id"))
                        return Fail("missing field");
                    if (req.Files.Count == 0)
                        return Fail("no files");
                    return Reply(("result", "success"),
                        ("files", Store(req.Files, "answers", f["pid"], f["tid"], f["stu_id"] + "_" + f["stu_name"])));
                case "/get_file":
                    if (Has(f, "type") && Has(f, "id") && long.TryParse(f["id"], out long id))
                    {
                        string file = SafePath("files", f["type"], id.ToString());
                        if (file != null && File.Exists(file))
                        {
                            bytes = File.ReadAllBytes(file);
                            return null;
                        }
                    }
                    status = 404;
                    return Fail("no such file");
                case "/licence/state":
                    return Reply(("ascoolascucumber", "T"));
                case "/licence/verify":
                    return Reply(("code", 1), ("verification", "F"), ("message", ""));
                default:
                    status = 404;
                    return Fail("no such action");
            }
        }

        static bool Has(Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) && v.Length > 0;

        static string Hash(string user, string password) =>
            Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(user + "\n" + password)));

        static string SessionId(string cookie)
        {
            if (cookie == null)
                return null;
            foreach (string part in cookie.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith("sid="))
                    return p.Substring(4);
            }
            return null;
        }

        /// <summary>DATA/parts…, or null when a part would leave its folder.</summary>
        string SafePath(params string[] parts)
        {
            foreach (string p in parts)
            {
                if (p.Length == 0 || p == "." || p == ".." || p.IndexOfAny(new[] { '/', '\\' }) >= 0)
                    return null;
            }
            return Path.Combine(new[] { dataDir }.Concat(parts).ToArray());
        }

        string[] Store(List<(string Field, string FileName, byte[] Bytes)> files, params string[] folder)
        {
            var names = new List<string>();
            foreach (var file in files)
            {
                string name = Path.GetFileName(file.FileName ?? "");
                string path = SafePath(folder.Append(name).ToArray());
                if (path == null)
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, file.Bytes);
                names.Add(name);
            }
            return names.ToArray();
        }

        static string Fail(string reason) => Reply(("result", "fail"), ("reason", reason));

        static string Reply(params (string Key, object Value)[] members) =>
            JsonSerializer.Serialize(members.ToDictionary(m => m.Key, m => m.Value));

        static ReceivedRequest Read(HttpListenerRequest r)
        {
            var body = new MemoryStream();
            r.InputStream.CopyTo(body);
            string raw = r.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            var req = new ReceivedRequest
            {
                Method = r.HttpMethod,
                Path = q < 0 ? raw : raw.Substring(0, q),
                RawQuery = q < 0 ? "" : raw.Substring(q + 1),
                ContentType = r.ContentType,
                Cookie = r.Headers["Cookie"],
                Body = body.ToArray(),
                Fields = new Dictionary<string, string>(),
                Files = new List<(string, string, byte[])>(),
            };
            AddFields(req.Fields, HttpUtility.ParseQueryString(req.RawQuery, Encoding.UTF8));
            string type = (req.ContentType ?? "").ToLowerInvariant();
            if (type.StartsWith("multipart/form-data"))
            {
                ReadMultipart(req);
            }
            else if (type.StartsWith("application/x-www-form-urlencoded"))
            {
                AddFields(req.Fields, HttpUtility.ParseQueryString(Encoding.UTF8.GetString(req.Body), Encoding.UTF8));
            }
            else
            {
                AddJson(req.Fields, Encoding.UTF8.GetString(req.Body));
            }
            return req;
        }

        static void AddFields(Dictionary<string, string> fields, NameValueCollection values)
        {
            foreach (string key in values.AllKeys)
            {
                if (key == null)
                    continue;
                if (key == "token" && AddJson(fields, values[key]))
                    continue;
                fields[key] = values[key];
            }
        }

        /// <summary>Adds the members of a JSON object (strings as text, others as JSON); false when text is no object.</summary>
        static bool AddJson(Dictionary<string, string> fields, string text)
        {
            try
            {
                using var doc = JsonDocument.Parse(text);
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    return false;
                foreach (var p in doc.RootElement.EnumerateObject())
                    fields[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        static void ReadMultipart(ReceivedRequest req)
        {
            string boundary = null;
            foreach (string part in req.ContentType.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                    boundary = p.Substring(9).Trim('"');
            }
            if (string.IsNullOrEmpty(boundary))
                return;
            byte[] body = req.Body;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                if (start + 2 > body.Length || (body[start] == '-' && body[start + 1] == '-'))
                    break;
                start += 2; // CRLF after the delimiter
                int next = IndexOf(body, delimiter, start);
                if (next < 0)
                    break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headerEnd < 0 || headerEnd > next)
                    break;
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = headerEnd + 4;
                byte[] data = body.AsSpan(dataStart, Math.Max(0, next - 2 - dataStart)).ToArray();
                string name = HeaderParam(headers, "name");
                string fileName = HeaderParam(headers, "filename");
                if (fileName != null)
                    req.Files.Add((name, fileName, data));
                else if (name != null)
                    AddFields(req.Fields, new NameValueCollection { { name, Encoding.UTF8.GetString(data) } });
                pos = next;
            }
        }

        static string HeaderParam(string headers, string key)
        {
            foreach (string line in headers.Split("\r\n"))
            {
                if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                    continue;
                foreach (string part in line.Split(';'))
                {
                    string p = part.Trim();
                    if (p.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                        return p.Substring(key.Length + 1).Trim('"');
                }
            }
            return null;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            int i = data.AsSpan(from).IndexOf(pattern);
            return i < 0 ? -1 : i + from;
        }
    }
}
