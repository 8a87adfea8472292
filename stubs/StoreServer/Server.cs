// Stand-in for the AppStore's store server, which cannot be had: an HttpListener on 127.0.0.1 that answers
// the client's signed POSTs to /as-service/as1.0/app/<path> with {code, data, msg}, from its own data file
// (StoreServerData/store.json) and from accounts kept in memory. It also serves the download files with
// Range requests (GET /files/<name>) and the uploaded head images (GET /uploads/<name>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StoreServer
{
    public partial class Server
    {
        public const string ApiRoot = "/as-service/as1.0/app/";

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataDir;
        private readonly string uploadDir;
        private readonly JsonObject data;

        /// <summary>Port the server listens on, on 127.0.0.1.</summary>
        public int Port { get; }

        /// <summary>http://127.0.0.1:port, the value for the AppStore's APPSTORE_BASE_URL.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>Bytes per second for download files; 0 sends them at full speed.</summary>
        public int SendRate { get; set; }

        /// <summary>
        /// Starts the server on 127.0.0.1:port. dataDir holds store.json and files/; by default the
        /// StoreServerData folder next to this assembly.
        /// </summary>
        public static Server Start(int port, string dataDir = null)
        {
            Server server = new Server(port, dataDir ?? Path.Combine(AppContext.BaseDirectory, "StoreServerData"));
            server.listener.Prefixes.Add(server.BaseUrl + "/");
            server.listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        private Server(int port, string dataDir)
        {
            Port = port;
            this.dataDir = dataDir;
            data = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "store.json"))).AsObject();
            uploadDir = Path.Combine(Path.GetTempPath(), "StoreServerUploads", port.ToString());
            Directory.CreateDirectory(uploadDir);
        }

        public void Stop()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse res = context.Response;
            try
            {
                string path = req.Url.AbsolutePath;
                if ((req.HttpMethod == "GET" || req.HttpMethod == "HEAD") && path.StartsWith("/files/"))
                {
                    await SendFile(req, res, Path.Combine(dataDir, "files"), path.Substring("/files/".Length));
                }
                else if ((req.HttpMethod == "GET" || req.HttpMethod == "HEAD") && path.StartsWith("/uploads/"))
                {
                    await SendFile(req, res, uploadDir, path.Substring("/uploads/".Length));
                }
                else if (req.HttpMethod == "POST" && path.StartsWith(ApiRoot))
                {
                    JsonObject reply = Answer(req, path.Substring(ApiRoot.Length));
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
                    res.ContentType = "application/json; charset=utf-8";
                    res.ContentLength64 = bytes.Length;
                    await res.OutputStream.WriteAsync(bytes);
                }
                else
                {
                    res.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + req.Url + " " + ex.Message);
                try
                {
                    res.StatusCode = 500;
                }
                catch
                {
                }
            }
            finally
            {
                try
                {
                    res.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>Checks time and signature, then runs the path's handler on the JSON body.</summary>
        private JsonObject Answer(HttpListenerRequest req, string path)
        {
            string info = req.Headers["h-info"];
            string id = req.Headers["h-access-id"];
            string time = req.Headers["h-time"];
            string sign = req.Headers["h-sign"];
            long skew = (long)data["clockSkewSeconds"] * 1000;
            if (!long.TryParse(time, out long ms) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - ms) > skew)
            {
                return Reply(-201, null, "时间校验失败");
            }
            string secret = (string)data["clients"][id ?? ""];
            if (secret == null || info == null || !Md5(secret + "h-access-id" + id + "h-time" + time + "h-info" + info + secret).Equals(sign))
            {
                return Reply(-3, null, "签名校验失败");
            }
            JsonObject head = JsonNode.Parse(info).AsObject();
            if (path == "upload/image")
            {
                return UploadImage(req, (string)head["tk"]);
            }
            string body;
            using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            JsonObject q = string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body).AsObject();
            if (q["token"] == null && head["tk"] != null)
            {
                q["token"] = (string)head["tk"];
            }
            q["cdd"] = (string)head["cdd"];
            string host = "http://" + req.Url.Authority;
            return Route(path, q, host);
        }

        internal static JsonObject Reply(int code, JsonNode payload, string msg)
        {
            return new JsonObject { ["code"] = code, ["data"] = payload, ["msg"] = msg };
        }

        private static string Md5(string s)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
        }

        /// <summary>Sends a file, or the part a Range header asks for, at SendRate when set.</summary>
        private async Task SendFile(HttpListenerRequest req, HttpListenerResponse res, string dir, string name)
        {
            string file = Path.Combine(dir, Uri.UnescapeDataString(name));
            if (name.Contains("..") || !File.Exists(file))
            {
                res.StatusCode = 404;
                return;
            }
            long length = new FileInfo(file).Length;
            long from = 0;
            long to = length - 1;
            string range = req.Headers["Range"];
            res.AddHeader("Accept-Ranges", "bytes");
            if (range != null && range.StartsWith("bytes="))
            {
                // Only bytes=start- and bytes=start-end are read. A suffix form such as
                // bytes=-500, which HTTP defines as the last 500 bytes, fails the parse and gets
                // 416. So does a multi-range list such as bytes=0-1,5-6, because "1,5" does not
                // parse.
                string[] parts = range.Substring(6).Split('-');
                bool ok = long.TryParse(parts[0], out from);
                if (ok && parts.Length > 1 && parts[1].Length > 0)
                {
                    ok = long.TryParse(parts[1], out to);
                    to = Math.Min(to, length - 1);
                }
                if (!ok || from >= length || from > to)
                {
                    res.StatusCode = 416;
                    res.AddHeader("Content-Range", "bytes */" + length);
                    return;
                }
                res.StatusCode = 206;
                res.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + length);
            }
            // Every file that does not end in .png goes out as application/octet-stream, including
            // uploaded .jpg images.
            res.ContentType = file.EndsWith(".png") ? "image/png" : "application/octet-stream";
            res.ContentLength64 = to - from + 1;
            if (req.HttpMethod == "HEAD")
            {
                return;
            }
            using FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            fs.Position = from;
            long left = to - from + 1;
            byte[] buffer = new byte[8192];
            while (left > 0)
            {
                int chunk = SendRate > 0 ? Math.Min(buffer.Length, Math.Max(1, SendRate / 10)) : buffer.Length;
                int n = await fs.ReadAsync(buffer, 0, (int)Math.Min(chunk, left));
                if (n <= 0)
                {
                    break;
                }
                await res.OutputStream.WriteAsync(buffer, 0, n);
                left -= n;
                if (SendRate > 0)
                {
                    await Task.Delay(n * 1000 / SendRate);
                }
            }
        }

        /// <summary>
        /// Saves the file part of a multipart/form-data upload (what WebClient.UploadFile sends) as the
        /// logged-in user's image and answers its absolute URL.
        /// </summary>
        private JsonObject UploadImage(HttpListenerRequest req, string token)
        {
            if (AccountOf(token) == null)
            {
                return Reply(-4, null, "请先登录");
            }
            string type = req.ContentType ?? "";
            int b = type.IndexOf("boundary=");
            if (b < 0)
            {
                return Reply(-2, null, "没有文件");
            }
            byte[] boundary = Encoding.ASCII.GetBytes("\r\n--" + type.Substring(b + 9).Trim('"'));
            MemoryStream ms = new MemoryStream();
            req.InputStream.CopyTo(ms);
            byte[] body = ms.ToArray();
            // Only the first part of the multipart body is read and its field name is ignored. Any
            // later parts or form fields are dropped.
            int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0);
            if (headEnd < 0)
            {
                return Reply(-2, null, "没有文件");
            }
            string head = Encoding.UTF8.GetString(body, 0, headEnd);
            int start = headEnd + 4;
            int end = IndexOf(body, boundary, start);
            if (end < 0)
            {
                return Reply(-2, null, "没有文件");
            }
            string ext = ".png";
            int fn = head.IndexOf("filename=\"");
            if (fn >= 0)
            {
                string fileName = head.Substring(fn + 10).Split('"')[0];
                if (Path.GetExtension(fileName).Length > 1)
                {
                    ext = Path.GetExtension(fileName).ToLowerInvariant();
                }
            }
            string name = Guid.NewGuid().ToString("N") + ext;
            File.WriteAllBytes(Path.Combine(uploadDir, name), body[start..end]);
            return Reply(0, "http://" + req.Url.Authority + "/uploads/" + name, "");
        }

        private static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = from; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j])
                {
                    j++;
                }
                if (j == needle.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
