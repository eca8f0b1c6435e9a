/*
 * Wraps a UdpClient as an IUdpChannel: receives pass straight through, and failed sends report
 * zero bytes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

public sealed class UdpChannel(UdpClient client) : IUdpChannel, IDisposable
{
    /// <summary>
    /// Disposing the channel also disposes the client given to the constructor.
    /// </summary>
    public void Dispose() => client.Dispose();

    public ValueTask<UdpReceiveResult> ReceiveAsync(CancellationToken cancellationToken) =>
        client.ReceiveAsync(cancellationToken);

    public async Task<int> SendAsync(byte[] data, int size, IPEndPoint endPoint)
    {
        try
        {
            return await client.SendAsync(data, size, endPoint);
        }
        catch
        {
            // Every send exception ends here as a count of 0.
            return 0;
        }
    }
}
