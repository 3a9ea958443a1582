// Stands in for Unity's engine: WWW, real HTTP through HttpClient on a background task. A request
// becomes isDone at the start of a frame: Engine.Step waits for requests in flight (up to a few
// seconds each), so each finishes on the frame after it was made and runs repeat.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        const int WaitBudgetMs = 5000;
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<WWW> pending = new List<WWW>();

        readonly Task task;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        int waitedMs;
        bool done;
        string err;
        byte[] data = new byte[0];
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Run(postData, headers);
            lock (pending) pending.Add(this);
        }

        async Task Run(byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                if (requestHeaders != null)
                    foreach (var h in requestHeaders)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (var resp = await client.SendAsync(req, cancel.Token).ConfigureAwait(false))
                {
                    data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    headers["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.NameResolutionError) { err = "Could not resolve host: " + new Uri(url).Host; }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError) { err = "Couldn't connect to server"; }
            catch (OperationCanceledException) { err = cancel.IsCancellationRequested ? "Aborted" : "Request timeout"; }
            catch (Exception e) { err = e is UriFormatException || e is InvalidOperationException ? "<url> malformed" : e.Message; }
        }

        /// <summary>Called by Engine.Step at the start of each frame.</summary>
        internal static void Settle()
        {
            WWW[] list;
            lock (pending) list = pending.ToArray();
            foreach (var w in list)
            {
                if (!w.task.IsCompleted && w.waitedMs < WaitBudgetMs)
                {
                    var clock = Stopwatch.StartNew();
                    w.task.Wait(WaitBudgetMs - w.waitedMs);
                    w.waitedMs += (int)clock.ElapsedMilliseconds + 1;
                }
                if (w.task.IsCompleted) { w.done = true; lock (pending) pending.Remove(w); }
            }
        }

        internal static void Reset() { lock (pending) pending.Clear(); }

        public bool isDone { get { return done; } }
        public string error { get { return done ? err : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text { get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); } }
        public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }

        /// <summary>A texture of the PNG or JPEG's size; anything else gives Unity's 8x8 "?" texture.</summary>
        public Texture2D texture
        {
            get
            {
                byte[] b = bytes;
                int w = 8, h = 8;
                if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P')
                {
                    w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                    h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                }
                else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
                    for (int i = 2; i + 8 < b.Length;)
                    {
                        if (b[i] != 0xFF) { i++; continue; }
                        int m = b[i + 1];
                        if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = b[i + 5] << 8 | b[i + 6]; w = b[i + 7] << 8 | b[i + 8]; break; }
                        i += 2 + (b[i + 2] << 8 | b[i + 3]);
                    }
                // Only the size is read from the header, and the texture's pixels stay blank;
                // Unity decodes the image into the texture, and its fallback shows a "?" drawing
                // rather than nothing.
                return new Texture2D(w, h, TextureFormat.RGB24, false);
            }
        }

        public void Dispose()
        {
            if (!task.IsCompleted) cancel.Cancel();
        }
    }

    public sealed class WWWForm
    {
        readonly List<(string name, byte[] value, string file, string mime)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = "UnityFormBoundary" + Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value) { fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, "text/plain; charset=\"utf-8\"")); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                if (!multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f =>
                        System.Net.WebUtility.UrlEncode(f.name) + "=" + System.Net.WebUtility.UrlEncode(Encoding.UTF8.GetString(f.value)))));
                var body = new List<byte>();
                Action<string> put = s => body.AddRange(Encoding.UTF8.GetBytes(s));
                foreach (var f in fields)
                {
                    put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"" + (f.file != null ? "; filename=\"" + f.file + "\"" : "")
                        + "\r\nContent-Type: " + f.mime + "\r\n\r\n");
                    body.AddRange(f.value);
                    put("\r\n");
                }
                put("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
