/*
 * Keeps one device installation record in sync between LocalStorage and the mobile backend's REST
 * installations endpoint. The singleton Instance restores the cached installation JSON, its server
 * objectId and the caller's allowed keys from LocalStorage, or builds a default object from
 * platform values through NotificationCenter. Put edits only allowed, non-reserved keys locally,
 * while Create, Update, Fetch, FetchByConditions and Delete call the server with HMAC-SHA256
 * signed requests. ApplicationKey and ClientKey must be set before any network call, and each
 * public call reports through the shared Result property instead of a return value.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using QuaviVex.LocalStorageLib;
using QuaviVex.RestServiceApi;
using QuaviVex.RestServiceApi.Result;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace QuaviVex.PushNotificationLib
{
    public class NCMB
    {
        private readonly string METADATA_PREFIX = "com.nifty.cloud.mb.";
        private readonly string RICHURL_PREFIX = Const.RICHURL_PREFIX;
        private readonly string DEFAULT_DOMAIN_URL = "https://mbaas.api.nifcloud.com/";
        private readonly string DEFAULT_API_VERSION = "2013-09-01";
        private readonly string SERVICE_PATH = "installations";

        private readonly string HTTP_METHOD_GET = "GET";
        private readonly string HTTP_METHOD_POST = "POST";
        private readonly string HTTP_METHOD_PUT = "PUT";
        private readonly string HTTP_METHOD_DELETE = "DELETE";

        private readonly string HEADER_APPLICATION_KEY = "X-NCMB-Application-Key";
        private readonly string HEADER_SIGNATURE = "X-NCMB-Signature";
        private readonly string HEADER_TIMESTAMP = "X-NCMB-Timestamp";
        private readonly string HEADER_CONTENT_TYPE = "Content-Type";
        private readonly string HEADER_CONTENT_TYPE_JSON = "application/json";

        private readonly string SIGNATURE_METHOD_KEY = "SignatureMethod";
        private readonly string SIGNATURE_METHOD_VALUE = "HmacSHA256";
        private readonly string SIGNATURE_VERSION_KEY = "SignatureVersion";
        private readonly string SIGNATURE_VERSION_VALUE = "2";
        /// <summary>
        /// Host name used only in the string that is signed; the request URL is built from
        /// DEFAULT_DOMAIN_URL instead.
        /// </summary>
        private readonly string Domain = "mbaas.api.nifcloud.com";

        /// <summary>
        /// LocalStorage keys: the installation's server objectId, the cached installation JSON, and
        /// the comma-joined list of allowed keys.
        /// </summary>
        private readonly static string NIFTY_OBJECT_ID = "Nifty_object_id";
        private readonly static string NIFTY_OBJECT = "Nifty_object";
        private readonly static string NIFTY_ALLOW_KEYS = "Nifty_allow_keys";

        /// <summary>
        /// Keys opted in through AddAllowKey; Put refuses any key not listed here. The getter
        /// restores the list by splitting the stored string on commas.
        /// </summary>
        private string[] AllowKeys = new string[] { };
        /// <summary>
        /// Fields the library fills itself or the server manages; AddAllowKey and Put reject these
        /// so callers cannot overwrite them.
        /// </summary>
        private string[] IgnoreKeys = new string[]
        {
            "applicationName", "appVersion", "badge", "channels", "deviceToken",
            "deviceType", "pushType", "sdkVersion", "timeZone",
            "createDate", "updateDate", "objectId", "acl"
        };

        private static NCMB _instance;
        /// <summary>
        /// In-memory installation JSON: Put edits it, Create and Update send it as the request
        /// body, and Delete() rebuilds it from defaults.
        /// </summary>
        private JObject NiftyObject;

        public string ApplicationKey { get; set; }
        public string ClientKey { get; set; }
        public string ObjectID { get; private set; }
        /// <summary>
        /// One shared object overwritten by every public call, so it must be read right after the
        /// call it describes and before the next one.
        /// </summary>
        public DataResult<object> Result { get; private set; }
        
        /// <summary>
        /// Built on first access. LocalStorage's cached installation JSON is used when Load leaves
        /// ErrorCode at zero; otherwise a default object is built from NotificationCenter, whose
        /// own first access also initializes the platform push service. The stored objectId and
        /// allow list are then restored if present. ApplicationKey and ClientKey are not stored and
        /// start null on every new instance.
        /// </summary>
        public static NCMB Instance{
            get{
                if (_instance == null)
                {
                    var local = new LocalStorage();
                    local.Load(NIFTY_OBJECT);
                    JObject nifty;
                    if (local.ErrorCode == 0)
                    {
                        nifty = JObject.Parse(local.Result.Value);
                    }
                    else {
                        // Default installation: badge 0, an empty channel list, the current token,
                        // app name, version and device type from the platform, and the local time
                        // zone's display name; sdkVersion and pushType are fixed values.
                        var niftyObject = new
                        {
                            applicationName = NotificationCenter.Instance.GetAppName().Data,
                            appVersion = NotificationCenter.Instance.GetAppVersion().Data,
                            badge = 0,
                            channels = new ArrayList(),
                            deviceToken = NotificationCenter.Instance.GetToken().Data,
                            deviceType = NotificationCenter.Instance.GetDeviceType().Data,
                            sdkVersion = "3.0.0",
                            pushType = "fcm",
                            timeZone = TimeZoneInfo.Local.DisplayName
                        };

                        nifty = JObject.FromObject(niftyObject);
                    }
                    _instance = new NCMB
                    {
                        Result = new DataResult<object>(),
                        NiftyObject = nifty
                    };

                    // When no objectId is stored, ObjectID stays null, and Fetch, Update and
                    // Delete answer "Data was not created" until Create or a successful fetch
                    // stores one.
                    local.Load(NIFTY_OBJECT_ID);
                    if (local.ErrorCode == 0)
                    {
                        _instance.ObjectID = local.Result.Value;
                    }

                    local.Load(NIFTY_ALLOW_KEYS);
                    if (local.ErrorCode == 0)
                    {
                        _instance.AllowKeys = local.Result.Value.Split(',');
                    }
                }
                
                return _instance;
            }
        }
        #region Public function

        /// <summary>
        /// Adds a key to AllowKeys and persists the whole list; for example AllowKeys ["a"] plus
        /// "b" becomes ["a","b"], stored as "a,b". Reserved keys and duplicates only set an Error
        /// Result, exceptions set Exception, and Result.Data is always "".
        /// </summary>
        public void AddAllowKey(string key)
        {
            int code = StatusCode.Success;
            string message = "";
            try
            {
                if (!IgnoreKeys.Contains(key))
                {
                    if (!AllowKeys.Contains(key))
                    {
                        // Arrays have a fixed length, so the list grows by one slot and the new
                        // key goes into the last index.
                        Array.Resize(ref AllowKeys, AllowKeys.Length + 1);
                        AllowKeys.SetValue(key, AllowKeys.Length - 1);

                        var local = new LocalStorage();
                        var data = new Data { Key = NIFTY_ALLOW_KEYS, Value = string.Join(",", AllowKeys) };
                        local.Add(data);
                        // Add is tried first and Update is used when Add reports a nonzero
                        // ErrorCode; every stored entry in this class is written with this same
                        // pattern.
                        if (local.ErrorCode != 0) { local.Update(data); }
                    }
                    else
                    {
                        code = StatusCode.Error;
                        message = "Key already exists";
                    }
                }
                else
                {
                    code = StatusCode.Error;
                    message = "Key is ignore";
                }
            }
            catch (Exception e) {
                code = StatusCode.Exception;
                message = e.Message;
            }
            finally
            {
                Result.StatusCode = code;
                Result.Message = message;
                Result.Data = "";
            }
        }

        /// <summary>
        /// Sets one custom field on the local installation object and persists the whole object,
        /// but nothing reaches the server until Update or Create runs. The key must already be
        /// registered through AddAllowKey and must not be reserved, otherwise only an Error Result
        /// is set.
        /// </summary>
        public void Put(string key, object value)
        {
            int code = StatusCode.Success;
            string message = "";
            try
            {
                if (!IgnoreKeys.Contains(key))
                {
                    if (AllowKeys.Contains(key))
                    {
                        // JObject.Add throws when a property with that name already exists, so any
                        // existing value is removed first; the replaced key therefore moves to the
                        // end of the object.
                        object _object = NiftyObject[key];
                        if (_object != null)
                        {
                            NiftyObject.Remove(key);
                        }
                        NiftyObject.Add(new JProperty(key, value));

                        var local = new LocalStorage();
                        var data = new Data { Key = NIFTY_OBJECT, Value = NiftyObject.ToString() };
                        local.Add(data);
                        if (local.ErrorCode != 0) { local.Update(data); }
                    }
                    else
                    {
                        code = StatusCode.Error;
                        message = "Add allow key before put data. ";
                    }
                }
                else
                {
                    code = StatusCode.Error;
                    message = "Cannot modify this key";
                }
            }
            catch (Exception e)
            {
                code = StatusCode.Exception;
                message = e.Message;
            }
            finally
            {
                Result.StatusCode = code;
                Result.Message = message;
                Result.Data = "";
            }
        }

        /// <summary>
        /// Queries installations with a where clause built from conditions and, on HTTP 200, stores
        /// the top-level objectId of the response as ObjectID and persists it. An empty conditions
        /// object is rejected before any request; a null one throws on Count and ends in the catch
        /// as an Error.
        /// </summary>
        public void FetchByConditions(JObject conditions)
        {
            try
            {
                if (conditions.Count == 0)
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = "Conditions can not null";
                    Result.Data = null;
                    return;
                }

                // The where value is the compact JSON of conditions, URL-encoded below; for
                // example {"deviceType":"android"} becomes
                // ?where=%7B%22deviceType%22%3A%22android%22%7D.
                JObject queries = new JObject();
                queries.Add("where", conditions.ToString(Formatting.None));
                var parameterList = new ArrayList();
                string paramValue = "";
                if (queries != null && queries.Count > 0)
                {
                    try
                    {
                        // paramValue becomes the query string appended to the URL, while
                        // parameterList keeps the same key=value pairs without the leading '?' so
                        // they can be signed.
                        paramValue += "?";

                        foreach (var query in queries)
                        {
                            string key = query.Key;
                            var p = key + "=" + WebUtility.UrlEncode(query.Value.ToString());
                            parameterList.Add(p);
                        }

                        if (parameterList.Count > 0)
                        {
                            paramValue += string.Join("&", parameterList.ToArray());
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // Local time with its UTC offset; this single string goes into both the signed
                // data and the X-NCMB-Timestamp header, so they always match.
                DateTime now = DateTime.Now;
                var time = now.ToString("yyyy-MM-ddTHH:mm:sszzzz");

                // The signed data is the fixed signature pairs followed by the encoded where pair,
                // as built by CreateSignatureHashData.
                var hashData = CreateSignatureHashData(HTTP_METHOD_GET, DEFAULT_API_VERSION + "/" + SERVICE_PATH, parameterList, time);

                // A null ClientKey is replaced with "" and stored back into the property, because
                // UTF8Encoding.GetBytes throws on a null string.
                ClientKey = ClientKey ?? "";
                UTF8Encoding encoding = new UTF8Encoding();

                byte[] secret = encoding.GetBytes(ClientKey);
                byte[] data = encoding.GetBytes(hashData);
                string signature;

                // HMAC-SHA256 over the UTF-8 bytes, keyed with ClientKey and then Base64-encoded,
                // gives the X-NCMB-Signature value; CreateSignature does the same for the other
                // calls.
                using (HMACSHA256 sha = new HMACSHA256(secret))
                {
                    byte[] signatureByte = sha.ComputeHash(data);
                    signature = Convert.ToBase64String(signatureByte);
                }


                RestService restService = new RestService
                {
                    Url = DEFAULT_DOMAIN_URL + DEFAULT_API_VERSION + "/" + SERVICE_PATH + paramValue,
                    Method = HTTP_METHOD_GET,
                    Body = "",
                    BodyType = HEADER_CONTENT_TYPE_JSON
                };

                RestService request = restService.AddHeader(HEADER_APPLICATION_KEY, ApplicationKey)
                   .AddHeader(HEADER_SIGNATURE, signature)
                   .AddHeader(HEADER_TIMESTAMP, time)
                   .AddHeader(HEADER_CONTENT_TYPE, HEADER_CONTENT_TYPE_JSON);

                // Waits synchronously on the request task. Transport errors report the first
                // error's exception message; otherwise the body is parsed as JSON before the
                // status check, so a body that is not JSON throws into the catch.
                var res = request.Run().Result;
                if (res.HasErrors)
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = res.Errors[0].Exception.Message;
                    Result.Data = res.Target;
                    return;
                }

                var jsonObject = JObject.Parse(res.Target);
                // Only HTTP 200 counts as success; any other status copies the body's "error"
                // field into Result.Message.
                if (request.StatusCode == HttpStatusCode.OK)
                {
                    Result.StatusCode = StatusCode.Success;
                    Result.Message = "";
                    Result.Data = res.Target;

                    ObjectID = (string)jsonObject["objectId"];
                    var local = new LocalStorage();
                    var storedData = new Data { Key = NIFTY_OBJECT_ID, Value = ObjectID };
                    local.Add(storedData);
                    if(local.ErrorCode != 0) { local.Update(storedData); }
                }
                else
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = (string)jsonObject["error"];
                    Result.Data = res.Target;
                }

            }
            catch (Exception e)
            {
                Result.StatusCode = StatusCode.Error;
                Result.Message = e.Message;
                Result.Data = null;
            }
        }

        /// <summary>
        /// Reads the installation identified by ObjectID from the server and refreshes ObjectID
        /// from the response; the returned fields are not copied into NiftyObject. A null or empty
        /// ObjectID gives an Error without sending a request.
        /// </summary>
        public void Fetch()
        {
            try
            {
                if (ObjectID == null || ObjectID == "")
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = "Data was not created";
                    Result.Data = "";
                    return;
                }
                DateTime now = DateTime.Now;
                var time = now.ToString("yyyy-MM-ddTHH:mm:sszzzz");

                RestService restService = new RestService
                {
                    Url = DEFAULT_DOMAIN_URL + DEFAULT_API_VERSION + "/" + SERVICE_PATH + "/" + ObjectID,
                    Method = HTTP_METHOD_GET,
                    Body = "",
                    BodyType = HEADER_CONTENT_TYPE_JSON
                };

                RestService request = restService.AddHeader(HEADER_APPLICATION_KEY, ApplicationKey)
                   .AddHeader(HEADER_SIGNATURE, CreateSignature(HTTP_METHOD_GET, ObjectID, time))
                   .AddHeader(HEADER_TIMESTAMP, time)
                   .AddHeader(HEADER_CONTENT_TYPE, HEADER_CONTENT_TYPE_JSON);

                var res = request.Run().Result;
                if (res.HasErrors)
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = res.Errors[0].Exception.Message;
                    Result.Data = res.Target;
                    return;
                }

                var jsonObject = JObject.Parse(res.Target);
                if (request.StatusCode == HttpStatusCode.OK)
                {

                    Result.StatusCode = StatusCode.Success;
                    Result.Message = "";
                    Result.Data = res.Target;

                    ObjectID = (string)jsonObject["objectId"];

                    var local = new LocalStorage();
                    var data = new Data { Key = NIFTY_OBJECT_ID, Value = ObjectID };
                    local.Add(data);
                    if (local.ErrorCode != 0) { local.Update(data); }

                }
                else
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = (string)jsonObject["error"];
                    Result.Data = res.Target;
                }

            }
            catch (Exception e)
            {
                Result.StatusCode = StatusCode.Error;
                Result.Message = e.Message;
                Result.Data = null;
            }
        }

        /// <summary>
        /// Posts NiftyObject as a new installation. Success is HTTP 201 Created, after which the
        /// returned objectId and the current NiftyObject are both persisted so a later Instance
        /// rebuild restores them. No check is made for an existing ObjectID before posting.
        /// </summary>
        public void Create()
        {
            try
            {
                DateTime now = DateTime.Now;
                var time = now.ToString("yyyy-MM-ddTHH:mm:sszzzz");

                var json = NiftyObject.ToString();
                RestService restService = new RestService
                {
                    Url = DEFAULT_DOMAIN_URL + DEFAULT_API_VERSION + "/" + SERVICE_PATH,
                    Method = HTTP_METHOD_POST,
                    Body = json,
                    BodyType = HEADER_CONTENT_TYPE_JSON
                };

                RestService request = restService.AddHeader(HEADER_APPLICATION_KEY, ApplicationKey)
                   .AddHeader(HEADER_SIGNATURE, CreateSignature(HTTP_METHOD_POST, null, time))
                   .AddHeader(HEADER_TIMESTAMP, time)
                   .AddHeader(HEADER_CONTENT_TYPE, HEADER_CONTENT_TYPE_JSON);

                var res = request.Run().Result;
                if (res.HasErrors)
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = res.Errors[0].Exception.Message;
                    Result.Data = res.Target;
                    return;
                }

                var jsonObject = JObject.Parse(res.Target);
                if (request.StatusCode == HttpStatusCode.Created)
                {
                    Result.StatusCode = StatusCode.Success;
                    Result.Message = "";
                    Result.Data = res.Target;

                    ObjectID = (string)jsonObject["objectId"];

                    var local = new LocalStorage();
                    var data = new Data { Key = NIFTY_OBJECT_ID, Value = ObjectID };
                    local.Add(data);
                    if (local.ErrorCode != 0) { local.Update(data); }

                    var data2 = new Data { Key = NIFTY_OBJECT, Value = NiftyObject.ToString() };
                    local.Add(data2);
                    if (local.ErrorCode != 0) { local.Update(data2); }
                }
                else {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = (string)jsonObject["error"];
                    Result.Data = res.Target;

                }
                
            }
            catch (Exception e)
            {
                Result.StatusCode = StatusCode.Error;
                Result.Message = e.Message;
                Result.Data = null;
            }
        }

        /// <summary>
        /// Sends the whole NiftyObject with PUT to the installation at ObjectID; on HTTP 200 the
        /// stored copy is replaced. A null or empty ObjectID returns an Error before any request,
        /// and transport errors leave Data as "" instead of the response body.
        /// </summary>
        public void Update()
        {
            try
            {
                if (ObjectID == null || ObjectID == "")
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = "Data was not created";
                    Result.Data = "";
                    return;
                }

                DateTime now = DateTime.Now;
                var time = now.ToString("yyyy-MM-ddTHH:mm:sszzzz");

                var json = NiftyObject.ToString();
                RestService restService = new RestService
                {
                    Url = DEFAULT_DOMAIN_URL + DEFAULT_API_VERSION + "/" + SERVICE_PATH + "/" + ObjectID,
                    Method = HTTP_METHOD_PUT,
                    Body = json,
                    BodyType = HEADER_CONTENT_TYPE_JSON
                };

                RestService request = restService.AddHeader(HEADER_APPLICATION_KEY, ApplicationKey)
                   .AddHeader(HEADER_SIGNATURE, CreateSignature(HTTP_METHOD_PUT, ObjectID, time))
                   .AddHeader(HEADER_TIMESTAMP, time)
                   .AddHeader(HEADER_CONTENT_TYPE, HEADER_CONTENT_TYPE_JSON);

                var res = request.Run().Result;
                if (res.HasErrors)
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = res.Errors[0].Exception.Message;
                    Result.Data = "";
                    return;
                }

                if(request.StatusCode == HttpStatusCode.OK)
                {
                    Result.StatusCode = StatusCode.Success;
                    Result.Message = "";
                    Result.Data = res.Target;

                    var local = new LocalStorage();
                    // The stored object is deleted before Add, so Add normally writes a fresh
                    // entry; Update remains the fallback if Add still reports an error.
                    local.Delete(NIFTY_OBJECT);
                    var data = new Data { Key = NIFTY_OBJECT, Value = NiftyObject.ToString() };
                    local.Add(data);
                    if (local.ErrorCode != 0) { local.Update(data); }
                }
                else
                {
                    // Here the body is parsed only for statuses other than 200, so a 200 reply
                    // whose body is not JSON still counts as success.
                    var jsonObject = JObject.Parse(res.Target);
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = (string)jsonObject["error"];
                    Result.Data = res.Target;
                }
                

            }
            catch (Exception e)
            {
                Result.StatusCode = StatusCode.Error;
                Result.Message = e.Message;
                Result.Data = null;
            }
        }

        /// <summary>
        /// Deletes the remote installation and then resets local state: the cached object and
        /// objectId are removed from storage, NiftyObject is rebuilt with the same defaults that
        /// Instance uses, and ObjectID becomes null. The reset runs after the remote call whatever
        /// Result that call set, so Result reports the server call. AllowKeys and its stored list
        /// are kept.
        /// </summary>
        public void Delete()
        {
            try
            {
                Delete(ObjectID);
                LocalStorage local = new LocalStorage();
                var niftyObject = new
                {
                    applicationName = NotificationCenter.Instance.GetAppName().Data,
                    appVersion = NotificationCenter.Instance.GetAppVersion().Data,
                    badge = 0,
                    channels = new ArrayList(),
                    deviceToken = NotificationCenter.Instance.GetToken().Data,
                    deviceType = NotificationCenter.Instance.GetDeviceType().Data,
                    sdkVersion = "3.0.0",
                    pushType = "fcm",
                    timeZone = TimeZoneInfo.Local.DisplayName
                };
                local.Delete(NIFTY_OBJECT);
                NiftyObject = JObject.FromObject(niftyObject);
                ObjectID = null;
                local.Delete(NIFTY_OBJECT_ID);

            }
            catch (Exception e)
            {
                Result.StatusCode = StatusCode.Error;
                Result.Message = e.Message;
                Result.Data = null;
            }
        }

        /// <summary>
        /// The parameter hides the ObjectID property, so this targets whichever id is passed and
        /// leaves the property unchanged. Only null is refused before the request; success is HTTP
        /// 200, with Data set to "".
        /// </summary>
        public void Delete(string ObjectID)
        {
            try
            {
                if (ObjectID == null)
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = "Data was not created";
                    Result.Data = "";
                    return;
                }

                DateTime now = DateTime.Now;
                var time = now.ToString("yyyy-MM-ddTHH:mm:sszzzz");

                RestService restService = new RestService
                {
                    Url = DEFAULT_DOMAIN_URL + DEFAULT_API_VERSION + "/" + SERVICE_PATH + "/" + ObjectID,
                    Method = HTTP_METHOD_DELETE,
                    Body = "",
                    BodyType = HEADER_CONTENT_TYPE_JSON
                };

                RestService request = restService.AddHeader(HEADER_APPLICATION_KEY, ApplicationKey)
                   .AddHeader(HEADER_SIGNATURE, CreateSignature(HTTP_METHOD_DELETE, ObjectID, time))
                   .AddHeader(HEADER_TIMESTAMP, time)
                   .AddHeader(HEADER_CONTENT_TYPE, HEADER_CONTENT_TYPE_JSON);

                var res = request.Run().Result;
                if (res.HasErrors)
                {
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = res.Errors[0].Exception.Message;
                    Result.Data = "";
                    return;
                }
                
                if(request.StatusCode == HttpStatusCode.OK)
                {
                    Result.StatusCode = StatusCode.Success;
                    Result.Message = "";
                    Result.Data = "";
                }
                else
                {
                    var jsonObject = JObject.Parse(res.Target);
                    Result.StatusCode = StatusCode.Error;
                    Result.Message = (string)jsonObject["error"];
                    Result.Data = res.Target;
                }

            }
            catch (Exception e)
            {
                Result.StatusCode = StatusCode.Error;
                Result.Message = e.Message;
                Result.Data = null;
            }
        }

        #endregion

        #region Private function
        /// <summary>
        /// Builds the string to sign for a query request: method, host and collection path on
        /// separate lines, then the SignatureMethod, SignatureVersion, application key and
        /// timestamp pairs, then '&amp;' and the request's own pairs. For example, a where query
        /// gives
        /// "GET\n&lt;Domain&gt;\n/&lt;version&gt;/installations\nSignatureMethod=HmacSHA256&amp;SignatureVersion=2&amp;X-NCMB-Application-Key=&lt;key&gt;&amp;X-NCMB-Timestamp=&lt;time&gt;&amp;where=&lt;encoded&gt;".
        /// </summary>
        private string CreateSignatureHashData(string method, string Path, ArrayList parameterList, string time)
        {
            var hashData = method + "\n" +
           Domain + "\n" +
           "/" + DEFAULT_API_VERSION + "/" + SERVICE_PATH;
            hashData += "\n";
            var query = SIGNATURE_METHOD_KEY + "=" + SIGNATURE_METHOD_VALUE +
                "&" + SIGNATURE_VERSION_KEY + "=" + SIGNATURE_VERSION_VALUE +
                "&" + HEADER_APPLICATION_KEY + "=" + ApplicationKey +
                "&" + HEADER_TIMESTAMP + "=" + time;
            hashData += query + "&" + string.Join("&", parameterList.ToArray());
            return hashData;
        }
        /// <summary>
        /// Same layout as CreateSignatureHashData but without any extra query pairs. A non-empty
        /// query argument is appended to the path as "/&lt;objectId&gt;", so it must be the same id
        /// used in the URL. Returns the Base64 HMAC-SHA256 of the string, keyed with ClientKey.
        /// </summary>
        private string CreateSignature(string method, string query, string time)
        {
            var hashData = method + "\n" +
           Domain + "\n" +
           "/" + DEFAULT_API_VERSION + "/" + SERVICE_PATH;
            if(query != null && query != "")
            {
                hashData += "/" + query;
            }
            hashData += "\n";
            var queries = SIGNATURE_METHOD_KEY + "=" + SIGNATURE_METHOD_VALUE +
                "&" + SIGNATURE_VERSION_KEY + "=" + SIGNATURE_VERSION_VALUE +
                "&" + HEADER_APPLICATION_KEY + "=" + ApplicationKey +
                "&" + HEADER_TIMESTAMP + "=" + time;

            hashData += queries;

            ClientKey = ClientKey ?? "";
            UTF8Encoding encoding = new UTF8Encoding();

            byte[] secret = encoding.GetBytes(ClientKey);
            byte[] data = encoding.GetBytes(hashData);
            string signature = "";

            using (HMACSHA256 sha = new HMACSHA256(secret))
            {
                byte[] signatureByte = sha.ComputeHash(data);
                signature = Convert.ToBase64String(signatureByte);
            }

            return signature;
        }

        #endregion

        /// <summary>
        /// Forwards to the platform implementation; unlike the other public members it returns its
        /// result directly and leaves Result untouched.
        /// </summary>
        public DataResult<string> GetRichURL()
        {
            var push = DependencyService.Get<IPushNotification>();
            return push.GetRichURL();
        }

    }
}
