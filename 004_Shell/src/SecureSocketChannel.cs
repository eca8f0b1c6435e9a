using System;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

internal sealed class SecureSocketChannel : IDisposable {
	private enum HandshakeStep {
		Continue,
		Failed,
		Done,
		Disposed
	}

	private Socket socket;

	private nint streamHandle;

	private byte[] receiveBuffer;

	private readonly object completionLock = new object();

	private readonly object streamLock = new object();

	private static readonly object nativeLock = new object();

	private ConnectSlot connectSlot;

	private ReadSlot readSlot;

	private WriteSlot writeSlot;

	private AsyncCallback writeSentCallback;

	private AsyncCallback handshakeSentCallback;

	private AsyncCallback serverHandshakeReceivedCallback;

	private AsyncCallback dataReceivedCallback;

	private volatile bool disposed;

	private AutoResetEvent connectDone = new AutoResetEvent(initialState: false);

	private AutoResetEvent readDone = new AutoResetEvent(initialState: false);

	private AutoResetEvent writeDone = new AutoResetEvent(initialState: false);

	private ErrorDetails errorDetails;

	private Exception connectError;

	private int bytesRead;

	private Exception readError;

	private Exception writeError;

	private bool closeSocketOnDispose = true;

	public SecureSocketChannel(Socket socket, bool closeSocketOnDispose, bool serverMode) {
		this.closeSocketOnDispose = closeSocketOnDispose;
		this.socket = socket;
		lock (nativeLock) {
			streamHandle = SslNativeBridge.CreateStream(serverMode);
		}
		if (streamHandle == nint.Zero) {
			throw new SourcedException(StringDecoder.GetString(1375930984));
		}
		connectSlot.status = ConnectSlot.State.Idle;
		handshakeSentCallback = delegate(IAsyncResult result) {
			int num = EndSendData(result);
			if (num <= 0) {
				CompletePendingOperations();
			} else {
				SendBuffer sendBuffer = (SendBuffer)result.AsyncState;
				if (sendBuffer.buffer.Length - sendBuffer.offset - num <= 0 || SendAllOrThrow(sendBuffer.buffer, sendBuffer.offset + num)) {
					RunClientHandshake();
				}
			}
		};
		serverHandshakeReceivedCallback = OnServerHandshakeReceived;
		writeSentCallback = OnWriteSent;
		dataReceivedCallback = OnDataReceived;
		receiveBuffer = new byte[65536];
	}

	public static void SetConfiguration(string path) {
		lock (nativeLock) {
			SslNativeBridge.SetTrustStore(path);
		}
	}

	public static X509Certificate2 LoadCertificate(string subject) {
		SslNativeBridge.CertificateKind kind = SslNativeBridge.CertificateKind.Default;
		if (OperatingSystem.IsWindows()) {
			Version version = Environment.OSVersion.Version;
			if (version.Major < 10 || (version.Major == 10 && version.Build < 17763)) {
				kind = SslNativeBridge.CertificateKind.Legacy;
			}
		}
		lock (nativeLock) {
			return SslNativeBridge.GenerateServerCertificate(subject, kind);
		}
	}

	public static void ReleaseCertificate(X509Certificate2 certificate) {
		lock (nativeLock) {
			SslNativeBridge.SetServerCertificate(certificate);
		}
	}

	public static bool VerifyCertificate(string subject, string storeName, string friendlyName) {
		lock (nativeLock) {
			return SslNativeBridge.GenerateAndStoreCertificate(subject, storeName, friendlyName);
		}
	}

	public static void SetCredentials(string storeName, string thumbprint) {
		lock (nativeLock) {
			SslNativeBridge.SetStoredCertificate(storeName, thumbprint);
		}
	}

	public ErrorDetails GetErrorDetails() {
		return errorDetails;
	}

	private void SetErrorDetails(ErrorDetails details) {
		errorDetails = details;
	}

	public bool IsConnected() {
		return connectSlot.status == ConnectSlot.State.Established;
	}

	public X509Certificate2 GetPeerCertificate() {
		return SslNativeBridge.GetPeerCertificate(streamHandle);
	}

