/*
 * Holds one key/value pair with an error code and message, serialized to JSON through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace QuaviVex.LocalStorageLib
{
    public class Data
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
