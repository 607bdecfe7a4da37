/*
 * Sends one HTTP request through a client shared by every instance, whose own timeout is off so
 * each run is bounded by its own cancellation token. Run builds the message from Url, Method,
 * Body, BodyType and the added headers, records the status code and response text, and turns an
 * error status or any exception into an entry of Errors. Run<T> calls Run and, only when no error
 * was recorded, deserializes the text with Json.NET, keeping the earlier errors.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaviVex.RestServiceApi.Result;

namespace QuaviVex.RestServiceApi
{
    /// <summary>
    /// One HTTP request. Run reports every failure, a timeout or an error status included, in the
    /// result's Errors instead of throwing.
    /// </summary>
    public class RestService
    {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public string Url { get; set; }
        /// <summary>GET, POST, PUT or DELETE, in any case.</summary>
        public string Method { get; set; } = "GET";
        public string Body { get; set; }
        /// <summary>Content type of the body; a form body when unset.</summary>
        public string BodyType { get; set; } = "application/x-www-form-urlencoded";
        /// <summary>Seconds.</summary>
        public double Timeout { get; set; } = 100;
        public HttpStatusCode StatusCode { get; private set; }

        public RestService AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public async Task<DataResult<string>> Run()
        {
            var result = new DataResult<string>();
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(Method.ToUpperInvariant()), Url);
                // A null or empty Body sends no content, and BodyType is then unused.
                if (!string.IsNullOrEmpty(Body))
                {
                    request.Content = new StringContent(Body, Encoding.UTF8);
                    // Replaces the text/plain type that StringContent sets, so the UTF-8 charset
                    // is no longer named in the header.
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(BodyType);
                }
                foreach (var header in headers)
                {
                    // Content-Type belongs to the body, which already carries BodyType.
                    if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        // Skips format checks; a null value is sent as an empty header.
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value ?? "");
                    }
                }
                // With the default of 100, the token cancels the send after 100 seconds, and that
                // cancellation lands in the catch below.
                using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(Timeout)))
                using (var response = await client.SendAsync(request, cts.Token).ConfigureAwait(false))
                {
                    StatusCode = response.StatusCode;
                    // Read even on an error status, so Target and the error message both carry the
                    // server's reply.
                    result.Target = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        // For example, "404 Not Found: " followed by the body.
                        result.Errors.Add(new ErrorDescriber(new HttpRequestException(
                            (int)response.StatusCode + " " + response.ReasonPhrase + ": " + result.Target)));
                    }
                }
            }
            catch (Exception e)
            {
                // An exception before the response leaves Target null and StatusCode as any
                // earlier run left it.
                result.Errors.Add(new ErrorDescriber(e));
            }
            return result;
        }

        public async Task<DataResult<T>> Run<T>()
        {
            var text = await Run().ConfigureAwait(false);
            var result = new DataResult<T>();
            result.Errors.AddRange(text.Errors);
            // On any earlier error, Target stays default(T).
            if (!text.HasErrors)
            {
                try
                {
                    result.Target = JsonConvert.DeserializeObject<T>(text.Target);
                }
                catch (Exception e)
                {
                    result.Errors.Add(new ErrorDescriber(e));
                }
            }
            return result;
        }
    }
}
