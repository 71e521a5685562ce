// Stand-in for UnityEngine.Networking's UnityWebRequest and its handlers (the engine is not rebuilt): real HTTP through HttpClient, finishing in the background.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; } = new byte[0];
        /// <summary>
        /// The bytes are always decoded as UTF-8 here, unlike Unity, which uses the charset named
        /// in the response's Content-Type when there is one.
        /// </summary>
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        HttpExchange _x;
        UnityWebRequestAsyncOperation _op;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
        /// <summary>A form-encoded POST of postData.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public void SetRequestHeader(string name, string value) { _headers[name] = value; }
        public string GetRequestHeader(string name) { return _headers.TryGetValue(name, out var v) ? v : null; }

        /// <summary>Starts the exchange; the operation's isDone turns true when it ends.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its fields cannot be altered");
            _op = new UnityWebRequestAsyncOperation { webRequest = this };
            var headers = new Dictionary<string, string>(_headers);
            if (uploadHandler?.contentType != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType;
            _x = new HttpExchange(url, method, uploadHandler?.data, headers, timeout, x =>
            {
                if (downloadHandler != null) { downloadHandler.data = x.bytes; downloadHandler.isDone = true; }
                _op.isDone = true;
            });
            return _op;
        }

        public bool isDone { get { return _x != null && _x.isDone; } }
        public bool isNetworkError { get { return isDone && _x.networkError; } }
        public bool isHttpError { get { return isDone && !_x.networkError && _x.error != null; } }
        public long responseCode { get { return isDone ? _x.responseCode : 0; } }
        /// <summary>Null on success; "HTTP/1.1 code reason" for a non-2xx reply; the failure for no reply.</summary>
        public string error { get { return !isDone ? null : isHttpError ? _x.status : _x.error; } }
        /// <summary>
        /// Progress jumps from 0 to 1 only when the exchange ends, unlike Unity, which reports the
        /// fraction received while downloading.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : 0f; } }

        public Dictionary<string, string> GetResponseHeaders() { return isDone && !_x.networkError ? new Dictionary<string, string>(_x.headers, StringComparer.OrdinalIgnoreCase) : null; }
        public string GetResponseHeader(string name)
        {
            var h = GetResponseHeaders();
            return h != null && h.TryGetValue(name, out var v) ? v : null;
        }

        public void Abort() { _x?.Abort(); }
        public void Dispose() { if (_x != null && !_x.isDone) _x.Abort(); }
    }
}
