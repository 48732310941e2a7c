/*
 * Static HTTP helpers for checking URLs, fetching a page as text, sending requests without
 * waiting, looking up the machine's public IP and testing connectivity. Every request goes through
 * CreateClient, which builds a new HttpClient with a User-Agent header; that client is disposed
 * after each use. The public IP lives in one static field shared by all callers. The static
 * constructor sets that field to the "not fetched" marker before any method can run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DallaRia.Common.Web {
    public static class WebHelper {

        #region constructors

        static WebHelper() {
            _publicIP = StringTable.LookupString(36527);
            Helper.ValidateLicense();
        }

        #endregion

        #region methods

        /// <summary>
        /// Only absolute, well-formed URIs that start with http or https, in any letter case, pass;
        /// null gives false. Because "https" begins with "http", the first check already accepts
        /// https URLs.
        /// </summary>
        public static bool IsValidUrl(string url) {
            if (url!=null && Uri.IsWellFormedUriString(url, UriKind.Absolute)) {
                if (url.StartsWith(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)) return true;
                return url.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        private static HttpClient CreateClient(string userAgent = null) {
            var client = new HttpClient();
            // With no agent given, one is built as "{company} {product}/{version}" from the
            // assembly. Any agent string that TryParseAdd rejects makes this method throw.
            if (string.IsNullOrWhiteSpace(userAgent)) userAgent = string.Format(@"{0} {1}/{2}", AssemblyHelper.GetCompany(), AssemblyHelper.GetProduct(), AssemblyHelper.GetVersionString());
            if (!client.DefaultRequestHeaders.UserAgent.TryParseAdd(userAgent)) throw new Exception(string.Format("Could not create client with given userAgent!\re: {0}", userAgent));
            return client;
        }

        #endregion

        #region HttpGetContent

        /// <summary>
        /// A non-success status returns null. When the timeout passes, the token cancels the
        /// request, and the cancellation comes back as an exception, not as null.
        /// </summary>
        public static async Task<string> HttpGetContent(string url, TimeSpan timeout, string userAgent = null) {
            using (var cts = new CancellationTokenSource(timeout))
            using (var client = CreateClient(userAgent)) {
                var response = await client.GetAsync(url, cts.Token).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) return null;
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        #endregion

        #region HttpRequestAsync

        public static void HttpRequestAsync(HttpRequestMessage request, string userAgent=null) {
            var client = CreateClient(userAgent);
            // The caller never waits and gets no response. The continuation disposes the client
            // only after the send has finished.
            client.SendAsync(request).ContinueWith((t) => { client.Dispose(); var r = t.Result; });
        }

        #endregion

        #region GetPublicIP, GetPublicIPAsync

        public static async Task<string> GetPublicIPAsync(bool useCached = true) {
            // A request is made when the field still holds the "not fetched" marker or when
            // useCached is false. Otherwise the stored address comes back with no request.
            if (_publicIP == StringTable.LookupString(36527) || !useCached) {
                try {
                    var text = await WebHelper.HttpGetContent("https://api.ipify.org/?format=json", TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                    // A null or empty body, which is how HttpGetContent reports a failed status,
                    // is turned into an exception so the catch below handles it like any other
                    // failure.
                    if (string.IsNullOrEmpty(text)) throw new ArgumentNullException("Could not get public IP from server!");
                    var j = JObject.Parse(text);
                    _publicIP = j["ip"].ToString();
                } catch (Exception) {
                    // Back to "not fetched", so the next cached call tries again.
                    _publicIP = StringTable.LookupString(36527);
                    return null;
                }
            }
            return _publicIP;
        }

        public static string GetPublicIP(bool useCached=true) {
            // Blocks the calling thread until the async lookup finishes.
            return GetPublicIPAsync(useCached).Result;
        }

        #region _publicIP

        /// <summary>
        /// Holds either the last fetched address or the marker string from table entry 36527.
        /// </summary>
        private static string _publicIP;

        #endregion

        #endregion

        #region HasInternet, CanConnect

        public static bool HasInternet() {
            // Two hosts are tried in order, each with a 2-second timeout. The first one that
            // answers with success makes the result true.
            return CanConnect(new string[] { "timesync.br.timeservice.example", "timesync.us.timeservice.example" }, TimeSpan.FromSeconds(2));
        }

        public static bool CanConnect(string[] urls, TimeSpan timeout) {
            // Stops at the first URL that succeeds; an empty array returns false.
            foreach (var url in urls)
                if (CanConnect(url, timeout))
                    return true;
            return false;
        }

        public static bool CanConnect(string url, TimeSpan timeout) {
            try {
                using (var client = CreateClient()) {
                    client.Timeout = timeout;
                    // ResponseHeadersRead lets the call finish once the headers arrive, so the
                    // body is never downloaded.
                    var request = client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                    // A timeout, DNS failure or malformed URL surfaces as an exception when Result
                    // is read, and the catch turns it into false.
                    request.Wait(timeout);
                    return request.Result.IsSuccessStatusCode;
                }
            } catch { return false; }
        }

        #endregion

    }
}
