// Stand-in for UnityEngine.Networking's UnityWebRequest and its handlers (Unity engine, not available here): real HTTP over HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            ConnectTimeout = TimeSpan.FromSeconds(30),
        })
        { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        CancellationTokenSource cancel;
        volatile bool done, aborted, started;
        long contentLength = -1;
        long received;

        public string url { get; set; }
        public Uri uri { get => url == null ? null : new Uri(url); set => url = value?.ToString(); }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => done;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public float downloadProgress => done ? 1f : !started ? -1f : contentLength > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / contentLength) : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri?.ToString(), method, downloadHandler, uploadHandler) { }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri?.ToString());
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        // As Unity does, the string body is URL-encoded and sent as a form.
        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData)))
            { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }


        // Starts the request in the background; isDone turns true when it has finished, failed or been aborted.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (started) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            started = true;
            var op = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Action frameEnded = null;
            frameEnded = () => { if (done) { StandIn.Engine.FrameEnded -= frameEnded; op.Complete(); } };
            StandIn.Engine.FrameEnded += frameEnded;
            CancellationToken token = cancel.Token;
            Task.Run(() => Run(token));
            return op;
        }

        async Task Run(CancellationToken token)
        {
            try
            {
                if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri target) || (target.Scheme != "http" && target.Scheme != "https"))
                {
                    Finish(Result.ConnectionError, 0, "Cannot resolve destination host");
                    return;
                }
                using (var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target))
                {
                    if (uploadHandler?.data != null)
                    {
                        msg.Content = new ByteArrayContent(uploadHandler.data);
                        msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                    }
                    if (!requestHeaders.ContainsKey("User-Agent"))
                        msg.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/" + Application.unityVersion + " (UnityWebRequest/1.0)");
                    foreach (var h in requestHeaders)
                    {
                        if (msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                        if (msg.Content == null) msg.Content = new ByteArrayContent(new byte[0]);
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (HttpResponseMessage res = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in res.Headers.Concat(res.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                        responseHeaders = headers;
                        responseCode = (long)res.StatusCode;
                        contentLength = res.Content.Headers.ContentLength ?? -1;
                        if (contentLength >= 0) downloadHandler?.ReceiveContentLengthHeader((ulong)contentLength);
                        using (Stream body = await res.Content.ReadAsStreamAsync(token))
                        {
                            byte[] buffer = new byte[65536];
                            int n;
                            while ((n = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            {
                                Interlocked.Add(ref received, n);
                                if (downloadHandler != null && !downloadHandler.ReceiveData(buffer, n))
                                {
                                    Finish(Result.DataProcessingError, responseCode, "Download handler refused data");
                                    return;
                                }
                            }
                        }
                        downloadHandler?.CompleteContent();
                        if (responseCode >= 400)
                            Finish(Result.ProtocolError, responseCode, "HTTP/1.1 " + responseCode + " " + res.ReasonPhrase);
                        else
                            Finish(Result.Success, responseCode, null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, responseCode, aborted ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException ex) when (ex.HttpRequestError == HttpRequestError.NameResolutionError)
            {
                Finish(Result.ConnectionError, 0, "Cannot resolve destination host");
            }
            catch (HttpRequestException ex) when (ex.HttpRequestError == HttpRequestError.SecureConnectionError)
            {
                Finish(Result.ConnectionError, 0, "Unable to complete SSL connection");
            }
            catch (HttpRequestException ex) when (ex.HttpRequestError == HttpRequestError.ConnectionError)
            {
                Finish(Result.ConnectionError, 0, "Cannot connect to destination host");
            }
            catch (Exception ex)
            {
                Finish(Result.ConnectionError, responseCode, ex is HttpRequestException || ex is IOException ? "Received no data in response" : ex.Message);
            }
        }

        void Finish(Result outcome, long code, string message)
        {
            if (done) return;
            if (outcome == Result.ConnectionError) downloadHandler?.Aborted();
            responseCode = code;
            error = message;
            result = outcome;
            done = true;
        }

        public void Abort()
        {
            if (done) return;
            aborted = true;
            if (cancel != null) { try { cancel.Cancel(); } catch (ObjectDisposedException) { } }
            else Finish(Result.ConnectionError, 0, "Request aborted");
        }

        public void Dispose()
        {
            if (started && !done) Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone => webRequest.isDone;
        public override float progress => webRequest.isDone ? 1f : Math.Max(0f, webRequest.downloadProgress);
    }

    public partial class DownloadHandler : IDisposable
    {
        readonly MemoryStream buffer = new MemoryStream();
        public bool isDone { get; private set; }
        public byte[] data => GetData();
        public string text => GetText();
        public string error { get; internal set; }

        protected virtual byte[] GetData() { lock (buffer) return buffer.ToArray(); }
        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }
        protected internal virtual bool ReceiveData(byte[] data, int dataLength)
        {
            lock (buffer) buffer.Write(data, 0, dataLength);
            return true;
        }
        protected internal virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected internal virtual void CompleteContent() { isDone = true; }
        internal virtual void Aborted() { isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    // The texture is made from the downloaded bytes on first access, on the caller's thread.
    public sealed partial class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable argument is ignored in this stub. In Unity it decides whether the texture's
        /// pixel data stays readable from scripts after it is loaded.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (tex == null && isDone)
                {
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(GetData());
                }
                return tex;
            }
        }
    }

    // Writes the body to a file as it arrives; an aborted or failed download removes the file when removeFileOnAbort is set.
    public sealed partial class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        readonly bool append;
        FileStream file;
        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append)
        {
            this.path = path; this.append = append;
        }
        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
        protected override string GetText() => throw new NotSupportedException("String access is not supported");
        protected internal override bool ReceiveData(byte[] data, int dataLength)
        {
            Open();
            file.Write(data, 0, dataLength);
            return true;
        }
        protected internal override void CompleteContent()
        {
            Open();
            Close();
            base.CompleteContent();
        }
        internal override void Aborted()
        {
            Close();
            if (removeFileOnAbort) { try { File.Delete(path); } catch (Exception) { } }
            base.Aborted();
        }
        /// <summary>
        /// The file is opened, and so created, only when the first data or the end of the body
        /// arrives. Unity creates it when the handler is constructed. Here, a request that fails
        /// before any data arrives creates no file.
        /// </summary>
        void Open()
        {
            if (file != null) return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }
        void Close()
        {
            file?.Dispose();
            file = null;
        }
        public override void Dispose() => Close();
    }

    public partial class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
