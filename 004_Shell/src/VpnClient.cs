/*
 * Runs a VPN client session through a polling state machine in connectionLoop. The machine steps
 * from stopped through peer connect, routing rules, firewall rule exchange and address setup to
 * startup, and SetEnabled tears it all down again. Once started, packets read from the virtual
 * adapter are filtered and sent over the connection, and packets from the connection are filtered
 * and written to the adapter. Fragments are reassembled per direction before the firewall check. A
 * background keep-alive thread sends a fixed packet about every five seconds, and the receive
 * handlers drop that packet. ToggleConnection only changes requestedStatus; the loop compares it
 * with vpnStatus and acts on the difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Shell;

internal sealed partial class VpnClient : VpnConnectionBase
{
    /// <summary>
    /// Multicast delegate of status listeners, replaced as a whole by compare-and-swap in
    /// AddStatusListener and RemoveStatusListener rather than under a lock.
    /// </summary>
    private StatusListener statusListeners;
    /// <summary>
    /// Transport to the peer, set by onConnectionEstablished; the CS1 step waits until it is
    /// non-null, and SetEnabled disposes it and sets it back to null.
    /// </summary>
    private IConnection connection;
    private IPEndPoint remoteEndPoint;
    /// <summary>
    /// Port taken from the established connection and used as the Id of every adapter configuration
    /// frame.
    /// </summary>
    private int port;
    private Thread keepAliveThread;
    /// <summary>
    /// Tick value of the last successful keep-alive send. The keep-alive loop compares it against
    /// PlatformHelper.GetTickCount().
    /// </summary>
    private int lastKeepAliveTick;
    /// <summary>
    /// Bytes sent by keepAliveLoop; both receive handlers compare incoming data with it and drop
    /// matches instead of forwarding them.
    /// </summary>
    private byte[] keepAlivePacket;
    private Thread connectionThread;
    private bool isDisposed;
    /// <summary>
    /// Target state set by startConnection and SetEnabled; connectionLoop compares it with
    /// vpnStatus and moves toward it.
    /// </summary>
    private VpnStatus requestedStatus;
    private RuleFlags ruleFlags;
    /// <summary>
    /// Parallel arrays filled by GetStartingUpIp: entry i of vpnMasks is the mask for entry i of
    /// vpnAddresses, both as 32-bit values.
    /// </summary>
    private uint[] vpnAddresses;
    private uint[] vpnMasks;
    private IDeviceChannel channel;
    private ErrorCodeKind errorCode;
    /// <summary>
    /// When true at the CS32_SetIP step, the loop fails the connection with WfpMethodException
    /// instead of configuring addresses.
    /// </summary>
    private bool needStop;
    private FirewallFilter firewallFilter;
    /// <summary>
    /// Fragment reassembly state, one manager per direction, recreated on every startConnection so
    /// no partial fragments survive between sessions.
    /// </summary>
    private SessionManager inboundSessions;
    private SessionManager outboundSessions;
    private TrafficMonitor trafficMonitor;
    /// <summary>
    /// Addresses that inbound packets are checked against in isPacketAllowed; set from vpnAddresses
    /// once the adapter addresses are known.
    /// </summary>
    private uint[] configuredAddresses;
    private bool firewallMetricsReceived;
    private bool firewallRulesSent;
    private bool routingRulesReceived;
    /// <summary>
    /// Set once GetStartingUpIp has applied addresses, so that SetEnabled knows to switch the
    /// adapter back to DHCP.
    /// </summary>
    private bool staticAddressSet;
    private List<RoutingRuleInfo> routingRules;
    private ConnectionState connectionStep;
    private readonly OwnedName vpnDisconnection;
    /// <summary>
    /// Guards Dispose5, while isDisposed is what ends connectionLoop.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Serialises SetEnabled, which can be entered from the loop thread, receive callbacks and
    /// error reports at the same time.
    /// </summary>
    private readonly object syncRoot = new object();

    public override void AddStatusListener(StatusListener listener)
    {
        // Lock-free update: combine with the snapshot, then publish only if the field still holds
        // that snapshot, otherwise retry with the value another thread wrote.
        StatusListener current = statusListeners;
        StatusListener previous;
        do
        {
            previous = current;
            StatusListener combined = (StatusListener)Delegate.Combine(previous, listener);
            current = Interlocked.CompareExchange(ref statusListeners, combined, previous);
        } while (current != previous);
    }

    public override void RemoveStatusListener(StatusListener listener)
    {
        // Same compare-and-swap retry as AddStatusListener, with Delegate.Remove instead of
        // Combine.
        StatusListener current = statusListeners;
        StatusListener previous;
        do
        {
            previous = current;
            StatusListener remaining = (StatusListener)Delegate.Remove(previous, listener);
            current = Interlocked.CompareExchange(ref statusListeners, remaining, previous);
        } while (current != previous);
    }

    public TrafficMonitor statistics
    {
        get { return trafficMonitor; }

        set { trafficMonitor = value; }
    }
    private ConnectionState CurrentStep
    {
        get
        {
            return connectionStep;
        }
        set
        {
            // Logs and raises the two change notifications only on a real change, so the loop
            // reassigning the same step every 50 ms raises nothing.
            if (this.connectionStep != value)
            {
                Serilog.Log.Logger.Debug(value.ToString());
                this.connectionStep = value;
                this.OnPropertyChanged(StringDecoder.GetString(1375946388));
                this.OnPropertyChanged(StringDecoder.GetString(1375961201));
            }
        }
    }
    public override int ConnectionProgress
    {
        // Progress as a percentage of the enum's numeric order: with eight names the divisor is 6,
        // so CS2_ObtainingRoutingRules (3) gives 300 / 6 = 50 and CS33_StartingUp (6) gives 100.
        get { return (int) CurrentStep * 100 / (Enum.GetNames(typeof(ConnectionState)).Length - 2); }
        // Progress is derived from CurrentStep only, so assignments are ignored.
        set { }
    }
    public override ErrorCodeKind ErrorCode
    {
        get
        {
            return errorCode;
        }
    }
    public override OwnedName VpnDisconnection
    {
        get
        {
            return vpnDisconnection;
        }
    }

    /// <summary>
    /// Captures the new transport and its endpoint details; the CS1 step of connectionLoop proceeds
    /// only after this has set connection.
    /// </summary>
    private void onConnectionEstablished(object sender, ConnectionEventArgs args)
    {
        TransportType = args.Session();
        connection = args.Request();
        remoteEndPoint = args.RemoteEndPoint();
        port = args.Port();
    }

    private void onConnectionClosed(object sender, EventArgs e)
    {
        SetEnabled(false);
    }
    private void onDeviceDataReceived(object sender, ProgressInfo message)
    {
        // Adapter data is forwarded only while started and connected; during setup or teardown it
        // is dropped.
        if (vpnStatus == VpnStatus.Started && connection != null)
        {
            processPacket(message.Buffer, message.Offset, message.Length, TrafficDirection.Outbound);
        }
    }
    private void onDeviceClosed(object sender, EventArgs e)
    {
        Serilog.Log.Logger.Error(StringDecoder.GetString(1375971706));
        SetEnabled(false);
    }
    /// <summary>
    /// Polls every 500 ms and sends once more than 5000 ms have passed since the last successful
    /// send; a failed send leaves the tick unchanged so the next pass retries. The loop ends when
    /// vpnStatus leaves Started.
    /// </summary>
    private void keepAliveLoop()
    {
        while (vpnStatus == VpnStatus.Started)
        {
            if (PlatformHelper.GetTickCount() - this.lastKeepAliveTick > 5000 && vpnStatus == VpnStatus.Started)
            { // 5sec
                try
                {
                    connection.Send(keepAlivePacket, 0, keepAlivePacket.Length);
                    this.lastKeepAliveTick = PlatformHelper.GetTickCount();
                }
                catch { }
            }
            Thread.Sleep(500);
        }
    }
    private void startTransport()
    {
        // Drops the session-status subscription added by startConnection before data starts
        // flowing.
        deviceContext.RemoveStatusChangedHandler(new Callback(OnSessionStatusChanged));
        // A framed stream delivers whole frames through its receive handler; other connections use
        // the plain data handler. SetEnabled removes whichever of the two was added here.
        if (connection is FramedStream framedStream)
            framedStream.AddReceiveHandler(new StateChangedHandler(onFramedDataReceived));
        else
            connection.AddDataHandler(new DataHandler(onConnectionDataReceived));
        connection.SetSession(connection.GetSession() | ConnectionOptions.ContinuousReceive);
        connection.TryFlush();
        // vpnStatus must be Started before the keep-alive thread starts, because keepAliveLoop
        // exits at once otherwise.
        vpnStatus = VpnStatus.Started;
        keepAliveThread = new Thread(keepAliveLoop) { IsBackground = true };
        keepAliveThread.Start();
        // Runs the device service check on its own thread but joins it, so IsVPNReady is set only
        // after the check, which sleeps about a second first.
        Thread checkThread = new Thread(checkDeviceService);
        checkThread.Start();
        checkThread.Join();
        IsVPNReady = true;
    }

    private void connectionLoop()
    {
        // Runs until releaseResources sets isDisposed, re-evaluating the state every 50 ms.
        while (!isDisposed)
        {
            switch (vpnStatus)
            {
                case VpnStatus.Stopped:
                    // A start request only moves the state to Pending; the actual setup happens
                    // step by step in the Pending branch.
                    if (requestedStatus == VpnStatus.Started)
                    {
                        Serilog.Log.Logger.Information(StringDecoder.GetString(1375971639));
                        vpnStatus = VpnStatus.Pending;
                    }
                    break;
                case VpnStatus.Started:
                    if (requestedStatus == VpnStatus.Stopped)
                        SetEnabled(false);
                    break;
                case VpnStatus.Pending:
                    switch (this.CurrentStep)
                    {
                        // Nothing to do here; this step ends the loop's part of the setup.
                        case ConnectionState.CS33_StartingUp:
                            break;
                        case ConnectionState.CS0_Stopped:
                            resetConnectionState();
                            // If the channel is already enabled before being opened, the attempt
                            // fails. SetEnabled resets the step to CS0_Stopped, so CS_Failed is
                            // assigned after it to stay visible.
                            if (channel.IsEnabled())
                            {
                                IsSameNetwork = true;
                                errorCode = ErrorCodeKind.VirtualAdapterInactive;
                                SetEnabled(false);
                                CurrentStep = ConnectionState.CS_Failed;
                                break;
                            }
                            channel.Open();
                            CurrentStep = ConnectionState.CS1_ConnectingP2P;
                            break;
                        case ConnectionState.CS1_ConnectingP2P:
                            // Waits for onConnectionEstablished to supply the connection before
                            // going further.
                            if (connection == null) break;
                            // A connected channel means routing rules must be obtained first, so
                            // the channel is closed and CS2 waits for routingRulesReceived;
                            // otherwise the firewall exchange starts directly.
                            if (channel.IsConnected())
                            {
                                Serilog.Log.Logger.Information(StringDecoder.GetString(1375971791));
                                CurrentStep = ConnectionState.CS2_ObtainingRoutingRules;
                                channel.Close();
                                break;
                            }
                            else
                            {
                                startFirewallExchange();
                                break;
                            }
                        case ConnectionState.CS2_ObtainingRoutingRules:
                            if (!routingRulesReceived) break;
                            startFirewallExchange();
                            break;
                        case ConnectionState.CS31_ExchangingFirewallRules:
                            // Retries the send that startFirewallExchange skipped when the channel
                            // was busy.
                            if (!firewallRulesSent && !channel.IsBusy()) sendFirewallRules();
                            // Proceeds only when the rules have been sent and, for clients at or
                            // above the version threshold, firewall metrics have also been
                            // received; otherwise the same check repeats on the next pass.
                            if ((deviceContext.ClientVersion >= ZensatiaVersions.Version3_1_0_0 &&
                                 !firewallMetricsReceived)
                                || !firewallRulesSent) break;
                            Serilog.Log.Logger.Information(StringDecoder.GetString(1375971809));
                            CompleteRoutingRules();
                            break;
                        case ConnectionState.CS32_SetIP:
                            // The flag is cleared before failing so a later attempt does not stop
                            // at this step again.
                            if (needStop)
                            {
                                needStop = false;
                                errorCode = ErrorCodeKind.WfpMethodException;
                                SetEnabled(true);
                                CurrentStep = ConnectionState.CS_Failed;
                            }
                            else if (!string.IsNullOrEmpty(CurrentTapIP) || GetFlag())
                            {
                                Serilog.Log.Logger.Information(StringDecoder.GetString(1375971725) + CurrentTapIP);
                                GetStartingUpIp();
                                // GetStartingUpIp can leave CurrentTapIP empty, for instance when
                                // it is not on Windows or no DHCP address arrives, and that fails
                                // the attempt.
                                if (string.IsNullOrEmpty(CurrentTapIP))
                                {
                                    errorCode = ErrorCodeKind.VirtualAdapterInstallError;
                                    SetEnabled(false);
                                    CurrentStep = ConnectionState.CS_Failed;
                                    break;
                                }
                                if (!deviceInfo.IsAvailable())
                                {
                                    LoadRoutingRules(routingRules);
                                }

                                // Clients at or above this version must have bandwidth data to
                                // send, and the attempt fails without it.
                                if (deviceContext.ClientVersion >= ZensatiaVersions.Version5_9_0_0)
                                {
                                    if (deviceInfo.ReadAll() != null)
                                    {
                                        exchangeBandwidthData(deviceInfo.ReadAll());
                                    }
                                    else
                                    {
                                        errorCode = ErrorCodeKind.BandwidthSendingFail;
                                        SetEnabled(false);
                                        CurrentStep = ConnectionState.CS_Failed;
                                        break;
                                    }
                                }
                                // Tunnel flags are sent last, after addresses and bandwidth, just
                                // before moving to the startup step.
                                setTunnelFlags();
                                CurrentStep = ConnectionState.CS33_StartingUp;
                            }
                            break;
                    }
                    break;
            }
            Thread.Sleep(50);
        }
    }
    /// <summary>
    /// The step is set to CS31 first so that, if the channel is busy and only reset here, the CS31
    /// branch of the loop sends the rules on a later pass.
    /// </summary>
    private void startFirewallExchange()
    {
        Serilog.Log.Logger.Information(StringDecoder.GetString(1375971752));
        CurrentStep = ConnectionState.CS31_ExchangingFirewallRules;
        if (channel.IsBusy())
        {
            channel.Reset();
            return;
        }
        sendFirewallRules();
    }
    private void sendFirewallRules()
    {
        // Sends an allow-all policy with empty rule lists and carries the channel's current data
        // as the payload.
        FirewallRuleSet ruleSet = new FirewallRuleSet()
        {
            Policy = ServicePolicy.AllowAll,
            InboundRules = new List<RuleEntry>(),
            OutboundRules = new List<RuleEntry>(),
            Payload = channel.ReadData()
        };
        channel.SendCommand(ChannelEvent.FirewallRules, ruleSet);
        // The local filter mirrors what was sent: allow by default with no inbound or outbound
        // rules.
        firewallFilter = new FirewallFilter(FirewallAction.Allow, new List<FirewallRule>(), new List<FirewallRule>());
        firewallRulesSent = true;
    }
    /// <summary>
    /// Configures the adapter address, then hooks up adapter I/O; if the adapter cannot be read,
    /// the attempt fails with GlobalIPError.
    /// </summary>
    private void CompleteRoutingRules()
    {
        setIpAddress();
        if (attachStreamHandlers())
        {
            CurrentStep = ConnectionState.CS32_SetIP;
            return;
        }
        errorCode = ErrorCodeKind.GlobalIPError;
        SetEnabled(false);
        CurrentStep = ConnectionState.CS_Failed;
    }
    private void checkDeviceService()
    {
        // Gives the adapter a second before the device service is initialised; a false result and
        // an exception both stop the VPN through reportError.
        Thread.Sleep(1000);
        try
        {
            if (!DeviceService.Instance().Initialize())
            {
                reportError(AttachTarget.DeviceServiceError, StringDecoder.GetString(1375971400));
            }
        }
        catch
        {
            reportError(AttachTarget.UnexpectedError, StringDecoder.GetString(1375971400));
        }
    }
    private bool attachStreamHandlers()
    {
        // Removing before adding keeps a repeated call from subscribing the same handlers twice.
        deviceInfo.RemoveReceiveHandler(new StateChangedHandler(onDeviceDataReceived));
        deviceInfo.RemoveClosedHandler(new EventHandler(onDeviceClosed));
        deviceInfo.Flush();
        // A failed read of the initial integer counts as failure, and in that case the handlers
        // are left detached.
        if (!deviceInfo.TryReadInt(out int value))
        {
            return false;
        }
        deviceInfo.AddReceiveHandler(new StateChangedHandler(onDeviceDataReceived));
        deviceInfo.AddClosedHandler(new EventHandler(onDeviceClosed));
        deviceInfo.Start();
        return true;
    }
    private void setIpAddress()
    {
        // In TAP mode the adapter is enabled through deviceContext before any address is assigned.
        if (deviceContext.TAP == 1)
        {
            deviceContext.Send(ChannelEvent.ConfigureAdapter, new Frame4()
            {
                Id = port,
                Kind = ConnectionKind.VirtualAdapter,
                Owner = CommandKind.EnableTap
            }, SendOptions.None);
        }
        // User mode falls back to Runtime, and keeps that setting, when the IP, the mask or the
        // IP's first segment is blank.
        if (IPAssignmentMode == IpAssignmentMode.User)
        {
            if (string.IsNullOrWhiteSpace(UserTapIP) || string.IsNullOrWhiteSpace(UserTapMask) || string.IsNullOrWhiteSpace(DelimitedText.GetSegmentOrDefault(UserTapIP, 0, string.Empty)))
            {
                IPAssignmentMode = IpAssignmentMode.Runtime;
            }
        }
        switch (IPAssignmentMode)
        {
            case IpAssignmentMode.Runtime:
                setRuntimeIpAddress();
                break;

            case IpAssignmentMode.User:
                CurrentTapIP = UserTapIP;
                CurrentTapMask = UserTapMask;

                string strTapIP = UserTapIP;
                // TAP mode and clients below the version threshold accept only one address, so
                // only segment 0 of the user string is sent; an empty segment sends nothing.
                if (deviceContext.TAP == 1 || deviceContext.ClientVersion < ZensatiaVersions.Version4_0_0_14)
                {
                    strTapIP = DelimitedText.GetSegmentOrDefault(strTapIP, 0, string.Empty);
                    if (strTapIP == string.Empty) break;
                }
                var setVirtualAdapterAddressRequest = new Frame4()
                {
                    Id = port,
                    Kind = ConnectionKind.VirtualAdapter,
                    Owner = CommandKind.SetIpAddress,
                    Name = strTapIP
                };
                channel.SendCommand(ChannelEvent.ConfigureAdapter, setVirtualAdapterAddressRequest);
                break;
        }
    }
    private void GetStartingUpIp()
    {
        string[] ipv4VpnArray = Array.Empty<string>();
        string[] ipMaskVpnArray = Array.Empty<string>();

        // With the flag set, the adapter is switched to DHCP and, on Windows only, the leased
        // address is read back and reported to the peer.
        if (GetFlag())
        {
            setStartingUpIp(true, string.Empty, string.Empty);

            var ips = System.OperatingSystem.IsWindows() ? waitForDHCPAddress() : null;
            if (ips != null)
            {
                ipv4VpnArray = new string[1];
                ipMaskVpnArray = new string[1];
                ipv4VpnArray[0] = ips.Address.ToString();
                ipMaskVpnArray[0] = ips.IPv4Mask.ToString();

                CurrentTapIP = ipv4VpnArray[0];
                CurrentTapMask = ipMaskVpnArray[0];
                var virtualAdapterAddressRequest = new Frame4()
                {
                    Id = port,
                    Kind = ConnectionKind.VirtualAdapter,
                    Owner = CommandKind.SetIpAddress,
                    Name = ipv4VpnArray[0]
                };
                channel.SendCommand(ChannelEvent.ConfigureAdapter, virtualAdapterAddressRequest);
            }
        }
        else
        {
            ipv4VpnArray = CurrentTapIP.Split(';', StringSplitOptions.None);
            ipMaskVpnArray = CurrentTapMask.Split(';', StringSplitOptions.None);

            if (ipv4VpnArray.Length == 1)
            {
                GetWindowsVPNInterfaceIPAndMask(out string windowsIPv4, out string windowsIPv4Mask);
                // A single address is applied only when it differs from what the adapter already
                // reports, which avoids reconfiguring an adapter that is already correct.
                if (windowsIPv4 != CurrentTapIP || windowsIPv4Mask != CurrentTapMask)
                {
                    setStartingUpIp(false, CurrentTapIP, CurrentTapMask);
                }
            }
            else
            {
                List<string> ipListVpnArray = ipv4VpnArray.ToList().GetRange(1, ipv4VpnArray.Length - 1);
                List<string> maskListVpnArray = ipMaskVpnArray.ToList().GetRange(1, ipMaskVpnArray.Length - 1);

                bool rightConf = setStartingUpIp(false, ipv4VpnArray[0], ipMaskVpnArray[0]);
                // Each stage runs only if the previous one succeeded; every failure has already
                // been reported and the VPN stopped.
                if (rightConf) rightConf = waitForWindowsVPNInterfaceIP();
                if (rightConf) checkIPConfiguration(ipListVpnArray, maskListVpnArray);
            }
        }
        // When the DHCP path found no address, both arrays stay empty, so inbound filtering has no
        // addresses to check against.
        vpnAddresses = new uint[ipv4VpnArray.Length];
        vpnMasks = new uint[ipv4VpnArray.Length];
        for (int i = 0; i < vpnAddresses.Length; i++)
        {
            vpnAddresses[i] = IpAddressUtil.ToUInt32(ipv4VpnArray[i]);
            vpnMasks[i] = IpAddressUtil.ToUInt32(ipMaskVpnArray[i]);
        }

        configuredAddresses = vpnAddresses;
        staticAddressSet = true;
    }
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private UnicastIPAddressInformation waitForDHCPAddress()
    {
        UnicastIPAddressInformation ips = null;
        // The first attempt happens without waiting and each later one after a one-second sleep,
        // so at most ten lookups and nine seconds of sleeping occur before null is returned.
        for (int n = 0; ips == null && n < 10; ips = getDHCPAddress(), n++)
        {
            if (n != 0) Thread.Sleep(1000);
        }
        return ips;
    }
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private UnicastIPAddressInformation getDHCPAddress()
    {
        foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            // Matches the adapter by display name, ignoring case.
            if (networkInterface.Name.ToLower() == GetAdapterId().ToLower())
            {
                IPInterfaceProperties ipProperties = networkInterface.GetIPProperties();
                // An adapter without DHCP yields null at once instead of a static address.
                if (!ipProperties.GetIPv4Properties().IsDhcpEnabled)
                {
                    break;
                }
                return ipProperties.UnicastAddresses.FirstOrDefault(x => x.Address != null && x.Address.AddressFamily == AddressFamily.InterNetwork && x.IPv4Mask != null);
            }
        }
        return null;
    }

    /// <summary>
    /// Always clears the request and the exchange flags, but the teardown after the early return
    /// runs only once per start. A nested call, for example from reportError during
    /// setStartingUpIp, finds vpnStatus already Stopped and returns.
    /// </summary>
    public override void SetEnabled(bool userDetected)
    {
        object obj = syncRoot;
        bool gate = false;
        try
        {
            // Exit in the finally block runs only if Enter actually took the lock.
            Monitor.Enter(obj, ref gate);
            RaiseStateChanged();
            requestedStatus = VpnStatus.Stopped;
            CurrentStep = ConnectionState.CS0_Stopped;
            firewallMetricsReceived = false;
            firewallRulesSent = false;
            routingRulesReceived = false;

            if (vpnStatus == VpnStatus.Stopped) return;
            // vpnStatus is set to Stopped first so the keep-alive loop and the receive handlers
            // stop processing before the handlers and the connection are removed.
            vpnStatus = VpnStatus.Stopped;
            IsVPNReady = false;
            Thread.Sleep(1);
            deviceContext.RemoveStatusChangedHandler(new Callback(OnSessionStatusChanged));
            CurrentTapIP = string.Empty;
            CurrentTapMask = string.Empty;
            Thread.Sleep(1);
            deviceInfo.RemoveReceiveHandler(new StateChangedHandler(onDeviceDataReceived));
            deviceInfo.RemoveClosedHandler(new EventHandler(onDeviceClosed));
            deviceInfo.Flush();
            if (connection != null)
            {
                if (connection is FramedStream framedStream)
                    framedStream.RemoveReceiveHandler(new StateChangedHandler(onFramedDataReceived));
                else
                    connection.RemoveDataHandler(new DataHandler(onConnectionDataReceived));
                connection.Dispose();
                connection = null;
            }
            Thread.Sleep(1);
            TransportType = TransportKind2.Unknown;
            // userDetected is passed on to the channel together with the session port.
            channel.SetMode(userDetected, port);
            RemoveRoutingRules();
            Thread.Sleep(1);

            // On desktop platforms the address set by GetStartingUpIp is undone by switching the
            // adapter back to DHCP.
            if (staticAddressSet && !OperatingSystem.IsAndroid() && !OperatingSystem.IsIOS()) //remove the static address we added
            {
                setStartingUpIp(true, string.Empty, string.Empty);
                staticAddressSet = false;
            }

        }
        finally
        {
            if (gate) Monitor.Exit(obj);
        }
    }

    private void exchangeBandwidthData(byte[] bandwidth)
    {
        var bandwidthMessage = new Frame4()
        {
            Id = port,
            Kind = ConnectionKind.VirtualAdapter,
            Owner = CommandKind.SetBandwidth,
            Header = bandwidth
        };
        channel.SendCommand(ChannelEvent.ConfigureAdapter, bandwidthMessage);
    }

    private void setTunnelFlags()
    {
        // The mask is rebuilt from scratch on each call so a flag from an earlier session cannot
        // stay set.
        ruleFlags = RuleFlags.None;

        if (deviceContext.IsPro)
            ruleFlags |= RuleFlags.IsPro;

        if (UseVPNPromiscuousMode)
        {
            ruleFlags |= RuleFlags.PromiscuousMode;
        }

        channel.SendCommand(ChannelEvent.ConfigureAdapter, new Frame4()
        {
            Id = port,
            Kind = ConnectionKind.VirtualAdapter,
            Owner = CommandKind.SetFlags,
            Width = (int)ruleFlags
        });
    }

    private void setRuntimeIpAddress()
    {
        // Gathers the host's IPv4 addresses, joins their text with the decoded separator and sends
        // that list for the peer to configure the adapter.
        string separator = StringDecoder.GetString(1375936272);
        List<AdapterScanner.IPv4Entry> addresses = AdapterScanner.GetIPv4Addresses(true, true);
        string vpnIPAddressesString = string.Join(separator, addresses.Select(x => x.AddressText));

        var virtualAdapterAddressRequest = new Frame4()
        {
            Id = port,
            Kind = ConnectionKind.VirtualAdapter,
            Owner = CommandKind.SetAddressList,
            Name = vpnIPAddressesString
        };
        deviceContext.Send(ChannelEvent.ConfigureAdapter, virtualAdapterAddressRequest, SendOptions.None);
    }

    public override string GetAdapterId()
    {
        return deviceInfo.GetDisplayName();
    }

    public override void ToggleConnection()
    {
        // A Stopped connection starts; a Started or Pending one is stopped.
        if (vpnStatus != VpnStatus.Started && vpnStatus != VpnStatus.Pending)
        {
            startConnection();
            return;
        }
        SetEnabled(false);
    }

    private void startConnection()
    {
        // Ignored while a start is already requested, so repeated toggles do not reinitialise the
        // session managers.
        if (requestedStatus != VpnStatus.Stopped)
        {
            return;
        }
        // Starting needs either a private bridge address or TAP mode.
        if (string.IsNullOrEmpty(deviceContext.PrivateBridgeIP) && deviceContext.TAP != 1)
        {
            return;
        }
        inboundSessions = new SessionManager();
        outboundSessions = new SessionManager();
        deviceContext.AddStatusChangedHandler(new Callback(OnSessionStatusChanged));
        // Without an adapter display name there is no virtual adapter, which is reported, and
        // requestedStatus stays Stopped.
        if (string.IsNullOrEmpty(GetAdapterId()))
        {
            settings.Attach(AttachTarget.VirtualAdapterNotInstalled);
            return;
        }
        IsSameNetwork = false;
        // Writes the field directly, so no progress notification is raised until the loop advances
        // the step.
        connectionStep = ConnectionState.CS0_Stopped;
        requestedStatus = VpnStatus.Started;
    }

    private void resetConnectionState()
    {
        TransportType = TransportKind2.Unknown;
        errorCode = ErrorCodeKind.None;
        CurrentTapIP = null;
        CurrentTapMask = null;
        SetFlag(false);
    }

    /// <summary>
    /// Returns true at the first IPv4 address that has a mask; ip can already be filled when false
    /// is returned, if that address had no mask.
    /// </summary>
    private bool GetWindowsVPNInterfaceIPAndMask(out string ip, out string mask)
    {
        ip = string.Empty;
        mask = string.Empty;
        NetworkInterface[] interfaceList = NetworkInterface.GetAllNetworkInterfaces();
        foreach (NetworkInterface networkInterface in interfaceList)
        {
            if (networkInterface.Name.ToLower() == deviceInfo.GetDisplayName().ToLower())
            {
                IPInterfaceProperties ipProperties = networkInterface.GetIPProperties();

                foreach (UnicastIPAddressInformation address in ipProperties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        if (address.Address != null)
                        {
                            ip = address.Address.ToString();
                            if (address.IPv4Mask != null)
                            {
                                mask = address.IPv4Mask.ToString();
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }
    private bool setStartingUpIp(bool dhcpEnabled, string ip, string mask)
    {
        // Returns false without reporting when no interface carries the adapter name; a non-zero
        // StartVpnConnection result or an exception is reported, which also stops the VPN.
        string adapterName = GetAdapterId();
        NetworkInterface[] interfaceList = NetworkInterface.GetAllNetworkInterfaces();
        if (!interfaceList.Any(networkInterface => networkInterface.Name.Equals(adapterName, StringComparison.InvariantCultureIgnoreCase))) return false;
        AttachTarget errCode = AttachTarget.SetVirtualAdapterIPError;
        string resultError = StringDecoder.GetString(1375971435) + adapterName + StringDecoder.GetString(1375971332) + ip + StringDecoder.GetString(1375951580) + mask;
        try
        {
            if (StartVpnConnection(adapterName, dhcpEnabled, ip, mask) != 0)
            {
                reportError(errCode, resultError);
                return false;
            }
        }
        catch
        {
            reportError(errCode, resultError);
            return false;
        }
        return true;
    }
    private bool waitForWindowsVPNInterfaceIP()
    {
        try
        {
            // Selects the adapter in the device service; false or an exception is reported and
            // stops the VPN.
            if (!DeviceService.Instance().Select(GetAdapterId()))
            {
                reportError(AttachTarget.DeviceServiceError, StringDecoder.GetString(1375971349));
                return false;
            }
        }
        catch
        {
            reportError(AttachTarget.UnexpectedError, StringDecoder.GetString(1375971349));
            return false;
        }

        return true;
    }
    private bool checkIPConfiguration(List<string> ipListVpnArray, List<string> maskListVpnArray)
    {
        try
        {
            // Applies the addresses after the first one through the device service, with the same
            // reporting on failure as the other device-service steps.
            if (!DeviceService.Instance().Apply(ipListVpnArray, maskListVpnArray, GetAdapterId()))
            {
                reportError(AttachTarget.AddressConfigurationError, StringDecoder.GetString(1375971520));
                return false;
            }
        }
        catch
        {
            reportError(AttachTarget.UnexpectedError, StringDecoder.GetString(1375971520));
            return false;
        }
        return true;
    }

    private void onFramedDataReceived(object sender, ProgressInfo e)
    {
        // Drops keep-alive frames by comparing the bytes at e.Offset with keepAlivePacket; all
        // other inbound data is processed while started.
        if (vpnStatus == VpnStatus.Started && !PlatformHelper.BytesEqual(e.Buffer, keepAlivePacket, e.Offset, 0, keepAlivePacket.Length))
        {
            processPacket(e.Buffer, e.Offset, e.Length, TrafficDirection.Inbound);
        }
    }
    private void onConnectionDataReceived(object sender, DataEventArgs2 e)
    {
        // Here the comparison starts at the beginning of e.Data rather than at e.Offset2.
        if (vpnStatus == VpnStatus.Started && !PlatformHelper.BytesEqual(e.Data, keepAlivePacket, keepAlivePacket.Length))
        {
            processPacket(e.Data, e.Offset2, e.Count2, TrafficDirection.Inbound);
        }
    }
    private bool isPacketAllowed(byte[] buffer, int offset, int length, TrafficDirection direction)
    {
        // Inbound traffic is checked against the configured adapter addresses, outbound against
        // the context's VPN address list, both under the current rule flags.
        if (direction == TrafficDirection.Inbound)
        {
            return firewallFilter.IsInboundAllowed(buffer, offset, length, configuredAddresses, ruleFlags);
        }
        return firewallFilter.IsOutboundAllowed(buffer, offset, length, deviceContext.IPLongsForVPN, ruleFlags);
    }
    private void processPacket(byte[] buffer, int offset, int length, TrafficDirection direction)
    {
        PacketParser.PacketHeader header = PacketParser.PacketHeader.Parse(buffer, offset, length);
        // Fragments bypass the direct check and go to reassembly, so the firewall decision is made
        // on the whole window.
        if (header != null && header.IsFragment())
        {
            FrameSegment segment = new FrameSegment(buffer, offset, length, header);
            processFragment(segment, direction);
            return;
        }
        if (isPacketAllowed(buffer, offset, length, direction))
        {
            forwardPacket(buffer, offset, length, direction);
        }
    }
    private SessionManager getSessionManager(TrafficDirection direction)
    {
        if (direction == TrafficDirection.Inbound)
        {
            return inboundSessions;
        }
        return outboundSessions;
    }
    private void processFragment(FrameSegment segment, TrafficDirection direction)
    {
        // The direction's session manager returns null until it has windows ready to release.
        List<TransmissionWindow> windows = getSessionManager(direction).Update(segment);
        if (windows == null)
        {
            return;
        }
        foreach (TransmissionWindow window in windows)
        {
            // The decision for a window is taken from its first entry's payload, and all of its
            // segments are then forwarded or dropped together.
            byte[] firstPayload = window.GetEntries().ElementAt(0).GetPayload();
            if (!isPacketAllowed(firstPayload, 0, firstPayload.Length, direction))
            {
                continue;
            }
            foreach (FrameSegment entry in window.GetEntries())
            {
                forwardPacket(entry.GetPayload(), 0, entry.GetPayload().Length, direction);
            }
        }
    }
    private void forwardPacket(byte[] buffer, int offset, int length, TrafficDirection direction)
    {
        // Inbound packets are written to the adapter and outbound packets sent over the
        // connection; both paths record the bytes in statistics.
        if (direction == TrafficDirection.Inbound)
        {
            sendToDevice(buffer, offset, length);
            return;
        }
        sendToConnection(buffer, offset, length);
    }
    private void sendToDevice(byte[] buffer, int offset, int length)
    {
        deviceInfo.Write(buffer, offset, length);
        statistics.RecordTraffic(buffer, offset, length, TrafficDirection.Inbound);
    }
    private void sendToConnection(byte[] buffer, int offset, int length)
    {
        connection.Send(buffer, offset, length);
        statistics.RecordTraffic(buffer, offset, length, TrafficDirection.Outbound);
    }
    private void reportError(AttachTarget target, string message)
    {
        // Records the target for the settings, logs the message and stops the VPN, so every caller
        // can return failure straight afterwards.
        settings.Attach(target);
        Serilog.Log.Logger.Error(message);
        SetEnabled(false);
    }
    private void releaseResources()
    {
        // Setting isDisposed first ends connectionLoop on its next pass.
        isDisposed = true;
        SetEnabled(false);
        // The shared instance reference is cleared only if it still points to this object.
        if (VpnConnectionBase.activeInstance == this)
        {
            VpnConnectionBase.activeInstance = null;
        }
        statistics.Dispose();
        RemoveRoutingRules();
    }
    protected override void Dispose5(bool disposing)
    {
        // Resources are released only once and only on explicit disposal, while the base class is
        // always called.
        if (!disposed)
        {
            if (disposing)
            {
                releaseResources();
            }
        }
        disposed = true;
        base.Dispose5(disposing);
    }

    /// <summary>
    /// Numeric values give the step order that ConnectionProgress divides by; CS_Failed is 0, so a
    /// failed attempt shows 0 percent.
    /// </summary>
    public enum ConnectionState
    {
        CS_Failed = 0,
        CS0_Stopped = 1,
        CS1_ConnectingP2P = 2,
        CS2_ObtainingRoutingRules = 3,
        CS31_ExchangingFirewallRules = 4,
        CS32_SetIP = 5,
        CS33_StartingUp = 6,
        CS4_Connected = 7,
    }
}
