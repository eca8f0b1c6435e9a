/*
 * Bridges WebSocket clients to one fixed TCP endpoint, for example letting a browser page reach a
 * raw TCP service. The constructor binds an HttpListener to the first free localhost port in a
 * short run starting at a random base. RunAsync then accepts connections until Stop cancels the
 * shared token. It refuses plain HTTP requests and foreign origins, and hands each accepted socket
 * to its own SocketSession. A session opens a fresh TCP connection and copies bytes both ways in
 * two concurrent loops until either side closes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

public sealed class WebSocketServer
{
    /// <summary>
    /// Every accepted WebSocket is bridged to this host and port, and each session opens its own
    /// TCP connection to it.
    /// </summary>
    readonly string targetHost;
    readonly int targetPort;
    readonly HttpListener listener;
    /// <summary>
    /// Shared by the accept loop and every running session, so one Cancel in Stop winds all of them
    /// down.
    /// </summary>
    readonly CancellationTokenSource cancellation = new CancellationTokenSource();
    /// <summary>
    /// Stays -1 until a bind succeeds, and the constructor throws if none does.
    /// </summary>
    int port = -1;

    public WebSocketServer(string host, int hostPort)
    {
        targetHost = host;
        targetPort = hostPort;
        Random random = new Random();
        int attempt;
        int candidatePort;
        int maxAttempts = 100;
        bool bound = false;
        // The base is drawn from 5000 to 7999 and up to 100 consecutive ports are tried, so a base
        // of 6123 tries 6123 through 6222.
        int basePort = random.Next(5000, 8000);
        for (attempt = 0; attempt < maxAttempts; attempt++)
        {
            candidatePort = basePort + attempt;
            string prefix = $"http://localhost:{candidatePort}/";
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add(prefix);
                // Start throws HttpListenerException when the prefix is taken, which jumps to the
                // catch and the next port. Success falls through to the break below.
                listener.Start();
                bound = true;
                Port = candidatePort;
                Log.Logger.Information($"Started WebSocket server on port {candidatePort}");
            }
            catch (HttpListenerException)
            {
                Log.Logger.Warning($"Port {candidatePort} unavailable, trying next");
                continue;
            }
            break;
        }
        if (!bound)
        {
            throw new InvalidOperationException($"Could not bind to any port in range 5000-{maxAttempts}");
        }
    }

    public int Port
    {
        get
        {
            return port;
        }
        private set
        {
            port = value;
        }
    }

    public async Task RunAsync()
    {
        try
        {
            while (!cancellation.Token.IsCancellationRequested)
            {
                Task<HttpListenerContext> contextTask = listener.GetContextAsync();
                // Task.Delay(-1) never finishes on its own and completes only when the token is
                // cancelled. If WhenAny returns it, Stop was called, and the continue lets the
                // loop condition end the loop.
                if (await Task.WhenAny(contextTask, Task.Delay(-1, cancellation.Token)) != contextTask)
                {
                    continue;
                }
                HttpListenerContext context = contextTask.Result;
                if (!context.Request.IsWebSocketRequest)
                {
                    // Plain HTTP requests get 400 and are closed, and the loop goes back to
                    // accepting.
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }
                // A browser names the page that opens the socket: only the viewer's page
                // (WebViewWindow, served as vnc.example on this port) may use the bridge.
                string origin = context.Request.Headers["Origin"];
                // A request with no Origin header, such as one from a non-browser client, passes
                // this check. Only a present but different origin gets 403.
                if (origin != null && origin != $"http://vnc.example:{Port}")
                {
                    context.Response.StatusCode = 403;
                    context.Response.Close();
                    continue;
                }
                HttpListenerWebSocketContext webSocketContext;
                try
                {
                    // A null subprotocol means the server agrees to no subprotocol. A failed
                    // handshake is logged and drops only this client.
                    webSocketContext = await context.AcceptWebSocketAsync(null);
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    continue;
                }
                SocketSession session = new SocketSession(targetHost, targetPort);
                // The session task is discarded rather than awaited, so accepting resumes at once
                // and sessions run concurrently.
                _ = Task.Run(async () => await session.ProcessAsync(webSocketContext.WebSocket, cancellation.Token));
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            LogError(ex);
        }
    }

    public void Stop()
    {
        Log.Logger.Information("Stopping WebSocket server");
        // Cancelling first means the accept loop sees the request when the listener stops.
        cancellation.Cancel();
        listener.Stop();
    }

    static void LogError(Exception exception)
    {
        ILogger logger = Log.Logger;
        logger.Error($"Error in streaming mirror server: {exception}");
    }

    sealed class SocketSession
    {
        private string host;

        private int port;

        public SocketSession(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public async Task ProcessAsync(WebSocket socket, CancellationToken token)
        {
            using (TcpClient client = new TcpClient())
            {
                await client.ConnectAsync(host, port);
                NetworkStream stream = client.GetStream();
                // One loop handles each direction. WhenAll waits for both before the using block
                // disposes the TcpClient.
                Task item = Task.Run(async () => await ForwardStreamToSocketAsync(socket, stream, token));
                Task item2 = Task.Run(async () => await ForwardSocketToStreamAsync(socket, stream, token));
                await Task.WhenAll(item, item2);
                Log.Information("Connection closed");
            }
        }

        private static async Task ForwardStreamToSocketAsync(WebSocket socket, NetworkStream stream, CancellationToken token)
        {
            // Each TCP read sends up to 1 MiB (1048576 bytes) at once.
            byte[] buffer = new byte[1048576];
            try
            {
                while (true)
                {
                    int read = await stream.ReadAsync((Memory<byte>)buffer, token);
                    if (read == 0)
                    {
                        // Zero bytes read means the TCP peer closed. CloseOutputAsync sends only
                        // the close frame and leaves receiving open, so the other loop can finish
                        // normally.
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, token);
                        break;
                    }
                    // Each read becomes one complete binary message, so message boundaries follow
                    // TCP read sizes, not any framing of the data itself.
                    await socket.SendAsync(new ArraySegment<byte>(buffer, 0, read), WebSocketMessageType.Binary, true, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private static async Task ForwardSocketToStreamAsync(WebSocket socket, NetworkStream stream, CancellationToken token)
        {
            byte[] buffer = new byte[1048576];
            try
            {
                try
                {
                    while (true)
                    {
                        // A large WebSocket message may arrive over several receives. Each piece
                        // is written to TCP as it comes, using only result.Count bytes.
                        WebSocketReceiveResult result = await socket.ReceiveAsync((ArraySegment<byte>)buffer, token);
                        if (result.CloseStatus.HasValue)
                        {
                            break;
                        }
                        await stream.WriteAsync(buffer, 0, result.Count, token);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            }
            finally
            {
                // This runs after a close frame, a cancellation or an error. Closing the stream
                // ends the TCP connection, so the opposite loop's read stops too.
                stream.Close();
                if (socket.State != WebSocketState.Closed)
                {
                    // CancellationToken.None lets the closing handshake still run after the shared
                    // token has been cancelled.
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, StringDecoder.GetString(1375969107), CancellationToken.None);
                }
            }
        }
    }
}
