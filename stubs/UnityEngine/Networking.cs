// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, DownloadHandler, UnityWebRequestAsyncOperation)
// and UnityEngine.WWW / WWWForm: real HTTP (System.Net.Http) on background tasks, file:// reads, hosts in
// Application.HostMap sent to their 127.0.0.1:PORT, and an MP3 clip length counted from its MPEG frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
    }

    // One transfer on a background task; the main thread polls its state.
    internal sealed class WebTransfer
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        readonly MemoryStream body = new MemoryStream();
        Dictionary<string, string> headers;
        long received;
        volatile bool done;
        internal volatile bool networkError;
        internal volatile string error;
        internal long code;

        internal bool Done => done;
        internal long Received => Interlocked.Read(ref received);
        internal byte[] Data { get { lock (body) return body.ToArray(); } }
        internal string Header(string name) => headers != null && headers.TryGetValue(name, out string v) ? v : null;

        // Like a hosts file: a mapped host name goes to the 127.0.0.1:PORT given for it, in plain HTTP for
        // https URLs too (the server stand-in on this machine speaks no TLS).
        internal static string MapUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || !Application.HostMap.TryGetValue(u.Host, out string to)) return url;
            return "http://" + to + u.PathAndQuery;
        }

        internal void Start(HttpMethod method, string url, HttpContent content, List<KeyValuePair<string, string>> reqHeaders)
        {
            var msg = new HttpRequestMessage(method, MapUrl(url)) { Content = content };
            foreach (var h in reqHeaders)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Run(async () =>
            {
                using var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                code = (long)resp.StatusCode;
                var hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in resp.Headers) hs[p.Key] = string.Join(", ", p.Value);
                foreach (var p in resp.Content.Headers) hs[p.Key] = string.Join(", ", p.Value);
                headers = hs;
                if (code >= 400) error = "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
                using var s = await resp.Content.ReadAsStreamAsync(cts.Token);
                var buf = new byte[16384];
                int n;
                while ((n = await s.ReadAsync(buf, 0, buf.Length, cts.Token)) > 0)
                {
                    lock (body) body.Write(buf, 0, n);
                    Interlocked.Add(ref received, n);
                }
            });
        }

        internal void StartFile(string path) => Run(async () =>
        {
            byte[] b = await File.ReadAllBytesAsync(path, cts.Token);
            lock (body) body.Write(b, 0, b.Length);
            Interlocked.Add(ref received, b.Length);
        });

        void Run(Func<Task> work) => Task.Run(async () =>
        {
            try { await work(); }
            catch (Exception e) { networkError = true; error = cts.IsCancellationRequested ? "Request aborted" : e.GetBaseException().Message; }
            done = true;
        });

        internal void Abort() => cts.Cancel();
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebTransfer t = new WebTransfer();
        public string url { get; }
        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) t.StartFile(url.Substring(7));
            else t.Start(HttpMethod.Get, url, null, new List<KeyValuePair<string, string>>());
        }
        public override bool keepWaiting => !t.Done;
        public bool isDone => t.Done;
        public byte[] bytes => t.Data;
        public string text => Encoding.UTF8.GetString(t.Data);
        public string error => t.Done ? t.error : null;
        public int bytesDownloaded => (int)t.Received;
        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(t.Data);
        /// <summary>
        /// threeD, stream and audioType are ignored here: every clip is measured as MP3 by
        /// Mp3Seconds and gets no sample data. Unity decodes the bytes in the format that audioType
        /// names.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) =>
            AudioClip.Create(Path.GetFileNameWithoutExtension(url), Mp3Seconds(t.Data));
        public void Dispose() => t.Abort();

        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e) => System.Web.HttpUtility.UrlDecode(s, e);

        static readonly int[] KbpsV1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] KbpsV2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        static readonly int[] Hz = { 44100, 48000, 32000 };

        // Sums the duration of the MPEG-1/2/2.5 Layer III frames after an ID3v2 tag; a leading Xing/Info frame holds no audio.
        internal static float Mp3Seconds(byte[] d)
        {
            int i = 0;
            if (d.Length >= 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3')
                i = 10 + ((d[6] & 0x7F) << 21 | (d[7] & 0x7F) << 14 | (d[8] & 0x7F) << 7 | (d[9] & 0x7F)) + ((d[5] & 0x10) != 0 ? 10 : 0);
            double sec = 0;
            bool first = true;
            while (i + 4 <= d.Length)
            {
                int ver = (d[i + 1] >> 3) & 3, layer = (d[i + 1] >> 1) & 3, br = d[i + 2] >> 4, sr = (d[i + 2] >> 2) & 3;
                if (d[i] != 0xFF || (d[i + 1] & 0xE0) != 0xE0 || ver == 1 || layer != 1 || br == 0 || br == 15 || sr == 3) { i++; continue; }
                bool v1 = ver == 3, mono = (d[i + 3] >> 6) == 3;
                int hz = Hz[sr] >> (v1 ? 0 : ver == 2 ? 1 : 2);
                int size = (v1 ? 144 : 72) * (v1 ? KbpsV1[br] : KbpsV2[br]) * 1000 / hz + ((d[i + 2] >> 1) & 1);
                int tag = i + 4 + (v1 ? (mono ? 17 : 32) : (mono ? 9 : 17));
                bool info = first && tag + 4 <= d.Length && (Tag(d, tag, "Xing") || Tag(d, tag, "Info"));
                if (!info) sec += (v1 ? 1152.0 : 576.0) / hz;
                first = false;
                i += size;
            }
            return (float)sec;
        }
        static bool Tag(byte[] d, int at, string s) => d[at] == s[0] && d[at + 1] == s[1] && d[at + 2] == s[2] && d[at + 3] == s[3];
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        readonly WebTransfer t;
        internal DownloadHandler(WebTransfer t) { this.t = t; }
        public byte[] data => t.Data;
        public string text => Encoding.UTF8.GetString(t.Data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest r) { webRequest = r; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        readonly WebTransfer t = new WebTransfer();
        readonly HttpMethod verb;
        readonly HttpContent content;
        readonly List<KeyValuePair<string, string>> reqHeaders = new List<KeyValuePair<string, string>>();
        bool sent;

        UnityWebRequest(string url, HttpMethod verb, HttpContent content)
        { this.url = url; this.verb = verb; this.content = content; downloadHandler = new DownloadHandler(t); }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get, null);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, HttpMethod.Head, null);
        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, HttpMethod.Post, new FormUrlEncodedContent(form.fields));

        public string url { get; }
        public string method => verb.Method;
        public DownloadHandler downloadHandler { get; }
        /// <summary>
        /// A header set after SendWebRequest is kept but never sent here; Unity throws when a
        /// header is set on a request that has already been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value) => reqHeaders.Add(new KeyValuePair<string, string>(name, value));
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call here starts nothing and returns a fresh operation on the same
            // transfer; Unity throws an InvalidOperationException when a request is sent twice.
            if (!sent) { sent = true; t.Start(verb, url, content, reqHeaders); }
            return new UnityWebRequestAsyncOperation(this);
        }
        public bool isDone => t.Done;
        public bool isNetworkError => t.Done && t.networkError;
        public bool isHttpError => t.Done && !t.networkError && t.code >= 400;
        public string error => t.Done ? t.error : null;
        public long responseCode => t.code;
        public ulong downloadedBytes => (ulong)t.Received;
        public string GetResponseHeader(string name) => t.Header(name);
        public void Dispose() => t.Abort();
    }
}
