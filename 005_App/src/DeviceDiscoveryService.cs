using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

/// <summary>
/// The device protocol on top of a device session: discovery (2001 → 2002), set IP (2003 → 2004)
/// and reboot (2005 → 2006). Each call opens its own session and reads replies until the reply
/// timeout.
/// </summary>
internal sealed class DeviceDiscoveryService(Func<IDeviceSession> createSession, ILogger<DeviceDiscoveryService> logger, int replyTimeout = 3000) : IDeviceDiscovery
{
    public async IAsyncEnumerable<DeviceInfo> DiscoverDevices([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using IDeviceSession session = createSession();
        await session.SendMessageAsync(Guid.Empty, new CacheKey.SimpleTaggedKey(RouterMessageType.ROUTER_DISCOVERY));
        await foreach (CacheKey.MarkedKey message in session.ReceiveMessagesAsync(replyTimeout, cancellationToken))
        {
            if (message is CacheKey.GuidPayloadKey reply)
            {
                yield return ToDeviceInfo(reply.GetIdentifier(), reply.GetPayload());
            }
        }
    }

    /// <summary>
    /// Sets the address and mask of the device's LAN adapter (or its only one). A FlagRecord
    /// tells whether the device must restart; an EmptyRecord that the change failed or got no
    /// answer.
    /// </summary>
    public async Task<RecordBase> SetIpAddressAsync(DeviceInfo device, IPAddress address, IPAddress mask, CancellationToken cancellationToken)
    {
        NetworkAdapter? adapter = device.GetNetworkAdapters().FirstOrDefault(a => a.GetName() == "LAN") ?? device.GetNetworkAdapters().FirstOrDefault();
        if (adapter is null)
        {
            return new RecordBase.EmptyRecord();
        }

        var configuration = new ConfigRecord(adapter.GetName(), adapter.IsEnabled(), address.GetAddressBytes(), ToBytes(adapter.GetGateway()), ToBytes(adapter.GetDnsAddress()),
            [new BytePair(address.GetAddressBytes(), mask.GetAddressBytes())]);
        using IDeviceSession session = createSession();
        await session.SendMessageAsync(device.GetDeviceId(), new CacheKey.TokenTaggedKey(configuration));
        await foreach (CacheKey.MarkedKey message in session.ReceiveMessagesAsync(replyTimeout, device.GetDeviceId(), cancellationToken))
        {
            if (message is CacheKey.GuidRecordKey reply)
            {
                return reply.GetRecord().config switch
                {
                    ReplyCode.Ok => new RecordBase.FlagRecord(false),
                    ReplyCode.RestartRequired => new RecordBase.FlagRecord(true),
                    _ => new RecordBase.EmptyRecord(),
                };
            }
        }

        logger.LogWarning("Device {DeviceId} did not answer the set-IP request", device.GetDeviceId());
        return new RecordBase.EmptyRecord();
    }

    /// <summary>
    /// Asks the device to restart: Found when it answers that it is restarting.
    /// </summary>
    public async Task<ProbeOutcome> GetStatusAsync(DeviceInfo device, CancellationToken cancellationToken)
    {
        using IDeviceSession session = createSession();
        await session.SendMessageAsync(device.GetDeviceId(), new CacheKey.TypedTaggedKey(RouterMessageType.REBOOT));
        await foreach (CacheKey.MarkedKey message in session.ReceiveMessagesAsync(replyTimeout, device.GetDeviceId(), cancellationToken))
        {
            if (message is CacheKey.GuidMetadataKey reply)
            {
                return reply.GetMetadata().Model == TagId.Restarting ? ProbeOutcome.Found : ProbeOutcome.NotFound;
            }
        }

        logger.LogWarning("Device {DeviceId} did not answer the restart request", device.GetDeviceId());
        return ProbeOutcome.NotFound;
    }

    /// <summary>
    /// The reply's fields in order: configurable, restart pending, product model, vendor, serial
    /// number, manufacturer, model name, adapters.
    /// </summary>
    private static DeviceInfo ToDeviceInfo(Guid deviceId, MessageOptions reply) =>
        new DeviceInfo(deviceId, reply.title, (ProductModel)reply.timeout, (Vendor)reply.iconKind, reply.message, reply.defaultButton,
            reply.isModal, reply.isTopmost ? RestartState.NeedsToBeRestarted : RestartState.Ok,
            reply.buttons.Select(ToAdapter).ToList());

    /// <summary>
    /// Adapter fields in order: name, MAC, enabled, address, gateway, DNS, connected, routes
    /// (address and mask).
    /// </summary>
    private static NetworkAdapter ToAdapter(DetailedConfigRecord adapter) =>
        new NetworkAdapter(adapter.Title, string.Join(":", adapter.Header.Select(b => b.ToString("X2"))), adapter.IsVisible,
            ToAddress(adapter.FirstChunk), ToAddress(adapter.SecondChunk), ToAddress(adapter.ThirdChunk), adapter.IsEnabled,
            adapter.Entries.Select(route => new IpAddressPair(ToAddress(route.Key)!, ToAddress(route.Value)!)).ToList());

    private static IPAddress? ToAddress(byte[] bytes) => bytes is { Length: 4 or 16 } ? new IPAddress(bytes) : null;

    private static byte[] ToBytes(IPAddress? address) => address?.GetAddressBytes() ?? [];
}
