// Stand-in store server (see Server.cs): the API paths under /as-service/as1.0/app/, each answered from the
// request, the accounts kept in memory and the data file. JSON names equal the client's member names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace StoreServer
{
    public partial class Server
    {
        private class Account
        {
            public int userId;
            public string mobile;
            public string password;
            public string nickName;
            public string headImg;
        }

        private readonly object gate = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, (string code, DateTime until)> smsCodes = new Dictionary<string, (string, DateTime)>();
        private readonly Dictionary<int, Dictionary<string, int>> counts = new Dictionary<int, Dictionary<string, int>>();
        private readonly Random random = new Random();
        private int nextUserId = 10001;

        /// <summary>The last SMS code issued to a mobile (also printed on the console), or null.</summary>
        public string SmsCodeOf(string mobile)
        {
            lock (gate)
            {
                return smsCodes.TryGetValue(mobile, out var sms) ? sms.code : null;
            }
        }

        /// <summary>How often an app was reported for a kind ("exposure", "download", "installed").</summary>
        public int CountOf(int appId, string kind)
        {
            lock (gate)
            {
                return counts.TryGetValue(appId, out var c) && c.TryGetValue(kind, out int n) ? n : 0;
            }
        }

        private JsonObject Route(string path, JsonObject q, string host)
        {
            lock (gate)
            {
                switch (path)
                {
                    case "user/loginByPassword": return Login(q);
                    case "user/loginBySms": return LoginBySms(q);
                    case "user/register": return Register(q);
                    case "user/sendSms": return SendSms(q);
                    case "user/forgetPwd": return ForgetPwd(q);
                    case "user/logout": return Logout(q);
                    case "user/updateInfo": return UpdateInfo(q);
                    case "user/delete": return Delete(q);
                    case "config/privacy": return Reply(0, data["privacy"].DeepClone(), "");
                    // config/addPriv answers success and records nothing.
                    case "config/addPriv": return Reply(0, null, "");
                    case "config/device": return Reply(0, data["devices"].AsArray().Any(d => (string)d == (string)q["model"]) ? 1 : 0, "");
                    case "config/mumu": return Mumu(host);
                    case "page/event": return Event(q);
                    case "page/tabs": return Tabs(host);
                    case "page/hotWords": return HotWords(q);
                    case "app/checkUpgrade": return CheckUpgrade(q, host);
                    case "app/search": return Search(q, host);
                    case "app/detail": return Detail(q, host);
                    case "app/downInfo": return DownInfo(q, host);
                    case "app/exposure": return Count(q, "exposure");
                    case "sts/appDownload": return Count(q, "download");
                    case "sts/appInstalled": return Count(q, "installed");
                    case "app/startList": return StartList(q, host);
                    case "app/mine": return Mine(q, host);
                    default: return Reply(-404, null, "未知接口 " + path);
                }
            }
        }

        private Account AccountOf(string token)
        {
            lock (gate)
            {
                return token != null && sessions.TryGetValue(token, out string mobile) && accounts.TryGetValue(mobile, out Account a) ? a : null;
            }
        }

        private JsonObject UserReply(Account a, string token)
        {
            return Reply(0, new JsonObject
            {
                ["headImg"] = a.headImg, ["mobile"] = a.mobile, ["nickName"] = a.nickName, ["userId"] = a.userId,
                ["userToken"] = token
            }, "");
        }

        private string NewSession(Account a)
        {
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = a.mobile;
            return token;
        }

        private JsonObject Login(JsonObject q)
        {
            string mobile = (string)q["mobile"];
            if (mobile == null || !accounts.TryGetValue(mobile, out Account a) || a.password != (string)q["password"])
            {
                return Reply(-2, null, "账号或密码错误");
            }
            return UserReply(a, NewSession(a));
        }

        private JsonObject LoginBySms(JsonObject q)
        {
            string mobile = (string)q["mobile"];
            if (mobile == null || !accounts.TryGetValue(mobile, out Account a))
            {
                return Reply(-2, null, "该手机号未注册");
            }
            if (!UseCode(mobile, (string)q["code"]))
            {
                return Reply(-2, null, "验证码错误");
            }
            return UserReply(a, NewSession(a));
        }

        /// <summary>Takes the code issued to the mobile, once; false when none, wrong or expired.</summary>
        private bool UseCode(string mobile, string code)
        {
            if (mobile == null || !smsCodes.TryGetValue(mobile, out var sms) || sms.code != code || sms.until < DateTime.UtcNow)
            {
                return false;
            }
            smsCodes.Remove(mobile);
            return true;
        }

        private JsonObject SendSms(JsonObject q)
        {
            string mobile = (string)q["mobile"];
            if (string.IsNullOrEmpty(mobile))
            {
                return Reply(-2, null, "请输入手机号");
            }
            string code = random.Next(100000, 1000000).ToString();
            smsCodes[mobile] = (code, DateTime.UtcNow.AddMinutes(5));
            // No text message is sent. The code lives only in memory and on this console line,
            // lasts five minutes, and is replaced by the next request for the same mobile.
            Console.WriteLine("SMS to " + mobile + " (type " + (int?)q["type"] + "): " + code);
            return Reply(0, null, "");
        }

        private JsonObject Register(JsonObject q)
        {
            string mobile = (string)q["mobile"];
            string password = (string)q["password"];
            if (mobile != null && accounts.ContainsKey(mobile))
            {
                return Reply(-2, null, "该手机号已注册");
            }
            if (string.IsNullOrEmpty(password) || !UseCode(mobile, (string)q["code"]))
            {
                return Reply(-2, null, "验证码错误");
            }
            Account a = new Account
            {
                userId = nextUserId++,
                mobile = mobile,
                password = password,
                nickName = mobile.Length > 4 ? mobile.Substring(mobile.Length - 4) : mobile
            };
            accounts[mobile] = a;
            return UserReply(a, NewSession(a));
        }

        private JsonObject ForgetPwd(JsonObject q)
        {
            string mobile = (string)q["mobile"];
            string password = (string)q["password"];
            if (mobile == null || !accounts.TryGetValue(mobile, out Account a))
            {
                return Reply(-2, null, "该手机号未注册");
            }
            if (string.IsNullOrEmpty(password) || !UseCode(mobile, (string)q["code"]))
            {
                return Reply(-2, null, "验证码错误");
            }
            a.password = password;
            return Reply(0, new JsonObject { ["mobile"] = mobile }, "");
        }

        private JsonObject Logout(JsonObject q)
        {
            string token = (string)q["token"];
            Account a = AccountOf(token);
            if (a == null || a.mobile != (string)q["mobile"])
            {
                return Reply(-4, null, "请先登录");
            }
            sessions.Remove(token);
            return Reply(0, new JsonObject { ["mobile"] = a.mobile }, "");
        }

        private JsonObject UpdateInfo(JsonObject q)
        {
            string token = (string)q["token"];
            Account a = AccountOf(token);
            if (a == null)
            {
                return Reply(-4, null, "请先登录");
            }
            if (!string.IsNullOrEmpty((string)q["nickName"]))
            {
                a.nickName = (string)q["nickName"];
            }
            if (!string.IsNullOrEmpty((string)q["headImg"]))
            {
                a.headImg = (string)q["headImg"];
            }
            return UserReply(a, token);
        }

        /// <summary>Deletes the logged-in account, given the SMS code just issued to its mobile.</summary>
        private JsonObject Delete(JsonObject q)
        {
            Account a = AccountOf((string)q["token"]);
            if (a == null)
            {
                return Reply(-4, null, "请先登录");
            }
            if (!UseCode(a.mobile, (string)q["code"]))
            {
                return Reply(-2, null, "验证码错误");
            }
            accounts.Remove(a.mobile);
            foreach (string t in sessions.Where(s => s.Value == a.mobile).Select(s => s.Key).ToList())
            {
                sessions.Remove(t);
            }
            return Reply(0, new JsonObject { ["mobile"] = a.mobile }, "");
        }

        private JsonObject Mumu(string host)
        {
            JsonNode m = data["mumu"];
            return Reply(0, new JsonObject
            {
                ["versionNo"] = (string)m["versionNo"],
                ["zipUrl"] = host + "/files/" + (string)m["zip"],
                ["exeUrl"] = host + "/files/" + (string)m["exe"]
            }, "");
        }

        /// <summary>
        /// page/event is only written to the console and nothing is kept.
        /// </summary>
        private JsonObject Event(JsonObject q)
        {
            Console.WriteLine("event " + (int?)q["type"] + "/" + (int?)q["subType"] + " " + (string)q["content"]);
            return Reply(0, null, "");
        }

        /// <summary>The tabs; a logo variant not in the data gets the tab's logo.</summary>
        private JsonObject Tabs(string host)
        {
            JsonArray tabs = new JsonArray();
            foreach (JsonNode t in data["tabs"].AsArray())
            {
                string logo = host + "/files/" + (string)t["logo"];
                string unLogo = host + "/files/" + (string)t["unLogo"];
                JsonObject tab = new JsonObject
                {
                    ["name"] = (string)t["name"], ["content"] = (string)t["content"], ["appPageId"] = (int)t["appPageId"],
                    ["showTip"] = (int?)t["showTip"] ?? 0, ["logo"] = logo, ["unLogo"] = unLogo
                };
                foreach (string v in new[] { "arm", "dorsalin", "dorsalinAnna", "rog" })
                {
                    tab[v + "Logo"] = logo;
                    tab["un" + char.ToUpper(v[0]) + v.Substring(1) + "Logo"] = unLogo;
                }
                tabs.Add(tab);
            }
            return Reply(0, tabs, "");
        }

        /// <summary>Hot words containing the typed text (all of them for an empty text), at most ten.</summary>
        private JsonObject HotWords(JsonObject q)
        {
            string key = ((string)q["keyword"] ?? "").Trim();
            JsonArray words = new JsonArray();
            foreach (JsonNode w in data["hotWords"].AsArray())
            {
                if (words.Count < 10 && ((string)w).Contains(key, StringComparison.OrdinalIgnoreCase))
                {
                    words.Add((string)w);
                }
            }
            return Reply(0, words, "");
        }

        /// <summary>The client's newer version, or -2 "已是最新版本" (the client shows it on a manual check).</summary>
        private JsonObject CheckUpgrade(JsonObject q, string host)
        {
            JsonNode c = data["client"];
            if (CompareVersion((string)c["versionName"], (string)q["version"]) <= 0)
            {
                return Reply(-2, null, "已是最新版本");
            }
            return Reply(0, new JsonObject
            {
                ["versionName"] = (string)c["versionName"], ["sizeStr"] = SizeStr((string)c["file"]),
                ["changeLog"] = (string)c["changeLog"], ["downloadUrl"] = host + "/files/" + (string)c["file"],
                ["isEnforced"] = (int)c["isEnforced"]
            }, "");
        }

        internal static int CompareVersion(string a, string b)
        {
            string[] x = (a ?? "").Split('.');
            string[] y = (b ?? "").Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int.TryParse(i < x.Length ? x[i] : "0", out int m);
                int.TryParse(i < y.Length ? y[i] : "0", out int n);
                if (m != n)
                {
                    return m.CompareTo(n);
                }
            }
            return 0;
        }

        private string SizeStr(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return "";
            }
            long n = SizeOf(file);
            return n >= 1024 * 1024 ? (n / 1048576.0).ToString("0.0") + "MB" : (n / 1024.0).ToString("0.0") + "KB";
        }

        private long SizeOf(string file)
        {
            return string.IsNullOrEmpty(file) ? 0 : new System.IO.FileInfo(System.IO.Path.Combine(dataDir, "files", file)).Length;
        }

        private JsonNode FindApp(JsonObject q)
        {
            int id = (int?)q["appId"] ?? 0;
            return data["apps"].AsArray().FirstOrDefault(a => (int)a["appId"] == id);
        }

        private JsonObject AppJson(JsonNode a, string host)
        {
            string file = (string)a["file"];
            string armFile = (string)a["armFile"];
            return new JsonObject
            {
                ["appId"] = (int)a["appId"], ["appName"] = (string)a["appName"], ["appType"] = (int)a["appType"],
                ["appSubtitle"] = (string)a["appSubtitle"], ["versionNo"] = (string)a["versionNo"],
                ["iconImg"] = host + "/files/" + (string)a["icon"], ["downloadUrl"] = host + "/files/" + file,
                ["sizeStr"] = SizeStr(file), ["armVersionNo"] = (string)a["armVersionNo"],
                ["armDownloadUrl"] = armFile == null ? null : host + "/files/" + armFile, ["armSize"] = SizeOf(armFile),
                ["armSizeStr"] = SizeStr(armFile), ["updateFlg"] = 0
            };
        }

        private JsonObject Search(JsonObject q, string host)
        {
            string name = ((string)q["appName"] ?? "").Trim();
            JsonArray found = new JsonArray();
            foreach (JsonNode a in data["apps"].AsArray())
            {
                if (name.Length > 0 && ((string)a["appName"]).Contains(name, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(AppJson(a, host));
                }
            }
            return Reply(0, found, "");
        }

        private JsonObject Detail(JsonObject q, string host)
        {
            JsonNode a = FindApp(q);
            return a == null ? Reply(-2, null, "应用不存在") : Reply(0, AppJson(a, host), "");
        }

        private JsonObject DownInfo(JsonObject q, string host)
        {
            JsonNode a = FindApp(q);
            if (a == null)
            {
                return Reply(-2, null, "应用不存在");
            }
            string armFile = (string)a["armFile"];
            return Reply(0, new JsonObject
            {
                ["downloadUrl"] = host + "/files/" + (string)a["file"], ["fileName"] = (string)a["file"],
                ["armDownloadUrl"] = armFile == null ? null : host + "/files/" + armFile, ["armFileName"] = armFile
            }, "");
        }

        private JsonObject Count(JsonObject q, string kind)
        {
            JsonNode a = FindApp(q);
            if (a == null)
            {
                return Reply(-2, null, "应用不存在");
            }
            int id = (int)a["appId"];
            if (!counts.TryGetValue(id, out var c))
            {
                counts[id] = c = new Dictionary<string, int>();
            }
            c[kind] = (c.TryGetValue(kind, out int n) ? n : 0) + 1;
            return Reply(0, null, "");
        }

        /// <summary>
        /// One group per chosen kind of work, with its apps that are not installed yet (by name); allSel when
        /// none of the group's apps is installed.
        /// </summary>
        private JsonObject StartList(JsonObject q, string host)
        {
            HashSet<string> installed = new HashSet<string>((q["names"]?.AsArray() ?? new JsonArray()).Select(n => ((string)n ?? "").ToLowerInvariant()));
            JsonArray groups = new JsonArray();
            foreach (JsonNode w in q["workIds"]?.AsArray() ?? new JsonArray())
            {
                JsonNode card = data["startCards"].AsArray().FirstOrDefault(c => (int)c["workId"] == (int)w);
                if (card == null)
                {
                    continue;
                }
                JsonArray apps = new JsonArray();
                int all = 0;
                foreach (JsonNode a in data["apps"].AsArray().Where(a => a["workIds"].AsArray().Any(x => (int)x == (int)w)))
                {
                    all++;
                    if (!installed.Contains(((string)a["appName"]).ToLowerInvariant()))
                    {
                        apps.Add(AppJson(a, host));
                    }
                }
                groups.Add(new JsonObject { ["workId"] = (int)w, ["title"] = (string)card["title"], ["allSel"] = apps.Count == all, ["apps"] = apps });
            }
            return Reply(0, groups, "");
        }
    }
}