	public IAsyncResult BeginConnect(string host, AsyncCallback callback, object state) {
		SslNativeBridge.EncryptedPayload payload;
		lock (streamLock) {
			lock (nativeLock) {
				if (disposed) {
					throw new ObjectDisposedException(StringDecoder.GetString(1375930908));
				}
				SslNativeBridge.StartHandshake(streamHandle, host);
				payload = SslNativeBridge.GetEncryptedData(streamHandle);
			}
		}
		if (payload.Data == null) {
			throw new SourcedException(StringDecoder.GetString(1375930920));
		}
		connectSlot.status = ConnectSlot.State.Pending;
		connectSlot.pending = new PendingOperation {
			callback = callback,
			state = state
		};
		BeginSendHandshake(payload.Data);
		AsyncOperationResult asyncResult = new AsyncOperationResult();
		asyncResult.SetState(state);
		asyncResult.SetCompletedSynchronously(false);
		return asyncResult;
	}

	public void EndConnect(IAsyncResult result) {
		connectSlot.pending = null;
		if (connectSlot.error != null) {
			Exception error = connectSlot.error;
			SourcedException sourced = error as SourcedException;
			ConnectionError status = ((sourced != null) ? sourced.GetSource() : ConnectionError.connectionReset);
			SetErrorDetails(new ErrorDetails());
			GetErrorDetails().SetStatus(status);
			connectSlot.error = null;
			throw error;
		}
		connectSlot.status = ConnectSlot.State.Established;
	}

	public IAsyncResult BeginShutdown(AsyncCallback callback, object state) {
		lock (streamLock) {
			lock (nativeLock) {
				if (disposed) {
					throw new ObjectDisposedException(StringDecoder.GetString(1375930908));
				}
				SslNativeBridge.ContinueServerHandshake(streamHandle);
			}
		}
		connectSlot.status = ConnectSlot.State.Pending;
		connectSlot.pending = new PendingOperation {
			callback = callback,
			state = state
		};
		BeginServerHandshakeReceive();
		AsyncOperationResult asyncResult = new AsyncOperationResult();
		asyncResult.SetState(state);
		asyncResult.SetCompletedSynchronously(false);
		return asyncResult;
	}

	public void EndShutdown(IAsyncResult result) {
		connectSlot.pending = null;
		if (connectSlot.error != null) {
			Exception error = connectSlot.error;
			connectSlot.error = null;
			throw error;
		}
		connectSlot.status = ConnectSlot.State.Established;
	}

