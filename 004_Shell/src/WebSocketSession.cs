using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Serilog;

using Shell;

internal sealed class WebSocketSession : IConnection, IDisposable
{
	private int sending;
	private int receiving;
	private WebSocket? webSocket;
	private string? name;
	private IPEndPoint localEndPoint;
	private IPEndPoint remoteEndPoint;
	private bool disposed;
	private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
	private ConnectionOptions options = ConnectionOptions.ContinuousReceive;

	#region Constructors

	internal WebSocketSession(WebSocket webSocket, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
	{
		this.webSocket = webSocket;
		SetLocalEndPoint(localEndPoint);
		SetRemoteEndPoint(remoteEndPoint);
	}

	#endregion
	#region Events

	private event EventHandler? onDisconnected;

	private event EventHandler? onSent;

	private event DataHandler? onReceived;

	private event EventHandler? onClosed;

	public void AddConnectedHandler(EventHandler handler)
	{
	}

	public void RemoveConnectedHandler(EventHandler handler)
	{
	}

	public void AddDisconnectedHandler(EventHandler handler)
	{
		onDisconnected += handler;
	}

	public void RemoveDisconnectedHandler(EventHandler handler)
	{
		onDisconnected -= handler;
	}

	public void AddMessageHandler(StatusChangedHandler handler)
	{
	}

	public void RemoveMessageHandler(StatusChangedHandler handler)
	{
	}

	public void AddErrorHandler(EventHandler handler)
	{
		onSent += handler;
	}

	public void RemoveErrorHandler(EventHandler handler)
	{
		onSent -= handler;
	}

	public void AddDataHandler(DataHandler handler)
	{
		onReceived += handler;
	}

	public void RemoveDataHandler(DataHandler handler)
	{
		onReceived -= handler;
	}

	public void AddClosedHandler(EventHandler handler)
	{
		onClosed += handler;
	}

	public void RemoveClosedHandler(EventHandler handler)
	{
		onClosed -= handler;
	}

	#endregion
	#region Properties

	public string Name
	{
		get => name!;
		set => name = value;
	}

	public bool IsConnected()
	{
		return webSocket?.State == WebSocketState.Open;
	}

	public string GetRemoteText()
	{
		return string.Empty;
	}

	public X509Certificate2? GetCertificate()
	{
		return null;
	}

	public ConnectionError? GetDeadline()
	{
		return null;
	}

	public IPEndPoint GetLocalEndPoint()
	{
		return localEndPoint;
	}

	private void SetLocalEndPoint(IPEndPoint endPoint)
	{
		localEndPoint = endPoint;
	}

	public IPEndPoint GetRemoteEndPoint()
	{
		return remoteEndPoint;
	}

	private void SetRemoteEndPoint(IPEndPoint endPoint)
	{
		remoteEndPoint = endPoint;
	}

	public TransportKind CreateProtocol()
	{
		return TransportKind.WebSocket;
	}

	public ConnectionOptions GetSession()
	{
		return options;
	}

	public void SetSession(ConnectionOptions options)
	{
		if ((options & ConnectionOptions.ContinuousReceive) != ConnectionOptions.ContinuousReceive)
		{
			throw new NotSupportedException(StringDecoder.GetString(1375940758));
		}

		this.options = options;
	}

	#endregion
	#region Methods

	public void Connect(IPEndPoint endPoint)
	{
		throw new NotSupportedException();
	}

	public void Connect(string host, int port)
	{
		throw new NotSupportedException();
	}

	public void Connect(string host, int port, ProxyType proxyType)
	{
		throw new NotSupportedException();
	}

	public void Connect(string host, int port, ProxyType proxyType, string proxyHost, int proxyPort, string proxyUser, string proxyPassword)
	{
		throw new NotSupportedException();
	}

	public async void Disconnect()
	{
		try
		{
			if (webSocket?.State == WebSocketState.Open
			|| webSocket?.State == WebSocketState.CloseSent
			|| webSocket?.State == WebSocketState.CloseReceived)
			{
				await webSocket!.CloseAsync(WebSocketCloseStatus.NormalClosure, StringDecoder.GetString(1375940740), new CancellationTokenSource(TimeSpan.FromSeconds(5)).Token);
			}
		}
		catch (Exception exception)
		{
			if ((GetSession() & ConnectionOptions.VerboseLogs) == ConnectionOptions.VerboseLogs)
			{
				Log.Logger.Error(exception, ToString());
			}
		}
		finally
		{
			webSocket?.Dispose();
			webSocket = null;
			onDisconnected?.Invoke(this, EventArgs.Empty);
		}
	}

	public bool TryFlush()
	{
		if (!IsConnected() || 1 == Interlocked.Exchange(ref receiving, 1))
		{
			return false;
		}

		_ = Task.Run(ReceiveLoop);

		return true;
	}

	/// <returns><see langword="true"/> if data was sent, <see langword="false"/> if connection was already busy or data wasn't sent.</returns>
	public bool Send(byte[] buffer, int offset = 0, int? length = null)
	{
		if (!IsConnected()
		|| 1 == Interlocked.Exchange(ref sending, 1))
		{
			return false;
		}

		try
		{
			length ??= buffer.Length;
			webSocket!.SendAsync(buffer.AsMemory(0, length.Value), WebSocketMessageType.Binary, true, cancellationTokenSource.Token)
			.AsTask()
			.GetAwaiter()
			.GetResult();

			Interlocked.Exchange(ref sending, 0);

			onSent?.Invoke(this, EventArgs.Empty);
		}
		catch (OperationCanceledException)
		{
			Interlocked.Exchange(ref sending, 0);

			return false;
		}
		catch (Exception exception)
		{
			Log.Logger.Error(exception.Message);
			NotifyOnDisconnect();
			Interlocked.Exchange(ref sending, 0);

			return false;
		}

		return true;
	}

	public void Authenticate(CipherMode2 mode, byte[] key, byte[] vector)
	{
		throw new NotSupportedException();
	}

	private async Task ReceiveLoop()
	{
		try
		{
			byte[] buffer = new byte[4096];
			List<byte> data = new List<byte>();

			while (true)
			{
				WebSocketReceiveResult result = await webSocket!.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationTokenSource.Token);

				if (result.MessageType == WebSocketMessageType.Close)
				{
					NotifyOnDisconnect();

					break;
				}

				if (result.Count > 0)
				{
					data.AddRange(buffer.AsSpan(0, result.Count));
				}

				if (result.EndOfMessage)
				{
					onReceived?.Invoke(this, new DataEventArgs2 { Data = data.ToArray(), Offset2 = 0, Count2 = data.Count });
					data.Clear();
				}
			}
		}
		catch (OperationCanceledException)
		{
			// Thrown when operation is canceled (e.g. when closing connection)
		}
		catch (Exception exception)
		{
			Log.Logger.Error(exception.Message);
			NotifyOnDisconnect();
		}
		finally
		{
			Interlocked.Exchange(ref receiving, 0);
		}
	}

	public IConnection Reconnect()
	{
		WebSocketSession clone = new WebSocketSession(webSocket!, GetLocalEndPoint(), GetRemoteEndPoint());

		clone.Name = Name;
		clone.SetSession(GetSession());
		webSocket = null;

		return clone;
	}

	private void NotifyOnDisconnect()
	{
		if (onClosed is not null)
		{
			onClosed(this, EventArgs.Empty);
		}
		else
		{
			Disconnect();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				cancellationTokenSource.Cancel();
				Disconnect();
			}
		}

		disposed = true;
	}

	#endregion
}
