/*
 * Runs a small HTTP server on the same port number as the LiteNetLib transport. It answers
 * "/handshake" with a fixed reply, streams files from Saved Data/Cache under the process's working
 * directory, and returns 404 for everything else. ServerStart resolves the root once, replaces any
 * running server and routes each request to HandleRequest, which writes and closes each response
 * itself.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UniWebServer;
using System;
using Mirror.LiteNetLib4Mirror;

public class WebServer
{
    private static UniWebServer.WebServer server;
    private static string serverRoot;

    private static void Init()
    {
        // The root is captured once, so later changes to the working directory do not move it.
        if (!string.IsNullOrEmpty(serverRoot)) return;
        serverRoot = Path.GetFullPath(".");
    }

    public static void ServerStart()
    {
        Init();

        // Disposes any running server before creating the new one, so a restart does not leave a
        // second server on the port.
        ServerStop();
        server = new UniWebServer.WebServer(LiteNetLib4MirrorTransport.Singleton.port, 2, false) { logRequests = false };
        server.HandleRequest += HandleRequest;
        server.Start();
    }

    public static void ServerStop()
    {
        if (server != null)
        {
            server.Dispose();
            server = null;
        }
    }

    void OnApplicationQuit() => ServerStop();

    /// <summary>
    /// Resolving both paths in full collapses ".." segments before the comparison. The trailing
    /// separator stops a sibling folder such as "CacheOld" from matching. Any exception while
    /// resolving the path counts as outside the cache.
    /// </summary>
    private static bool IsInsideCache(string filePath)
    {
        try
        {
            string cacheRoot = Path.GetFullPath(Path.Combine(serverRoot, "Saved Data", "Cache")) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(cacheRoot, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    static void HandleRequest(Request request, Response response)
    {
        // Get the local path of the request's URI, and then combine it with the server's root path.
        string localPath = Uri.UnescapeDataString(request.uri.LocalPath);
        // Unescaping turns "%20" into a space, so "/Saved%20Data/Cache/x.png" maps to serverRoot
        // followed by "/Saved Data/Cache/x.png".
        string filePath = serverRoot + localPath;

        // Both checks must pass: a case-insensitive prefix test on the request path and a test on
        // where the path actually resolves.
        bool isInCache = localPath.StartsWith("/Saved Data/Cache/", true, CultureInfo.InvariantCulture) && IsInsideCache(filePath);

        if (localPath == "/handshake")
        {
            response.statusCode = 264;
            response.message = "handshake";
            response.headers.Add("Content-Type", "text/plain; charset=UTF-8");
            response.Write("handshake");
            // This branch closes the request itself, because the return skips the Close at the
            // end.
            request.Write(response);
            request.Close();
            return;
        }

        if (isInCache && File.Exists(filePath))
        {
            // Set default headers.
            response.statusCode = 200;
            response.message = "OK";
            response.headers.Add("Content-Type", MimeTypeMap.GetMimeType(Path.GetExtension(filePath)));
            using (FileStream stream = File.OpenRead(filePath))
            {
                response.headers.Add("Content-Length", stream.Length.ToString());

                using (BinaryWriter writer = new BinaryWriter(request.stream))
                {
                    // Disable keep-alive HTTP connections.
                    response.headers.Set("Connection", "Close");
                    request.headers.Set("Content-Length", response.stream.Length.ToString());

                    // The status line and headers are written by hand as ASCII. The file bytes are
                    // then copied straight to the connection rather than through the response
                    // body.
                    string headers = $"HTTP/1.1 {response.statusCode} {response.message}\r\n{response.headers}\r\n";
                    byte[] buffer = Encoding.ASCII.GetBytes(headers);
                    writer.Write(buffer);
                    stream.CopyTo(request.stream);
                    stream.Flush();
                }
            }
        }
        else
        {
            response.statusCode = 404;
            response.message = "Not Found";
            response.headers.Add("Content-Type", "text/plain; charset=UTF-8");
            // The 404 body repeats the requested path in its still-escaped form.
            response.Write(request.uri.LocalPath + " not found.");
            request.Write(response);
        }

        request.Close();
    }
}
