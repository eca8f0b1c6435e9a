using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RemoteDeviceStandIn;

// The virtual serial port: the device's serial ports, opened for a client by a configuration
// request (SerialPortConfig, Request) and released by an update (Update); a port already opened is
// refused (RemotePortInUse). An opened port is served by the serial bridge on 127.0.0.1:7777,
// which reads the line settings the client's driver sends and echoes the data back (a loopback
// plug on the port).
internal sealed partial class RemoteDevice
{
    public const int SerialBridgePort = 7777;

    private static readonly object SerialBridgeGate = new();
    private static TcpListener? _serialBridge;
    private static readonly List<RemoteDevice> SerialBridgeDevices = new();

    /// <summary>The device's serial ports that are open, with the configuration they were opened with.</summary>
    public Dictionary<string, UserSettings> OpenSerialPorts { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The line settings each bridge link announced.</summary>
    public List<string> SerialBridgeLinks { get; } = new();

    partial void AddSerialHandlers()
    {
        On(ChannelEvent.SerialPortConfig, (link, message) =>
        {
            var request = message.Read<UserSettings>();
            var error = ErrorCode.NoError;
            lock (OpenSerialPorts)
            {
                if (request.Owner == ConfigOperation.Request)
                {
                    if (OpenSerialPorts.ContainsKey(request.Name ?? string.Empty))
                    {
                        error = ErrorCode.RemotePortInUse;
                    }
                    else
                    {
                        try
                        {
                            StartSerialBridge();
                            OpenSerialPorts[request.Name ?? string.Empty] = request;
                        }
                        catch (SocketException)
                        {
                            error = ErrorCode.ConnectToRemotePortFailed;
                        }
                    }
                }
                else
                {
                    OpenSerialPorts.Remove(request.Name ?? string.Empty);
                }
            }

            link.Send(ChannelEvent.SerialPortConfig, new SerialPortConfigResult { Operation = request.Owner, Error = error });
        });
    }

    /// <summary>One bridge listens for the process; a link is logged by the devices that opened a port.</summary>
    private void StartSerialBridge()
    {
        lock (SerialBridgeGate)
        {
            if (!SerialBridgeDevices.Contains(this))
            {
                SerialBridgeDevices.Add(this);
            }

            if (_serialBridge != null)
            {
                return;
            }

            // The port is fixed (the client names it): another process may hold it for a while.
            var listener = new TcpListener(IPAddress.Loopback, SerialBridgePort);
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    listener.Start();
                    break;
                }
                catch (SocketException) when (attempt < 50)
                {
                    System.Threading.Thread.Sleep(200);
                }
            }

            _serialBridge = listener;
        }

        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _serialBridge.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        var settings = new List<byte>();
                        var one = new byte[1];
                        while (await stream.ReadAsync(one) == 1 && one[0] != (byte)'\n')
                        {
                            settings.Add(one[0]);
                        }

                        lock (SerialBridgeGate)
                        {
                            foreach (var device in SerialBridgeDevices)
                            {
                                lock (device.SerialBridgeLinks)
                                {
                                    device.SerialBridgeLinks.Add(System.Text.Encoding.ASCII.GetString(settings.ToArray()));
                                }
                            }
                        }

                        await stream.CopyToAsync(stream);
                    }
                });
            }
        });
    }

}
