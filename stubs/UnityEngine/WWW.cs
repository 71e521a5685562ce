// Stand-in for UnityEngine's WWW (the engine is not rebuilt): real HTTP through HttpClient, finishing in the background while the game polls isDone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>One HTTP exchange run on the thread pool; the fields are complete before isDone turns true.</summary>
    internal sealed class HttpExchange
    {
        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        volatile bool _done, _aborted;

        public bool isDone { get { return _done; } }
        public byte[] bytes = new byte[0];
        public long responseCode;
        public string error, status;
        public bool networkError;
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A body makes a POST unless a method is given; timeout in seconds, 0 for none.</summary>
        public HttpExchange(string url, string method, byte[] body, IEnumerable<KeyValuePair<string, string>> requestHeaders, int timeout, Action<HttpExchange> onDone = null)
        {
            if (timeout > 0) _cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            HttpRequestMessage req;
            try { req = Build(url, method, body, requestHeaders); }
            catch (Exception e) { Fail(e.Message); onDone?.Invoke(this); _done = true; return; }
            Task.Run(async () =>
            {
                try
                {
                    // A file:// address (the cache, StreamingAssets) is read from the disk, as the engine does.
                    if (req.RequestUri.IsFile)
                    {
                        bytes = await System.IO.File.ReadAllBytesAsync(req.RequestUri.LocalPath, _cancel.Token);
                        responseCode = 200;
                    }
                    else using (var resp = await Client.SendAsync(req, _cancel.Token))
                    {
                        bytes = await resp.Content.ReadAsByteArrayAsync(_cancel.Token);
                        responseCode = (long)resp.StatusCode;
                        status = "HTTP/" + resp.Version + " " + responseCode + " " + resp.ReasonPhrase;
                        foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                        if (responseCode < 200 || responseCode > 299) error = responseCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (OperationCanceledException) { Fail(_cancel.IsCancellationRequested && !_aborted ? "Request timeout" : "Request aborted"); }
                catch (Exception e) { Fail(e.InnerException?.Message ?? e.Message); }
                finally { req.Dispose(); onDone?.Invoke(this); _done = true; }
            });
        }

        void Fail(string message) { error = message; networkError = true; }

        static HttpRequestMessage Build(string url, string method, byte[] body, IEnumerable<KeyValuePair<string, string>> requestHeaders)
        {
            var req = new HttpRequestMessage(new HttpMethod(method ?? (body != null ? "POST" : "GET")), url);
            string contentType = "application/x-www-form-urlencoded";
            if (requestHeaders != null)
                foreach (var h in requestHeaders)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                    else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            if (body != null)
            {
                req.Content = new ByteArrayContent(body);
                req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            return req;
        }

        public void Abort() { _aborted = true; _cancel.Cancel(); }
    }

    public class WWW : IDisposable
    {
        readonly HttpExchange _x;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        /// <summary>A POST when postData is given (form-encoded unless the headers name a Content-Type), else a GET.</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            _x = new HttpExchange(url, null, postData, headers, 0);
        }

        public string url { get; }
        public bool isDone { get { return _x.isDone; } }
        public float progress { get { return isDone ? 1f : 0f; } }
        public byte[] bytes { get { return isDone ? _x.bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        /// <summary>Null on success; "code reason" for a non-2xx reply; the failure for no reply.</summary>
        public string error { get { return isDone ? _x.error : null; } }
        /// <summary>The reply's headers, with its status line under "STATUS".</summary>
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (!isDone || _x.status == null) return h;
                foreach (var p in _x.headers) h[p.Key.ToUpperInvariant()] = p.Value;
                h["STATUS"] = _x.status;
                return h;
            }
        }

        public void Dispose() { if (!isDone) _x.Abort(); }
    }
}
