/*
 * Sends and receives ASCII text lines over a socket, each line ending in a terminator sequence.
 * Sends format a string, append the terminator and write it out at once. ReadLine takes complete
 * lines from a pending string and starts at most one asynchronous receive at a time. The receive's
 * callback appends the decoded bytes and signals an event. ReadLine and receiveCallback share the
 * receiving and receivingFailed flags, the event and the pending string.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using ToolsResources;

internal sealed class LineSocket
{
    readonly Socket s;
    bool receiving;
    readonly byte[] receivingBuffer;
    bool receivingFailed;
    readonly ManualResetEvent receivingCompleted = new ManualResetEvent(false);
    string pendingReceivedData = string.Empty;

    public LineSocket(Socket socket)
    {
        s = socket;
        // This timeout covers synchronous Receive calls such as those in DrainSocket; it does not
        // limit BeginReceive.
        s.ReceiveTimeout = 1000;
        receivingBuffer = new byte[10000];
    }

    public void SendFormatted(string format, object[] args)
    {
        string s1 = string.Format(format, args);
        byte[] buffer = System.Text.Encoding.ASCII.GetBytes(s1 + Globals.CommunicationSequenceTerminator);

        s.Send(buffer);
    }

    public void SendLine()
    {
        SendFormatted(string.Empty, Array.Empty<object>());
    }

    public void DrainSocket()
    {
        byte[] buffer = new byte[1];
        while(s.Available != 0)
            s.Receive(buffer);
        // Buffered partial text is dropped too, so old bytes cannot join the next line read.
        pendingReceivedData = string.Empty;
    }

    void receiveCallback(IAsyncResult ar)
    {
        int bytesReceived = 0;
        // This return sits outside the try, so the finally does not run and the event is not set.
        if(!receiving)
            return;
        try
        {
            bytesReceived = s.EndReceive(ar);
            receiving = false;
            // A zero-byte read means the peer closed the connection; ReadLine turns the flag into
            // a SocketException.
            if (bytesReceived < 1)
            {
                receivingFailed = true;
                return;
            }

            pendingReceivedData += System.Text.Encoding.ASCII.GetString(receivingBuffer, 0, bytesReceived);
        }
        catch
        {
            receivingFailed = true;
            return;
        }
        finally
        {
            // Runs on every path past the early return, including failures, so ReadLine's wait
            // always wakes.
            receivingCompleted.Set();
        }
    }

    string tryPopData()
    {
        int sdi = pendingReceivedData.IndexOf(Globals.CommunicationSequenceTerminator);
        if (sdi == -1)
            return null;
        string data = pendingReceivedData[..sdi];
        // The step of 2 drops a two-character terminator: "abc" plus terminator plus "de" gives
        // sdi 3, returns "abc" and keeps "de".
        pendingReceivedData = pendingReceivedData[(sdi + 2)..];
        return data;
    }

    public string ReadLine()//NOTE: sharing the same socket between different threads would be unstable on socket's disposion
    {
        int ticks = Environment.TickCount;
        string data;
        bool received;
        do
        {
            data = tryPopData();
            if (data != null)
                return data;
            if (!s.Connected)
                throw new SocketException();
            // The overall 10 s limit only applies while data keeps arriving without a terminator.
            // A silent peer ends the loop after one 2.5 s wait instead.
            if (Environment.TickCount - ticks > 1000 * 10)
                return null;

            if (!receiving)
            {
                receiving = true;
                s.BeginReceive(receivingBuffer, 0, receivingBuffer.Length, SocketFlags.None, receiveCallback, null);//When you dispose/close a socket which is involved in a BeginReceive/BeginAccept operation, the respective callback fires. Feature? Bug? [https://stackoverflow.com/questions/9801200/c-sharp-socket-close]
            }
            received = receivingCompleted.WaitOne(2500, false);
            if (receivingFailed)
                throw new SocketException();
            // Reset before the next round so the next WaitOne blocks until a new callback fires.
            receivingCompleted.Reset();
        } while (received);
        // a receive still outstanding completes in receiveCallback, which keeps its data for the next call

        return null;
    }
}
