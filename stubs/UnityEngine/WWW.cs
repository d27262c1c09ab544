// Stand-in for UnityEngine's WWW/WWWForm (real HTTP through System.Net.Http, proxy from http_proxy) and AssetBundle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum ThreadPriority { Normal }

    public class WWW : IDisposable
    {
        static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();
        static readonly List<WWW> inFlight = new List<WWW>();
        class Result { public byte[] bytes = new byte[0]; public string error; public Dictionary<string, string> headers = new Dictionary<string, string>(); }

        readonly Task<Result> task;
        Result result;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Send(url, postData, headers);
            // The server has the request handled before the game goes on (no thread still at work while the host looks);
            // the game sees the answer at the start of the next frame.
            try { task.Wait(TimeSpan.FromSeconds(90)); } catch (Exception) { }
            inFlight.Add(this);
        }

        public string url { get; }
        public bool isDone => result != null;
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, unlike Unity's WWW, which reports values in
        /// between while a download runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error => result?.error;
        public byte[] bytes => result?.bytes ?? new byte[0];
        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        // A bundle file of the game-server stand-in holds the folder the bundle was built from.
        public AssetBundle assetBundle => isDone && error == null ? new AssetBundle { name = url, m_folder = text.Trim() } : null;
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        public void Dispose() { }

        /// <summary>
        /// The version and crc are ignored here and nothing is cached, unlike Unity, which keeps a
        /// downloaded bundle per version and serves it from the cache.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);

        // Requests finish at the start of the frame after they were made, so runs repeat exactly.
        internal static void CompletePending()
        {
            foreach (var w in inFlight.ToArray())
            {
                try { w.result = w.task.Wait(TimeSpan.FromSeconds(90)) ? w.task.Result : new Result { error = "Request timeout" }; }
                catch (Exception e) { w.result = new Result { error = e.GetBaseException().Message }; }
            }
            inFlight.Clear();
        }
        internal static void Reset() => inFlight.Clear();

        internal static HttpClient Client()
        {
            var proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY") ?? "";
            lock (clients)
            {
                if (clients.TryGetValue(proxy, out var c)) return c;
                var h = new HttpClientHandler { UseProxy = proxy != "" };
                if (proxy != "") h.Proxy = new WebProxy(proxy.Contains("://") ? proxy : "http://" + proxy);
                return clients[proxy] = new HttpClient(h) { Timeout = TimeSpan.FromSeconds(60) };
            }
        }

        static async Task<Result> Send(string url, byte[] post, Dictionary<string, string> headers)
        {
            var r = new Result();
            try
            {
                var client = Client();
                var req = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (post != null)
                {
                    req.Content = new ByteArrayContent(post);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var kv in headers)
                    {
                        if (req.Content != null && kv.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        { req.Content.Headers.Remove(kv.Key); req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value); }
                        else req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    }
                using (var resp = await client.SendAsync(req).ConfigureAwait(false))
                {
                    r.bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    r.headers["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) r.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!resp.IsSuccessStatusCode) r.error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e) { r.error = e.GetBaseException().Message; r.bytes = new byte[0]; }
            return r;
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
    }

    /// <summary>A downloaded bundle: it hands out what the host registered as built under its folder (EngineLoop.RegisterBundleAsset).</summary>
    public class AssetBundle : Object
    {
        internal string m_folder = "";
        public Object Load(string name, Type type)
        {
            var o = m_folder != "" && name.StartsWith(m_folder, StringComparison.OrdinalIgnoreCase) ? EngineLoop.LoadBundleAsset(name) : null;
            return o != null && type.IsInstanceOfType(o) ? o : null;
        }
        /// <summary>
        /// Unload is empty in this stub; Unity frees the bundle there, and with true also the
        /// objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
