// Stand-in for the app's backend servers (see README): the routes and the work they do.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

class Backend
{
    readonly JsonObject data;
    readonly byte[] logo;
    /// <summary>Issued tokens: token to user id, and the deal chosen with it (ForU).</summary>
    readonly ConcurrentDictionary<string, (string user, long deal)> tokens = new ConcurrentDictionary<string, (string, long)>();
    /// <summary>Push tokens registered per device id.</summary>
    readonly ConcurrentDictionary<string, string> pushTokens = new ConcurrentDictionary<string, string>();
    readonly ConcurrentDictionary<string, JsonObject> installations = new ConcurrentDictionary<string, JsonObject>();

    public Backend(string dataFile)
    {
        data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        logo = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "logo.png"));
    }

    public async Task Handle(HttpContext c)
    {
        var host = c.Request.Host.Host;
        var path = c.Request.Path.Value;
        var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
        string F(string name) => form?[name].ToString() ?? "";

        if (host == "mbaas.api.nifcloud.com" && path.StartsWith("/2013-09-01/installations"))
        {
            await Installations(c, path);
        }
        else if (path == "/public/api_lang/jp/resource_language.xml")
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<resources>\n");
            foreach (var text in data["languageTexts"].AsObject())
            {
                xml.Append("  <string name=\"").Append(System.Security.SecurityElement.Escape(text.Key)).Append("\">")
                   .Append(System.Security.SecurityElement.Escape((string)text.Value)).Append("</string>\n");
            }
            await Send(c, 200, xml.Append("</resources>\n").ToString(), "application/xml");
        }
        else if (path == "/mypage/api_server/get_image_version")
        {
            int.TryParse(F("version"), out var version);
            var names = data["logos"].AsObject().Where(l => (int)l.Value > version).Select(l => l.Key);
            await Json(c, Ok(new JsonObject { ["list_resource"] = string.Join(",", names) }));
        }
        else if (path.StartsWith("/public/mypage/img/header/"))
        {
            var parts = path.Split('/');
            var name = parts[^1].StartsWith("header_logo_") ? parts[^1].Substring("header_logo_".Length) : "";
            var logos = data["logos"].AsObject();
            if (int.TryParse(parts[^2], out var version) && logos.ContainsKey(name) && (int)logos[name] <= version)
            {
                c.Response.ContentType = "image/png";
                await c.Response.Body.WriteAsync(logo);
            }
            else
            {
                await Send(c, 404, "not found", "text/plain");
            }
        }
        else if (path == "/mypage/api_server/get_page_config")
        {
            await Json(c, Ok(new JsonObject { ["message"] = "", ["config_value"] = data["pageConfig"].ToJsonString() }));
        }
        else if (path == "/mypage/api_server/check_version")
        {
            var app = data["app"];
            var code = (bool)app["maintenance"] ? "2" : Version.TryParse(F("version"), out var v) && v >= Version.Parse((string)app["minimumVersion"]) ? "0" : "1";
            var kind = code == "2" ? "maintenance" : "update";
            await Json(c, Result(code, new JsonObject { ["title"] = code == "0" ? "" : (string)app[kind + "Title"], ["detail"] = code == "0" ? "" : (string)app[kind + "Detail"] }));
        }
        else if (!BasicAuthorized(c) && path.StartsWith("/mypage/api_server/"))
        {
            await Send(c, 401, "{\"error\":\"unauthorized\"}", "application/json");
        }
        else if (path == "/mypage/api_server/login")
        {
            await Login(c, F("username"), F("password"));
        }
        else if (path == "/mypage/api_server/get_user_info")
        {
            var user = UserOf(c);
            await Json(c, user == null ? Result("01", new JsonObject { ["message"] = Message("badToken") }) : Result("0", new JsonObject
            {
                ["external_unique_id"] = (string)user["externalUniqueId"],
                ["name"] = (string)user["name"],
                ["brand_type"] = (string)user["brandType"],
                ["message"] = "",
                ["number_date_relogin"] = (int)user["numberDateRelogin"],
            }));
        }
        else if (path == "/mypage/api_server/insert_token" || path == "/mypage/api_server/delete_token")
        {
            if (UserOf(c) == null || F("device_id") == "")
            {
                await Json(c, Result("01", new JsonObject { ["message"] = Message("badToken") }));
                return;
            }
            if (path.EndsWith("insert_token")) pushTokens[F("device_id")] = F("firebase_token");
            else pushTokens.TryRemove(new KeyValuePair<string, string>(F("device_id"), F("firebase_token")));
            await Json(c, Result("0", new JsonObject { ["message"] = "" }));
        }
        else if (path == "/mypage/api_server/get_push_tokens")
        {
            await Json(c, Result("0", new JsonObject(pushTokens.Select(p => KeyValuePair.Create(p.Key, (JsonNode)p.Value)))));
        }
        else if (path == "/mypage/api_server/otp_login")
        {
            var user = Users().FirstOrDefault(u => (string)u["id"] == Decrypt(F("username")) && (string)u["password"] == Decrypt(F("password")));
            await Json(c, user == null
                ? Result("01", new JsonObject { ["token"] = "", ["message"] = Message("wrongLogin") })
                : Ok(new JsonObject { ["token"] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(), ["message"] = "" }));
        }
        else if (path == "/mypage/api_server/get_app_menu")
        {
            await Json(c, UserOf(c) == null ? Result("2", data["menuError"].DeepClone()) : Result("1", data["menus"]["mypage"].DeepClone()));
        }
        else if (path.StartsWith("/foruAuthApi/api/"))
        {
            await ForU(c, path.Substring("/foruAuthApi/api/".Length), F);
        }
        else if (path.StartsWith("/mypage"))
        {
            await Page(c, host, path);
        }
        else
        {
            await Send(c, 404, "not found", "text/plain");
        }
    }

    IEnumerable<JsonNode> Users() => data["users"].AsArray();

    string Message(string name) => (string)data["messages"][name];

    static JsonObject Result(string result, JsonNode value) => new JsonObject { ["result"] = result, ["returnValue"] = value };

    static JsonObject Ok(JsonNode value) => Result("OK", value);

    static async Task Send(HttpContext c, int status, string body, string type)
    {
        c.Response.StatusCode = status;
        c.Response.ContentType = type + "; charset=utf-8";
        await c.Response.WriteAsync(body);
    }

    static Task Json(HttpContext c, JsonNode body, int status = 200) => Send(c, status, body.ToJsonString(), "application/json");

    bool BasicAuthorized(HttpContext c)
    {
        return c.Request.Headers.Authorization.Any(a => a == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((string)data["basicAuth"])))
            || c.Request.Headers.Authorization.Any(a => a.StartsWith("Bearer "));
    }

    /// <summary>The token of a request: the jwtoken header, a Bearer authorization or the page cookie.</summary>
    static string TokenOf(HttpContext c)
    {
        string bearer = c.Request.Headers.Authorization.FirstOrDefault(a => a.StartsWith("Bearer "));
        return c.Request.Headers["jwtoken"].FirstOrDefault() ?? bearer?.Substring(7) ?? c.Request.Cookies["jwtoken"];
    }

    JsonNode UserOf(HttpContext c)
    {
        var token = TokenOf(c);
        return token != null && tokens.TryGetValue(token, out var owner) ? Users().First(u => (string)u["id"] == owner.user) : null;
    }

    string Issue(string user, long deal = 0)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        tokens[token] = (user, deal);
        return token;
    }

    async Task Login(HttpContext c, string id, string password)
    {
        JsonObject Refused(string code, string message) => Result(code, new JsonObject { ["message"] = message, ["detail"] = message });
        var user = Users().FirstOrDefault(u => (string)u["id"] == id);
        if (id == "" || password == "")
        {
            await Json(c, Refused("01", Message("emptyLogin")));
        }
        else if (user != null && user["locked"] != null && (bool)user["locked"])
        {
            await Json(c, Refused("02", Message("locked")));
        }
        else if (user == null || (string)user["password"] != password)
        {
            await Json(c, Refused("01", Message("wrongLogin")));
        }
        else
        {
            var token = Issue(id);
            var brand = (string)user["brand"];
            var deals = user["deals"]?.AsArray();
            await Json(c, Result("0", new JsonObject
            {
                ["certificate"] = brand == "ForU" ? null : token,
                ["token"] = brand == "ForU" ? token : null,
                ["brand_code"] = brand,
                ["deal_count"] = deals?.Count ?? 0,
                ["push_unique_id"] = (string)user["externalUniqueId"],
                ["title"] = "",
                ["message"] = "",
                ["detail"] = "",
            }));
        }
    }

    async Task ForU(HttpContext c, string api, Func<string, string> form)
    {
        var user = UserOf(c);
        JsonObject Refused(string message) => Result("NG", new JsonObject { ["title"] = "", ["detail"] = message });
        var deals = user?["deals"]?.AsArray();
        if (deals == null)
        {
            await Json(c, Refused(Message("badToken")));
        }
        else if (api == "AllowedMenu")
        {
            await Json(c, Ok(data["menus"]["ForU"].DeepClone()));
        }
        else if (api == "Deals")
        {
            int.TryParse(form("page"), out var page);
            await Json(c, page < 1 || (page - 1) * 30 >= deals.Count
                ? Refused(Message("noDeal"))
                : Ok(new JsonArray(deals.Skip((page - 1) * 30).Take(30).Select(d => d.DeepClone()).ToArray())));
        }
        else if (api == "SetDeal")
        {
            long.TryParse(form("deal_no"), out var dealNo);
            await Json(c, !deals.Any(d => (long)d["deal_no"] == dealNo)
                ? Refused(Message("noDeal"))
                : Ok(new JsonObject { ["token"] = Issue((string)user["id"], dealNo), ["top_url"] = "/mypage/home/index", ["title"] = "", ["detail"] = "" }));
        }
        else
        {
            await Send(c, 404, "not found", "text/plain");
        }
    }

    async Task Page(HttpContext c, string host, string path)
    {
        var user = UserOf(c);
        if (user == null)
        {
            await Send(c, 401, "<html><head><title>401</title></head><body>ログインしてください。</body></html>", "text/html");
            return;
        }
        c.Response.Cookies.Append("jwtoken", TokenOf(c), new CookieOptions { Path = "/", Secure = true });
        await Send(c, 200, "<html><head><title>" + host + path + "</title></head><body>" + (string)user["name"] + " 様</body></html>", "text/html");
    }

    string Decrypt(string encrypted)
    {
        try
        {
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes((string)data["aesKey"]);
            return Encoding.UTF8.GetString(aes.DecryptEcb(Convert.FromBase64String(encrypted), PaddingMode.PKCS7));
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>NCMB installations: every request signed with the client key.</summary>
    async Task Installations(HttpContext c, string path)
    {
        var ncmb = data["ncmb"];
        var query = c.Request.QueryString.HasValue ? c.Request.QueryString.Value.Substring(1) : "";
        var fields = new List<string>
        {
            "SignatureMethod=HmacSHA256", "SignatureVersion=2",
            "X-NCMB-Application-Key=" + c.Request.Headers["X-NCMB-Application-Key"],
            "X-NCMB-Timestamp=" + c.Request.Headers["X-NCMB-Timestamp"],
        };
        fields.AddRange(query.Split('&', StringSplitOptions.RemoveEmptyEntries));
        fields.Sort(StringComparer.Ordinal);
        var signed = c.Request.Method + "\n" + c.Request.Host.Host + "\n" + path + "\n" + string.Join("&", fields);
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes((string)ncmb["clientKey"]));
        if (c.Request.Headers["X-NCMB-Application-Key"] != (string)ncmb["applicationKey"]
            || c.Request.Headers["X-NCMB-Signature"] != Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signed))))
        {
            await Json(c, new JsonObject { ["code"] = "E401", ["error"] = "Authentication error: wrong key or signature." }, 401);
            return;
        }
        var id = path.Length > "/2013-09-01/installations/".Length ? path.Substring("/2013-09-01/installations/".Length) : null;
        var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        if (id == null && c.Request.Method == "POST")
        {
            var record = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()).AsObject();
            id = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            record["objectId"] = id;
            record["createDate"] = now;
            installations[id] = record;
            await Json(c, new JsonObject { ["objectId"] = id, ["createDate"] = now }, 201);
        }
        else if (id == null && c.Request.Method == "GET")
        {
            var where = JsonNode.Parse(c.Request.Query["where"].FirstOrDefault() ?? "{}").AsObject();
            // Each where key must equal the stored value exactly. NCMB's query operators, such as
            // $in or $ne, are not applied here, so such a condition only matches a field holding
            // that very object.
            var found = installations.Values.Where(r => where.All(w => JsonNode.DeepEquals(r[w.Key], w.Value)));
            await Json(c, new JsonObject { ["results"] = new JsonArray(found.Select(r => r.DeepClone()).ToArray()) });
        }
        else if (id == null || !installations.TryGetValue(id, out var record))
        {
            await Json(c, new JsonObject { ["code"] = "E404", ["error"] = "No such installation." }, 404);
        }
        else if (c.Request.Method == "GET")
        {
            await Json(c, record);
        }
        else if (c.Request.Method == "PUT")
        {
            var update = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()).AsObject();
            foreach (var field in update.ToList())
            {
                record[field.Key] = field.Value?.DeepClone();
            }
            record["objectId"] = id;
            record["updateDate"] = now;
            await Json(c, new JsonObject { ["updateDate"] = now });
        }
        else if (c.Request.Method == "DELETE")
        {
            installations.TryRemove(id, out _);
            await Send(c, 200, "", "application/json");
        }
        else
        {
            await Send(c, 405, "", "text/plain");
        }
    }
}
