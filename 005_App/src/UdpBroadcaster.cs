/*
 * Broadcasts datagrams to the UDP broadcast address on the given port through several local
 * sockets at once, and merges what those sockets receive into one stream. CreateChannels builds a
 * socket bound to any address, plus one for each bindable IPv4 address of every interface that is
 * up. WriteAsync sends through all of them together. ReadFramesAsync keeps one receive pending per
 * socket and yields each buffer until the timeout or the caller cancels. Dispose releases the
 * sockets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class UdpBroadcaster(int port) : IFrameStream, IDisposable
{
	private readonly IReadOnlyCollection<IUdpChannel> channels = CreateChannels();

	private readonly IPEndPoint broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, port);

	/// <summary>
	/// Counts local channels, not remote peers.
	/// </summary>
	public int GetClientCount()
	{
		return channels.Count;
	}

	public void Dispose()
	{
		foreach (IUdpChannel item in channels)
		{
			item.Dispose();
		}
	}

	public async IAsyncEnumerable<byte[]> ReadFramesAsync(int timeout, [EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken))
	{
		CancellationTokenSource timeoutSource = new CancellationTokenSource(timeout);
		// The read loop ends when either the timeout in milliseconds elapses or the caller's token
		// is canceled.
		CancellationTokenSource cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancellationToken);
		// Each pending receive maps back to its channel, so a finished task can be replaced by a
		// new receive on the same channel.
		Dictionary<Task<UdpReceiveResult>, IUdpChannel> pending = channels.ToDictionary(channel => channel.ReceiveAsync(cancellationSource.Token).AsTask(), channel => channel);
		while (!cancellationSource.IsCancellationRequested)
		{
			ReceiveOutcome outcome = await WhenAnyOutcomeAsync(pending.Keys);
			if (outcome is ReceiveOutcome.ReceiveSuccess success)
			{
				IUdpChannel channel = pending[success.Task];
				// The next receive is started before yielding, so the channel keeps listening
				// while the consumer handles the buffer.
				pending[channel.ReceiveAsync(cancellationSource.Token).AsTask()] = channel;
				pending.Remove(success.Task);
				yield return success.Result.Buffer;
			}
			else if (outcome is ReceiveOutcome.ReceiveCanceled canceled)
			{
				pending.Remove(canceled.Task);
				// Before the stream ends on cancellation, receives that had already completed are
				// yielded.
				foreach (Task<UdpReceiveResult> task in pending.Keys)
				{
					if (task.IsCompletedSuccessfully)
					{
						yield return task.Result.Buffer;
					}
				}
				yield break;
			}
		}
	}

	public async Task WriteAsync(byte[] datagram, int bufferSize)
	{
		await Task.WhenAll(channels.Select(channel => channel.SendAsync(datagram, bufferSize, broadcastEndPoint)));
	}

	protected internal static IReadOnlyCollection<IUdpChannel> CreateChannels()
	{
		List<IUdpChannel> list = new List<IUdpChannel>();
		try
		{
			// Port 0 lets the system pick a free port; DontRoute keeps broadcasts on directly
			// attached networks.
			UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
			udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
			list.Add(new UdpChannel(udpClient));
		}
		catch
		{
		}
		foreach (NetworkInterface item in from n in NetworkInterface.GetAllNetworkInterfaces()
			where n.OperationalStatus == OperationalStatus.Up
			select n)
		{
			foreach (UnicastIPAddressInformation unicastAddress in item.GetIPProperties().UnicastAddresses)
			{
				if (unicastAddress.Address.AddressFamily != AddressFamily.InterNetwork)
				{
					continue;
				}
				IPAddress address = unicastAddress.Address;
				// Addresses whose text contains this resource string get no channel.
				if (address.ToString().Contains(ResourceStrings.GetString(-1659882339)))
				{
					continue;
				}
				// A failed bind only drops that address, so the remaining addresses still get
				// channels.
				try
				{
					UdpClient udpClient2 = new UdpClient(new IPEndPoint(address, 0));
					udpClient2.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
					list.Add(new UdpChannel(udpClient2));
				}
				catch (Exception)
				{
				}
			}
		}
		return list;
	}

	private static async Task<ReceiveOutcome> WhenAnyOutcomeAsync(IReadOnlyCollection<Task<UdpReceiveResult>> tasks)
	{
		// Reading Result rethrows a faulted or canceled receive as an AggregateException. A
		// cancellation inside it becomes ReceiveCanceled; any other error propagates to the
		// reader.
		Task<UdpReceiveResult> task = await Task.WhenAny(tasks);
		try
		{
			UdpReceiveResult result = task.Result;
			return new ReceiveOutcome.ReceiveSuccess(task, result);
		}
		catch (AggregateException ex)
		{
			foreach (Exception innerException in ex.InnerExceptions)
			{
				if (innerException is OperationCanceledException)
				{
					return new ReceiveOutcome.ReceiveCanceled(task);
				}
			}
			throw;
		}
	}

	private abstract record ReceiveOutcome
	{
		public sealed record ReceiveCanceled(Task<UdpReceiveResult> Task) : ReceiveOutcome;

		public sealed record ReceiveSuccess(Task<UdpReceiveResult> Task, UdpReceiveResult Result) : ReceiveOutcome;
	}
}
