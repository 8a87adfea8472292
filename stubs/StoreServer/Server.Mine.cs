// Stand-in store server (see Server.cs): "app/mine", the store's view of the programs a PC has installed: my apps
// (updateFlg 1 where the store has a newer version) and, for a logged-in account, the store's apps installed on the
// account's other devices (the h-info cdd) and not on this one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace StoreServer
{
    public partial class Server
    {
        /// <summary>Per account (mobile): the store apps each device (cdd) reported installed.</summary>
        private readonly Dictionary<string, Dictionary<string, HashSet<string>>> deviceApps = new Dictionary<string, Dictionary<string, HashSet<string>>>();

        private JsonObject Mine(JsonObject q, string host)
        {
            Dictionary<string, string> installed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (JsonNode a in q["apps"]?.AsArray() ?? new JsonArray())
            {
                installed[(string)a["appName"] ?? ""] = (string)a["versionNo"];
            }
            JsonArray mine = new JsonArray();
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (JsonNode a in data["apps"].AsArray())
            {
                if (installed.TryGetValue((string)a["appName"], out string version))
                {
                    JsonObject app = AppJson(a, host);
                    app["updateFlg"] = CompareVersion((string)a["versionNo"], version) > 0 ? 1 : 0;
                    mine.Add(app);
                    names.Add((string)a["appName"]);
                }
            }
            JsonArray others = new JsonArray();
            Account account = AccountOf((string)q["token"]);
            if (account != null)
            {
                string cdd = (string)q["cdd"] ?? "";
                if (!deviceApps.TryGetValue(account.mobile, out var devices))
                {
                    deviceApps[account.mobile] = devices = new Dictionary<string, HashSet<string>>();
                }
                devices[cdd] = names;
                foreach (JsonNode a in data["apps"].AsArray())
                {
                    string name = (string)a["appName"];
                    if (!names.Contains(name) && devices.Any(d => d.Key != cdd && d.Value.Contains(name)))
                    {
                        others.Add(AppJson(a, host));
                    }
                }
            }
            return Reply(0, new JsonObject { ["myApps"] = mine, ["deviceApps"] = others }, "");
        }
    }
}