	public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state) {
		if (!IsConnected()) {
			throw new SourcedException(StringDecoder.GetString(1375931098));
		}
		if (readSlot.status != ReadSlot.State.Idle) {
			throw new SourcedException(StringDecoder.GetString(1375931010));
		}
		readSlot.pending = new PendingOperation {
			buffer = buffer,
			bufferOffset = offset,
			count = count,
			callback = callback,
			state = state
		};
		if (readSlot.remaining.IsEmpty()) {
			SslNativeBridge.EncryptedPayload payload;
			lock (streamLock) {
				if (disposed) {
					throw new ObjectDisposedException(StringDecoder.GetString(1375930908));
				}
				payload = SslNativeBridge.GetDecryptedData(streamHandle);
			}
			if (payload.Data != null) {
				readSlot.remaining = new BufferSegment {
					data = payload.Data,
					offset = 0
				};
				bool complete = CopyDecryptedData();
				return CompleteRead(true, complete);
			}
			readSlot.status = ReadSlot.State.Pending;
			BeginReceiveData(true);
			AsyncOperationResult asyncResult = new AsyncOperationResult();
			asyncResult.SetState(state);
			asyncResult.SetCompletedSynchronously(false);
			asyncResult.SetCompleted(false);
			return asyncResult;
		}
		return CompleteRead(true, CopyDecryptedData());
	}

	public int EndRead(IAsyncResult result) {
		if (readSlot.status != ReadSlot.State.Completed) {
			throw new SourcedException(StringDecoder.GetString(1375931056));
		}
		readSlot.pending = null;
		readSlot.status = ReadSlot.State.Idle;
		if (readSlot.error != null) {
			Exception error = readSlot.error;
			readSlot.error = null;
			throw error;
		}
		return readSlot.bytesRead;
	}

	public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state) {
		if (!IsConnected()) {
			throw new SourcedException(StringDecoder.GetString(1375930720));
		}
		if (writeSlot.status != WriteSlot.State.Idle) {
			throw new SourcedException(StringDecoder.GetString(1375930633));
		}
		writeSlot.pending = new PendingOperation {
			buffer = buffer,
			bufferOffset = offset,
			count = count,
			callback = callback,
			state = state,
			totalLength = count
		};
		bool encrypted;
		SslNativeBridge.EncryptedPayload payload;
		lock (streamLock) {
			if (disposed) {
				throw new ObjectDisposedException(StringDecoder.GetString(1375930908));
			}
			encrypted = EncryptData(buffer, offset, count);
			payload = SslNativeBridge.GetEncryptedData(streamHandle);
		}
		if (!encrypted) {
			throw new SourcedException(StringDecoder.GetString(1375930822));
		}
		if (payload.Data == null) {
			throw new SourcedException(StringDecoder.GetString(1375930851));
		}
		writeSlot.status = WriteSlot.State.Pending;
		BeginSendWrite(payload.Data, 0);
		AsyncOperationResult asyncResult = new AsyncOperationResult();
		asyncResult.SetState(state);
		asyncResult.SetCompletedSynchronously(false);
		asyncResult.SetCompleted(false);
		return asyncResult;
	}

	public void EndWrite(IAsyncResult result) {
		if (writeSlot.status != WriteSlot.State.Completed) {
			throw new SourcedException(StringDecoder.GetString(1375930756));
		}
		writeSlot.pending = null;
		writeSlot.status = WriteSlot.State.Idle;
		if (writeSlot.error != null) {
			Exception error = writeSlot.error;
			writeSlot.error = null;
			throw error;
		}
	}

	public void Connect(string host) {
		connectError = null;
		BeginConnect(host, OnConnectCompleted, null);
		connectDone.WaitOne();
		if (connectError != null) {
			throw connectError;
		}
	}

	private void OnConnectCompleted(IAsyncResult result) {
		Exception ex = null;
		try {
			EndConnect(result);
		} catch (Exception ex2) {
			ex = ex2;
		}
		connectError = ex;
		connectDone.Set();
	}

	public int Read(byte[] buffer, int offset, int count) {
		readError = null;
		BeginRead(buffer, offset, count, OnReadCompleted, null);
		readDone.WaitOne();
		if (readError != null) {
			throw readError;
		}
		return bytesRead;
	}

	private void OnReadCompleted(IAsyncResult result) {
		Exception ex = null;
		try {
			int count = EndRead(result);
			bytesRead = count;
		} catch (Exception ex2) {
			ex = ex2;
		}
		readError = ex;
		readDone.Set();
	}

	public void Write(byte[] buffer, int offset, int count) {
		writeError = null;
		BeginWrite(buffer, offset, count, OnWriteCompleted, null);
		writeDone.WaitOne();
		if (writeError != null) {
			throw writeError;
		}
	}

	private void OnWriteCompleted(IAsyncResult result) {
		Exception ex = null;
		try {
			EndWrite(result);
		} catch (Exception ex2) {
			ex = ex2;
		}
		writeError = ex;
		writeDone.Set();
	}

	private void Dispose(bool disposing) {
		if (!disposed) {
			disposed = true;
			if (disposing && closeSocketOnDispose) {
				CloseSocket();
			}
			lock (streamLock) {
				lock (nativeLock) {
					if (streamHandle != nint.Zero) {
						SslNativeBridge.CloseStream(streamHandle);
					}
					streamHandle = nint.Zero;
				}
			}
		}
	}

	public void Dispose() {
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	private void CloseSocket() {
		try {
			if (socket.Connected) {
				socket.Shutdown(SocketShutdown.Both);
			}
			socket.Close();
		} catch {
		}
	}

	private void OnDataReceived(IAsyncResult result) {
		int num = EndReceiveData(result);
		if (num <= 0) {
			CompletePendingOperations();
		} else {
			ProcessReceivedData(num);
		}
	}

	private void OnServerHandshakeReceived(IAsyncResult result) {
		int num = EndReceiveData(result);
		if (num <= 0) {
			CompletePendingOperations();
		} else {
			RunServerHandshake(num);
		}
	}

	private void OnWriteSent(IAsyncResult result) {
		int num = EndSendData(result);
		if (num <= 0) {
			CompletePendingOperations();
			return;
		}
		SendBuffer sendBuffer = (SendBuffer)result.AsyncState;
		if (sendBuffer.buffer.Length - sendBuffer.offset - num > 0) {
			ContinueSendWrite(sendBuffer.buffer, sendBuffer.offset + num);
		} else {
			CompleteWrite(false, true);
		}
	}

	private void RunClientHandshake() {
		int received = ReceiveHandshakeData();
		HandshakeStep step = HandshakeStep.Continue;
		while (step == HandshakeStep.Continue && received > 0) {
			step = ProcessClientHandshake(received);
			if (step == HandshakeStep.Continue) {
				received = ReceiveHandshakeData();
			} else if (step == HandshakeStep.Done) {
				CompleteHandshake();
			}
		}
	}

	private void RunServerHandshake(int received) {
		HandshakeStep step = HandshakeStep.Continue;
		while (step == HandshakeStep.Continue && received > 0) {
			step = ProcessServerHandshake(received);
			if (step == HandshakeStep.Continue) {
				received = ReceiveHandshakeData();
			} else if (step == HandshakeStep.Done) {
				CompleteHandshake();
			}
		}
	}

	private HandshakeStep ProcessClientHandshake(int received) {
		ConnectionError status;
		SslNativeBridge.EncryptedPayload payload;
		lock (streamLock) {
			lock (nativeLock) {
				if (disposed) {
					return HandshakeStep.Disposed;
				}
				SslNativeBridge.FlushRead(streamHandle, receiveBuffer, 0, received);
				status = SslNativeBridge.ContinueHandshake(streamHandle);
				payload = SslNativeBridge.GetEncryptedData(streamHandle);
			}
		}
		if (payload.Data == null || TrySendAll(payload.Data, 0)) {
			if (IsHandshakeFinished(status)) {
				return HandshakeStep.Done;
			}
			if (status == ConnectionError.wantMoreData) {
				return HandshakeStep.Continue;
			}
			SetPendingError(CreateError(StringDecoder.GetString(1375930802), status));
			CompletePendingOperations();
			return HandshakeStep.Failed;
		}
		return HandshakeStep.Failed;
	}

	private HandshakeStep ProcessServerHandshake(int received) {
		ConnectionError status;
		SslNativeBridge.EncryptedPayload payload;
		lock (streamLock) {
			lock (nativeLock) {
				if (disposed) {
					return HandshakeStep.Disposed;
				}
				SslNativeBridge.FlushRead(streamHandle, receiveBuffer, 0, received);
				status = SslNativeBridge.ContinueServerHandshake(streamHandle);
				payload = SslNativeBridge.GetEncryptedData(streamHandle);
			}
		}
		if (payload.Data == null || TrySendAll(payload.Data, 0)) {
			if (IsHandshakeFinished(status)) {
				return HandshakeStep.Done;
			}
			if (status == ConnectionError.wantMoreData) {
				return HandshakeStep.Continue;
			}
			SetPendingError(CreateError(StringDecoder.GetString(1375930802), status));
			CompletePendingOperations();
			return HandshakeStep.Failed;
		}
		return HandshakeStep.Failed;
	}

	private void ProcessReceivedData(int received) {
		SslNativeBridge.EncryptedPayload payload;
		lock (streamLock) {
			if (disposed) {
				return;
			}
			SslNativeBridge.FlushRead(streamHandle, receiveBuffer, 0, received);
			payload = SslNativeBridge.GetDecryptedData(streamHandle);
		}
		if (payload.Handle != ConnectionError.success) {
			SetPendingError(CreateError(StringDecoder.GetString(1375930444), payload.Handle));
			CompletePendingOperations();
		} else {
			if (payload.Data != null) {
				readSlot.remaining = new BufferSegment {
					data = payload.Data,
					offset = 0
				};
				bool complete = CopyDecryptedData();
				CompleteRead(false, complete);
				return;
			}
			BeginReceiveData(false);
		}
	}

	private bool BeginReceiveData(bool rethrow) {
		bool result = default(bool);
		try {
			socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, dataReceivedCallback, null);
			result = true;
		} catch (Exception ex) {
			if (rethrow) {
				throw;
			}
			SetPendingError(ex);
			CompletePendingOperations();
			result = false;
		}
		return result;
	}

	private int ReceiveHandshakeData() {
		int result = default(int);
		try {
			int num = socket.Receive(receiveBuffer);
			if (num <= 0) {
				throw new SourcedException(StringDecoder.GetString(1375930474));
			}
			result = num;
		} catch (Exception ex) {
			SetPendingError(ex);
			CompletePendingOperations();
			result = -1;
		}
		return result;
	}

	private bool BeginServerHandshakeReceive() {
		return BeginReceive(serverHandshakeReceivedCallback, rethrow: true);
	}

	private bool BeginSendHandshake(byte[] data) {
		return BeginSend(new SendBuffer {
			buffer = data,
			offset = 0
		}, handshakeSentCallback, rethrow: true);
	}

	private bool BeginSendWrite(byte[] data, int offset) {
		return BeginSend(new SendBuffer {
			buffer = data,
			offset = offset
		}, writeSentCallback, rethrow: true);
	}

	private bool ContinueSendWrite(byte[] data, int offset) {
		return BeginSend(new SendBuffer {
			buffer = data,
			offset = offset
		}, writeSentCallback, rethrow: false);
	}

	private bool BeginSend(SendBuffer sendBuffer, AsyncCallback callback, bool rethrow) {
		bool result = default(bool);
		try {
			socket.BeginSend(sendBuffer.buffer, sendBuffer.offset, sendBuffer.buffer.Length, SocketFlags.None, callback, sendBuffer);
			result = true;
		} catch (Exception ex) {
			if (rethrow) {
				throw;
			}
			SetPendingError(ex);
			CompletePendingOperations();
			result = false;
		}
		return result;
	}

	private bool BeginReceive(AsyncCallback callback, bool rethrow) {
		bool result = default(bool);
		try {
			socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, callback, null);
			result = true;
		} catch (Exception ex) {
			if (rethrow) {
				throw;
			}
			SetPendingError(ex);
			CompletePendingOperations();
			result = false;
		}
		return result;
	}

	private bool SendAllOrThrow(byte[] data, int offset) {
		return SendAll(data, offset, rethrow: true);
	}

	private bool TrySendAll(byte[] data, int offset) {
		return SendAll(data, offset, rethrow: false);
	}

	private bool SendAll(byte[] data, int offset, bool rethrow) {
		bool result = default(bool);
		try {
			do {
				int num = socket.Send(data, offset, data.Length - offset, SocketFlags.None);
				offset += num;
				if (num <= 0) {
					throw new SourcedException(StringDecoder.GetString(1375930374));
				}
			}
			while (offset != data.Length);
			result = true;
		} catch (Exception ex) when (!rethrow) {
			SetPendingError(ex);
			CompletePendingOperations();
			result = false;
		}
		return result;
	}

	private int EndReceiveData(IAsyncResult asyncResult) {
		Exception ex = null;
		int result = -1;
		try {
			int num = socket.EndReceive(asyncResult);
			result = num;
		} catch (Exception ex2) {
			ex = ex2;
		}
		if (result <= 0) {
			SetPendingError(ex ?? new SourcedException(StringDecoder.GetString(1375930402), ConnectionError.connectionReset));
		}
		return result;
	}

	private int EndSendData(IAsyncResult asyncResult) {
		Exception ex = null;
		int result = -1;
		try {
			int num = socket.EndSend(asyncResult);
			result = num;
		} catch (Exception ex2) {
			ex = ex2;
		}
		if (result <= 0) {
			SetPendingError(ex ?? new SourcedException(StringDecoder.GetString(1375930402)));
		}
		return result;
	}

	private void CompletePendingOperations() {
		lock (completionLock) {
			if (connectSlot.status == ConnectSlot.State.Pending) {
				CompleteConnect(false, false);
			}
			if (readSlot.status == ReadSlot.State.Pending) {
				CompleteRead(false, false);
			}
			if (writeSlot.status == WriteSlot.State.Pending) {
				CompleteWrite(false, false);
			}
		}
	}

	private SourcedException CreateError(string message, ConnectionError status) {
		string errorText;
		lock (streamLock) {
			errorText = SslNativeBridge.GetErrorString(streamHandle);
		}
		if (errorText.Length > 0) {
			return new SourcedException(message, errorText, status);
		}
		return new SourcedException(message, status);
	}

	private void SetPendingError(Exception error) {
		if (connectSlot.status == ConnectSlot.State.Pending) {
			connectSlot.error = error;
		}
		if (readSlot.status == ReadSlot.State.Pending) {
			readSlot.error = error;
		}
		if (writeSlot.status == WriteSlot.State.Pending) {
			writeSlot.error = error;
		}
	}

	private bool IsHandshakeFinished(ConnectionError status) {
		return status switch {
			ConnectionError.success => true, 
			ConnectionError.certificateUntrusted => true, 
			ConnectionError.certificateExpired => true, 
			ConnectionError.certificateNameMismatch => true, 
			ConnectionError.certificateRevoked => true, 
			_ => false, 
		};
	}

	private void CompleteHandshake() {
		lock (streamLock) {
			SetErrorDetails(SslNativeBridge.GetHandshakeResult(streamHandle));
		}
		CompleteConnect(false, true);
	}

	private bool EncryptData(byte[] buffer, int offset, int count) {
		ConnectionError status = SslNativeBridge.WriteData(streamHandle, buffer, offset, count);
		return status switch {
			ConnectionError.success => true, 
			ConnectionError.pending => false, 
			_ => throw new SourcedException(StringDecoder.GetString(1375930565), status), 
		};
	}

	private bool CopyDecryptedData() {
		int val = readSlot.remaining.data.Length - readSlot.remaining.offset;
		int num = Math.Min(val, readSlot.pending.count);
		if (val > 0) {
			Buffer.BlockCopy(readSlot.remaining.data, readSlot.remaining.offset, readSlot.pending.buffer, readSlot.pending.bufferOffset, num);
		}
		readSlot.bytesRead = num;
		if (val > num) {
			readSlot.remaining.offset += num;
			return false;
		}
		readSlot.remaining.Reset();
		return true;
	}

	private AsyncOperationResult CompleteConnect(bool completedSynchronously, bool completed) {
		connectSlot.status = ConnectSlot.State.Completed;
		AsyncOperationResult asyncResult = new AsyncOperationResult();
		asyncResult.SetState(connectSlot.pending.state);
		asyncResult.SetCompletedSynchronously(completedSynchronously);
		asyncResult.SetCompleted(completed);
		connectSlot.pending.callback(asyncResult);
		return asyncResult;
	}

	private AsyncOperationResult CompleteRead(bool completedSynchronously, bool completed) {
		readSlot.status = ReadSlot.State.Completed;
		AsyncOperationResult asyncResult = new AsyncOperationResult();
		asyncResult.SetState(readSlot.pending.state);
		asyncResult.SetCompletedSynchronously(completedSynchronously);
		asyncResult.SetCompleted(completed);
		readSlot.pending.callback(asyncResult);
		return asyncResult;
	}

	private AsyncOperationResult CompleteWrite(bool completedSynchronously, bool completed) {
		writeSlot.status = WriteSlot.State.Completed;
		AsyncOperationResult asyncResult = new AsyncOperationResult();
		asyncResult.SetState(writeSlot.pending.state);
		asyncResult.SetCompletedSynchronously(completedSynchronously);
		asyncResult.SetCompleted(completed);
		writeSlot.pending.callback(asyncResult);
		return asyncResult;
	}

	private struct BufferSegment {
		public byte[] data;

		public int offset;

		public void Reset() {
			data = null;
			offset = 0;
		}

		public bool IsEmpty() {
			return data == null;
		}
	}

	internal sealed class ErrorDetails {
		private ConnectionError status;

		private string message;

		private string detail;

		private int code;

		private string source;

		private string reason;

		private string host;

		private string target;

		private string extra;

		public ConnectionError GetStatus() {
			return status;
		}

		public void SetStatus(ConnectionError value) {
			status = value;
		}

		public string GetMessage() {
			return message;
		}

		public void SetMessage(string value) {
			message = value;
		}

		public string GetDetail() {
			return detail;
		}

		public void SetDetail(string value) {
			detail = value;
		}

		public int GetCode() {
			return code;
		}

		public void SetCode(int value) {
			code = value;
		}

		public string GetSource() {
			return source;
		}

		public void SetSource(string value) {
			source = value;
		}

		public string GetReason() {
			return reason;
		}

		public void SetReason(string value) {
			reason = value;
		}

		public string GetHost() {
			return host;
		}

		public void SetHost(string value) {
			host = value;
		}

		public string GetTarget() {
			return target;
		}

		public void SetTarget(string value) {
			target = value;
		}

		public string GetExtra() {
			return extra;
		}

		public void SetExtra(string value) {
			extra = value;
		}
	}

	private sealed class PendingOperation {
		public byte[] buffer;

		public int bufferOffset;

		public int count;

		public AsyncCallback callback;

		public object state;

		public int totalLength;
	}

	private sealed class SendBuffer {
		public byte[] buffer;

		public int offset;
	}

	private struct ConnectSlot {
		public enum State {
			Idle,
			Pending,
			Completed,
			Established
		}

		public State status;

		public PendingOperation pending;

		public Exception error;
	}

	private struct ReadSlot {
		public enum State {
			Idle,
			Pending,
			Completed
		}

		public PendingOperation pending;

		public State status;

		public int bytesRead;

		public BufferSegment remaining;

		public Exception error;
	}

	private struct WriteSlot {
		public enum State {
			Idle,
			Pending,
			Completed
		}

		public PendingOperation pending;

		public State status;

		public Exception error;
	}
}
