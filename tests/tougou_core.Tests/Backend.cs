/*
 * Reads back, over HTTP, what the app registered with its backends during a test: the push tokens
 * on the API server, and the device's installation records on the NIFCLOUD mobile backend. Both
 * calls block on the response and share one HttpClient. The installation query is signed with the
 * app's own keys and filters by the UDID that the device process wrote into its data directory, so
 * a device must have started before Installations is called.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace tougou_core.Tests
{
    /// <summary>What the backend stand-in holds, read as the app's backends are asked.</summary>
    static class Backend
    {
        /// <summary>
        /// One shared client for every request, reused across tests.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        public static string PushTokens()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "https://service-a.example/mypage/api_server/get_push_tokens");
            request.Headers.Add("Authorization", tougou_core.Config.AppSetting.HEADER_AUTHORIZATION_VALUE);
            // Sends the app's own Authorization value and returns the raw body whatever the
            // status, so callers match on text.
            return http.Send(request).Content.ReadAsStringAsync().Result;
        }

        /// <summary>The NCMB installations of a device, as a JSON array.</summary>
        public static string Installations(DeviceProcess device)
        {
            // The UDID comes from the device's data directory, so this reads whichever device last
            // wrote DeviceInfo.json there.
            var udid = (string)JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(device.DataDir, "shared_prefs/DeviceInfo.json")))["device_id"];
            var time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz");
            // The where clause is URL-encoded once and reused, because the query in the signed
            // string and the query in the request must match character for character.
            var where = "where=" + WebUtility.UrlEncode(new JsonObject { ["UDID"] = udid }.ToJsonString());
            // The signed text is method, host and path, each on its own line, then the signature
            // parameters, key, timestamp and query; changing any part or the order breaks the
            // signature check.
            var signed = "GET\nmbaas.api.nifcloud.com\n/2013-09-01/installations\nSignatureMethod=HmacSHA256&SignatureVersion=2&X-NCMB-Application-Key="
                + tougou_core.Config.AppSetting.NCMB_APPLICATION_KEY + "&X-NCMB-Timestamp=" + time + "&" + where;
            var request = new HttpRequestMessage(HttpMethod.Get, "https://mbaas.api.nifcloud.com/2013-09-01/installations?" + where);
            request.Headers.Add("X-NCMB-Application-Key", tougou_core.Config.AppSetting.NCMB_APPLICATION_KEY);
            request.Headers.Add("X-NCMB-Timestamp", time);
            // HMAC-SHA256 over that text with the client key, base64-encoded, sent together with
            // the same key and timestamp.
            request.Headers.Add("X-NCMB-Signature", Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes(tougou_core.Config.AppSetting.NCMB_CLIENT_KEY)).ComputeHash(Encoding.UTF8.GetBytes(signed))));
            // Only the "results" array is returned, so a device with no records reads as "[]".
            return JsonNode.Parse(http.Send(request).Content.ReadAsStringAsync().Result)["results"].ToJsonString();
        }
    }
}
