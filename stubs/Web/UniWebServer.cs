// Stand-in for UniWebServer (embedded HTTP server package for Unity, not available here): a real HTTP/1.1 server on a TcpListener.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace UniWebServer
{
    public partial class Headers
    {
        readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public void Add(string name, string value)
        {
            lock (entries) entries.Add(new KeyValuePair<string, string>(name, value ?? ""));
        }

        public void Set(string name, string value)
        {
            lock (entries)
            {
                entries.RemoveAll(e => string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase));
                entries.Add(new KeyValuePair<string, string>(name, value ?? ""));
            }
        }

        public string Get(string name)
        {
            lock (entries)
                foreach (var e in entries)
                    if (string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase)) return e.Value;
            return "";
        }

        public bool Contains(string name)
        {
            lock (entries) return entries.Exists(e => string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void AddHeaderLine(string line)
        {
            int colon = line.IndexOf(':');
            if (colon > 0) Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
        }

        // The header block: one "Name: value\r\n" line per entry.
        public override string ToString()
        {
            var sb = new StringBuilder();
            lock (entries)
                foreach (var e in entries) sb.Append(e.Key).Append(": ").Append(e.Value).Append("\r\n");
            return sb.ToString();
        }
    }

    public partial class Response
    {
        public int statusCode = 404;
        public string message = "Not Found";
        public Headers headers = new Headers();
        public MemoryStream stream = new MemoryStream();

        public void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] bytes)
        {
            if (bytes != null) stream.Write(bytes, 0, bytes.Length);
        }
    }

    public partial class Request
    {
        public string method, path, protocol, body;
        public Uri uri;
        public Headers headers = new Headers();
        public NetworkStream stream;
        internal TcpClient client;
        internal bool closed;

        // Sends the response: status line, its headers (with Content-Length and Connection: close added when missing), then its body.
        public void Write(Response response)
        {
            if (closed || stream == null) return;
            byte[] body = response.stream.ToArray();
            if (!response.headers.Contains("Content-Length")) response.headers.Set("Content-Length", body.Length.ToString());
            if (!response.headers.Contains("Connection")) response.headers.Set("Connection", "close");
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + response.statusCode + " " + response.message + "\r\n" + response.headers + "\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            try { stream?.Close(); } catch (Exception) { }
            try { client?.Close(); } catch (Exception) { }
        }
    }

    public partial class WebServer : IDisposable
    {
        public readonly int port;
        public readonly int workerThreads;
        public readonly bool processRequestsInMainThread;
        public bool logRequests = true;

        public event Action<Request, Response> HandleRequest;

        TcpListener listener;
        Thread acceptThread;
        readonly List<Thread> workers = new List<Thread>();
        BlockingCollection<TcpClient> pending;
        readonly Queue<Request> mainThreadRequests = new Queue<Request>();

        public WebServer(int port, int workerThreads, bool processRequestsInMainThread)
        {
            this.port = port;
            this.workerThreads = Math.Max(1, workerThreads);
            this.processRequestsInMainThread = processRequestsInMainThread;
        }

        // Listens on every interface (IPv4 and IPv6 when the machine has it); a port in use throws SocketException.
        public void Start()
        {
            if (listener != null) return;
            TcpListener l;
            try
            {
                l = new TcpListener(IPAddress.IPv6Any, port);
                l.Server.DualMode = true;
                l.Start(16);
            }
            catch (SocketException ex) when (ex.SocketErrorCode != SocketError.AddressAlreadyInUse)
            {
                l = new TcpListener(IPAddress.Any, port);
                l.Start(16);
            }
            listener = l;
            var queue = pending = new BlockingCollection<TcpClient>();
            for (int i = 0; i < workerThreads; i++)
            {
                var t = new Thread(() => Work(queue)) { IsBackground = true, Name = "WebServer worker" };
                workers.Add(t);
                t.Start();
            }
            acceptThread = new Thread(() => Accept(l, queue)) { IsBackground = true, Name = "WebServer accept" };
            acceptThread.Start();
        }

        public void Stop()
        {
            TcpListener l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); } catch (Exception) { }
            pending.CompleteAdding();
            while (pending.TryTake(out TcpClient c)) c.Close();
            workers.Clear();
            lock (mainThreadRequests)
            {
                foreach (Request r in mainThreadRequests) r.Close();
                mainThreadRequests.Clear();
            }
        }

        public void Dispose() => Stop();


        void Accept(TcpListener l, BlockingCollection<TcpClient> queue)
        {
            while (true)
            {
                TcpClient c;
                try { c = l.AcceptTcpClient(); }
                catch (Exception) { return; }
                try { queue.Add(c); }
                catch (InvalidOperationException) { c.Close(); return; }
            }
        }

        void Work(BlockingCollection<TcpClient> queue)
        {
            foreach (TcpClient c in queue.GetConsumingEnumerable())
            {
                Request req = null;
                try
                {
                    req = Read(c);
                    if (req == null) { c.Close(); continue; }
                    if (processRequestsInMainThread)
                    {
                        lock (mainThreadRequests) mainThreadRequests.Enqueue(req);
                        continue;
                    }
                }
                catch (Exception) { c.Close(); continue; }
                Process(req);
            }
        }

        // Parses the request line, the headers and a Content-Length body; null for anything that is not HTTP.
        Request Read(TcpClient c)
        {
            c.ReceiveTimeout = 10000;
            c.SendTimeout = 10000;
            NetworkStream s = c.GetStream();
            string first = ReadLine(s);
            if (string.IsNullOrEmpty(first)) return null;
            string[] parts = first.Split(' ');
            if (parts.Length != 3) return null;
            var req = new Request { method = parts[0], path = parts[1], protocol = parts[2], stream = s, client = c };
            for (int n = 0; n < 200; n++)
            {
                string line = ReadLine(s);
                if (string.IsNullOrEmpty(line)) break;
                req.headers.AddHeaderLine(line);
            }
            if (req.path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || req.path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                req.uri = new Uri(req.path);
            else
                req.uri = new Uri("http://" + IPAddress.Any + ":" + port + (req.path.StartsWith("/") ? req.path : "/" + req.path));
            if (int.TryParse(req.headers.Get("Content-Length"), out int length) && length > 0)
            {
                byte[] data = new byte[length];
                int got = 0;
                while (got < length)
                {
                    int r = s.Read(data, got, length - got);
                    if (r <= 0) break;
                    got += r;
                }
                req.body = Encoding.UTF8.GetString(data, 0, got);
            }
            return req;
        }

        static string ReadLine(NetworkStream s)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 65536)
            {
                int b = s.ReadByte();
                if (b < 0) { if (bytes.Count == 0) return null; break; }
                if (b == '\n') break;
                bytes.Add((byte)b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        // Hands the request to the handler; unless the handler closed the connection itself, what it put in the response is sent.
        void Process(Request req)
        {
            var res = new Response();
            try
            {
                HandleRequest?.Invoke(req, res);
                if (!req.closed) req.Write(res);
            }
            catch (Exception ex)
            {
                if (!(ex is IOException || ex is ObjectDisposedException || ex is SocketException)) Debug.LogException(ex);
            }
            finally
            {
                req.Close();
            }
            if (logRequests) Debug.Log(res.statusCode + " " + req.path);
        }
    }
}
